/*
 * Persistent lookup of visit types, each with a required description, a Visita flag, and a
 * scheduler status and label. ToString returns the description, which is the text shown wherever a
 * type is picked or listed.
 */
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Validation;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects;

[DefaultClassOptions]
[NavigationItem("Tabelas"), ImageName("InsertPieMap"), DefaultProperty("Descricao")]
[XafDisplayName("Tipos de Visita")]
[Persistent("TipoVisitas")]
[CircuitoGlobal]
public class TipoVisita : BaseObject
{
    SchedulerLabel legenda;
    SchedulerStatus status;
    bool visita;
    string descricao;

    public TipoVisita(Session session) : base(session) { }
    public override void AfterConstruction() { base.AfterConstruction(); }

    [RuleRequiredField]
    [XafDisplayName("Descrição"), Size(100)]
    public string Descricao { get => descricao; set => SetPropertyValue(nameof(Descricao), ref descricao, value); }

    /// <summary>
    /// A plain flag with no validation; it is false unless set.
    /// </summary>
    public bool Visita { get => visita; set => SetPropertyValue(nameof(Visita), ref visita, value); }

    [XafDisplayName("Status")]
    public SchedulerStatus EventStatus { get => status; set => SetPropertyValue(nameof(EventStatus), ref status, value); }

    [XafDisplayName("Legenda")]
    public SchedulerLabel EventLegenda { get => legenda; set => SetPropertyValue(nameof(EventLegenda), ref legenda, value); }

    public override string ToString() => Descricao;
}
