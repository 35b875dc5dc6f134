/*
 * An immutable pair of two strings, and PortatilPublicador.Familia holds a list of them.
 */
namespace CircuitManager.Module.Painel;

public sealed record PortatilFamiliar(string Relacao, string Pessoa);
