using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using CircuitManager.Module.Win.Controllers;
using System.ComponentModel;

namespace CircuitManager.Module.Controllers;

// For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController.
public class VisitaSavingViewController : ViewController
{
    private VisitaManager VisitaManager;
    private IContainer components;

    public VisitaSavingViewController()
    {
        InitializeComponent();
        // Target required Views (via the TargetXXX properties) and create their Actions.
        TargetObjectType = typeof(Visita);
        TargetViewType = ViewType.DetailView;
    }
    /// <summary>
    /// Runs each time a visit detail view opens and commits at once, so just opening a visit can
    /// save changes.
    /// </summary>
    protected override void OnActivated()
    {
        base.OnActivated();
        // Perform various tasks depending on the target View.
        var visita = (Visita)View.CurrentObject;

        // Visits without a congregation are left untouched, with nothing committed.
        if (visita?.Congregacao == null) return;

        VisitaManager = new VisitaManager(ObjectSpace);

        VisitaManager.CompletarAtividades(visita);

        // Only parallel visits get a substitute report, and one is made only if it is missing, so
        // opening the visit again does not add another.
        if (visita.RelatorioSubstituto is null && visita.Paralelo)
        {
            visita.RelatorioSubstituto = ObjectSpace.CreateObject<VisitaSubstituto>();
        }

        ObjectSpace.CommitChanges();
    }
    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        // Access and customize the target View control.
    }
    protected override void OnDeactivated()
    {
        // Unsubscribe from previously subscribed events and release other references and resources.
        base.OnDeactivated();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
    }
}
