/*
 * Both members are nullable, so readers must handle a null page list and not only an empty one.
 */
namespace CircuitManager.Module.Painel;

public sealed record PortatilRelatorio(string? Titulo, IReadOnlyList<string>? Paginas);
