/*
 * Adds a reports-category action named "Programa do Congresso" to list views of Presidencia
 * objects. Its handler reads the view's current object. The controller also owns a component
 * container, which InitializeComponent creates and Dispose releases.
 */
using CircuitManager.Controllers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Templates;
using DevExpress.XtraReports.UI;
using System.ComponentModel;

namespace CircuitManager.Controllers.Eventos
{
    public class VerificarAtividadesViewController : ViewController<DevExpress.ExpressApp.ListView>
    {
        SimpleAction designacoesAction;
        private IContainer components;

        public VerificarAtividadesViewController()
        {
            // Runs before the action is built, so that components exists for Dispose.
            InitializeComponent();

            TargetObjectType = typeof(CircuitManager.Module.BusinessObjects.Eventos.Congressos.Presidencia);

            // Independent selection means selection does not gate the action, while the criteria
            // still exclude objects that are not yet saved.
            designacoesAction = new SimpleAction(this, "congressoPresidenciaAtividadesAction", DevExpress.Persistent.Base.PredefinedCategory.Reports)
            {
                Caption = "Programa do Congresso",
                ImageName = "InsertTableOfContents",
                SelectionDependencyType = SelectionDependencyType.Independent,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.Caption
            };
            designacoesAction.Execute += DesignacoesAction_Execute;
        }

        private void DesignacoesAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Reads the focused object of the list view, which may be null when nothing is
            // focused.
            var obj = View.CurrentObject;
        }


        /// <summary>
        /// The activation, controls-created and deactivation overrides only forward to the base
        /// class.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }
        /// <summary>
        /// Disposes the container only for explicit disposal and only if InitializeComponent
        /// created it, then always lets the base class dispose.
        /// </summary>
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
