/*
 * Adds a "Duplicar Email" action to ModeloEmail views. It copies the current object's Name,
 * DataType and Template into a new ModeloEmail, saves it, and moves the view to the copy. The
 * action needs exactly one selected, already saved object and asks for confirmation first. The
 * other overrides only call their base methods.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Controllers
{
    public class EmailViewController : ViewController
    {
        private SimpleAction duplicarEmailAction;
        private System.ComponentModel.IContainer components;

        public EmailViewController()
        {
            InitializeComponent();

            TargetObjectType = typeof(ModeloEmail);

            duplicarEmailAction = new SimpleAction(this, "duplicarEmailAction", DevExpress.Persistent.Base.PredefinedCategory.View);
            duplicarEmailAction.Caption = "Duplicar Email";
            duplicarEmailAction.ImageName = "Copy";
            // The criteria disables the action for objects that have not been saved yet.
            duplicarEmailAction.TargetObjectsCriteria = "not IsNewObject(This)";
            duplicarEmailAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
            duplicarEmailAction.ConfirmationMessage = "Tem certeza de que deseja duplicar este e-mail?";

            duplicarEmailAction.Execute += Duplicar_Execute;
        }
        private void Duplicar_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            ModeloEmail origem = (ModeloEmail)View.CurrentObject;

            ModeloEmail novo = ObjectSpace.CreateObject<ModeloEmail>();
            // For example, a template named "Boas-vindas" is copied as "Boas-vindas (Meu)". Only
            // these three properties are copied; any others keep the defaults of a new object.
            novo.Name = origem.Name + " (Meu)";
            novo.DataType = origem.DataType;
            novo.Template = origem.Template;

            // CommitChanges saves every pending change in the view's object space, not just the
            // new copy.
            ObjectSpace.CommitChanges();
            View.Refresh();
            // The copy becomes the current object after the refresh, so the user lands on it to
            // rename it, as the message asks.
            View.CurrentObject = novo;
            Application.ShowViewStrategy.ShowMessage($"Email duplicado com sucesso! \r\nPor favor, altere o nome da e-mail para a descrição desejada.", InformationType.Success, 5000, InformationPosition.Top);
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

        #region Context Menu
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
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
