/*
 * Persistent record of one shepherding-visit entry for a weekday, stored in table
 * ProgramacaoPastoreios and tied to a Configuracao and a Visita. It shares the Dia, OrdemDia,
 * Ordem and Hora pattern with the other day-schedule records. It adds a companion, a place, the
 * publisher, a map address and free-form comments. All setters go through SetPropertyValue, so XPO
 * tracks each change.
 */
namespace CircuitManager.Module.BusinessObjects;

[ImageName("BO_Customer")]
[XafDisplayName("Pastoreios")]
[DefaultProperty(nameof(Publicador))]
[Persistent("ProgramacaoPastoreios")]
public class ProgramacaoPastoreio(Session session) : BaseObject(session), IProgramacaoDia
{
    private Configuracao configuracao;
    private Visita visita;
    private DiaSemana dia;
    private int ordem;
    private TimeSpan? hora;
    private string horaAntiga;
    private string acompanhante;
    private string local;
    private string publicador;
    private string comentarios;
    private string endereco;

    [Association("Configuracao-ProgramacaoPastoreios")]
    [Browsable(false)]
    public Configuracao Configuracao
    {
        get => configuracao;
        set => SetPropertyValue(nameof(Configuracao), ref configuracao, value);
    }

    [Association("Visita-ProgramacaoPastoreios")]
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
    /// Computed sort key: Dia values of 2 and above drop by two and lower values gain five, e.g.
    /// 3→1, 0→5, 1→6.
    /// </summary>
    [PersistentAlias("Iif([Dia] >= 2, [Dia] - 2, [Dia] + 5)")]
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    public int OrdemDia => Convert.ToInt32(EvaluateAlias(nameof(OrdemDia)));

    /// <summary>
    /// Stored but hidden in every view; a new object starts at 0.
    /// </summary>
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    public int Ordem
    {
        get => ordem;
        set => SetPropertyValue(nameof(Ordem), ref ordem, value);
    }

    [XafDisplayName("Horário")]
    [Persistent("Horario")]
    [ModelDefault("EditMask", "HH:mm")]
    [ModelDefault("DisplayFormat", "{0:hh\\:mm}")]
    public TimeSpan? Hora
    {
        get => hora;
        set => SetPropertyValue(nameof(Hora), ref hora, value);
    }

    /// <summary>
    /// Column Hora holds this hidden text of up to 60 characters, while the typed Hora property is
    /// stored in column Horario.
    /// </summary>
    [Persistent("Hora")]
    [Size(60)]
    [Browsable(false)]
    public string HoraAntiga
    {
        get => horaAntiga;
        set => SetPropertyValue(nameof(HoraAntiga), ref horaAntiga, value);
    }

    [ToolTip("Ancião que acompanha o superintendente")]
    [Size(100)]
    public string Acompanhante
    {
        get => acompanhante;
        set => SetPropertyValue(nameof(Acompanhante), ref acompanhante, value);
    }

    [Size(100)]
    public string Local
    {
        get => local;
        set => SetPropertyValue(nameof(Local), ref local, value);
    }

    [Size(100)]
    public string Publicador
    {
        get => publicador;
        set => SetPropertyValue(nameof(Publicador), ref publicador, value);
    }

    [XafDisplayName("Endereço")]
    [ToolTip("Abre no mapa do painel portátil")]
    [Size(100)]
    public string Endereco
    {
        get => endereco;
        set => SetPropertyValue(nameof(Endereco), ref endereco, value);
    }

    /// <summary>
    /// SizeAttribute.Unlimited maps the comments to a text column with no fixed length, unlike the
    /// 100-character fields above.
    /// </summary>
    [XafDisplayName("Comentários")]
    [Size(SizeAttribute.Unlimited)]
    public string Comentarios
    {
        get => comentarios;
        set => SetPropertyValue(nameof(Comentarios), ref comentarios, value);
    }
}
