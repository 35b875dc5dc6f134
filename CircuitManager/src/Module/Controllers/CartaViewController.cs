/*
 * Adds a "Duplicar Carta" action to Carta views. The action copies the selected, already saved
 * Carta into a new one, commits it through the view's ObjectSpace, points the view at the copy and
 * asks the user to rename it. Only Name, DataType and Template are copied, and the new Data is
 * today's date. The activation overrides only call their base.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;

namespace CircuitManager.Module.Controllers
{
    public class CartaViewController : ViewController
    {
        private SimpleAction duplicarCartaAction;
        private System.ComponentModel.IContainer components;

        public CartaViewController()
        {
            InitializeComponent();
            TargetObjectType = typeof(BusinessObjects.Carta);

            // "not IsNewObject(This)" hides the action for unsaved objects. The framework shows
            // ConfirmationMessage before Execute runs.
            duplicarCartaAction = new SimpleAction(this, "duplicarCartaAction", PredefinedCategory.Edit)
            {
                Caption = "Duplicar Carta",
                ImageName = "Copy",
                TargetObjectsCriteria = "not IsNewObject(This)",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                ConfirmationMessage = "Tem certeza de que deseja duplicar esta carta?"
            };
            duplicarCartaAction.Execute += Duplicar_Execute;
        }

        private void Duplicar_Execute(object sender, DevExpress.ExpressApp.Actions.SimpleActionExecuteEventArgs e)
        {
            // RequireSingleObject guarantees exactly one selected object, so the direct cast has a
            // Carta to work on.
            var carta = (BusinessObjects.Carta)View.CurrentObject;
            var novaCarta = ObjectSpace.CreateObject<BusinessObjects.Carta>();
            // Example: a Carta named "Modelo" produces "Modelo (Meu)".
            novaCarta.Name = carta.Name + " (Meu)";
            novaCarta.Data = DateTime.Now.Date;
            novaCarta.DataType = carta.DataType;
            novaCarta.Template = carta.Template;
            // CommitChanges saves everything pending in the view's ObjectSpace, not just the new
            // Carta.
            ObjectSpace.CommitChanges();
            View.Refresh();
            View.CurrentObject = novaCarta;
            Application.ShowViewStrategy.ShowMessage(
                "Carta duplicada com sucesso! \r\nPor favor, altere o nome da carta.",
                InformationType.Success,
                5000,
                InformationPosition.Bottom);

        }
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
        /// Disposes the components container when it has been created, then lets the base class
        /// release the rest.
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
