/*
 * Persistent record of one weekday's field-service entry, stored in table ProgramacaoCampos and
 * tied to a Configuracao and a Visita. Every setter goes through SetPropertyValue, so XPO marks
 * the object as changed and raises change notifications. Besides the visible time and place, it
 * keeps hidden morning and afternoon slots in their own columns, each with a time, a text and a
 * place. OrdemDia turns Dia into a sort key.
 */
namespace CircuitManager.Module.BusinessObjects;

[ImageName("Actions_Home")]
[XafDisplayName("Serviço de Campo")]
[DefaultProperty(nameof(Dia))]
[Persistent("ProgramacaoCampos")]
public class ProgramacaoCampo(Session session) : BaseObject(session), IProgramacaoDia
{
    private Configuracao configuracao;
    private Visita visita;
    private DiaSemana dia;
    private TimeSpan? hora;
    private string local;
    private TimeSpan? turnoManhaHora;
    private string turnoManhaTexto;
    private string turnoManhaLocal;
    private TimeSpan? turnoTardeHora;
    private string turnoTardeTexto;
    private string turnoTardeLocal;

    /// <summary>
    /// XPO pairs this reference with the collection that has the same association name on
    /// Configuracao, so the name must match on both sides; Browsable(false) keeps the link out of
    /// the UI.
    /// </summary>
    [Association("Configuracao-ProgramacaoCampos")]
    [Browsable(false)]
    public Configuracao Configuracao
    {
        get => configuracao;
        set => SetPropertyValue(nameof(Configuracao), ref configuracao, value);
    }

    [Association("Visita-ProgramacaoCampos")]
    [Browsable(false)]
    public Visita Visita
    {
        get => visita;
        set => SetPropertyValue(nameof(Visita), ref visita, value);
    }

    public DiaSemana Dia
    {
        get => dia;
        set => SetPropertyValue(nameof(Dia), ref dia, value);
    }

    /// <summary>
    /// Sort key derived from the numeric value of Dia; it can be used in database criteria and
    /// sorting and is evaluated in memory by EvaluateAlias. Values of 2 and above drop by two and
    /// lower values gain five, e.g. 2→0, 6→4, 0→5, 1→6, so 0 and 1 sort after the rest.
    /// </summary>
    [PersistentAlias("Iif([Dia] >= 2, [Dia] - 2, [Dia] + 5)")]
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    public int OrdemDia => Convert.ToInt32(EvaluateAlias(nameof(OrdemDia)));

    /// <summary>
    /// Stored in column Horario. The display format escapes the colon as TimeSpan custom formats
    /// require, and hh shows only the hours part, so a value of a day or more loses its days on
    /// screen.
    /// </summary>
    [XafDisplayName("Horário")]
    [Persistent("Horario")]
    [ModelDefault("EditMask", "HH:mm")]
    [ModelDefault("DisplayFormat", "{0:hh\\:mm}")]
    public TimeSpan? Hora
    {
        get => hora;
        set => SetPropertyValue(nameof(Hora), ref hora, value);
    }

    [Size(100)]
    public string Local
    {
        get => local;
        set => SetPropertyValue(nameof(Local), ref local, value);
    }

    /// <summary>
    /// The morning slot uses columns HorarioManha, HoraManha and LocalManha, and the afternoon slot
    /// the matching Tarde columns; storage follows these names, not the property names.
    /// </summary>
    [Persistent("HorarioManha")]
    [Browsable(false)]
    public TimeSpan? TurnoManhaHora
    {
        get => turnoManhaHora;
        set => SetPropertyValue(nameof(TurnoManhaHora), ref turnoManhaHora, value);
    }

    [Persistent("HoraManha")]
    [Size(60)]
    [Browsable(false)]
    public string TurnoManhaTexto
    {
        get => turnoManhaTexto;
        set => SetPropertyValue(nameof(TurnoManhaTexto), ref turnoManhaTexto, value);
    }

    [Persistent("LocalManha")]
    [Size(100)]
    [Browsable(false)]
    public string TurnoManhaLocal
    {
        get => turnoManhaLocal;
        set => SetPropertyValue(nameof(TurnoManhaLocal), ref turnoManhaLocal, value);
    }

    [Persistent("HorarioTarde")]
    [Browsable(false)]
    public TimeSpan? TurnoTardeHora
    {
        get => turnoTardeHora;
        set => SetPropertyValue(nameof(TurnoTardeHora), ref turnoTardeHora, value);
    }

    [Persistent("HoraTarde")]
    [Size(60)]
    [Browsable(false)]
    public string TurnoTardeTexto
    {
        get => turnoTardeTexto;
        set => SetPropertyValue(nameof(TurnoTardeTexto), ref turnoTardeTexto, value);
    }

    [Persistent("LocalTarde")]
    [Size(100)]
    [Browsable(false)]
    public string TurnoTardeLocal
    {
        get => turnoTardeLocal;
        set => SetPropertyValue(nameof(TurnoTardeLocal), ref turnoTardeLocal, value);
    }
}
