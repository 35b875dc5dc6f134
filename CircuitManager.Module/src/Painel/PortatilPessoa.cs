/*
 * An immutable positional record of a person's details, where Publicador and Email are optional
 * and can only be given in an object initializer.
 */
namespace CircuitManager.Module.Painel;

public sealed record PortatilPessoa(Guid Id, string Grupo, string Nome, string Funcao, string Privilegios, string Telefone,
    bool WhatsApp, string Avaliacao, string Potencial, string Comentarios, IReadOnlyList<string> Assuntos)
{
	public string? Publicador { get; init; }

    public string? Email { get; init; }

    /// <summary>
    /// Unlike every other member, Foto has a setter, so it can be reassigned after construction.
    /// </summary>
    public string? Foto { get; set; }
}
