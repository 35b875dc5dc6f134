/*
 * Stores a numbered song as a number plus a required description, and shows both together as its
 * display text in lookups and lists.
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

[DefaultProperty(nameof(DescricaoCompleta))]
[CircuitoGlobal]
[DefaultClassOptions]
[NavigationItem("Tabelas")]
[ImageName("ModelEditor_Action_Modules")]
[XafDisplayName("Cânticos")]
[Persistent("Canticos")]
public class Cantico(Session session) : BaseObject(session), INoSort
{
	private int numero;
	private string descricao;

	[XafDisplayName("Número")]
	public int Numero
	{
		get => numero;
		set => SetPropertyValue(nameof(Numero), ref numero, value);
	}

	/// <summary>
	/// Saving fails while this is empty; the database column holds at most 100 characters.
	/// </summary>
	[RuleRequiredField]
	[XafDisplayName("Descrição")]
	[Size(100)]
	public string Descricao
	{
		get => descricao;
		set => SetPropertyValue(nameof(Descricao), ref descricao, value);
	}

	/// <summary>
	/// Also serves as the default property and as ToString; for example, Numero 12 with Descricao
	/// "X" gives "12 - X".
	/// </summary>
	public string DescricaoCompleta => $"{Numero} - {Descricao}";
	public override string ToString() => DescricaoCompleta;
}
