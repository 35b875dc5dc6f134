/*
 * Extends the scheduler's Event with a link to a circuit and an optional congregation, plus hidden
 * key and reference values. The circuit is first set at construction to whichever circuit is
 * marked active. When it is still empty at save time, it is taken from the congregation's circuit
 * and otherwise from the active circuit again. The congregation lookup offers only active
 * congregations of the active circuit.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[CircuitoScope("Circuito.Ativo")]
[NavigationItem("Visitas")]
[ImageName("BO_Scheduler")]
[XafDisplayName("Compromissos")]
[DefaultProperty(nameof(Event.Subject))]
[Persistent("Compromissos")]
public class Compromisso(Session session) : Event(session), IShowRegister
{
	private string key;
	private Guid agendaOid;
	private string objectType;
	private Guid objectOid;
	private Congregacao congregacao;
	private Circuito circuito;

	public override void AfterConstruction()
	{
		base.AfterConstruction();
		// Takes the circuit whose Ativo is true; if there is none, Circuito stays null until the
		// check in OnSaving.
		Circuito = Session.FindObject<Circuito>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = True"));
	}

	protected override void OnSaving()
	{
		// Fills Circuito only when it is missing, so a circuit that has already been set is never
		// replaced. The congregation's circuit comes before the active one, and both run before
		// base.OnSaving.
		if (Circuito is null)
		{
			var circuito = Congregacao?.Circuito ?? Session.FindObject<Circuito>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = True"));
			Circuito = circuito;
		}
		base.OnSaving();
	}

	[DevExpress.Persistent.Base.HideInUI]
	public Circuito Circuito
	{
		get => circuito;
		set => SetPropertyValue(nameof(Circuito), ref circuito, value);
	}

	[XafDisplayName("Congregação")]
	[DataSourceCriteria("[Ativa] = True And [Circuito.Ativo] = True")]
	public Congregacao Congregacao
	{
		get => congregacao;
		set => SetPropertyValue(nameof(Congregacao), ref congregacao, value);
	}

	/// <summary>
	/// These four values are hidden from views, and this class only stores them without reading
	/// them.
	/// </summary>
	[Browsable(false)]
	public string Key
	{
		get => key;
		set => SetPropertyValue(nameof(Key), ref key, value);
	}

	[Browsable(false)]
	public Guid ObjectOid
	{
		get => objectOid;
		set => SetPropertyValue(nameof(ObjectOid), ref objectOid, value);
	}

	[Browsable(false)]
	public Guid AgendaOid
	{
		get => agendaOid;
		set => SetPropertyValue(nameof(AgendaOid), ref agendaOid, value);
	}

	[Browsable(false)]
	public string ObjectTypeName
	{
		get => objectType;
		set => SetPropertyValue(nameof(ObjectTypeName), ref objectType, value);
	}
}
