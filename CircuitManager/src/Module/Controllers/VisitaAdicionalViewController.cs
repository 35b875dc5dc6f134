/*
 * Adds a popup action to a Visita detail view that creates a parallel visit with a substitute.
 * Opening the action builds a fixed-size dialog over a VisitaPararelaDialogObject in its own
 * object space, seeded with the current visit's Serie key. On confirm, the current view's changes
 * are committed, the dialog's Congregacao and SupSubstitutoParalelo are required, and a new Visita
 * built from the current visit is created in the view's object space and committed.
 */
using CircuitManager.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.BaseImpl;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.Controllers
{
    // For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController.
    public class VisitaAdicionalViewController : ViewController
    {
        private PopupWindowShowAction visitaParalelaAction;
        private System.ComponentModel.IContainer components;

        public VisitaAdicionalViewController()
        {
            // Target required Views (via the TargetXXX properties) and create their Actions.
            InitializeComponent();
            this.TargetObjectType = typeof(CircuitManager.Module.BusinessObjects.Visita);
            this.TargetViewType = ViewType.DetailView;
            this.visitaParalelaAction = new PopupWindowShowAction(this, "VisitaParalelaComSubstituto", DevExpress.Persistent.Base.PredefinedCategory.RecordEdit);
            this.visitaParalelaAction.Caption = "Visita Paralela com Substituto";
            this.visitaParalelaAction.ImageName = @"AssignTask";
            // Enabled only for a visit that has been saved, is not concluded and whose Tipo has
            // Visita set to true.
            this.visitaParalelaAction.TargetObjectsCriteria = @"not IsNewObject(This) And Concluida = False And Tipo.Visita = True";
            this.visitaParalelaAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
            visitaParalelaAction.CustomizePopupWindowParams += VisitaParalelaAction_CustomizePopupWindowParams;
            visitaParalelaAction.Execute += VisitaParalelaAction_Execute;
        }

        private void VisitaParalelaAction_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            // The dialog opens at a fixed 600 by 350 size that the user cannot resize.
            e.Size = new System.Drawing.Size(600, 350);
            e.IsSizeable = false;

            var visita = (Visita)View.CurrentObject;
            // The dialog has its own object space, separate from the view's, so anything picked
            // there must be brought over with GetObject before the view's space uses it.
            var os = Application.CreateObjectSpace(typeof(VisitaPararelaDialogObject));
            var obj = new VisitaPararelaDialogObject();
            
            obj.SeieOid = visita.Serie.Oid;
            
          
            e.View = Application.CreateDetailView(os, obj);
        }

        private void VisitaParalelaAction_Execute(object sender, PopupWindowShowActionExecuteEventArgs e)
        {
            // Saves pending edits of the current visit first, even when the dialog input is then
            // rejected below, so the final commit carries the new visit rather than both sets of
            // changes.
            ObjectSpace.CommitChanges();

            var visita = (Visita)View.CurrentObject;
            var visitaParalelaDialogObject = (VisitaPararelaDialogObject)e.PopupWindowViewCurrentObject;

            // Both fields are required: setting CanCloseWindow to false keeps the popup open with
            // its entries so the user can complete them, and no visit is created.
            if ((visitaParalelaDialogObject.Congregacao is null) || (visitaParalelaDialogObject.SupSubstitutoParalelo is null))
            {
                Application.ShowViewStrategy.ShowMessage("Preencha a congregação e o Sup. Substituto!", InformationType.Error, 3000);
                e.CanCloseWindow = false;
                return;
            }

            // The new visit is created in the view's object space; date, series, type and the hymn
            // and theme fields are copied from the current visit, while congregation and
            // substitute come from the dialog.
            var visitaParalela = ObjectSpace.CreateObject<Visita>();
            visitaParalela.Data = visita.Data;
            // GetObject brings the congregation picked in the dialog's object space into this one;
            // assigning the dialog's instance directly would link objects from two object spaces.
            visitaParalela.Congregacao = ObjectSpace.GetObject(visitaParalelaDialogObject.Congregacao);
            visitaParalela.Serie = visita.Serie;
            visitaParalela.Tipo = visita.Tipo;
            // Links to the congregation's visit with the latest DataFinal before this one joined it,
            // or to none if it had no visits.
            visitaParalela.VisitaAnterior = visitaParalela.Congregacao?.Visitas.Where(o => o != visitaParalela).OrderBy(o => o.DataFinal).LastOrDefault();
            // Status flags start cleared, so the new visit is open with no notices or forms sent,
            // whatever the current visit's state.
            visitaParalela.Concluida = false;
            visitaParalela.AvisoEnviadoBetel = false;
            visitaParalela.AvisoEnviadoCongregacao = false;
            visitaParalela.FormulariosEnviados = false;
            visitaParalela.CanticoDeSentinela = visita.CanticoDeSentinela;
            visitaParalela.TemaDiscursoFinal = visita.TemaDiscursoFinal;
            visitaParalela.TercaCanticoInicial = visita.TercaCanticoInicial;
            visitaParalela.TercaCanticoMeio = visita.TercaCanticoMeio;
            visitaParalela.SupSubstitutoParalelo = ObjectSpace.GetObject(visitaParalelaDialogObject.SupSubstitutoParalelo);

            ObjectSpace.CommitChanges();

            Application.ShowViewStrategy.ShowMessage("Visita paralela criada com sucesso!", InformationType.Success, 3000);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Perform various tasks depending on the target View.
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
}
