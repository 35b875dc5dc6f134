/*
 * Defines the editable state kept on the portable device. A PortatilConteudo pairs an optional
 * PortatilDados snapshot with a PortatilNotas holder whose dictionaries store free text keyed by
 * string or Guid.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.Painel;

public sealed class PortatilNotas
{
    public DateTime? AlteradoEm { get; set; }
    public Dictionary<string, string> Reunioes { get; set; } = new();
    public Dictionary<Guid, string> Pessoas { get; set; } = new();
    public string? Geral { get; set; }
    public Dictionary<string, PortatilComentario> Agenda { get; set; } = new();
    public string? ObservacoesHtml { get; set; }
}

public sealed record PortatilComentario(string Rotulo, string Texto);

/// <summary>Estado tocável do portátil.</summary>
public sealed class PortatilConteudo
{
    public PortatilDados? Dados { get; set; }
    /// <summary>
    /// Notas is created empty while Dados starts null, so notes can be written with no snapshot
    /// present.
    /// </summary>
    public PortatilNotas Notas { get; set; } = new();
}
