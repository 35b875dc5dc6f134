/*
 * Persistent record of one study entry for a weekday, stored in table ProgramacaoEstudos and tied
 * to a Configuracao and a Visita. It can also point to a ProgramacaoCasal and to a
 * ProgramacaoPessoa shown as "Para". It follows the same Dia, OrdemDia and Hora pattern as the
 * other day-schedule records and adds an Ordem number and contact, publication, meeting-place and
 * address texts. All setters go through SetPropertyValue for XPO change tracking.
 */
namespace CircuitManager.Module.BusinessObjects;

[ImageName("BO_Contact")]
[XafDisplayName("Estudos")]
[DefaultProperty(nameof(Publicador))]
[Persistent("ProgramacaoEstudos")]
public class ProgramacaoEstudo(Session session) : BaseObject(session), IProgramacaoDia
{
    private Configuracao configuracao;
    private Visita visita;
    private ProgramacaoCasal casal;
    private ProgramacaoPessoa pessoa;
    private DiaSemana dia;
    private int ordem;
    private TimeSpan? hora;
    private string horaAntiga;
    private string publicador;
    private string telefone;
    private string publicacao;
    private string local;
    private string endereco;

    [Association("Configuracao-ProgramacaoEstudos")]
    [Browsable(false)]
    public Configuracao Configuracao
    {
        get => configuracao;
        set => SetPropertyValue(nameof(Configuracao), ref configuracao, value);
    }

    [Association("Visita-ProgramacaoEstudos")]
    [Browsable(false)]
    public Visita Visita
    {
        get => visita;
        set => SetPropertyValue(nameof(Visita), ref visita, value);
    }

    /// <summary>
    /// Plain references with no Association attribute: XPO stores a foreign key here, and the
    /// referenced class has no paired collection to keep in step.
    /// </summary>
    public ProgramacaoCasal Casal
    {
        get => casal;
        set => SetPropertyValue(nameof(Casal), ref casal, value);
    }

    [XafDisplayName("Para")]
    public ProgramacaoPessoa Pessoa
    {
        get => pessoa;
        set => SetPropertyValue(nameof(Pessoa), ref pessoa, value);
    }

    public DiaSemana Dia
    {
        get => dia;
        set => SetPropertyValue(nameof(Dia), ref dia, value);
    }

    /// <summary>
    /// Same rule as the other schedule records: 2→0, 6→4, 0→5, 1→6, so Dia values 0 and 1 sort
    /// last.
    /// </summary>
    [PersistentAlias("Iif([Dia] >= 2, [Dia] - 2, [Dia] + 5)")]
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    public int OrdemDia => Convert.ToInt32(EvaluateAlias(nameof(OrdemDia)));

    /// <summary>
    /// Hidden from list, detail and lookup views, so users never edit it on screen; a new object
    /// starts at 0.
    /// </summary>
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    public int Ordem
    {
        get => ordem;
        set => SetPropertyValue(nameof(Ordem), ref ordem, value);
    }

    /// <summary>
    /// The Hora property maps to column Horario, while the column named Hora belongs to HoraAntiga
    /// below; keep the two mappings apart when changing either property.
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

    /// <summary>
    /// Free text of up to 60 characters, hidden from the UI and separate from the typed Hora value.
    /// </summary>
    [Persistent("Hora")]
    [Size(60)]
    [Browsable(false)]
    public string HoraAntiga
    {
        get => horaAntiga;
        set => SetPropertyValue(nameof(HoraAntiga), ref horaAntiga, value);
    }

    [Size(100)]
    public string Publicador
    {
        get => publicador;
        set => SetPropertyValue(nameof(Publicador), ref publicador, value);
    }

    [Size(60)]
    public string Telefone
    {
        get => telefone;
        set => SetPropertyValue(nameof(Telefone), ref telefone, value);
    }

    [XafDisplayName("Publicação")]
    [Size(100)]
    public string Publicacao
    {
        get => publicacao;
        set => SetPropertyValue(nameof(Publicacao), ref publicacao, value);
    }

    [XafDisplayName("Local de encontro")]
    [Size(100)]
    public string Local
    {
        get => local;
        set => SetPropertyValue(nameof(Local), ref local, value);
    }

    [XafDisplayName("Endereço")]
    [ToolTip("Abre no mapa do painel portátil")]
    [Size(100)]
    public string Endereco
    {
        get => endereco;
        set => SetPropertyValue(nameof(Endereco), ref endereco, value);
    }
}
