/*
 * Holds a snapshot of one visit's data for the portable device. Identifiers, dates, contact
 * records and text fields are set once through object initializers. The lists cover texts,
 * indicators, comparisons, attendance, people, publishers, activity forms and agenda entries.
 * Every list defaults to an empty array, so a reader can enumerate any list that was not supplied.
 * Only the two report properties have public setters, so they can be attached after the snapshot
 * is built.
 */
using CircuitManager.Module.Programacao;

namespace CircuitManager.Module.Painel;

/// <summary>Fotografia do circuito para o portátil.</summary>
public sealed class PortatilDados
{
    /// <summary>
    /// Stays 2 unless an initializer sets it; GeradoEm has no default, so an unset value is
    /// DateTime.MinValue.
    /// </summary>
    public int Versao { get; init; } = 2;
    public DateTime GeradoEm { get; init; }

    public Guid VisitaId { get; init; }
    public Guid CongregacaoId { get; init; }
    /// <summary>
    /// Strings declared without a default remain null when an initializer leaves them out.
    /// </summary>
    public string Congregacao { get; init; }
    public int Numero { get; init; }
    public string Tipo { get; init; }
    public string Periodo { get; init; }
    public DateTime Inicio { get; init; }
    public DateTime Fim { get; init; }
    public string Esquema { get; init; }
    public string Endereco { get; init; }
    public PortatilContato Coordenador { get; init; }
    public PortatilContato Secretario { get; init; }
    /// <summary>
    /// Null when no earlier date is supplied, unlike Inicio and Fim, which always hold a value.
    /// </summary>
    public DateTime? DataAnterior { get; init; }
    public bool AtualLancado { get; init; }
    public string AssistenciaFonte { get; init; }
    public string CartoesFonte { get; init; }
    public string ReuniaoMeioSemana { get; init; }
    public string ReuniaoFimSemana { get; init; }

    /// <summary>Relatório da semana de visita anterior.</summary>
    public PortatilRelatorio? RelatorioAnterior { get; set; }
    /// <summary>Relatório da semana em curso.</summary>
    public PortatilRelatorio? RelatorioAtual { get; set; }
    public string ObservacoesHtml { get; init; }

    /// <summary>
    /// Array.Empty returns a shared zero-length instance, so an unset list enumerates as zero items
    /// instead of throwing on null.
    /// </summary>
    public IReadOnlyList<PortatilTexto> Discursos { get; init; } = Array.Empty<PortatilTexto>();
    public IReadOnlyList<PortatilEnvio> Envios { get; init; } = Array.Empty<PortatilEnvio>();
    public IReadOnlyList<PortatilTexto> Designacoes { get; init; } = Array.Empty<PortatilTexto>();
    public IReadOnlyList<PortatilTexto> Paralelas { get; init; } = Array.Empty<PortatilTexto>();
    public IReadOnlyList<PortatilKpi> Kpis { get; init; } = Array.Empty<PortatilKpi>();
    public IReadOnlyList<PortatilComparativo> Comparativo { get; init; } = Array.Empty<PortatilComparativo>();
    public IReadOnlyList<PortatilAssistencia> Assistencia { get; init; } = Array.Empty<PortatilAssistencia>();
    public IReadOnlyList<PortatilPessoa> Pessoas { get; init; } = Array.Empty<PortatilPessoa>();
    public IReadOnlyList<string> Etiquetas { get; init; } = Array.Empty<string>();

    public IReadOnlyList<PortatilPublicador> Publicadores { get; init; } = Array.Empty<PortatilPublicador>();
    /// <summary>
    /// Holds FormularioDados from the Programacao namespace, which is the reason for the using
    /// directive at the top.
    /// </summary>
    public IReadOnlyList<FormularioDados> Atividades { get; init; } = Array.Empty<FormularioDados>();
    public IReadOnlyList<PortatilCompromisso> Agenda { get; init; } = Array.Empty<PortatilCompromisso>();
}
