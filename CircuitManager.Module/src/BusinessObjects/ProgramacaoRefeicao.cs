/*
 * Persistent record of one meal entry for a weekday, stored in table ProgramacaoRefeicoes and tied
 * to a Configuracao and a Visita. It can also point to a ProgramacaoCasal. Host, phone, address
 * and a note sit beside the usual Dia, OrdemDia and Hora fields. All setters go through
 * SetPropertyValue for XPO change tracking.
 */
namespace CircuitManager.Module.BusinessObjects;

[ImageName("BO_Address")]
[XafDisplayName("Refeições")]
[DefaultProperty(nameof(Anfitriao))]
[Persistent("ProgramacaoRefeicoes")]
public class ProgramacaoRefeicao(Session session) : BaseObject(session), IProgramacaoDia
{
    private Configuracao configuracao;
    private Visita visita;
    private ProgramacaoCasal casal;
    private DiaSemana dia;
    private TimeSpan? hora;
    private string horaAntiga;
    private string observacao;
    private string anfitriao;
    private string telefone;
    private string endereco;

    [Association("Configuracao-ProgramacaoRefeicoes")]
    [Browsable(false)]
    public Configuracao Configuracao
    {
        get => configuracao;
        set => SetPropertyValue(nameof(Configuracao), ref configuracao, value);
    }

    [Association("Visita-ProgramacaoRefeicoes")]
    [Browsable(false)]
    public Visita Visita
    {
        get => visita;
        set => SetPropertyValue(nameof(Visita), ref visita, value);
    }

    /// <summary>
    /// A one-way reference with no Association: only a foreign key is stored here.
    /// </summary>
    public ProgramacaoCasal Casal
    {
        get => casal;
        set => SetPropertyValue(nameof(Casal), ref casal, value);
    }

    public DiaSemana Dia
    {
        get => dia;
        set => SetPropertyValue(nameof(Dia), ref dia, value);
    }

    /// <summary>
    /// Sort key from Dia: values of 2 and above minus two, lower values plus five, so Dia 0 gives 5
    /// and Dia 1 gives 6, after every other day.
    /// </summary>
    [PersistentAlias("Iif([Dia] >= 2, [Dia] - 2, [Dia] + 5)")]
    [VisibleInListView(false)]
    [VisibleInDetailView(false)]
    [VisibleInLookupListView(false)]
    public int OrdemDia => Convert.ToInt32(EvaluateAlias(nameof(OrdemDia)));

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
    /// The hidden text column Hora belongs here, while the typed time is stored in column Horario.
    /// </summary>
    [Persistent("Hora")]
    [Size(60)]
    [Browsable(false)]
    public string HoraAntiga
    {
        get => horaAntiga;
        set => SetPropertyValue(nameof(HoraAntiga), ref horaAntiga, value);
    }

    [XafDisplayName("Observação")]
    [ToolTip("Ex.: Hospedagem")]
    [Size(100)]
    public string Observacao
    {
        get => observacao;
        set => SetPropertyValue(nameof(Observacao), ref observacao, value);
    }

    [XafDisplayName("Anfitrião")]
    [Size(100)]
    public string Anfitriao
    {
        get => anfitriao;
        set => SetPropertyValue(nameof(Anfitriao), ref anfitriao, value);
    }

    [Size(60)]
    public string Telefone
    {
        get => telefone;
        set => SetPropertyValue(nameof(Telefone), ref telefone, value);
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
