/*
 * Defines the XPO business objects for a circuit assembly, plus one non-persistent form object.
 * Assembleia holds the assembly header and owns three aggregated collections. AssembleiaPrograma
 * is an agenda item of an assembly. AssembleiaParte is a per-Parte record with dates, places,
 * supervisors, report colours and copied designations. Creating an Assembleia seeds one
 * AssembleiaParte with default colours and links the assembly to the active Circuito. Saving an
 * AssembleiaParte that has an Assembleia fills its empty designation and department collections
 * from the assembly's programs and from matching departments. AvisoAssembleia is a standalone data
 * holder that raises PropertyChanged only when a value actually differs.
 */
using System.Text.Json.Serialization;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace CircuitManager.Module.BusinessObjects.Eventos;

/// <summary>
/// Assembly header, limited to the active circuit through the Circuito.Ativo path. It owns the
/// program, pre-program and part collections, so those children are stored and deleted with it.
/// </summary>
[DefaultClassOptions]
[ImageName("Travel_Hotel")]
[NavigationItem("Eventos")]
[XafDisplayName("Assembleias")]
[DefaultProperty("Tema")]
[Persistent("Assembleias")]
[CircuitoScope("Circuito.Ativo")]
public class Assembleia(Session session) : BaseObject(session), CircuitManager.Module.Models.Emails.IMail
{
    private int anoFinal;
    private int anoInicial;
    private string temaPreAssembleia;
    private Circuito circuito;
    private bool representante;
    private string texto;
    private string tema;
    private string carta;

    /// <summary>
    /// The imported flag is ignored; this overload only forwards to the primary constructor, so
    /// imported and new objects start the same way.
    /// </summary>
    public Assembleia(Session session, bool imported) : this(session)
    {
    }
    
    /// <summary>
    /// Runs only for newly created objects, not for ones loaded from the database, so the seeded
    /// part and circuit are set once at creation.
    /// </summary>
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // Adds one starting part whose Parte is the first Parte found in an active circuit, or
        // null if there is none. The six colours are RGB triples, and Local gets a non-empty
        // placeholder so the required-field rule on Local passes until the user edits it.
        Partes.Add(new AssembleiaParte(Session)
        {
            Parte = Session.FindObject<Parte>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Circuito.Ativo = True")),
            CorFundo = System.Drawing.Color.FromArgb(95, 54, 132),
            CorContraste = System.Drawing.Color.FromArgb(229, 224, 236),
            CorFundoPre = System.Drawing.Color.FromArgb(49, 133, 155),
            CorContrastePre = System.Drawing.Color.FromArgb(219, 238, 227),
            CorFundoDepartamento = System.Drawing.Color.FromArgb(93, 98, 110),
            CorContrasteDepartamento = System.Drawing.Color.FromArgb(255, 255, 255),
            Local = " - "
        });
        // FindObject returns one matching circuit, or null when no circuit is active. In that case
        // OnSaving tries again.
        Circuito = Session.FindObject<Circuito>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = true"));
    }

    /// <summary>
    /// Fallback for objects created while no circuit was active or whose Circuito was cleared. It
    /// looks up the active circuit again before the base save runs, so the value is written with
    /// this save.
    /// </summary>
    protected override void OnSaving()
    {
        if (Circuito == null)
            Circuito = Session.FindObject<Circuito>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = true"));
        base.OnSaving();
    }

    /// <summary>
    /// Plain reference with no Association, so the circuit has no back-collection of assemblies.
    /// CircuitoScope on this class filters through this property.
    /// </summary>
    public Circuito Circuito
    {
        get => circuito;
        set => SetPropertyValue(nameof(Circuito), ref circuito, value);
    }

    /// <summary>
    /// Required, at most 100 characters.
    /// </summary>
    [RuleRequiredField]
    [Size(100)]
    public string Tema
    {
        get => tema;
        set => SetPropertyValue(nameof(Tema), ref tema, value);
    }
    /// <summary>
    /// No check ties AnoInicial to AnoFinal. Both are only formatted as they stand in Descricao.
    /// </summary>
    public int AnoInicial
    {
        get => anoInicial;
        set => SetPropertyValue(nameof(AnoInicial), ref anoInicial, value);
    }

    public int AnoFinal
    {
        get => anoFinal;
        set => SetPropertyValue(nameof(AnoFinal), ref anoFinal, value);
    }

    /// <summary>
    /// Optional, at most 300 characters, shown as the pioneers' theme.
    /// </summary>
    [Size(300), XafDisplayName("Tema Pioneiros")]
    public string TemaPreAssembleia
    {
        get => temaPreAssembleia;
        set => SetPropertyValue(nameof(TemaPreAssembleia), ref temaPreAssembleia, value);
    }

    /// <summary>
    /// Required, at most 100 characters.
    /// </summary>
    [RuleRequiredField]
    [Size(100)]
    public string Texto
    {
        get => texto;
        set => SetPropertyValue(nameof(Texto), ref texto, value);
    }

    /// <summary>
    /// Also chooses the wording at the end of Descricao.
    /// </summary>
    [ToolTip("Marque essa opção se a assembleia for com representante de Betel.")]
    public bool Representante
    {
        get => representante;
        set => SetPropertyValue(nameof(Representante), ref representante, value);
    }

    /// <summary>
    /// Association name must match AssembleiaPrograma.Assembleia. Aggregated makes programs part of
    /// the assembly, and AssembleiaParte.OnSaving copies them into designations.
    /// </summary>
    [XafDisplayName("Programa da Assembleia"), Association("Assembleia-Programas"), DevExpress.Xpo.Aggregated]
    public XPCollection<AssembleiaPrograma> Programas => GetCollection<AssembleiaPrograma>();

    /// <summary>
    /// Pre-assembly program items, linked by the "Assembleia-PrePrograma" association name.
    /// </summary>
    [XafDisplayName("Programa da Pré-assembleia"), Association("Assembleia-PrePrograma"), DevExpress.Xpo.Aggregated]
    public XPCollection<PreAssembleiaPrograma> PreProgramas => GetCollection<PreAssembleiaPrograma>();

    /// <summary>
    /// Pairs with AssembleiaParte.Assembleia. AfterConstruction adds the first item here.
    /// </summary>
    [XafDisplayName("Designações"), Association("Assembleia-Partes"), DevExpress.Xpo.Aggregated]
    public XPCollection<AssembleiaParte> Partes => GetCollection<AssembleiaParte>();
    
    /// <summary>
    /// Size(-1) maps to an unlimited text column. The validator attribute silences the warning
    /// about a large member that is not delay-loaded.
    /// </summary>
    [Obsolete("Agora você deve usar o cadastro de cartas!")]
    [XafDisplayName("Carta para as Congregações")]
    [EditorAlias(EditorAliases.RichTextPropertyEditor)]
    [ObjectValidatorIgnoreIssue(typeof(DevExpress.Persistent.Base.ObjectValidatorLargeNonDelayedMember))]
    [Size(-1)]
    public string Carta
    {
        get => carta;
        set => SetPropertyValue(nameof(Carta), ref carta, value);
    }

    /// <summary>
    /// Read-only and computed on each read. A new object with default years 0 and Representante
    /// false yields "Assembleia de Circuito de 0-0 com o Sup. de Circuito".
    /// </summary>
    public string Descricao => $"Assembleia de Circuito de {AnoInicial}-{AnoFinal} com o {(Representante ? "Representante de Betel" : "Sup. de Circuito")}";
}

/// <summary>
/// One Parte's record for an assembly. It holds its own dates, places, supervisors and report
/// colours, plus designations and departments built on first save.
/// </summary>
[VisibleInReports, VisibleInDashboards]
[ImageName("Action_Chart_Options")]
[XafDisplayName("Parte da Assembleia")]
[DefaultProperty("Parte")]
[Persistent("AssembleiaPartes")]
[CircuitoScope("Assembleia.Circuito.Ativo")]
public class AssembleiaParte(Session session) : BaseObject(session), CircuitManager.Module.Models.IEditorInLoco, IMeetingTimerParte
{
    private TimeOnly inicioTarde;
    private bool lembreteEnviado;
    private bool avisoEnviado;
    private DateTime dataEnsaioPreAssembleia;
    private bool realizaPre;
    private Assembleia assembleia;
    private CircuitManager.Module.BusinessObjects.Parte parte;
    private System.Drawing.Color corContrasteDepartamento;
    private System.Drawing.Color corFundoDepartamento;
    private System.Drawing.Color corContrastePre;
    private System.Drawing.Color corFundoPre;
    private System.Drawing.Color corContraste;
    private System.Drawing.Color corFundo;
    private string localReuniaoDepartamentos;
    private DateTime dataMontagem;
    private DateTime reuniaoDepartamentos;
    private CircuitManager.Module.BusinessObjects.Irmao supAssembleia;
    private CircuitManager.Module.BusinessObjects.Irmao ajudante;
    private string localPreAssembleia;
    private DateTime dataPreAssembleia;
    private string localEnsaio;
    private DateTime dataEnsaio;
    private DateTime data;
    private string local;

    /// <summary>
    /// New parts start without a pre-assembly and with the afternoon session at 13:00.
    /// </summary>
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        
        RealizaPre = false;
        InicioTarde = new TimeOnly(13, 0);
    }

    /// <summary>
    /// The base save runs first, then the collections are filled. The fill depends on Assembleia,
    /// so a part saved before it is linked gets nothing until a later save.
    /// </summary>
    protected override void OnSaving()
    {
        base.OnSaving();

        if (Assembleia != null)
        {
            // Fills only when there are no designations yet, creating one per assembly program.
            // Programs added after that first fill are not copied on later saves.
            if (Designacoes.Count == 0)
            {
                foreach (var programa in Assembleia.Programas)
                {
                    Designacoes.Add(new ParteProgramaDesignacao(Session) { Programa = programa });
                }
            }
            
            // Also fills only while empty, and needs both a linked assembly and a Parte to match
            // departments against.
            if (Departamentos.Count == 0 && Parte != null)
            {
                // Only departments flagged for assemblies are considered. Each one contributes at
                // most one entry.
                foreach (var departamento in Session.Query<Departamento>().Where(w => w.Assembleia))
                {
                    // Matches by Oid against this part's Parte and takes the first department part
                    // that points to it.
                    var parteDep = departamento.Partes.FirstOrDefault(p => p.Parte.Oid == Parte.Oid);
                    if (parteDep != null)
                    {
                        // Copies the coordinator reference from the matched department part into a
                        // new record owned by this part.
                        var parteADep = new ParteDepartamento(Session)
                        {
                            Departamento = departamento,
                            Coordenador = parteDep?.Coordenador
                        };
                        
                        // Each helper becomes a new AjudanteDepartamento pointing to the same
                        // Ajudante. The department's own helper records stay untouched.
                        foreach (var ajudantesDep in parteDep?.Ajudantes)
                        {
                            parteADep.Ajudantes.Add(new AjudanteDepartamento(Session) { Ajudante = ajudantesDep.Ajudante });
                        }
                        
                        // Added only after its helpers are attached. Once anything is here, later
                        // saves skip the whole department copy.
                        Departamentos.Add(parteADep);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The lookup offers only assemblies whose circuit is active. Setting the same assembly again
    /// returns early without calling SetPropertyValue.
    /// </summary>
    [Association("Assembleia-Partes"), DataSourceCriteria("Circuito.Ativo = True")]
    public Assembleia Assembleia
    {
        get => assembleia;
        set
        {
            if (assembleia == value)
                return;
            SetPropertyValue(nameof(Assembleia), ref assembleia, value);
        }
    }

    public CircuitManager.Module.BusinessObjects.Parte Parte
    {
        get => parte;
        set => SetPropertyValue(nameof(Parte), ref parte, value);
    }

    /// <summary>
    /// Starts false from AfterConstruction.
    /// </summary>
    [XafDisplayName("Pré-Assembleia?"), ToolTip("Informa se nesta assembleia haverá Reunião Especial com os Pioneiros")]
    public bool RealizaPre
    {
        get => realizaPre;
        set => SetPropertyValue(nameof(RealizaPre), ref realizaPre, value);
    }

    /// <summary>
    /// Flips RealizaPre. With AutoCommit the object space commits right after the flip, so each
    /// click is saved.
    /// </summary>
    [Action(AutoCommit = true, Caption = "Realizar Pré-Assembleia?", ImageName = "Action_Chart_Options")]
    public void RealizaPreAssembleia()
    {
        RealizaPre = !RealizaPre;
    }
    
    /// <summary>
    /// Main assembly date. No edit mask is set here, unlike the rehearsal and setup dates below.
    /// </summary>
    public DateTime Data
    {
        get => data;
        set => SetPropertyValue(nameof(Data), ref data, value);
    }

    /// <summary>
    /// Time of day only, with a default of 13:00 from AfterConstruction.
    /// </summary>
    [XafDisplayName("Início da tarde"), ToolTip("Informe o horário de início do programa da tarde")]
    public TimeOnly InicioTarde
    {
        get => inicioTarde;
        set => SetPropertyValue(nameof(InicioTarde), ref inicioTarde, value);
    }

    /// <summary>
    /// Required. A part seeded by Assembleia starts with " - ".
    /// </summary>
    [RuleRequiredField, Size(100)]
    public string Local
    {
        get => local;
        set => SetPropertyValue(nameof(Local), ref local, value);
    }

    /// <summary>
    /// Edited and shown as day/month/year with hours and minutes.
    /// </summary>
    [ModelDefault("EditMask", "dd/MM/yyyy HH:mm"), ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
    public DateTime DataEnsaio
    {
        get => dataEnsaio;
        set => SetPropertyValue(nameof(DataEnsaio), ref dataEnsaio, value);
    }

    [Size(100)]
    public string LocalEnsaio
    {
        get => localEnsaio;
        set => SetPropertyValue(nameof(LocalEnsaio), ref localEnsaio, value);
    }

    /// <summary>
    /// Uses the same date-and-time mask as DataEnsaio.
    /// </summary>
    [XafDisplayName("Data Pré-assembleia"), ModelDefault("EditMask", "dd/MM/yyyy HH:mm"), ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
    public DateTime DataPreAssembleia
    {
        get => dataPreAssembleia;
        set => SetPropertyValue(nameof(DataPreAssembleia), ref dataPreAssembleia, value);
    }

    [XafDisplayName("Ensaio"), ModelDefault("EditMask", "dd/MM/yyyy HH:mm"), ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
    public DateTime DataEnsaioPreAssembleia
    {
        get => dataEnsaioPreAssembleia;
        set => SetPropertyValue(nameof(DataEnsaioPreAssembleia), ref dataEnsaioPreAssembleia, value);
    }

    [XafDisplayName("Local Pré-assembleia"), Size(100)]
    public string LocalPreAssembleia
    {
        get => localPreAssembleia;
        set => SetPropertyValue(nameof(LocalPreAssembleia), ref localPreAssembleia, value);
    }

    /// <summary>
    /// Lookup offers only brothers (Irma false) who are elders in congregations of the active
    /// circuit.
    /// </summary>
    [XafDisplayName("Sup. Assembleia"), DataSourceCriteria("Irma = False And Anciao = True And Congregacao.Circuito.Ativo = True")]
    public CircuitManager.Module.BusinessObjects.Irmao SupAssembleia
    {
        get => supAssembleia;
        set => SetPropertyValue(nameof(SupAssembleia), ref supAssembleia, value);
    }

    /// <summary>
    /// Uses the same filter as SupAssembleia, so one person could fill both fields.
    /// </summary>
    [XafDisplayName("Sup. Assembleia Assistente"), DataSourceCriteria("Irma = False And Anciao = True And Congregacao.Circuito.Ativo = True")]
    public CircuitManager.Module.BusinessObjects.Irmao Ajudante
    {
        get => ajudante;
        set => SetPropertyValue(nameof(Ajudante), ref ajudante, value);
    }

    [ModelDefault("EditMask", "dd/MM/yyyy HH:mm"), ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
    public DateTime DataMontagem
    {
        get => dataMontagem;
        set => SetPropertyValue(nameof(DataMontagem), ref dataMontagem, value);
    }

    /// <summary>
    /// Department meeting date. Its place is in LocalReuniaoDepartamentos.
    /// </summary>
    [XafDisplayName("Reunião"), ModelDefault("EditMask", "dd/MM/yyyy HH:mm"), ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
    public DateTime ReuniaoDepartamentos
    {
        get => reuniaoDepartamentos;
        set => SetPropertyValue(nameof(ReuniaoDepartamentos), ref reuniaoDepartamentos, value);
    }

    [XafDisplayName("Local Reunião"), Size(100)]
    public string LocalReuniaoDepartamentos
    {
        get => localReuniaoDepartamentos;
        set => SetPropertyValue(nameof(LocalReuniaoDepartamentos), ref localReuniaoDepartamentos, value);
    }

    /// <summary>
    /// Stored through Helpers.ColorValueConverter. The six colour fields are required, and a part
    /// seeded by Assembleia gets defaults for all of them.
    /// </summary>
    [Required, ToolTip("Cor do fundo nos relatórios."), ValueConverter(typeof(Helpers.ColorValueConverter))]
    public System.Drawing.Color CorFundo
    {
        get => corFundo;
        set => SetPropertyValue(nameof(CorFundo), ref corFundo, value);
    }

    [Required, ToolTip("Cor de contraste nos relatórios."), ValueConverter(typeof(Helpers.ColorValueConverter))]
    public System.Drawing.Color CorContraste
    {
        get => corContraste;
        set => SetPropertyValue(nameof(CorContraste), ref corContraste, value);
    }

    /// <summary>
    /// Background colour for pre-assembly report sections.
    /// </summary>
    [Required, XafDisplayName("Cor Fundo (Pré)"), ToolTip("Cor do fundo nos relatórios."), ValueConverter(typeof(Helpers.ColorValueConverter))]
    public System.Drawing.Color CorFundoPre
    {
        get => corFundoPre;
        set => SetPropertyValue(nameof(CorFundoPre), ref corFundoPre, value);
    }

    [Required, XafDisplayName("Cor Contraste (Pré)"), ToolTip("Cor de contraste nos relatórios."), ValueConverter(typeof(Helpers.ColorValueConverter))]
    public System.Drawing.Color CorContrastePre
    {
        get => corContrastePre;
        set => SetPropertyValue(nameof(CorContrastePre), ref corContrastePre, value);
    }

    /// <summary>
    /// Background colour for department report sections.
    /// </summary>
    [Required, XafDisplayName("Cor Fundo (Dep)"), ToolTip("Cor do fundo nos relatórios."), ValueConverter(typeof(Helpers.ColorValueConverter))]
    public System.Drawing.Color CorFundoDepartamento
    {
        get => corFundoDepartamento;
        set => SetPropertyValue(nameof(CorFundoDepartamento), ref corFundoDepartamento, value);
    }

    [Required, XafDisplayName("Cor Contraste (Dep)"), ToolTip("Cor de contraste nos relatórios."), ValueConverter(typeof(Helpers.ColorValueConverter))]
    public System.Drawing.Color CorContrasteDepartamento
    {
        get => corContrasteDepartamento;
        set => SetPropertyValue(nameof(CorContrasteDepartamento), ref corContrasteDepartamento, value);
    }

    /// <summary>
    /// Persisted flag. Nothing in this class sets or reads it.
    /// </summary>
    public bool AvisoEnviado
    {
        get => avisoEnviado;
        set => SetPropertyValue(nameof(AvisoEnviado), ref avisoEnviado, value);
    }

    /// <summary>
    /// Persisted flag. Nothing in this class sets or reads it.
    /// </summary>
    public bool LembreteEnviado
    {
        get => lembreteEnviado;
        set => SetPropertyValue(nameof(LembreteEnviado), ref lembreteEnviado, value);
    }

    /// <summary>
    /// Filled by OnSaving with one entry per assembly program while empty.
    /// </summary>
    [XafDisplayName("Designações do Programa da Assembleia"), Association("Parte-ProgramaDesignacoes"), DevExpress.Xpo.Aggregated]
    public XPCollection<ParteProgramaDesignacao> Designacoes => GetCollection<ParteProgramaDesignacao>();

    /// <summary>
    /// Pre-assembly designations. OnSaving does not fill this collection.
    /// </summary>
    [XafDisplayName("Designações do Programa da Pré-assembleia"), Association("Parte-PreDesignacoes"), DevExpress.Xpo.Aggregated]
    public XPCollection<PartePreDesignacao> PreDesignacoes => GetCollection<PartePreDesignacao>();

    /// <summary>
    /// Filled by OnSaving from assembly-flagged departments that list this part's Parte.
    /// </summary>
    [Association("Parte-Departamentos"), DevExpress.Xpo.Aggregated]
    public XPCollection<ParteDepartamento> Departamentos => GetCollection<ParteDepartamento>();
}

/// <summary>
/// One agenda item of an assembly, scoped to the active circuit through its Assembleia.
/// </summary>
[ImageName("Action_Chart_Options")]
[XafDisplayName("Programa da Assembleia")]
[DefaultProperty("Tema")]
[Persistent("AssembleiaProgramas")]
[CircuitoScope("Assembleia.Circuito.Ativo")]
public class AssembleiaPrograma(Session session) : BaseObject(session), CircuitManager.Module.Models.IEditorInLoco, CircuitManager.Module.Models.INoSort, IMeetingTimerPrograma
{
    private bool serie;
    private MeetingTimerStyle estilo;
    private bool exibirDetalhes;
    private bool exibirHora;
    private bool destacar;
    private Assembleia assembleia;
    private bool exibir;
    private Participacao participacao;
    private string tema;
    private int duracao;
    private TimeSpan inicio;
    private int numero;

    /// <summary>
    /// New items are shown with their start time, begin at zero and have zero duration. Destacar,
    /// Serie and ExibirDetalhes stay false.
    /// </summary>
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        Exibir = true;
        Inicio = TimeSpan.Zero;
        Duracao = 0;
        ExibirHora = true;
    }

    /// <summary>
    /// Pairs with Assembleia.Programas. The same equality short-circuit as
    /// AssembleiaParte.Assembleia applies.
    /// </summary>
    [Association("Assembleia-Programas"), DataSourceCriteria("Circuito.Ativo = True")]
    public Assembleia Assembleia
    {
        get => assembleia;
        set
        {
            if (assembleia == value)
                return;
            SetPropertyValue(nameof(Assembleia), ref assembleia, value);
        }
    }

    /// <summary>
    /// Free number. Nothing here enforces uniqueness or order.
    /// </summary>
    [XafDisplayName("Número")]
    public int Numero
    {
        get => numero;
        set => SetPropertyValue(nameof(Numero), ref numero, value);
    }

    /// <summary>
    /// Defaults to zero, as a time span.
    /// </summary>
    [XafDisplayName("Início")]
    public TimeSpan Inicio
    {
        get => inicio;
        set => SetPropertyValue(nameof(Inicio), ref inicio, value);
    }

    /// <summary>
    /// Integer with a default of 0. Nothing here converts it or checks it against Inicio.
    /// </summary>
    [XafDisplayName("Duração")]
    public int Duracao
    {
        get => duracao;
        set => SetPropertyValue(nameof(Duracao), ref duracao, value);
    }

    [RuleRequiredField, Size(100)]
    public string Tema
    {
        get => tema;
        set => SetPropertyValue(nameof(Tema), ref tema, value);
    }

    /// <summary>
    /// Marks whether the item has participation, such as a demonstration, interview or monologue.
    /// </summary>
    [XafDisplayName("Participação"), ToolTip("Informe se essa parte tem participação, como uma demonstração, entrevista ou monólogo...")]
    public Participacao Participacao
    {
        get => participacao;
        set => SetPropertyValue(nameof(Participacao), ref participacao, value);
    }

    /// <summary>
    /// Flags the item as part of a series of talks.
    /// </summary>
    [XafDisplayName("Série"), ToolTip("Marque essa opção se essa parte faz parte de uma série de discursos.")]
    public bool Serie
    {
        get => serie;
        set => SetPropertyValue(nameof(Serie), ref serie, value);
    }

    /// <summary>
    /// Defaults to true, so new items appear in the program unless cleared.
    /// </summary>
    [ToolTip("Marque essa parte se ela deve ser mostrada no programa")]
    public bool Exibir
    {
        get => exibir;
        set => SetPropertyValue(nameof(Exibir), ref exibir, value);
    }

    /// <summary>
    /// Defaults to false. Per its tooltip, it can mark the start of a session.
    /// </summary>
    [ToolTip("Marque essa opção se desajar destacar a parte. Por exemplo, para indicar o início de uma sessão.")]
    public bool Destacar
    {
        get => destacar;
        set => SetPropertyValue(nameof(Destacar), ref destacar, value);
    }

    /// <summary>
    /// Defaults to false.
    /// </summary>
    [XafDisplayName("Exibir detalhes"), ToolTip("Desmarque essa opção se desajar ocultar os detalhes da designação.")]
    public bool ExibirDetalhes
    {
        get => exibirDetalhes;
        set => SetPropertyValue(nameof(ExibirDetalhes), ref exibirDetalhes, value);
    }

    /// <summary>
    /// Defaults to true.
    /// </summary>
    [XafDisplayName("Exibir Hora"), ToolTip("Desmarque essa opção se desajar ocultar o horário de início.")]
    public bool ExibirHora
    {
        get => exibirHora;
        set => SetPropertyValue(nameof(ExibirHora), ref exibirHora, value);
    }

    /// <summary>
    /// Display style typed as MeetingTimerStyle. It is left at its default in AfterConstruction.
    /// </summary>
    public MeetingTimerStyle Estilo
    {
        get => estilo;
        set => SetPropertyValue(nameof(Estilo), ref estilo, value);
    }
}

/// <summary>
/// Non-persistent domain component holding two date, place and representative sets plus a
/// signature. Nothing here stores it in the database.
/// </summary>
[DomainComponent]
[XafDisplayName("Assembleia")]
public class AvisoAssembleia : System.ComponentModel.INotifyPropertyChanged
{
    private DateTime _data1;
    private string _local1;
    private bool _representante1;
    private DateTime _data2;
    private string _local2;
    private bool _representante2;
    private string _assinatura;

    /// <summary>
    /// Each instance gets a fresh Guid as its key, so two instances with equal fields still differ
    /// by Oid.
    /// </summary>
    public AvisoAssembleia()
    {
        Oid = Guid.NewGuid();
    }

    /// <summary>
    /// Marked as the key for the framework and hidden from the UI.
    /// </summary>
    [DevExpress.ExpressApp.Data.KeyAttribute]
    [System.ComponentModel.Browsable(false)]
    public Guid Oid { get; set; }

    public DateTime Data1
    {
        get => _data1;
        set
        {
            // Raises the event only when the value differs, so setting the same date again causes
            // no notification.
            if (_data1 != value)
            {
                _data1 = value;
                OnPropertyChanged(nameof(Data1));
            }
        }
    }

    public string Local1
    {
        get => _local1;
        set
        {
            // Uses a string comparison, so null and an empty string count as different values.
            if (_local1 != value)
            {
                _local1 = value;
                OnPropertyChanged(nameof(Local1));
            }
        }
    }

    public bool Representante1
    {
        get => _representante1;
        set
        {
            // Raises the event only on an actual change.
            if (_representante1 != value)
            {
                _representante1 = value;
                OnPropertyChanged(nameof(Representante1));
            }
        }
    }

    public DateTime Data2
    {
        get => _data2;
        set
        {
            if (_data2 != value)
            {
                _data2 = value;
                OnPropertyChanged(nameof(Data2));
            }
        }
    }

    public string Local2
    {
        get => _local2;
        set
        {
            if (_local2 != value)
            {
                _local2 = value;
                OnPropertyChanged(nameof(Local2));
            }
        }
    }

    public bool Representante2
    {
        get => _representante2;
        set
        {
            // Raises the event only on an actual change.
            if (_representante2 != value)
            {
                _representante2 = value;
                OnPropertyChanged(nameof(Representante2));
            }
        }
    }

    /// <summary>
    /// Uses the same change-check-then-notify pattern as the other properties.
    /// </summary>
    [XafDisplayName("Assinatura")]
    public string Assinatura
    {
        get => _assinatura;
        set
        {
            if (_assinatura != value)
            {
                _assinatura = value;
                OnPropertyChanged(nameof(Assinatura));
            }
        }
    }

    /// <summary>
    /// Auto-property with no change notification, unlike the other fields.
    /// </summary>
    public string Path { get; set; }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Uses a null-conditional invoke, so nothing happens when there are no subscribers. Virtual,
    /// so subclasses can hook notifications.
    /// </summary>
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
