using System;
using System.Collections.Generic;

namespace CircuitManager.Module.Painel;

/// <summary>
/// Alvo de navegação de um item do painel — o registro que o clique abre.
/// </summary>
public sealed record PainelAlvo(Type ObjectType, Guid Oid);

/// <summary>
/// Um item do itinerário mostrado no cartão "Esta semana" — uma visita a um
/// grupo comum, ou uma aula da visita ao circuito paralela.
/// </summary>
public sealed record SemanaItinerario(
    DateTime Data,
    DateTime DataFinal,
    string Tipo,
    string Congregacao,
    bool EhVisitaCongregacao,
    bool Paralela,
    string Esquema,
    bool TipoVisita,
    bool Pastoreio,
    bool Acompanhada,
    bool AvisoBetel,
    bool AvisoCongregacao,
    bool Formularios,
    bool Concluida,
    PainelAlvo Alvo);

/// <summary>
/// Um slot do grid "Próximas semanas" — o que sai em cada uma das semanas
/// que vêm.
/// </summary>
public sealed record SemanaSlot(
    DateTime Inicio,
    IReadOnlyList<SemanaItinerario> Itens);

/// <summary>
/// O que o painel mostra sobre uma semana.
/// </summary>
public sealed class PainelSemana
{
    /// <summary>
    /// Agora is kept apart from InicioSemana, so the panel can show a week other than the one
    /// containing the current moment.
    /// </summary>
    public DateTime Agora { get; init; }
    public DateTime InicioSemana { get; init; }
    public DateTime FimSemana { get; init; }
    /// <summary>
    /// Set by whoever builds the panel; nothing here derives it from Agora.
    /// </summary>
    public bool SemanaAtual { get; init; }
    /// <summary>
    /// Has no default, so it stays null unless the builder sets it.
    /// </summary>
    public string Saudacao { get; init; }
    public string NomeSupervisor { get; init; }

    /// <summary>Nomes dos circuitos ativos, unidos em uma linha.</summary>
    public string Circuito { get; init; }

    /// <summary>
    /// Defaults to an empty array, so a view built without an itinerary still gets a list it can
    /// iterate; only an explicit null init makes it null.
    /// </summary>
    public IReadOnlyList<SemanaItinerario> ItinerarioSemana { get; init; } =
        Array.Empty<SemanaItinerario>();

    /// <summary>
    /// O próximo compromisso. Pode cair antes de
    /// <see cref="InicioSemana"/>, quando a programação é mais curta que a
    /// semana.
    /// </summary>
    public VisitaFoco? Foco { get; init; }

    /// <summary>Se o foco é de uma das semanas da <see cref="Serie"/>.</summary>
    public bool FocoEhDaSemana { get; init; }

    /// <summary>
    /// O progresso da série de visitas da semana.
    /// </summary>
    public SerieProgresso? Serie { get; init; }

    /// <summary>
    /// Like the other lists, this starts empty rather than null when left unset.
    /// </summary>
    public IReadOnlyList<CompromissoItem> Compromissos { get; init; } =
        Array.Empty<CompromissoItem>();

    public IReadOnlyList<PendenciaItem> Pendencias { get; init; } =
        Array.Empty<PendenciaItem>();

    /// <summary>
    /// Each slot carries its own week start and items, and a week with nothing scheduled can still
    /// appear as a slot whose item list is empty.
    /// </summary>
    public IReadOnlyList<SemanaSlot> ProximasSemanas { get; init; } =
        Array.Empty<SemanaSlot>();

    /// <summary>
    /// Programações e circuitos que começam nos próximos dias.
    /// </summary>
    public IReadOnlyList<EventoItem> ProximosEventos { get; init; } =
        Array.Empty<EventoItem>();

    /// <summary>Se há um circuito ativo para mostrar.</summary>
    public bool PossuiCircuitoAtivo { get; init; }
}

/// <summary>
/// Situação da série de visitas, do foco ao objetivo.
/// </summary>
public sealed record SerieProgresso(
    string Periodo,
    int SemanaAtual,
    int TotalSemanas,
    int VisitasConcluidas,
    int TotalVisitas,
    PainelAlvo Alvo);
