/*
 * Immutable data shapes for a panel: VisitaFoco gathers one record's dates, texts, flags, contacts
 * and lists, while the indicator records derive change figures from a previous and a current
 * value. Every property is set at creation through constructors or object initializers and cannot
 * change afterwards.
 */
using System;
using System.Collections.Generic;

namespace CircuitManager.Module.Painel;

public sealed record PessoaContato(
    string Nome,
    string Telefone,
    bool WhatsApp,
    PainelAlvo Alvo)
{
    /// <summary>
    /// Declared outside the positional parameters, so it is set with an initializer or a
    /// with-expression, yet it still takes part in record equality.
    /// </summary>
    public string Email { get; init; }
    public string ArquivoFoto { get; init; }
}
public sealed class VisitaFoco
{
    /// <summary>
    /// The null-forgiving default only silences the compiler, so an initializer that omits this
    /// leaves it null at runtime.
    /// </summary>
    public PainelAlvo Visita { get; init; } = null!;
    public PainelAlvo Congregacao { get; init; } = null!;
    public string Tipo { get; init; }
    public string CongregacaoNome { get; init; }
    public int CongregacaoNumero { get; init; }
    public DateTime Data { get; init; }
    public DateTime DataFinal { get; init; }
    public string Periodo { get; init; }
    public string Esquema { get; init; }
    public string Endereco { get; init; }
    public PessoaContato? Coordenador { get; init; }
    public PessoaContato? Secretario { get; init; }
    /// <summary>
    /// Lists default to empty arrays, so consumers can enumerate them without null checks when an
    /// initializer leaves them out.
    /// </summary>
    public IReadOnlyList<IndicadorKpi> Kpis { get; init; } = Array.Empty<IndicadorKpi>();
    public IReadOnlyList<IndicadorComparativo> Comparativo { get; init; } = Array.Empty<IndicadorComparativo>();
    public IReadOnlyList<PessoaResumo> Anciaos { get; init; } = Array.Empty<PessoaResumo>();
    public IReadOnlyList<PessoaResumo> Servos { get; init; } = Array.Empty<PessoaResumo>();
    public IReadOnlyList<PessoaResumo> Pioneiros { get; init; } = Array.Empty<PessoaResumo>();
    public IReadOnlyList<AssistenciaPonto> Assistencia { get; init; } = Array.Empty<AssistenciaPonto>();
    public IReadOnlyList<EvolucaoPonto> Evolucao { get; init; } = Array.Empty<EvolucaoPonto>();
    public IReadOnlyList<VisitaParalelaItem> Paralelas { get; init; } = Array.Empty<VisitaParalelaItem>();
    public string DiscursoServico { get; init; }
    public string DiscursoPublico { get; init; }
    public string DiscursoFinal { get; init; }
    public string TemaAnciaosServos { get; init; }
    public string Observacoes { get; init; }
    public bool AvisoBetel { get; init; }
    public bool AvisoCongregacao { get; init; }
    public bool Formularios { get; init; }
    public bool Concluida { get; init; }
    public string DesignacaoAnciaos { get; init; }
    public string DesignacaoServos { get; init; }
    public string Remocoes { get; init; }
    public string Despesas { get; init; }
    public bool PossuiDespesas { get; init; }
    public DateTime? DataAnterior { get; init; }
    public bool AtualLancado { get; init; }
    public string AssistenciaFonte { get; init; }
}
public sealed record IndicadorKpi(
    string Titulo,
    double? Atual,
    double? Anterior)
{
    /// <summary>
    /// Both values must be present, otherwise the result is null; for example, Atual 12 and
    /// Anterior 10 give 2.
    /// </summary>
    public double? Delta => Atual != null && Anterior != null
        ? Atual.Value - Anterior.Value
        : null;

    /// <summary>
    /// Returns a fraction, not a percentage: 2 over 10 gives 0.2. A null, zero or negative Anterior
    /// makes the lifted comparison false, so the result is null and there is no division by zero.
    /// </summary>
    public double? Percentual => Delta != null && Anterior > 0
        ? Delta.Value / Anterior.Value
        : null;
}
/// <summary>
/// The positional order puts Anterior before Atual, the reverse of IndicadorKpi, so positional
/// calls must pass the previous value first.
/// </summary>
public sealed record IndicadorComparativo(
    string Tipo,
    int OrdemTipo,
    string Atividade,
    int Ordem,
    double? Anterior,
    double? Atual)
{
    public double? Delta => Atual != null && Anterior != null
        ? Atual.Value - Anterior.Value
        : null;

    public double? Percentual => Delta != null && Anterior > 0
        ? Delta.Value / Anterior.Value
        : null;
}
/// <summary>
/// Record equality compares Assuntos by reference, not by its contents.
/// </summary>
public sealed record PessoaResumo(
    PainelAlvo Alvo,
    string Nome,
    string Funcao,
    string Privilegios,
    string Telefone,
    bool WhatsApp,
    string Avaliacao,
    string Potencial,
    string Comentarios,
    IReadOnlyList<string> Assuntos)
{
    public string Email { get; init; }
    public string ArquivoFoto { get; init; }
}
