/*
 * Describes a circuit: state and number, overseer and spouse, payment details, an image signature,
 * and owned address and contact records. It also owns its series, congregations and events through
 * aggregated associations. A new circuit starts inactive, and a uniqueness rule keeps at most one
 * circuit marked active at save time. Setting the overseer's name fills in the short name the
 * first time, when none is set yet.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using FileSystemData.BusinessObjects;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[DefaultClassOptions]
[NavigationItem("Visitas")]
[ImageName("Action_StateMachine")]
[XafDisplayName("Circuitos")]
[DefaultProperty(nameof(Descricao))]
[Persistent("Circuitos")]
public class Circuito(Session session) : BaseObject(session), IEndereco, IContato
{
	private string observacoesPagamento;
	private string pIX;
	private string dadosBancarios;
	private FileSystemStoreObject assinatura;
	private bool ativo;
	private string esposa;
	private Contato contato;
	private Endereco endereco;
	private string supteCircuito;
	private int numero;
	private string estado;
	private string nomeReduzido;

	/// <summary>
	/// Creates the owned address and contact in the same Session, so they are saved together with
	/// the circuit, and sets the defaults. Starting with Ativo false means a new record does not
	/// conflict with the single-active rule until a user marks it active.
	/// </summary>
	public override void AfterConstruction()
	{
		base.AfterConstruction();
		Endereco = new(Session);
		Contato = new(Session);
		Estado = "BA";
		Numero = 0;
		Ativo = false;
	}

	[XafDisplayName("Descrição")]
	[Size(100)]
	public string Descricao => $"{Estado}-{Numero:000}";

	[RuleRequiredField]
	[Size(10)]
	[RuleRegularExpression("Upper case letters only", DefaultContexts.Save, @"^[A-Z]*$", CustomMessageTemplate = "O estado deve ser de duas letras maúsculas.")]
	public string Estado
	{
		get => estado;
		set => SetPropertyValue(nameof(Estado), ref estado, value);
	}

	public int Numero
	{
		get => numero;
		set => SetPropertyValue(nameof(Numero), ref numero, value);
	}

	[RuleRequiredField]
	[Size(100)]
	public string SupteCircuito
	{
		get => supteCircuito;
		set
		{
			// Derives the short name only while NomeReduzido is empty and the new value is not, so
			// a short name typed by the user is not replaced later. The derivation runs before the
			// new value is stored.
			if (string.IsNullOrEmpty(NomeReduzido) && !string.IsNullOrEmpty(value))
				NomeReduzido = Util.ObterNomeReduzido(value);
			SetPropertyValue(nameof(SupteCircuito), ref supteCircuito, value);
		}
	}

	[RuleRequiredField]
	[Size(100)]
	public string NomeReduzido
	{
		get => nomeReduzido;
		set => SetPropertyValue(nameof(NomeReduzido), ref nomeReduzido, value);
	}

	[Size(100)]
	public string Esposa
	{
		get => esposa;
		set => SetPropertyValue(nameof(Esposa), ref esposa, value);
	}

	[Aggregated]
	public Endereco Endereco
	{
		get => endereco;
		set => SetPropertyValue(nameof(Endereco), ref endereco, value);
	}

	[Aggregated]
	public Contato Contato
	{
		get => contato;
		set => SetPropertyValue(nameof(Contato), ref contato, value);
	}

	/// <summary>
	/// Accepts png, jpg and jpeg files; ImmediatePostData sends a change to the object as soon as
	/// it is made instead of waiting for the view to commit.
	/// </summary>
	[Aggregated]
	[FileTypeFilter("Assinatura", 1, "*.png", "*.jpg", "*.jpeg")]
	[ImmediatePostData]
	[ExpandObjectMembers(ExpandObjectMembers.Never)]
	public FileSystemStoreObject Assinatura
	{
		get => assinatura;
		set => SetPropertyValue(nameof(Assinatura), ref assinatura, value);
	}

	[XafDisplayName("Dados Bancários")]
	[Size(SizeAttribute.Unlimited)]
	public string DadosBancarios
	{
		get => dadosBancarios;
		set => SetPropertyValue(nameof(DadosBancarios), ref dadosBancarios, value);
	}

	[XafDisplayName("Chave PIX")]
	[Size(100)]
	public string PIX
	{
		get => pIX;
		set => SetPropertyValue(nameof(PIX), ref pIX, value);
	}

	[XafDisplayName("Obs. Pagamento")]
	[Size(SizeAttribute.Unlimited)]
	public string ObservacoesPagamento
	{
		get => observacoesPagamento;
		set => SetPropertyValue(nameof(ObservacoesPagamento), ref observacoesPagamento, value);
	}

	/// <summary>
	/// The rule is checked only among records with Ativo = True, so any number of circuits can be
	/// inactive but saving a second active one fails.
	/// </summary>
	[RuleUniqueValue(CustomMessageTemplate = "Você só pode ter um único circuito ativo. Antes de salvar este circuito, inative o anterior.", TargetCriteria = nameof(Ativo) + " = True")]
	public bool Ativo
	{
		get => ativo;
		set => SetPropertyValue(nameof(Ativo), ref ativo, value);
	}

	/// <summary>
	/// Aggregated: the series are owned by the circuit and deleted with it, as are the
	/// congregations and events below.
	/// </summary>
	[XafDisplayName("Séries deste Circuito")]
	[Association("Circuito-Series")]
	[Aggregated]
	public XPCollection<Serie> Series => GetCollection<Serie>(nameof(Series));

	[XafDisplayName("Congregações do Circuito")]
	[Association("Circuito-Congregacoes")]
	[Aggregated]
	public XPCollection<Congregacao> Congregacoes => GetCollection<Congregacao>(nameof(Congregacoes));

	[Association("Circuito-Eventos")]
	[Aggregated]
	public XPCollection<Evento> Eventos => GetCollection<Evento>(nameof(Eventos));

	private string instrucoesAudioVideo;
	[XafDisplayName("Inst. Áud/Víd")]
	[ToolTip("Informe aqui as instruções que deseja fornecer para o irmão que cuida do àudio e vídeo da congregação.")]
	[Size(SizeAttribute.Unlimited)]
	public string InstrucoesAudioVideo
	{
		get => instrucoesAudioVideo;
		set => SetPropertyValue(nameof(InstrucoesAudioVideo), ref instrucoesAudioVideo, value);
	}

	public override string ToString() => Descricao;
}
