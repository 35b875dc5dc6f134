/*
 * Links one activity type to a Visita and owns that card's monthly entries. A combination rule
 * checked on save allows only one card for each pair of Visita and Tipo. Only activity types
 * flagged for cards can be picked. The card's text is the description of its type.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[DefaultProperty(nameof(Tipo))]
[CircuitoScope("Visita.Serie.Circuito.Ativo")]
[NavigationItem("Tabelas")]
[ImageName("Enum")]
[XafDisplayName("Cartões")]
[Persistent("Cartoes")]
[RuleCombinationOfPropertiesIsUnique("TipoCartao", DefaultContexts.Save, "Visita, Tipo", CustomMessageTemplate = "Já existe um cartão com esse tipo!")]
public class Cartao(Session session) : BaseObject(session), IEditorInLoco, IHideToolBar, INoSort
{
	private TipoAtividade tipo;
	private Visita visita;

	public override void AfterConstruction() => base.AfterConstruction();

	[Association("Visita-Cartoes")]
	public Visita Visita
	{
		get => visita;
		set => SetPropertyValue(nameof(Visita), ref visita, value);
	}

	/// <summary>
	/// The lookup offers only TipoAtividade records whose Cartao flag is true.
	/// </summary>
	[DataSourceCriteria("Cartao = True")]
	public TipoAtividade Tipo
	{
		get => tipo;
		set => SetPropertyValue(nameof(Tipo), ref tipo, value);
	}

	/// <summary>
	/// Aggregated makes the entries owned by the card, so they are edited and deleted together with
	/// it.
	/// </summary>
	[Association("Cartao-Lancamentos")]
	[Aggregated]
	public XPCollection<CartaoLancamento> Lancamentos => GetCollection<CartaoLancamento>(nameof(Lancamentos));

	/// <summary>
	/// Returns an empty string instead of null when no type is set.
	/// </summary>
	public override string ToString() => Tipo?.Descricao ?? string.Empty;
}
