/*
 * Stores one monthly line of a Cartao: the month, the number who reported, hours and studies. Each
 * line belongs to one card through the Cartao-Lancamentos association, whose other end is the
 * card's aggregated collection. The list view has an appearance rule keyed on whether the card's
 * type reports hours.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System;

namespace CircuitManager.Module.BusinessObjects;

/// <summary>
/// Would hide the Horas column in list views when the card's type does not report hours, but
/// Enabled = false keeps the rule switched off.
/// </summary>
[AppearanceAttribute("HideHorasColumn", TargetItems = nameof(Horas), Criteria = "Cartao.Tipo.InformaHora = False", Enabled = false, Context = "ListView")]
[CircuitoScope("Cartao.Visita.Serie.Circuito.Ativo")]
[NavigationItem("Tabelas")]
[ImageName("Enum")]
[XafDisplayName("Lançamento dos Cartões")]
[Persistent("CartaoLancamentos")]
public class CartaoLancamento(Session session) : BaseObject(session), IEditorInLoco, IHideToolBar, INoSort
{
	private DateTime? mes;
	private double relataram;
	private double estudos;
	private double horas;
	private Cartao cartao;

	public override void AfterConstruction() => base.AfterConstruction();

	[Association("Cartao-Lancamentos")]
	public Cartao Cartao
	{
		get => cartao;
		set => SetPropertyValue(nameof(Cartao), ref cartao, value);
	}

	/// <summary>
	/// Nullable so a line can exist without a month; shown as abbreviated month and year, and not
	/// editable in the UI.
	/// </summary>
	[XafDisplayName("Mês")]
	[ModelDefault("DisplayFormat", "{0:MMM/yyyy}")]
	[ModelDefault("AllowEdit", "False")]
	public DateTime? Mes
	{
		get => mes; 
		set => SetPropertyValue(nameof(Mes), ref mes, value);
	}

	/// <summary>
	/// A double, so the same numeric type and editor are used as for Horas and Estudos.
	/// </summary>
	[XafDisplayName("Nº Relataram")]
	public double Relataram
	{
		get => relataram; 
		set => SetPropertyValue<double>(nameof(Relataram), ref relataram, value);
	}

	/// <summary>
	/// The format shows at most one decimal digit with grouping, so 7.26 displays as 7.3; the
	/// stored value keeps full precision.
	/// </summary>
	[ModelDefault("DisplayFormat", "#,#,##0.#")]
	public double Horas
	{
		get => horas; 
		set => SetPropertyValue(nameof(Horas), ref horas, value);
	}

	[ModelDefault("DisplayFormat", "#,#,##0.#")]
	public double Estudos
	{
		get => estudos; 
		set => SetPropertyValue(nameof(Estudos), ref estudos, value);
	}

	/// <summary>
	/// Uses only the hours; for example, Horas 7.5 gives "7.5 horas", with the decimal separator
	/// depending on culture.
	/// </summary>
	public override string ToString() => $"{Horas} horas";
}
