/*
 * Holds the program-wide settings record: report layouts, email templates, letters, document
 * folders, scheduler colours, day hours, child programme lists and the portable panel password.
 * Each reference lookup is narrowed by a DataSourceCriteria on the template's DataTypeName, so
 * only templates built for the matching business class can be chosen. Class-level rules keep a
 * single record: saving is checked against existing Configuracao objects, and deletion is always
 * rejected. The panel password properties work as a group: SegurancaPainel is an unstored inverse
 * of PainelSemSenha, and SenhaPainelDiferenteDoLogin checks SenhaPainel against the current login
 * through MesmaSenhaDoLogin when the record is saved.
 */
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.Security;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using FileSystemData.BusinessObjects;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects
{
    /// <summary>
    /// The save rule uses the criteria "True" with InvertResult, so it is broken when a matching
    /// Configuracao is already stored, and its message reports that the record exists. The delete
    /// rule's criteria "False" can never be met, so every delete of this object fails validation.
    /// CircuitoGlobal and IHideToolBar are project types whose effects are defined elsewhere.
    /// </summary>
    [DefaultClassOptions]
    [ImageName("Action_Chart_Options")]
    [NavigationItem(@"Tabelas")]
    [XafDisplayName(@"Configuração")]
    [DefaultProperty("Descricao")]
    [Persistent(@"Configuracao")]
	[RuleObjectExists("ConfiguracaoSingletonExists", DefaultContexts.Save, "True", InvertResult = true, CustomMessageTemplate = "O cadastro de Configuração já existe.")]
	[RuleCriteria("ConfiguracaoCannotDeleteSingleton", DefaultContexts.Delete, "False", CustomMessageTemplate = "Você não pode excluir o cadastro de Configuração.")]
    [CircuitoGlobal]
    public class Configuracao : BaseObject, IHideToolBar
    {
        /// <summary>
        /// Every instance belongs to the XPO session passed in, and BaseObject needs that session
        /// to load, track and save the record.
        /// </summary>
        public Configuracao(DevExpress.Xpo.Session session) : base(session) { }

		/// <summary>
		/// Backing fields for the persisted properties below. Each is written only through
		/// SetPropertyValue, so XPO records the change and raises property-changed notifications.
		/// Fields that have no initializer start as null, false, 0 or DateTime.MinValue on a new
		/// record.
		/// </summary>
		private ModeloEmail reuniaoAnualProximoOrador;
		private ModeloEmail escolaMinisterioReinoProximoOrador;
		private string pastaEMR;
		private ModeloEmail emailEscolaMinisterioReino;
		private ReportDataV2 designacaoEscolaMinisterioReino;
		private ReportDataV2 programaEscolaMinisterioReino;
		private ModeloEmail assembleiaProximoOrador;
		private ModeloEmail proximoOrador;
		private ModeloEmail emailDesignacaoAssistente;
		private ReportDataV2 tabelaPresidencia;
		private ReportDataV2 relatorioResponsabilidades;
		private ReportDataV2 designacaoAssistente;
		private ReportDataV2 relatorioAvisoAssembleia;
		private ReportDataV2 relatorioAvisoVisita;
		private ModeloEmail emailPautaVisita;
		private ReportDataV2 relatorioFinalVisita;
		private ModeloEmail designacaoEntreVisitas;
		private string pastaCongresso;
		private ReportDataV2 relatorioSubstituicao;
		private ModeloEmail emailSubstituicao;
		private ModeloEmail emailCongressoDesignacao;
		private ReportDataV2 programaCongresso;
		private int enviarLembreteAssembleia;
		private int enviarAvisoAssembleia;
		private int enviarFormularios;
		private int enviarAviso;
		private int informarBetel;
		private ModeloEmail emailFormularioVisita;
		private ReportDataV2 relatorioSubstituto;
		private Carta avisoAssembleiaCarta;
		private ModeloEmail avisoAssembleiaEmail;
		private string pastaPreDiscursos;
		private ModeloEmail emailEscolaDesignacao;
		private ReportDataV2 relatorioDespesas;
		private ReportDataV2 relatorioEscolaDesignacao;
		private ModeloEmail emailLembreteAssembleia;
		private ModeloEmail emailPosVisita;
		private ModeloEmail emailPreDesignacao;
		private ModeloEmail emailVisitaAcompanhado;
		private ModeloEmail emailVisita;
		private ModeloEmail emailDesignacao;
		private string pastaDiscursos;
		private DateTime lastBackup;
		private SchedulerLabel legendaAssembleia;
		private SchedulerStatus statusAssembleia;
		private SchedulerLabel legendaVisita;
		private SchedulerStatus statusVisita;
		private ReportDataV2 pautaAnciaos;
		private bool gerenciarSurdos;
		private ReportDataV2 designcaoRemocao;
		private Carta cartaAvisoCongregacao;
		private ReportDataV2 designacaoPreAssembleia;
		private ReportDataV2 informcaoAdicionalSurdo;
		private ReportDataV2 designacaoAssembleia;
		private ReportDataV2 preProgramaAssembleia;
		private ReportDataV2 programaAssembleia;
		private ReportDataV2 designacaoDepartamento;
		private ReportDataV2 programacaoAtividades;
        private ReportDataV2 programacaoAnciaos;
        private TipoVisita tipoVisita;
        private ReportDataV2 programacao;
		private FileSystemStoreObject avisoAssembleia;
		private FileSystemStoreObject relatorioVisita;
		private FileSystemStoreObject avisoVisita;
		private ModeloEmail emailEscola;
		private Carta cartaEscola;
		private bool atividadesPeloRelatorio;
		private string orientacaoPauta;
		private string orientacaoRecomendacoes;
		private string orientacaoUltimaVisita;
		private bool lembretesCriados;
		private bool painelSemSenha;
		private string senhaPainel;

		/// <summary>
		/// Mensagem exibida quando a senha do painel portátil é igual à senha de login.
		/// </summary>
		public const string AvisoSenhaPainelLogin =
			"A senha do painel não pode ser a mesma do login: o arquivo do painel pode ser copiado e testado à vontade. Escolha outra senha.";
        /// <summary>
        /// Browsable(false) hides the value from generated views, but it is still persisted with
        /// the record. A new record holds DateTime.MinValue until code sets it.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
		public DateTime LastBackup
        {
			get { return lastBackup;}
			set { SetPropertyValue(nameof(LastBackup), ref lastBackup, value); }
        }

		/// <summary>
		/// RuleRequiredField makes saving fail while no template is chosen. The DataSourceCriteria
		/// lists only ReportDataV2 rows whose DataTypeName equals the full Visita class name, so a
		/// report designed for another class never appears in the lookup.
		/// </summary>
		[XafDisplayName(@"Programação (Quadro)")]
		[RuleRequiredField()]
        [DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
        public ReportDataV2 Programacao
        {
			get { return programacao; }
            set { SetPropertyValue(nameof(Programacao), ref programacao, value);}
        }

		/// <summary>
		/// Limited to Visita reports like Programacao, and also required, so a new configuration
		/// cannot be saved until this report is chosen.
		/// </summary>
		[XafDisplayName(@"Aviso da Visita (S-302-T)")]
		[ToolTip(@"Anexe o arquivo")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 RelatorioAvisoVisita
		{
			get { return relatorioAvisoVisita; }
			set { SetPropertyValue(nameof(RelatorioAvisoVisita), ref relatorioAvisoVisita, value); }
		}

		/// <summary>
		/// Required Visita report. Like the other required references, it must be filled before any
		/// other edit to this record can be saved.
		/// </summary>
		[XafDisplayName(@"Relatório (S-303)")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 RelatorioFinalVisita
		{
			get { return relatorioFinalVisita; }
			set { SetPropertyValue(nameof(RelatorioFinalVisita), ref relatorioFinalVisita, value); }
		}

		/// <summary>
		/// Required Visita report, stored in the designcaoRemocao field.
		/// </summary>
		[XafDisplayName(@"Designação e Remoção")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 DesigncaoRemocao
		{
			get { return designcaoRemocao; }
			set { SetPropertyValue(nameof(DesigncaoRemocao), ref designcaoRemocao, value); }
        }

		/// <summary>
		/// Required Visita report, filtered the same way as the other visit layouts.
		/// </summary>
		[XafDisplayName(@"Relatório do Substituto")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 RelatorioSubstituto
		{
			get { return relatorioSubstituto; }
			set { SetPropertyValue(nameof(RelatorioSubstituto), ref relatorioSubstituto, value); }
        }

		/// <summary>
		/// Required Visita report. It is paired with AtividadesPeloRelatorio, whose tooltip names
		/// this programme.
		/// </summary>
		[XafDisplayName(@"Programação (Anciãos)")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]  
		[RuleRequiredField()]
		public ReportDataV2 ProgramacaoAnciaos
		{
			get { return programacaoAnciaos; }
			set { SetPropertyValue(nameof(ProgramacaoAnciaos), ref programacaoAnciaos, value); }
        }
		
		/// <summary>
		/// Required Visita report for the elders' meeting agenda. The agenda text itself is in
		/// OrientacaoPauta.
		/// </summary>
		[XafDisplayName(@"Pauta Reunião de Anciãos")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 PautaAnciaos
		{
			get { return pautaAnciaos; }
			set { SetPropertyValue(nameof(PautaAnciaos), ref pautaAnciaos, value); }
        }
		
		/// <summary>
		/// Required Visita report. Like ProgramacaoAnciaos, it is named in the
		/// AtividadesPeloRelatorio tooltip.
		/// </summary>
		[XafDisplayName(@"Programação (Atividades)")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 ProgramacaoAtividades
		{
			get { return programacaoAtividades; }
			set { SetPropertyValue(nameof(ProgramacaoAtividades), ref programacaoAtividades, value); }
		}

		/// <summary>
		/// A new record starts false, so the unchecked mode described in the tooltip is the
		/// starting behaviour until a user ticks the box.
		/// </summary>
		[XafDisplayName(@"Usar os relatórios em PDF")]
		[ToolTip(@"Marque para continuar gerando a Programação (Atividades) e a Programação (Anciãos) pelos relatórios em PDF. Desmarcado, o sistema gera o formulário de informações da visita (HTML) para os anciãos preencherem e devolverem.")]
		public bool AtividadesPeloRelatorio
		{
			get { return atividadesPeloRelatorio; }
			set { SetPropertyValue(nameof(AtividadesPeloRelatorio), ref atividadesPeloRelatorio, value); }
		}

		/// <summary>
		/// SizeAttribute.Unlimited maps the column to an unbounded text type instead of XPO's
		/// default 100-character string, so long agenda text is not cut to the default length.
		/// </summary>
		[XafDisplayName(@"Pauta para reunião de anciãos")]
		[Size(SizeAttribute.Unlimited)]
		public string OrientacaoPauta
		{
			get { return orientacaoPauta; }
			set { SetPropertyValue(nameof(OrientacaoPauta), ref orientacaoPauta, value); }
		}

		/// <summary>
		/// Unlimited text like OrientacaoPauta. The line-by-line splitting described in the tooltip
		/// is done by whatever reads this value, not here.
		/// </summary>
		[XafDisplayName(@"Recomendações de anciãos e servos")]
		[Size(SizeAttribute.Unlimited)]
		[ToolTip(@"Cada linha vira um parágrafo das orientações.")]
		public string OrientacaoRecomendacoes
		{
			get { return orientacaoRecomendacoes; }
			set { SetPropertyValue(nameof(OrientacaoRecomendacoes), ref orientacaoRecomendacoes, value); }
		}

		/// <summary>
		/// Unlimited text field. It has no validation rule, so it may stay null or empty.
		/// </summary>
		[XafDisplayName(@"O que foi sugerido na última visita")]
		[Size(SizeAttribute.Unlimited)]
		public string OrientacaoUltimaVisita
		{
			get { return orientacaoUltimaVisita; }
			set { SetPropertyValue(nameof(OrientacaoUltimaVisita), ref orientacaoUltimaVisita, value); }
		}

		/// <summary>
		/// Aggregated makes the reminders parts of this record: they are created and edited inside
		/// its detail view and deleted along with it. The association name must match the one on
		/// ConfiguracaoLembrete's back-reference.
		/// </summary>
		[XafDisplayName(@"Lembretes ao coordenador")]
		[Association("Configuracao-Lembretes"), Aggregated]
		public XPCollection<ConfiguracaoLembrete> Lembretes { get { return GetCollection<ConfiguracaoLembrete>(nameof(Lembretes)); } }

		/// <summary>
		/// Hidden flag stored with the record. It starts false on a new record and is changed only
		/// by code, since no view shows it.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool LembretesCriados
		{
			get { return lembretesCriados; }
			set { SetPropertyValue(nameof(LembretesCriados), ref lembretesCriados, value); }
		}

		/// <summary>
		/// Aggregated child list, owned by this record like Lembretes. The association name must
		/// match the one declared on ProgramacaoCampo.
		/// </summary>
		[XafDisplayName(@"Serviço de campo")]
		[Association("Configuracao-ProgramacaoCampos"), Aggregated]
		public XPCollection<ProgramacaoCampo> ProgramacaoCampos { get { return GetCollection<ProgramacaoCampo>(nameof(ProgramacaoCampos)); } }

		/// <summary>
		/// Aggregated child list of ProgramacaoEstudo items, owned by and deleted with this record.
		/// </summary>
		[XafDisplayName(@"Estudos")]
		[Association("Configuracao-ProgramacaoEstudos"), Aggregated]
		public XPCollection<ProgramacaoEstudo> ProgramacaoEstudos { get { return GetCollection<ProgramacaoEstudo>(nameof(ProgramacaoEstudos)); } }

		/// <summary>
		/// Aggregated child list of ProgramacaoRefeicao items, owned by this record.
		/// </summary>
		[XafDisplayName(@"Refeições")]
		[Association("Configuracao-ProgramacaoRefeicoes"), Aggregated]
		public XPCollection<ProgramacaoRefeicao> ProgramacaoRefeicoes { get { return GetCollection<ProgramacaoRefeicao>(nameof(ProgramacaoRefeicoes)); } }

		/// <summary>
		/// Aggregated child list of ProgramacaoPastoreio items, owned by this record.
		/// </summary>
		[XafDisplayName(@"Pastoreios")]
		[Association("Configuracao-ProgramacaoPastoreios"), Aggregated]
		public XPCollection<ProgramacaoPastoreio> ProgramacaoPastoreios { get { return GetCollection<ProgramacaoPastoreio>(nameof(ProgramacaoPastoreios)); } }

		/// <summary>
		/// The stored form of the panel security switch. It is kept negated so that the default
		/// false means protection is on: a new record has PainelSemSenha = false, so
		/// SegurancaPainel reads true.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public bool PainelSemSenha
		{
			get { return painelSemSenha; }
			set { SetPropertyValue(nameof(PainelSemSenha), ref painelSemSenha, value); }
		}

		/// <summary>
		/// NonPersistent means no column exists for this property. Its value always comes from
		/// PainelSemSenha. ImmediatePostData makes the editor write each toggle at once, so the
		/// views react without waiting for the record to be saved.
		/// </summary>
		[NonPersistent]
		[ImmediatePostData]
		[XafDisplayName(@"Segurança com senha")]
		[ToolTip(@"Ligada, o painel portátil sai criptografado e só abre com a senha. Desligada, o painel sai aberto, sem senha.")]
		public bool SegurancaPainel
		{
			// Negated read. PainelSemSenha = true gives false here, meaning the panel is produced
			// without a password.
			get { return !PainelSemSenha; }
			set
			{
				// The old value must be read before PainelSemSenha changes, because this getter is
				// based on it. Read afterwards, old would already equal value.
				bool old = SegurancaPainel;
				PainelSemSenha = !value;
				// SetPropertyValue on PainelSemSenha notifies only that property. This explicit
				// OnChanged makes bindings to SegurancaPainel refresh as well.
				OnChanged(nameof(SegurancaPainel), old, value);
			}
		}

		/// <summary>
		/// IsPassword makes the generated editors mask the text. Size(200) sets the column length
		/// to 200 characters instead of the default 100.
		/// </summary>
		[XafDisplayName(@"Senha do painel")]
		[ModelDefault("IsPassword", "True")]
		[Size(200)]
		[ToolTip(@"Pedida na primeira vez que o painel portátil é gerado e usada sempre para gerar e importar.")]
		public string SenhaPainel
		{
			get { return senhaPainel; }
			set { SetPropertyValue(nameof(SenhaPainel), ref senhaPainel, value); }
		}

		/// <summary>
		/// Verdadeiro quando a senha do painel portátil é diferente da senha de login. Validada como
		/// regra ao salvar a configuração.
		/// </summary>
		[Browsable(false)]
		[RuleFromBoolProperty("SenhaPainelDiferenteDoLogin", DefaultContexts.Save, AvisoSenhaPainelLogin, UsedProperties = nameof(SenhaPainel))]
		public bool SenhaPainelDiferenteDoLogin
		{
			// RuleFromBoolProperty fails the save when this returns false, shows
			// AvisoSenhaPainelLogin, and attaches the error to SenhaPainel through UsedProperties.
			// Example: an empty SenhaPainel makes MesmaSenhaDoLogin return false, so this is true
			// and the save passes.
			get { return !MesmaSenhaDoLogin(SenhaPainel); }
		}

		/// <summary>
		/// Verdadeiro quando o texto informado é a senha de login do usuário atual.
		/// </summary>
		public static bool MesmaSenhaDoLogin(string senha)
		{
			// Returns false without comparing when the text is null or empty, or when the current
			// user is not an IAuthenticationStandardUser (including when nobody is logged on).
			// Only a standard-authentication user can match.
			if (!string.IsNullOrEmpty(senha) && SecuritySystem.CurrentUser is IAuthenticationStandardUser user)
			{
				// ComparePassword checks the text against the password stored for the logged-on
				// user, so the result depends on who is signed in when the record is validated.
				return user.ComparePassword(senha);
			}
			return false;
		}

		/// <summary>
		/// Required Visita report, filtered like the other visit layouts.
		/// </summary>
		[XafDisplayName(@"Relatório de Despesas")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public ReportDataV2 RelatorioDespesas
		{
			get { return relatorioDespesas; }
			set { SetPropertyValue(nameof(RelatorioDespesas), ref relatorioDespesas, value); }
        }

		/// <summary>
		/// Required letter template. The lookup offers only Carta rows whose DataTypeName is the
		/// Visita class.
		/// </summary>
		[XafDisplayName(@"Carta para os anciãos")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[RuleRequiredField()]
		public Carta CartaAvisoCongregacao
		{
			get { return cartaAvisoCongregacao; }
			set { SetPropertyValue(nameof(CartaAvisoCongregacao), ref cartaAvisoCongregacao, value); }
        }

		/// <summary>
		/// Required default visit type. The lookup is filtered on the target's own Visita flag, not
		/// on DataTypeName, so only TipoVisita rows with Visita = True are offered.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Tipo de Visita Padrão")]
		[DataSourceCriteria(@"Visita = True")]
		public TipoVisita TipoVisita
		{
			get { return tipoVisita; }
			set { SetPropertyValue(nameof(TipoVisita), ref tipoVisita, value); }
		}

		/// <summary>
		/// Required Visita email template, filtered like the Visita reports.
		/// </summary>
		[RuleRequiredField()]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		public ModeloEmail EmailVisita
		{
			get { return emailVisita; }
			set { SetPropertyValue(nameof(EmailVisita), ref emailVisita, value); }
		}

		/// <summary>
		/// Required Visita email template. The Size(100) here sits on an object reference rather
		/// than a string property.
		/// </summary>
		[RuleRequiredField()]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		[Size(100)]
		public ModeloEmail DesignacaoEntreVisitas
		{
			get { return designacaoEntreVisitas; }
			set { SetPropertyValue(nameof(DesignacaoEntreVisitas), ref designacaoEntreVisitas, value); }
		}

		/// <summary>
		/// Required Visita email template, shown with the caption "Email Formulários".
		/// </summary>
		[XafDisplayName(@"Email Formulários")]
		[RuleRequiredField()]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		public ModeloEmail EmailFormularioVisita
		{
			get { return emailFormularioVisita; }
			set { SetPropertyValue(nameof(EmailFormularioVisita), ref emailFormularioVisita, value); }
		}

		/// <summary>
		/// Required Visita email template. It has no display name attribute, so its caption is
		/// built from the property name.
		/// </summary>
		[RuleRequiredField()]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		public ModeloEmail EmailVisitaAcompanhado
		{
			get { return emailVisitaAcompanhado; }
			set { SetPropertyValue(nameof(EmailVisitaAcompanhado), ref emailVisitaAcompanhado, value); }
		}

		/// <summary>
		/// Required Visita email template, captioned from its property name.
		/// </summary>
		[RuleRequiredField()]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		public ModeloEmail EmailPosVisita
		{
			get { return emailPosVisita; }
			set { SetPropertyValue(nameof(EmailPosVisita), ref emailPosVisita, value); }
		}

		/// <summary>
		/// Required report. Unlike the visit notice above, the lookup is limited to templates built
		/// for Eventos.AssembleiaParte.
		/// </summary>
		[XafDisplayName(@"Aviso da Assembleia (S-317)")]
		[ToolTip(@"Anexe o arquivo")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.AssembleiaParte'")]
		[RuleRequiredField()]
		public ReportDataV2 RelatorioAvisoAssembleia
		{
			get { return relatorioAvisoAssembleia; }
			set { SetPropertyValue(nameof(RelatorioAvisoAssembleia), ref relatorioAvisoAssembleia, value); }
		}
		
		/// <summary>
		/// Required folder path stored as text. Size(100) limits the column to 100 characters, so a
		/// longer path does not fit the stored value.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Pasta de Arquivos")]
		[ToolTip(@"Arquivos do congresso para a designação de substituto das partes. Insira os esboços em pdf (CO-tk25.pdf), o CO-90.pdf e as intruduções da presidência (CO-10.docx). O sistema vai separar cada parte conforme as designações")]
		[Size(100)]
		public string PastaCongresso
		{
			get { return pastaCongresso; }
			set { SetPropertyValue(nameof(PastaCongresso), ref pastaCongresso, value); }
        }
		
        /// <summary>
        /// Required folder path of up to 100 characters. The tooltip describes how files in it are
        /// matched to talks.
        /// </summary>
        [RuleRequiredField()]
        [XafDisplayName(@"Pasta de Discursos")]
        [ToolTip(@"Os esboços serão associados a desigação com base no número do discurso. Os esboços precisam ter um padrão 000 no final do nome do documento. Ex.: CA-..._001, CA-..._002")]
        [Size(100)]
        public string PastaDiscursos
        {
            get { return pastaDiscursos; }
            set { SetPropertyValue(nameof(PastaDiscursos), ref pastaDiscursos, value); }
        }
        
		/// <summary>
		/// Required folder path with the same 100-character limit and the same file naming pattern
		/// as PastaDiscursos.
		/// </summary>
		[RuleRequiredField()]
        [XafDisplayName(@"Pasta de Pré-Discursos")]
        [ToolTip(@"Os esboços serão associados a desigação com base no número do discurso. Os esboços precisam ter um padrão 000 no final do nome do documento. Ex.: CA-..._001, CA-..._002")]
        [Size(100)]
        public string PastaPreDiscursos
        {
            get { return pastaPreDiscursos; }
            set { SetPropertyValue(nameof(PastaPreDiscursos), ref pastaPreDiscursos, value); }
        }

        /// <summary>
        /// Required folder path of up to 100 characters.
        /// </summary>
        [RuleRequiredField()]
        [XafDisplayName(@"Pasta Esboços")]
        [ToolTip(@"Os esboços serão associados a desigação com base no número do discurso. Os esboços precisam ter um padrão 000 no final do nome do documento. Ex.: ..._001, .._002")]
        [Size(100)]
        public string PastaEMR
        {
            get { return pastaEMR; }
            set { SetPropertyValue(nameof(PastaEMR), ref pastaEMR, value); }
        }

        /// <summary>
        /// Required email template, limited to AssembleiaParte templates.
        /// </summary>
        [RuleRequiredField()]
        [XafDisplayName(@"Email do Aviso")]
		[ToolTip(@"Informe o modelo do email que será usado no envio do aviso de assembleia")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.AssembleiaParte'")]
		public ModeloEmail AvisoAssembleiaEmail
        {
			get { return avisoAssembleiaEmail; }
			set { SetPropertyValue(nameof(AvisoAssembleiaEmail), ref avisoAssembleiaEmail, value); } 
        }

		/// <summary>
		/// Required Carta template, filtered on AssembleiaParte like AvisoAssembleiaEmail, so the
		/// email and the letter come from the same data type.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Carta do Aviso")]
		[ToolTip(@"Informe a carta que será usado no envio do aviso de assembleia")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.AssembleiaParte'")]
		public Carta AvisoAssembleiaCarta
        {
			get { return avisoAssembleiaCarta; }
			set { SetPropertyValue(nameof(AvisoAssembleiaCarta), ref avisoAssembleiaCarta, value); } 
        }

		/// <summary>
		/// Shares the caption "Email da Designação" with EmailCongressoDesignacao and EmailEscola.
		/// Only the DataSourceCriteria tells them apart; this one accepts ParteProgramaDesignacao
		/// templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email da Designação")]
		[ToolTip(@"Informe o modelo do email que será usado no envio da designação da assembleia")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao'")]
		public ModeloEmail EmailDesignacao
		{
			get { return emailDesignacao; }
			set { SetPropertyValue(nameof(EmailDesignacao), ref emailDesignacao, value); }
		}

		/// <summary>
		/// Required email template, limited to Visita templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email da Pauta")]
		[ToolTip(@"Informe o modelo do email que será usado no envio da pauta da visita")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Visita'")]
		public ModeloEmail EmailPautaVisita
		{
			get { return emailPautaVisita; }
			set { SetPropertyValue(nameof(EmailPautaVisita), ref emailPautaVisita, value); }
		}

		/// <summary>
		/// Same caption as EmailDesignacao, but the lookup is limited to CongressoPrograma
		/// templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email da Designação")]
		[ToolTip(@"Informe o modelo do email que será usado no envio da designação do congresso")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPrograma'")]
		public ModeloEmail EmailCongressoDesignacao
		{
			get { return emailCongressoDesignacao; }
			set { SetPropertyValue(nameof(EmailCongressoDesignacao), ref emailCongressoDesignacao, value); }
		}

		/// <summary>
		/// Required CongressoPrograma email template, used alongside RelatorioSubstituicao under
		/// the same data type.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email Subs. Congresso")]
		[ToolTip(@"Informe o modelo do email que será usado no envio da designação de substituição do congresso")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPrograma'")]
		public ModeloEmail EmailSubstituicao
		{
			get { return emailSubstituicao; }
			set { SetPropertyValue(nameof(EmailSubstituicao), ref emailSubstituicao, value); }
		}

		/// <summary>
		/// Required CongressoPrograma email template. The three similarly named properties below
		/// are optional.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Dados do Próximo Orador")]
		[ToolTip(@"Informe o modelo do email que será usado no envio das informações do próximo orador na série")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPrograma'")]
		public ModeloEmail ProximoOrador
		{
			get { return proximoOrador; }
			set { SetPropertyValue(nameof(ProximoOrador), ref proximoOrador, value); }
		}

		/// <summary>
		/// Has no RuleRequiredField, unlike ProximoOrador, so it may stay null. Its lookup is
		/// limited to ParteProgramaDesignacao templates.
		/// </summary>
		[ToolTip(@"Informe o modelo do email que será usado no envio das informações do próximo orador na série")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao'")]
		[XafDisplayName(@"Próximo Orador Assembleia")]
		public ModeloEmail AssembleiaProximoOrador
		{
			get { return assembleiaProximoOrador; }
			set { SetPropertyValue(nameof(AssembleiaProximoOrador), ref assembleiaProximoOrador, value); }
		}

		/// <summary>
		/// Optional: no rule forces a value. The lookup is limited to
		/// EscolaMinisterioReinoProgramaDesignacao templates.
		/// </summary>
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReinoProgramaDesignacao'")]
		[ToolTip(@"Informe o modelo do email que será usado no envio das informações do próximo orador na série")]
		[XafDisplayName(@"Próximo Orador da Escola do Ministério do Reino")]
		public ModeloEmail EscolaMinisterioReinoProximoOrador
		{
			get { return escolaMinisterioReinoProximoOrador; }
			set { SetPropertyValue(nameof(EscolaMinisterioReinoProximoOrador), ref escolaMinisterioReinoProximoOrador, value); }
		}

		/// <summary>
		/// Optional email template, limited to ReuniaoAnualParteProgramaDesignacao templates.
		/// </summary>
		[XafDisplayName(@"Próximo Orador da Reunião Anual")]
		[ToolTip(@"Informe o modelo do email que será usado no envio das informações do próximo orador na série")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao'")]
		public ModeloEmail ReuniaoAnualProximoOrador
		{
			get { return reuniaoAnualProximoOrador; }
			set { SetPropertyValue(nameof(ReuniaoAnualProximoOrador), ref reuniaoAnualProximoOrador, value); }
		}

		/// <summary>
		/// Required email template, limited to CongressoPessoa templates, the same type used by the
		/// DesignacaoAssistente report.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email Assist. Congresso")]
		[ToolTip(@"Informe o modelo do email que será usado no envio da designação de assistentes do congresso")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPessoa'")]
		public ModeloEmail EmailDesignacaoAssistente
		{
			get { return emailDesignacaoAssistente; }
			set { SetPropertyValue(nameof(EmailDesignacaoAssistente), ref emailDesignacaoAssistente, value); }
		}

		/// <summary>
		/// Required email template, limited to PartePreDesignacao templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email da Pre Designação")]
		[ToolTip(@"Informe o modelo do email que será usado no envio da designação da pré-assembleia")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.PartePreDesignacao'")]
		public ModeloEmail EmailPreDesignacao
		{
			get { return emailPreDesignacao; }
			set { SetPropertyValue(nameof(EmailPreDesignacao), ref emailPreDesignacao, value); }
		}


		/// <summary>
		/// Required AssembleiaParte email template. It has no display name, so its caption comes
		/// from the property name.
		/// </summary>
		[RuleRequiredField()]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.AssembleiaParte'")]
		public ModeloEmail EmailLembreteAssembleia
		{
			get { return emailLembreteAssembleia; }
			set { SetPropertyValue(nameof(EmailLembreteAssembleia), ref emailLembreteAssembleia, value); }
		}
		
		/// <summary>
		/// Required report, limited to ParteDepartamento templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Designações dos Departamentos")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.ParteDepartamento'")]
		public ReportDataV2 DesignacaoDepartamento
		{
			get { return designacaoDepartamento; }
			set { SetPropertyValue(nameof(DesignacaoDepartamento), ref designacaoDepartamento, value); }
		}
		
		/// <summary>
		/// Required report sharing the ParteProgramaDesignacao data type with EmailDesignacao and
		/// DesignacaoAssembleia.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Programa da Assembleia")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao'")]
		public ReportDataV2 ProgramaAssembleia
		{
			get { return programaAssembleia; }
			set { SetPropertyValue(nameof(ProgramaAssembleia), ref programaAssembleia, value); }
        }
		
		/// <summary>
		/// Required report, limited to CongressoPrograma templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Relatório da Substituição")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPrograma'")]
		public ReportDataV2 RelatorioSubstituicao
		{
			get { return relatorioSubstituicao; }
			set { SetPropertyValue(nameof(RelatorioSubstituicao), ref relatorioSubstituicao, value); }
		}
		
		/// <summary>
		/// Required report, limited to CongressoPessoa templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Designação de Assistente")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPessoa'")]
		public ReportDataV2 DesignacaoAssistente
		{
			get { return designacaoAssistente; }
			set { SetPropertyValue(nameof(DesignacaoAssistente), ref designacaoAssistente, value); }
		}

		/// <summary>
		/// Optional report: no required rule. It is limited to templates built for the Congresso
		/// class itself, not its programme lines.
		/// </summary>
		[XafDisplayName(@"Respons. Congresso")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.Congresso'")]
		public ReportDataV2 RelatorioResponsabilidades
		{
			get { return relatorioResponsabilidades; }
			set { SetPropertyValue(nameof(RelatorioResponsabilidades), ref relatorioResponsabilidades, value); }
        }

		/// <summary>
		/// Optional report, filtered on the Congresso class like RelatorioResponsabilidades.
		/// </summary>
		[XafDisplayName(@"Tabela da presidência")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.Congresso'")]
		public ReportDataV2 TabelaPresidencia
		{
			get { return tabelaPresidencia; }
			set { SetPropertyValue(nameof(TabelaPresidencia), ref tabelaPresidencia, value); }
        }
		
		/// <summary>
		/// Required CongressoPrograma report.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Programa do Congresso")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.Congressos.CongressoPrograma'")]
		public ReportDataV2 ProgramaCongresso
		{
			get { return programaCongresso; }
			set { SetPropertyValue(nameof(ProgramaCongresso), ref programaCongresso, value); }
		}
		
		/// <summary>
		/// Whatever the property name suggests, the lookup is limited to
		/// ReuniaoAnualParteProgramaDesignacao reports, the same type used by
		/// DesignacaoPreAssembleia.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Programa da Reunião Anual com os Pioneiros")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao'")]
		public ReportDataV2 PreProgramaAssembleia
		{
			get { return preProgramaAssembleia; }
			set { SetPropertyValue(nameof(PreProgramaAssembleia), ref preProgramaAssembleia, value); }
		}

		/// <summary>
		/// Required report, limited to EscolaMinisterioReino templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Programa da Escola do Ministério do Reino")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReino'")]
		public ReportDataV2 ProgramaEscolaMinisterioReino
		{
			get { return programaEscolaMinisterioReino; }
			set { SetPropertyValue(nameof(ProgramaEscolaMinisterioReino), ref programaEscolaMinisterioReino, value); }
		}

		/// <summary>
		/// Required report, limited to ParteProgramaDesignacao templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Designação da Assembleia")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao'")]
		public ReportDataV2 DesignacaoAssembleia
		{
			get { return designacaoAssembleia; }
			set { SetPropertyValue(nameof(DesignacaoAssembleia), ref designacaoAssembleia, value); }
		}

		/// <summary>
		/// Required report with the caption "Designação RAP", limited to
		/// ReuniaoAnualParteProgramaDesignacao templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Designação RAP")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.RAP.ReuniaoAnualParteProgramaDesignacao'")]
		public ReportDataV2 DesignacaoPreAssembleia
		{
			get { return designacaoPreAssembleia; }
			set { SetPropertyValue(nameof(DesignacaoPreAssembleia), ref designacaoPreAssembleia, value); }
		}

		/// <summary>
		/// Required report, limited to EscolaMinisterioReinoProgramaDesignacao templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Designação da Escola Ministério Reino")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReinoProgramaDesignacao'")]
		public ReportDataV2 DesignacaoEscolaMinisterioReino
		{
			get { return designacaoEscolaMinisterioReino; }
			set { SetPropertyValue(nameof(DesignacaoEscolaMinisterioReino), ref designacaoEscolaMinisterioReino, value); }
		}

		/// <summary>
		/// Linked by association but not Aggregated, unlike the lists above. These objects are not
		/// treated as parts of this record, and XAF links and unlinks existing ones instead of
		/// editing them inline.
		/// </summary>
		[Association("Configuracao-Participacoes")]
        public XPCollection<ConfiguracaoParticipacao> Participacoes
        {
            get
            {
                return GetCollection<ConfiguracaoParticipacao>(nameof(Participacoes));
            }
        }
		
		/// <summary>
		/// Plain stored switch with no display name or rule. A new record starts false.
		/// </summary>
		public bool GerenciarSurdos
        {
			get { return gerenciarSurdos;}
			set { SetPropertyValue(nameof(GerenciarSurdos), ref gerenciarSurdos, value); }
        }

		/// <summary>
		/// Optional report, limited to AtividadeSurdo templates.
		/// </summary>
		[XafDisplayName("Inf. Adic. dos Surdos")]
		[DataSourceCriteria(@"DataTypeName = 'CircuitManager.Module.BusinessObjects.AtividadeSurdo'")]
		public ReportDataV2 InformacaoAdicionalSurdo
		{
			get { return informcaoAdicionalSurdo;}
			set { SetPropertyValue(nameof(InformacaoAdicionalSurdo), ref informcaoAdicionalSurdo, value); }
        }

		/// <summary>
		/// Plain stored integer with no range rule. It starts at 0 on a new record, and negative
		/// values pass this class's validation.
		/// </summary>
		public int EnviarAvisoAssembleia
		{
			get { return enviarAvisoAssembleia; }
			set { SetPropertyValue(nameof(EnviarAvisoAssembleia), ref enviarAvisoAssembleia, value); }
		}

		/// <summary>
		/// Stored integer with no validation rule. It defaults to 0.
		/// </summary>
		public int EnviarLembreteAssembleia
		{
			get { return enviarLembreteAssembleia; }
			set { SetPropertyValue(nameof(EnviarLembreteAssembleia), ref enviarLembreteAssembleia, value); }
		}

		/// <summary>
		/// Stored integer with no validation rule. It defaults to 0.
		/// </summary>
		public int InformarBetel
		{
			get { return informarBetel; }
			set { SetPropertyValue(nameof(InformarBetel), ref informarBetel, value); }
		}

		/// <summary>
		/// Stored integer with no validation rule. It defaults to 0.
		/// </summary>
		public int EnviarAviso
		{
			get { return enviarAviso; }
			set { SetPropertyValue(nameof(EnviarAviso), ref enviarAviso, value); }
		}

		/// <summary>
		/// Stored integer with no validation rule. It defaults to 0.
		/// </summary>
		public int EnviarFormularios
		{
			get { return enviarFormularios; }
			set { SetPropertyValue(nameof(EnviarFormularios), ref enviarFormularios, value); }
		}
		
		/// <summary>
		/// These initializers give a new record 07:00 and 22:00. For a record loaded from the
		/// database, XPO replaces them with the stored values.
		/// </summary>
		private TimeSpan horaInicial = TimeSpan.FromHours(7);
		private TimeSpan horaFinal = TimeSpan.FromHours(22);

		/// <summary>
		/// No rule of its own. The lower bound is checked only through the comparison on HoraFinal.
		/// </summary>
		public TimeSpan HoraInicial
		{
			get { return horaInicial; }
			set { SetPropertyValue<TimeSpan>(nameof(HoraInicial), ref horaInicial, value); }
		}

		/// <summary>
		/// On save, HoraFinal must be strictly greater than HoraInicial. Example: 07:00 and 22:00
		/// pass, but 08:00 and 08:00 fail because equal times are not greater. The rule's empty id
		/// string leaves naming to the framework.
		/// </summary>
		[RuleValueComparison("", DefaultContexts.Save, ValueComparisonType.GreaterThan, nameof(HoraInicial), ParametersMode.Expression)]
		[Required]
		public TimeSpan HoraFinal
		{
			get { return horaFinal; }
			set { SetPropertyValue<TimeSpan>(nameof(HoraFinal), ref horaFinal, value); }
		}

		/// <summary>
		/// Required scheduler status for visits. It shares the caption "Status" with
		/// EventStatusAssembleia, so the property name is the only thing that tells them apart.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Status")]
		public SchedulerStatus EventStatusVisita
		{
			get
			{
				return statusVisita;
			}
			set
			{
				SetPropertyValue(nameof(EventStatusVisita), ref statusVisita, value);
			}
		}

		/// <summary>
		/// Required scheduler label for visits. It shares the caption "Legenda" with
		/// EventLegendaAssembleia.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Legenda")]
		public SchedulerLabel EventLegendaVisita
		{
			get
			{
				return legendaVisita;
			}
			set
			{
				SetPropertyValue(nameof(EventLegendaVisita), ref legendaVisita, value);
			}
		}

		/// <summary>
		/// Required scheduler status, the assembly counterpart of EventStatusVisita.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Status")]
		public SchedulerStatus EventStatusAssembleia
		{
			get
			{
				return statusAssembleia;
			}
			set
			{
				SetPropertyValue(nameof(EventStatusAssembleia), ref statusAssembleia, value);
			}
		}

		/// <summary>
		/// Required scheduler label, the assembly counterpart of EventLegendaVisita.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Legenda")]
		public SchedulerLabel EventLegendaAssembleia
		{
			get
			{
				return legendaAssembleia;
			}
			set
			{
				SetPropertyValue(nameof(EventLegendaAssembleia), ref legendaAssembleia, value);
			}
		}

		/// <summary>
		/// Non-aggregated association to Agenda objects.
		/// </summary>
		[Association("Configuracao-Agendas")]
		public XPCollection<Agenda> Agendas
		{
			get { return GetCollection<Agenda>(nameof(Agendas)); }
        }

		/// <summary>
		/// Non-aggregated association to the SchedulerLabel objects. The single-label references
		/// above are separate properties, not members of this list.
		/// </summary>
		[Association("Configuracao-SchedulerLabels")]
		[XafDisplayName(@"Legendas")]
		public XPCollection<SchedulerLabel> Labels
        {
			get { return GetCollection<SchedulerLabel>(nameof(Labels)); }
        }

		/// <summary>
		/// Non-aggregated association to SchedulerStatus objects, exposed under the property name
		/// Status.
		/// </summary>
		[Association("Configuracao-SchedulerStatus")]
		public XPCollection<SchedulerStatus> Status
        {
			get { return GetCollection<SchedulerStatus>(nameof(Status)); }
        }

		/// <summary>
		/// Required Carta template, limited to ESP.TurmaPioneiro letters.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Carta Convite")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.ESP.TurmaPioneiro'")]
		public Carta CartaEscola
		{
			get { return cartaEscola; }
			set { SetPropertyValue(nameof(CartaEscola), ref cartaEscola, value); }
		}

		/// <summary>
		/// Required email template, limited to TurmaPioneiro templates. It shares the caption
		/// "Email da Designação" with two other properties.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email da Designação")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.ESP.TurmaPioneiro'")]
		public ModeloEmail EmailEscola
		{
			get { return emailEscola; }
			set { SetPropertyValue(nameof(EmailEscola), ref emailEscola, value); }
		}
		
		/// <summary>
		/// Required email template, limited to EscolaMinisterioReinoProgramaDesignacao templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email Convite")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.Escolas.EMR.EscolaMinisterioReinoProgramaDesignacao'")]
		public ModeloEmail EmailEscolaMinisterioReino
		{
			get { return emailEscolaMinisterioReino; }
			set { SetPropertyValue(nameof(EmailEscolaMinisterioReino), ref emailEscolaMinisterioReino, value); }
		}
		
		/// <summary>
		/// Required email template, limited to ESP.TurmaDesignacao templates.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Email Designação")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.ESP.TurmaDesignacao'")]
		public ModeloEmail EmailEscolaDesignacao
		{
			get { return emailEscolaDesignacao; }
			set { SetPropertyValue(nameof(EmailEscolaDesignacao), ref emailEscolaDesignacao, value); }
		}

		/// <summary>
		/// Required report, limited to TurmaDesignacao templates, matching EmailEscolaDesignacao.
		/// </summary>
		[RuleRequiredField()]
		[XafDisplayName(@"Relatório Designação")]
		[DataSourceCriteria("DataTypeName = 'CircuitManager.Module.BusinessObjects.ESP.TurmaDesignacao'")]
		public ReportDataV2 RelatorioEscolaDesignacao
		{
			get { return relatorioEscolaDesignacao; }
			set { SetPropertyValue(nameof(RelatorioEscolaDesignacao), ref relatorioEscolaDesignacao, value); }
		}

		/// <summary>
		/// Required, but its field has a non-empty default. A new record therefore passes the rule
		/// without any edit, and fails only if the user clears the text.
		/// </summary>
		[RuleRequiredField()]
		[Size(100)]
		public string Telefone
		{
			get { return telefone; }
			set { SetPropertyValue(nameof(Telefone), ref telefone, value); }
		}

		/// <summary>
		/// The backing field is declared after the property. C# runs field initializers before the
		/// constructor body whatever their position in the class, so the default still applies.
		/// </summary>
		private string telefone = @"(99) 99999-9999";

		/// <summary>
		/// Required text limited to 100 characters. The non-empty default in cEP lets a new record
		/// pass the rule untouched.
		/// </summary>
		[RuleRequiredField()]
		[Size(100)]
		public string CEP
		{
			get { return cEP; }
			set { SetPropertyValue(nameof(CEP), ref cEP, value); }
        }

		/// <summary>
		/// Default value given to each new record; loaded records keep their stored value.
		/// </summary>
		private string cEP = "00.000-000";

		/// <summary>
		/// Not required and limited to 100 characters. Unlike Telefone and CEP, clearing it does
		/// not block saving.
		/// </summary>
		[XafDisplayName(@"Código do País")]
		[Size(100)]
		public string CodigoPais
		{
			get { return codigoPais; }
			set { SetPropertyValue(nameof(CodigoPais), ref codigoPais, value); }
        }

		/// <summary>
		/// Default applied only when a new record is created; XPO replaces it on load.
		/// </summary>
		private string codigoPais = "cong094";
    }
}
