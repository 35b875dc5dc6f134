/*
 * Immutable records carry dashboard data, with value equality and positional constructors.
 */
namespace CircuitManager.Module.Painel;

    public sealed record AssistenciaPonto(string Rotulo, double MeioSemana, double FimSemana);

    /// <summary>
    /// Either count can be null, so a date may have no value for one series.
    /// </summary>
    public sealed record EvolucaoPonto(DateTime Data, double? Publicadores, double? AssistenciaFimSemana);

    public sealed record VisitaParalelaItem(string Congregacao, string Substituto, PainelAlvo? Alvo);

    public sealed record CompromissoItem(
        PainelAlvo Alvo, string Assunto, string? Local, DateTime Inicio, DateTime Fim, bool DiaInteiro,
        System.Drawing.Color? Cor, string? Legenda);

    /// <summary>
    /// ItemNavegacao is optional and stays null when callers omit it.
    /// </summary>
    public sealed record PendenciaItem(
        PainelSeveridade Severidade, string Titulo, string? Detalhe, DateTime? Prazo,
        PainelAcao Acao, PainelAlvo? Alvo, string? ItemNavegacao = null);

    /// <summary>
    /// Fim is nullable, so an event can have no end time.
    /// </summary>
    public sealed record EventoItem(
        string Tipo, string Titulo, DateTime Inicio, DateTime? Fim, string? Local, PainelAlvo? Alvo);
