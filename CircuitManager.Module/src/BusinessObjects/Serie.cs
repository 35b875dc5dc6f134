/*
 * Persistent XPO object for a series of visits in one circuit, holding its start and end dates,
 * talk themes, songs, a completion flag and the Visita records it owns. A new series defaults to
 * the active circuit and to not completed. Each time the start date is set it moves forward to a
 * Tuesday. Periodo builds the display text from both dates, and ToString returns it. Saving
 * requires the marked fields and a start date that is unique within the circuit.
 */
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;

namespace CircuitManager.Module.BusinessObjects;

/// <summary>
/// Uniqueness covers Inicio together with Circuito when saving. Because Inicio is pushed forward to
/// a Tuesday, any two start dates typed within the same Wednesday-to-Tuesday span become equal, and
/// the second series is rejected.
/// </summary>
[NavigationItem("Visitas"), ImageName("Actions_Calendar"), DefaultClassOptions]
[XafDisplayName("Séries"), DefaultProperty("Periodo")]
[Persistent("Series")]
[RuleCombinationOfPropertiesIsUnique("DataSerie", DefaultContexts.Save, "Inicio, Circuito", CustomMessageTemplate = "Já existe uma série com essa data!")]
[CircuitoScope("Circuito.Ativo")]
public class Serie : BaseObject, INoSort
{
    string temaEsbocoACSM;
    string temaDiscursoFinal;
    DateTime fim;
    Cantico canticoDiscursoFinal;
    Cantico canticoDiscursoPublico;
    Cantico tercaCanticoFinal;
    bool concluido;
    DateTime inicio;
    Circuito circuito;
    string temaDiscursoServico;
    string temaDiscursoPublico;

    public Serie(Session session) : base(session) { }
    public override void AfterConstruction()
    {
        base.AfterConstruction();
        // Uses an active circuit as the default. If no circuit is active, the property stays null
        // and the required-field rule blocks saving until one is picked.
        Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
        Concluido = false;
    }

    [XafDisplayName("Período")]
    public string Periodo => $"{Inicio:d' de 'MMMM' de 'yyyy} a {Fim:dd' de 'MMMM' de 'yyyy} ({(Fim - Inicio).Days / 7} semanas)";

    [RuleRequiredField]
    [XafDisplayName("Início")]
    public DateTime Inicio
    {
        get => inicio;
        set
        {
            // A série sempre começa numa terça-feira.
            while (value.DayOfWeek != DayOfWeek.Tuesday)
                value = value.AddDays(1);
            SetPropertyValue(nameof(Inicio), ref inicio, value);
        }
    }

    /// <summary>
    /// Fim is stored as entered, with no weekday adjustment, so Periodo's week count comes from
    /// both dates as given.
    /// </summary>
    [RuleRequiredField]
    public DateTime Fim
    {
        get => fim;
        set
        {
            if (fim == value) return;
            SetPropertyValue(nameof(Fim), ref fim, value);
        }
    }

    /// <summary>
    /// The picker offers only active circuits, and the property is hidden everywhere except as a
    /// list view column.
    /// </summary>
    [RuleRequiredField]
    [DataSourceCriteria("Ativo = True")]
    [Association("Circuito-Series"), HideInUI(HideInUI.All & ~HideInUI.ListViewColumn)]
    public Circuito Circuito { get => circuito; set => SetPropertyValue(nameof(Circuito), ref circuito, value); }

    /// <summary>
    /// Aggregated makes the visits part of the series, so they are edited with it and deleted along
    /// with it.
    /// </summary>
    [Association("Serie-Visitas"), XafDisplayName("Visitas"), Aggregated]
    public XPCollection<Visita> Visitas => GetCollection<Visita>();

    /// <summary>
    /// Reading this loads the Visitas collection.
    /// </summary>
    public int TotalVisitas => Visitas.Count;

    [RuleRequiredField]
    [XafDisplayName("Disc. Serviço"), Size(100)]
    public string TemaDiscursoServico { get => temaDiscursoServico; set => SetPropertyValue(nameof(TemaDiscursoServico), ref temaDiscursoServico, value); }

    [XafDisplayName("Cânt. final"), Size(100)]
    public Cantico TercaCanticoFinal { get => tercaCanticoFinal; set => SetPropertyValue(nameof(TercaCanticoFinal), ref tercaCanticoFinal, value); }

    [XafDisplayName("Cânt. inicial"), Size(100)]
    public Cantico CanticoDiscursoPublico { get => canticoDiscursoPublico; set => SetPropertyValue(nameof(CanticoDiscursoPublico), ref canticoDiscursoPublico, value); }

    [XafDisplayName("Cânt. final (FS)"), Size(100), ToolTip("Cântico final do final de semana")]
    public Cantico CanticoDiscursoFinal { get => canticoDiscursoFinal; set => SetPropertyValue(nameof(CanticoDiscursoFinal), ref canticoDiscursoFinal, value); }

    [XafDisplayName("Disc. Público"), Size(100)]
    public string TemaDiscursoPublico { get => temaDiscursoPublico; set => SetPropertyValue(nameof(TemaDiscursoPublico), ref temaDiscursoPublico, value); }

    [XafDisplayName("Discurso Final"), Size(100), ToolTip("Esse discurso será copiado para a visita. No entanto, você pode personalizar o discurso da visita informando outro tema no cadastro da visita à congregação.")]
    public string TemaDiscursoFinalSerie { get => temaDiscursoFinal; set => SetPropertyValue(nameof(TemaDiscursoFinalSerie), ref temaDiscursoFinal, value); }

    [Size(100)]
    [XafDisplayName("Tema AC e SM"), ToolTip("Tema do esboço para a reunião de anciãos e servos")]
    public string TemaEsbocoACSM { get => temaEsbocoACSM; set => SetPropertyValue(nameof(TemaEsbocoACSM), ref temaEsbocoACSM, value); }

    [XafDisplayName("Concluído"), ToolTip("Marque essa opção se a série já foi concluída.")]
    public bool Concluido { get => concluido; set => SetPropertyValue(nameof(Concluido), ref concluido, value); }

    public override string ToString() => Periodo;
}
