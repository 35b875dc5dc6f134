/*
 * Takes over the navigation item with Id "@CircuitoAtivo" in the main window. Instead of the view
 * the framework would create, it opens a read-only DetailView of the Circuito whose key is
 * AppInformation.CircuitoId. The Execute handler is attached to ShowNavigationItemController's
 * action on activation and detached from it on deactivation.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.Controllers
{
    public class CircuitoAtivoViewController : WindowController
    {
        private System.ComponentModel.IContainer components;

        public CircuitoAtivoViewController()
        {
            this.TargetWindowType = WindowType.Main;
        }
        protected override void OnActivated()
        {
            base.OnActivated();

            // The navigation controller may be absent from the frame, so both subscribing here and
            // unsubscribing later are guarded.
            var navController = Frame.GetController<ShowNavigationItemController>();
            if (navController != null)
            {
                navController.ShowNavigationItemAction.Execute += ShowNavigationItemAction_Execute;
            }
        }
        private void ShowNavigationItemAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            // Any other navigation item passes through untouched.
            if (e.SelectedChoiceActionItem.Id == "@CircuitoAtivo")
            {
                // Impede o DevExpress de tentar lançar uma nova janela Modal automática
                e.ShowViewParameters.CreatedView = null;

                // Executa sua lógica customizada
                ExecuteCustomLogic();
            }
        }
        private void ExecuteCustomLogic()
        {
            // The detail view gets its own object space, passed as root (the true argument to
            // CreateDetailView).
            var os = Application.CreateObjectSpace(typeof(Circuito));

            var circuito = os.GetObjectByKey<Circuito>(AppInformation.CircuitoId);
            // If no Circuito matches the key, nothing opens, since the framework's own view was
            // already cancelled.
            if (circuito != null)
            {
                var dv = Application.CreateDetailView(os, circuito, true);
                // ViewEditMode.View opens the Circuito for reading only.
                dv.ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.View;

                Application.ShowViewStrategy.ShowViewFromCommonView(dv, null, null);
            }
        }
        protected override void OnDeactivated()
        {
            var navController = Frame.GetController<ShowNavigationItemController>();
            if (navController != null)
            {
                navController.ShowNavigationItemAction.Execute -= ShowNavigationItemAction_Execute;
            }
            base.OnDeactivated();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
