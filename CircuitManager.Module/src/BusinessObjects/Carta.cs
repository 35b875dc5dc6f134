/*
 * Stores a letter template as rich-text mail-merge data with an extra date and a list of merge
 * field items, and exposes the name of the merge data type as text.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace CircuitManager.Module.BusinessObjects;

[DefaultProperty("Cartas")]
[CircuitoGlobal]
[DefaultClassOptions]
[NavigationItem("Visitas")]
[ImageName("BO_Document")]
[XafDisplayName("Modelo de Cartas")]
[Persistent("Cartas")]
public class Carta : RichTextMailMergeData, IMailMerge
{
	private DateTime data;

	/// <summary>
	/// Get-only and not backed by SetPropertyValue, so each instance starts with its own empty
	/// list.
	/// </summary>
	public BindingList<FieldItem> Itens { get; } = [];

	public Carta(Session session) : base(session) { }
	/// <summary>
	/// Adds nothing to the base initialization.
	/// </summary>
	public override void AfterConstruction() => base.AfterConstruction();

	public DateTime Data
	{
		get => data;
		set => SetPropertyValue(nameof(Data), ref data, value);
	}

	/// <summary>
	/// Gives null when DataType is null; NotMapped keeps it out of the table mapping.
	/// </summary>
	[Browsable(false)]
	[NotMapped]
	public string DataTypeName => DataType?.FullName;
}
