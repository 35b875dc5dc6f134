/*
 * Stores a dated event of a given type for a circuit. A new event is assigned the active circuit
 * when it is constructed, and its display text is the event type.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using CircuitManager.Module.Helpers;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects;

[NavigationItem("Tabelas")]
[XafDisplayName("Eventos")]
[ImageName("OpenCalendar")]
[DefaultProperty(nameof(TipoEvento))]
[Persistent("Eventos")]
[CircuitoScope("Circuito.Ativo")]
public class Evento : BaseObject
{
    Circuito circuito;
    DateTime data;
    TipoVisita tipoEvento;

    public Evento(Session session) : base(session) { }
    public override void AfterConstruction() {
        base.AfterConstruction();
        // Looks up a circuit matching Ativo = true; if none exists, Circuito stays null and the
        // required-field rule stops the save.
        Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
    }

    [Association("Circuito-Eventos"), RuleRequiredField, HideInUI((HideInUI)126), DataSourceCriteria("Ativo = True")]
    public Circuito Circuito {
        get => circuito;
        set => SetPropertyValue(nameof(Circuito), ref circuito, value);
    }

    /// <summary>
    /// Only presence is validated; no code here checks that the date falls on a Monday.
    /// </summary>
    [RuleRequiredField, ToolTip("Escolha sempre uma segunda-feira")]
    public DateTime Data {
        get { return data; }
        set { SetPropertyValue(nameof(Data), ref data, value); }
    }

    [RuleRequiredField]
    public TipoVisita TipoEvento {
        get => tipoEvento;
        set => SetPropertyValue(nameof(TipoEvento), ref tipoEvento, value);
    }
    public override string ToString() {
        return $"{TipoEvento}";
    }
}
