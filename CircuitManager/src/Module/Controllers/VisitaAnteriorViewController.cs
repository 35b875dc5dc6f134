/*
 * Adds two actions about a visit's link to its previous visit: one recomputes VisitaAnterior from
 * the stored visits and refreshes activities through VisitaManager, the other opens the linked
 * previous visit read-only in a popup. Both need exactly one selected object.
 */
using System;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using CircuitManager.Module.Win.Controllers;

namespace CircuitManager.Module.Controllers;

// For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController.
public class VisitaAnteriorViewController : ViewController
{
    public VisitaAnteriorViewController()
    {
        // Reajustar needs one selected visit that has a congregation, since the search below reads
        // visita.Congregacao.Oid.
        var ajusteVisitaAction = new SimpleAction(this, "AjustarVisita", "VisitaAnteriorCategory") { ImageName = "Actions_Refresh", Caption = "Reajustar", TargetObjectType = typeof(Visita), SelectionDependencyType = SelectionDependencyType.RequireSingleObject, TargetObjectsCriteria = "[Congregacao] Is Not Null" };
        ajusteVisitaAction.Execute += AjustarVisita_Execute;

        var showDetailViewAction = new PopupWindowShowAction(this, "Visita Anterior", "VisitaAnteriorCategory")
        {
            ImageName = "BO_Task",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            TargetObjectsCriteria = "VisitaAnterior is not null",
        };
        showDetailViewAction.CustomizePopupWindowParams += showDetailViewAction_CustomizePopupWindowParams;
    }

    private void AjustarVisita_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        var visita = (Visita)View.CurrentObject;
        // Takes the same congregation's visits, excluding this one, whose Data is strictly before
        // this visit's, and keeps the latest: with others on days 10 and 40 and this one on day
        // 70, day 40 is linked; with none earlier the link becomes null.
        visita.VisitaAnterior = ObjectSpace.GetObjects<Visita>().Where(w => w.Congregacao is not null && w.Congregacao.Oid == visita.Congregacao.Oid && w.Oid != visita.Oid && w.Data < visita.Data).OrderByDescending(o => o.Data).FirstOrDefault();
        var vm = new VisitaManager(ObjectSpace);
        // Activities are refreshed after the link changes, and one commit saves both, including a
        // null link.
        vm.AtualizarAtividades(visita);
        ObjectSpace.CommitChanges();

        if (visita.VisitaAnterior is null)
        {
            Application.ShowViewStrategy.ShowMessage("Não encontramos registro de visita anterior!", InformationType.Warning, 10000, InformationPosition.Top);
            return;
        }

        Application.ShowViewStrategy.ShowMessage($"Ajustamos a visita anterior para {visita.VisitaAnterior.DataCompleta}!", InformationType.Success, 10000, InformationPosition.Top);
    }

    void showDetailViewAction_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
    {
        var currentVisit = (Visita)View.CurrentObject;
        // A new object space holds the popup's copy; GetObject loads the previous visit into it,
        // and the view opens read-only.
        var os = Application.CreateObjectSpace(View.ObjectTypeInfo.Type);
        var objectTrip = os.GetObject(currentVisit.VisitaAnterior);

        if (objectTrip is not null)
        {
            var detailView = Application.CreateDetailView(os, objectTrip);
            detailView.ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.View;
            e.View = detailView;
        }
    }
}
