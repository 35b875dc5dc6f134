/*
 * Irmao is the persisted record of a person known to the circuit: full and short name, origin and
 * congregation, privileges, ratings, service flags, contact, address and a photo kept as a file
 * outside the database. Origem decides where the person belongs. For Circuito, the Congregacao
 * lookup sets Circuito when assigned and again in OnSaving. For OutroCircuito, free-text
 * congregation and circuit fields are used. For Viajante, CongregacaoNome prints a fixed role
 * label chosen by Irma. A new record creates its own Contato and Endereco in the same Session, and
 * named associations link the person to privileges, topics, reports, attachments and schools.
 */
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Xpo.DB;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.Eventos;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace CircuitManager.Module.BusinessObjects
{
    /// <summary>
    /// DefaultProperty Nome makes lookups and captions show the name, the same value ToString
    /// returns.
    /// </summary>
    [DefaultClassOptions]
    [ImageName("NewCustomer")]
    [NavigationItem("Tabelas")]
    [XafDisplayName("Pessoas do Circuito")]
    [DefaultProperty("Nome")]
    [Persistent("Irmaos")]
    [CircuitoScope("Circuito.Ativo")]
    public class Irmao : BaseObject, IContato, IJWPubMail
    {
        /// <summary>
        /// Runs only when a new object is created, not when one is loaded from the database, so
        /// each new person gets a fresh Contato and Endereco in the same Session; both properties
        /// below are marked [Aggregated].
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Contato = new Contato(Session);
            Endereco = new Endereco(Session);
        }
        public Irmao(Session session) : base(session) { }

        private bool ungido;
        private Circuito circuito;
        /// <summary>
        /// Hidden in detail and list views because code fills it, from the chosen Congregacao or,
        /// on save, from an active Circuito.
        /// </summary>
        [HideInUI(HideInUI.DetailView | HideInUI.ListView)]
        public Circuito Circuito
        {
            get => circuito;
            set => SetPropertyValue(nameof(Circuito), ref circuito, value);
        }

        private OrigemPessoa origem;
        /// <summary>
        /// ImmediatePostData posts the value as soon as Origem changes, so the Appearance rules
        /// that hide CongregacaoExterna, CircuitoExterno and Congregacao, and the conditional
        /// required rule on Congregacao, are evaluated against the new origin at once.
        /// </summary>
        [XafDisplayName("Cadastro"), ImmediatePostData]
        [ToolTip("Pessoa do circuito (com congregação), de outro circuito (ex.: aluno da Escola de Pioneiros) ou o superintendente de circuito e a esposa")]
        public OrigemPessoa Origem
        {
            get => origem;
            set => SetPropertyValue(nameof(Origem), ref origem, value);
        }

        private string congregacaoExterna;
        /// <summary>
        /// Shown only when Origem is OutroCircuito; for other origins the field is hidden, but any
        /// text already stored in it is kept.
        /// </summary>
        [XafDisplayName("Congregação (outro circuito)")]
        [Size(100)]
        [Appearance(nameof(CongregacaoExterna), Criteria = "Origem <> ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,OutroCircuito#", Visibility = ViewItemVisibility.Hide)]
        public string CongregacaoExterna
        {
            get => congregacaoExterna;
            set => SetPropertyValue(nameof(CongregacaoExterna), ref congregacaoExterna, value);
        }

        private string circuitoExterno;
        [XafDisplayName("Circuito (outro)")]
        [Size(60)]
        [ToolTip("Ex.: SP-045")]
        [Appearance(nameof(CircuitoExterno), Criteria = "Origem <> ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,OutroCircuito#", Visibility = ViewItemVisibility.Hide)]
        public string CircuitoExterno
        {
            get => circuitoExterno;
            set => SetPropertyValue(nameof(CircuitoExterno), ref circuitoExterno, value);
        }

        /// <summary>
        /// Read-only and computed on every read from Origem and the fields it selects; it has no
        /// column and is not shown in the detail view.
        /// </summary>
        [XafDisplayName("Congregação"), VisibleInDetailView(false)]
        public string CongregacaoNome
        {
            get
            {
                // For OutroCircuito, blank parts are dropped before joining, so "Central" and
                // "SP-045" give "Central · SP-045", only "SP-045" gives "SP-045", and both blank
                // give an empty string. Viajante gives a role label picked by Irma, and any other
                // origin falls back to the congregation name, or null when there is none.
                return Origem switch
                {
                    OrigemPessoa.OutroCircuito => string.Join(" · ",
                        new[] { CongregacaoExterna, CircuitoExterno }
                            .Where(t => !string.IsNullOrWhiteSpace(t))),
                    OrigemPessoa.Viajante => Irma ? "Esposa do superintendente de circuito" : "Superintendente de circuito",
                    _ => Congregacao?.Nome
                };
            }
        }

        /// <summary>
        /// Runs before each save and resolves Circuito in priority order: first from the
        /// congregation when the person belongs to the circuit, then, only if still null, from an
        /// active Circuito found in the same Session.
        /// </summary>
        protected override void OnSaving()
        {
            // Copying again on save keeps Circuito equal to the congregation's current circuit
            // even if it changed after the setter ran; for other origins the existing Circuito is
            // left as is.
            if (Congregacao != null && Origem == OrigemPessoa.Circuito)
            {
                Circuito = Congregacao.Circuito;
            }

            if (Circuito == null)
            {
                // If several circuits are active, FindObject returns just one of them; if none is
                // active, Circuito stays null.
                Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = True"));
            }
            base.OnSaving();
        }

        private bool pioneiroEspecial;
        private DateTime dataPioneiro;
        private Endereco endereco;
        private string potencialComentario;
        private Irmao pessoaConjuge;
        private string conjuge;
        private bool supSubstituto;
        private int ordemAssunto;
        private Guid importId;

        private Departamento departamentoCongresso;
        private Departamento departamentoAssembleia;

        private bool serveAssembleia;
        private bool serveCongresso;
        private string observacoes;
        private string comentarios;
        private bool avaliadorComissaoEspecial;
        private bool   servo;
        private bool   anciao;
        private string avaliacao;
        private bool   oradorAssembleia;
        private bool   pioneiro;
        private bool   irma;
        private Contato contato;
        private string nome;
        [RuleRequiredField]
        [Size(100)]
        public string Nome
        {
            get => nome;
            // Fills NomeReduzido from the new name only while NomeReduzido is empty, so the first
            // non-empty name seeds it and later renames leave an already filled short name
            // untouched.
            set
            {
                if (string.IsNullOrEmpty(NomeReduzido) && !string.IsNullOrEmpty(value))
                {
                    NomeReduzido = Util.ObterNomeReduzido(value);
                }
                SetPropertyValue(nameof(Nome), ref nome, value);
            }
        }

        /// <summary>
        /// Plain-text spouse name kept out of the UI, separate from the linked PessoaConjuge
        /// record.
        /// </summary>
        [Size(100)]
        [Browsable(false)]
        public string Conjuge
        {
            get => conjuge;
            set => SetPropertyValue(nameof(Conjuge), ref conjuge, value);
        }

        /// <summary>
        /// The lookup lists only people whose Irma flag differs from this person's; setting it here
        /// does not set the reverse link on the chosen spouse.
        /// </summary>
        [XafDisplayName("Cônjuge")]
        [ToolTip("Selecione o cônjuge dessa pessoa.")]
        [DataSourceCriteria("Irma <> '@This.Irma'")]
        public Irmao PessoaConjuge
        {
            get => pessoaConjuge;
            set => SetPropertyValue(nameof(PessoaConjuge), ref pessoaConjuge, value);
        }
      
        [XafDisplayName("Comentários/Potencial")]
        [ToolTip("Use esse campo para registrar comentários ou potenciais da pessoa. Por exemplo, você pode usar esse espaço para anotar se um irmão tem potencial para servir outros privilégios, ou se ele tem alguma habilidade ou experiência que possa ser útil.")]
        [Size(-1)]
        public string PotencialComentario
        {
            get => potencialComentario;
            set => SetPropertyValue(nameof(PotencialComentario), ref potencialComentario, value);
        }
        /// <summary>
        /// Hidden key that also names the photo file; while it is Guid.Empty, ArquivoFoto and Foto
        /// are null.
        /// </summary>
        [Browsable(false)]
        public Guid ImportId
        {
            get => importId;
            set => SetPropertyValue(nameof(ImportId), ref importId, value);
        }
        private string nomeReduzido;
        
        /// <summary>
        /// Required on save; when left empty it is normally filled by the Nome setter.
        /// </summary>
        [RuleRequiredField]
        [Size(100)]
        public string NomeReduzido
        {
            get => nomeReduzido;
            set => SetPropertyValue(nameof(NomeReduzido), ref nomeReduzido, value);
        }

        /// <summary>
        /// Non-nullable, so a date never entered holds DateTime.MinValue rather than null; the same
        /// holds for DataBatismo, DataDesignacao and DataPioneiro.
        /// </summary>
        private DateTime dataNascimento;
        public DateTime DataNascimento
        {
            get => dataNascimento;
            set => SetPropertyValue(nameof(DataNascimento), ref dataNascimento, value);
        }

        private DateTime dataBatismo;
        public DateTime DataBatismo
        {
            get => dataBatismo;
            set => SetPropertyValue(nameof(DataBatismo), ref dataBatismo, value);
        }

        private DateTime dataDesignacao;
        [XafDisplayName("Data Designação")]
        public DateTime DataDesignacao
        {
            get => dataDesignacao;
            set => SetPropertyValue(nameof(DataDesignacao), ref dataDesignacao, value);
        }

        /// <summary>
        /// Computed on each read from the Privilegios collection, joining descriptions with ", ";
        /// an empty collection gives an empty string.
        /// </summary>
        public string PrivilegiosAtuais
        {
            get => string.Join(", ", Privilegios.Select(s => s.Descricao));
        }

        /// <summary>
        /// One line per topic, each prefixed with " • " and separated by CRLF, so topics A and B
        /// give " • A\r\n • B"; no topics give an empty string.
        /// </summary>
        public string AssuntosComplexos
        {
            get => string.Join("\r\n", Assuntos.Select(s => " • " + s.Descricao));
        }

        /// <summary>
        /// Checked means a sister; the flag also picks the label in CongregacaoNome and filters the
        /// PessoaConjuge lookup.
        /// </summary>
        [XafDisplayName("Gênero")]
        [ToolTip("Marque essa opção quando cadastrar, por exemplo, uma pioneira")]
        public bool Irma
        {
            get => irma;
            set => SetPropertyValue(nameof(Irma), ref irma, value);
        }

        [XafDisplayName("Ancião")]
        public bool Anciao
        {
            get => anciao;
            set => SetPropertyValue(nameof(Anciao), ref anciao, value);
        }

        [XafDisplayName("Sup. Substituto")]
        [ToolTip("Marque essa opção quando cadastrar, por exemplo, um superintendente substituto")]
        public bool SupSubstituto
        {
            get => supSubstituto;
            set => SetPropertyValue(nameof(SupSubstituto), ref supSubstituto, value);
        }
        public bool Servo
        {
            get => servo;
            set => SetPropertyValue(nameof(Servo), ref servo, value);
        }
        public bool Pioneiro
        {
            get => pioneiro;
            set => SetPropertyValue(nameof(Pioneiro), ref pioneiro, value);
        }
        [XafDisplayName("Pioneiro especial")]
        public bool PioneiroEspecial
        {
            get => pioneiroEspecial;
            set => SetPropertyValue(nameof(PioneiroEspecial), ref pioneiroEspecial, value);
        }
        public bool OradorAssembleia
        {
            get => oradorAssembleia;
            set => SetPropertyValue(nameof(OradorAssembleia), ref oradorAssembleia, value);
        }
        /// <summary>
        /// Size(3) limits the column to three characters, enough for a letter and a sign such as
        /// "B+".
        /// </summary>
        [XafDisplayName("Avaliação")]
        [ToolTip("Avaliem cada irmão usando “A”, “B”, ou “C” para indicar a habilidade dele em cada categoria. Além disso, vocês podem usar os sinais “+” ou “-” para uma avaliação mais precisa.")]
        [Size(3)]
        public string Avaliacao
        {
            get => avaliacao;
            set => SetPropertyValue(nameof(Avaliacao), ref avaliacao, value);
        }       

        private Congregacao congregacao;
        /// <summary>
        /// Required only on save and only when Origem is Circuito, matching the Appearance rule
        /// that hides the lookup for other origins; the lookup offers only active congregations
        /// whose circuit is also active.
        /// </summary>
        [RuleRequiredField("IrmaoCongregacao", DefaultContexts.Save, TargetCriteria = "Origem = ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Circuito#")]
        [XafDisplayName("Congregação"), Size(100),
            Association("Congregacao-Irmaos"), DataSourceCriteria(@"[Ativa] = True And [Circuito.Ativo] = True"),
            Appearance("CongregacaoDoCircuito", Criteria = "Origem <> ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Circuito#", Visibility = ViewItemVisibility.Hide)]
        public Congregacao Congregacao
        {
            get => congregacao;
            set
            {
                // SetPropertyValue returns true only on a real change, so Circuito is copied only
                // when the congregation actually changes. It is not copied while XPO loads the
                // object, and not copied when the congregation is cleared, which leaves the
                // previous Circuito in place.
                if (SetPropertyValue(nameof(Congregacao), ref congregacao, value) && !IsLoading && value != null)
                {
                    Circuito = value.Circuito;
                }
            }
        }

        /// <summary>
        /// Many-to-many with Privilegio.Irmaos through the shared association name, so either side
        /// can add the link.
        /// </summary>
        [XafDisplayName("Privilégios"), Association("Irmao-Privilegios")]
        public XPCollection<Privilegio> Privilegios
        {
            get => GetCollection<Privilegio>(nameof(Privilegios));
        }

        [XafDisplayName("Comentários")]
        [Size(-1)]
        public string Comentarios
        {
            get => comentarios;
            set => SetPropertyValue(nameof(Comentarios), ref comentarios, value);
        }

        [XafDisplayName("Observações")]
        [Size(-1)]
        public string Observacoes
        {
            get => observacoes;
            set => SetPropertyValue(nameof(Observacoes), ref observacoes, value);
        }

        [XafDisplayName("Serve em Congressos")]
        public bool ServeCongresso
        {
            get => serveCongresso;
            set => SetPropertyValue(nameof(ServeCongresso), ref serveCongresso, value);
        }

        [XafDisplayName("Serve em Assembleias")]
        public bool ServeAssembleia
        {
            get => serveAssembleia;
            set => SetPropertyValue(nameof(ServeAssembleia), ref serveAssembleia, value);
        }

        /// <summary>
        /// Department for assemblies; nothing in this class ties it to ServeAssembleia, nor
        /// DepartamentoCongresso to ServeCongresso.
        /// </summary>
        [XafDisplayName("Departamento")]
        public Departamento DepartamentoAssembleia
        {
            get => departamentoAssembleia;
            set => SetPropertyValue(nameof(DepartamentoAssembleia), ref departamentoAssembleia, value);
        }

        [XafDisplayName("Departamento CO")]
        public Departamento DepartamentoCongresso
        {
            get => departamentoCongresso;
            set => SetPropertyValue(nameof(DepartamentoCongresso), ref departamentoCongresso, value);
        }

        /// <summary>
        /// Aggregated: the contact is owned by this person and is created for every new record in
        /// AfterConstruction.
        /// </summary>
        [Aggregated]
        public Contato Contato
        {
            get => contato;
            set => SetPropertyValue(nameof(Contato), ref contato, value);
        }

        [Aggregated]
        [VisibleInListView(false), VisibleInLookupListView(false)]
        public Endereco Endereco
        {
            get => endereco;
            set => SetPropertyValue(nameof(Endereco), ref endereco, value);
        }

        [XafDisplayName("Pioneiro desde")]
        [VisibleInListView(false), VisibleInLookupListView(false)]
        public DateTime DataPioneiro
        {
            get => dataPioneiro;
            set => SetPropertyValue(nameof(DataPioneiro), ref dataPioneiro, value);
        }

        [VisibleInListView(false), VisibleInLookupListView(false)]
        public bool Ungido
        {
            get => ungido;
            set => SetPropertyValue(nameof(Ungido), ref ungido, value);
        }

        /// <summary>
        /// Static and recomputed on each read, so every person shares the folder Fotos/Pessoas
        /// under Util.AppData().
        /// </summary>
        public static string DiretorioFotos
        {
            get { return Path.Combine(Util.AppData(), "Fotos", "Pessoas"); }
        }

        /// <summary>
        /// Caminho do arquivo com a foto da pessoa. O arquivo tem o nome
        /// <see cref="ImportId"/> em formato sem pontuação e extensão
        /// <c>.jpg</c>, e fica no diretório <see cref="DiretorioFotos"/>.
        /// É <c>null</c> quando a pessoa ainda não tem importação.
        /// </summary>
        [Browsable(false)]
        [NonPersistent]
        public string ArquivoFoto
        {
            // Format N writes the Guid as 32 hex digits with no hyphens, so the file name is 36
            // characters including ".jpg".
            get => ImportId == Guid.Empty ? null
                : Path.Combine(DiretorioFotos, $"{ImportId:N}.jpg");
        }

        /// <summary>
        /// Bytes da foto da pessoa, lidos do arquivo apontado por
        /// <see cref="ArquivoFoto"/>. Propriedade <c>[NonPersistent]</c>:
        /// não é mapeada no banco; os bytes vêm todos do arquivo, sob
        /// demanda, sem custo extra de I/O na leitura da pessoa.
        /// </summary>
        [ImageEditor(DetailViewImageEditorMode = ImageEditorMode.DropDownPictureEdit,
            DetailViewImageEditorFixedWidth = 88,
            DetailViewImageEditorFixedHeight = 88)]
        [NonPersistent]
        [VisibleInListView(false), VisibleInLookupListView(false)]
        public byte[] Foto
        {
            get
            {
                try
                {
                    var arquivo = ArquivoFoto;
                    // Nothing is cached, so each read of Foto goes to the disk again; a missing
                    // file gives null, the same as having no ImportId.
                    return arquivo != null && File.Exists(arquivo)
                        ? File.ReadAllBytes(arquivo)
                        : null;
                }
                catch (IOException)
                {
                    // Arquivo sumiu entre a checagem e a leitura, ou o
                    // diretório de fotos é inacessível — segue sem foto.
                    return null;
                }
            }
        }

        public bool AvaliadorComissaoEspecial
        {
            get => avaliadorComissaoEspecial;
            set => SetPropertyValue(nameof(AvaliadorComissaoEspecial),
                ref avaliadorComissaoEspecial, value);
        }
        
        [Association("Assunto-Irmaos")]
        public XPCollection<Assunto> Assuntos
        {
            get => GetCollection<Assunto>(nameof(Assuntos));
        }
        
        /// <summary>
        /// RelatorioAvaliacao and RelatorioAssunto both hold RelatorioAssunto objects, but through
        /// two different association names, so they are two independent links to the same report
        /// type.
        /// </summary>
        [Association("RelatorioAssunto-Avaliadores")]
        public XPCollection<RelatorioAssunto> RelatorioAvaliacao
        {
            get => GetCollection<RelatorioAssunto>(nameof(RelatorioAvaliacao));
        }

        [Association("RelatorioAssunto-Irmaos")]
        public XPCollection<RelatorioAssunto> RelatorioAssunto
        {
            get => GetCollection<RelatorioAssunto>(nameof(RelatorioAssunto));
        }
        
        [Association("RelatorioPessoal-Irmaos")]
        [XafDisplayName("Irmãos")]
        public XPCollection<RelatorioPessoal> RelatorioPessoal
        {
            get => GetCollection<RelatorioPessoal>(nameof(RelatorioPessoal));
        }

        public int OrdemAssunto
        {
            get => ordemAssunto;
            set => SetPropertyValue(nameof(OrdemAssunto), ref ordemAssunto, value);
        }
        
        [Association("Anexo-Irmaos")]
        public XPCollection<Anexo> Anexos
        {
            get => GetCollection<Anexo>(nameof(Anexos));
        }

        /// <summary>
        /// Returns Nome, which is null on a new person until a name is set.
        /// </summary>
        public override string ToString()
        {
            return Nome;
        }

        /// <summary>
        /// Hidden from every view; it exists as this side of the EscolaMinisterioReino-Instrutores
        /// association.
        /// </summary>
        [Association("EscolaMinisterioReino-Instrutores")]
        [HideInUI(HideInUI.All)]
        public XPCollection<EscolaMinisterioReino> EscolaMinisterioReino
        {
            get => GetCollection<EscolaMinisterioReino>(nameof(EscolaMinisterioReino));
        }
    }
}
