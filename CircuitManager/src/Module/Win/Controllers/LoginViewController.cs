/*
 * Customizes the Windows logon detail view for CircuitManager logon parameters and adds a second
 * accept button, "Entrar direto". Both buttons run the logon controller's own accept action. The
 * only difference is the flag direto, which is true just while the extra action forwards the
 * click; an Executing handler copies it into LoginRede on the parameters object before the logon
 * proceeds. OnActivated hooks the accept action and the view's ControlsCreated event, and
 * OnDeactivated removes both hooks. Once controls exist, editors get placeholder prompts, centered
 * text and masked passwords, and captions switch between first-access registration wording and
 * normal logon wording.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Security;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.Layout;
using DevExpress.Persistent.Base;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace CircuitManager.Module.Win.Controllers {
    public class LoginViewController : ObjectViewController<DetailView, CircuitLogonParameters> {
        /// <summary>
        /// Popup action shown next to the standard logon buttons; View_ControlsCreated later
        /// rewrites its caption.
        /// </summary>
        private readonly SimpleAction entrarDireto;
        private LogonController logon;
        /// <summary>
        /// True only inside EntrarDireto_Execute, so any other run of the accept action sends
        /// LoginRede = false.
        /// </summary>
        private bool direto;

        public LoginViewController() {
            entrarDireto = new SimpleAction(this, "EntrarDireto", PredefinedCategory.PopupActions) {
                Caption = "Entrar direto",
                ToolTip = "Entra agora e, nas próximas vezes, o Circuit Manager abre neste circuito sem pedir usuário e senha enquanto você usar esta conta do Windows. Para desligar, use o circuito no rodapé da janela."
            };
            entrarDireto.Execute += EntrarDireto_Execute;
        }

        private void EntrarDireto_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // Set before DoExecute so that Logon_Executing, which fires during that call, sees
            // true; the finally resets it even if the logon throws, so a later plain click is not
            // treated as direct.
            direto = true;
            try {
                // Does nothing when OnActivated found no LogonController.
                logon?.AcceptAction.DoExecute();
            } finally {
                direto = false;
            }
        }

        private void Logon_Executing(object sender, CancelEventArgs e) {
            // Written on every accept attempt, so LoginRede reflects which button started this
            // attempt.
            ViewCurrentObject.LoginRede = direto;
        }

        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }

        protected override void OnActivated() {
            base.OnActivated();
            // Cached so that OnDeactivated can unsubscribe from the same accept action.
            logon = Frame.GetController<LogonController>();
            if (logon != null) {
                logon.AcceptAction.Executing += Logon_Executing;
            }
            View.ControlsCreated += View_ControlsCreated;
        }

        /// <summary>
        /// Runs after the view's editors exist. FindItem looks items up by their model ids, and
        /// each formatting block below is skipped when its control is null.
        /// </summary>
        private void View_ControlsCreated(object sender, EventArgs e) {
            // Acquire a reference to the DetailView's layout manager's item object
            var imageItem = (View as CompositeView).FindItem("WinLogonImage");
            // Acquire a reference to the DetailView's editor objects 
            StringEdit? circuito = ((StringEdit)(View as CompositeView).FindItem("NovoCircuito").Control);
            IntegerEdit? numero = ((IntegerEdit)(View as CompositeView).FindItem("Numero").Control);

            StringEdit? usuario = (StringEdit)(View as CompositeView).FindItem("UserName").Control;
            LookupEdit? lookupCircuito = (LookupEdit)(View as CompositeView).FindItem("Circuito").Control;
            StringEdit? senha = (StringEdit)(View as CompositeView).FindItem("Password").Control;
            StringEdit? novaSenha = (StringEdit)(View as CompositeView).FindItem("NewPassword").Control;
            LabelControl? textologon = (LabelControl)(View as CompositeView).FindItem("LogonText").Control;
            // The first action of the LogonController is taken as the normal accept button whose
            // caption is set below.
            var entrar = Frame.GetController<LogonController>().Actions.FirstOrDefault();
            if (AppInformation.FirstAccess) {
                // On first access the logon attempt limit is raised to 999, so repeated failed
                // registration tries do not end the logon.
                Application.MaxLogonAttemptCount = 999;
                textologon.Text = "Informe o seu <b>Circuito</b> (Estado e Número), <b>Nome de Usuário</b> e crie a sua <b>Senha</b> de acesso!";
                entrar.Caption = "Cadastrar e Entrar";
                entrarDireto.Caption = "Cadastrar e Entrar direto";
            }
            else {
                textologon.Text = "Escolha o seu <b>Circuito</b> e informe o seu <b>Usuário</b> e <b>Senha</b> de acesso!";
                entrar.Caption = "Entrar";
                entrarDireto.Caption = "Entrar direto";
            }
            if (circuito != null) {
                circuito.Properties.NullValuePrompt = "Circuito";
                circuito.Properties.NullValuePromptShowForEmptyValue = true;
                circuito.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
            }

            if (numero != null) {
                numero.Properties.NullValuePrompt = "Número";
                numero.Properties.NullValuePromptShowForEmptyValue = true;
                numero.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
                // Clearing Buttons removes the editor's built-in buttons, leaving only the text
                // box.
                numero.Properties.Buttons.Clear();
            }

            if (lookupCircuito != null) {
                lookupCircuito.Properties.NullValuePrompt = "Circuito";
                lookupCircuito.Properties.NullValuePromptShowForEmptyValue = true;
                lookupCircuito.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
                lookupCircuito.Properties.Buttons.Clear();
            }

            if (usuario != null) {
                usuario.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
                usuario.Properties.NullValuePrompt = "Usuário";
                usuario.Properties.NullValuePromptShowForEmptyValue = true;
            }

            if (senha != null) {
                senha.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
                senha.Properties.NullValuePrompt = "Senha";
                senha.Properties.NullValuePromptShowForEmptyValue = true;
                // Masks typed characters with this glyph; NewPassword below gets the same mask so
                // both password fields look alike.
                senha.Properties.PasswordChar = '◉';
            }

            if (novaSenha != null) {
                novaSenha.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Center;
                novaSenha.Properties.NullValuePrompt = "Repetir Senha";
                novaSenha.Properties.NullValuePromptShowForEmptyValue = true;
                novaSenha.Properties.PasswordChar = '◉';
            }
        }

        /// <summary>
        /// Formats a layout item's tooltip against the current logon object; tooltips of other
        /// objects pass through unchanged.
        /// </summary>
        private void ToolTipController_BeforeShow(object sender, ToolTipControllerShowEventArgs e) {
            if (e.SelectedObject is XafLayoutControlItem) {
                // Provide a custom ToolTip format string.
                // Property names enclosed in curly brackets are evaluated automatically
                // and replaced with their current values.
                e.ToolTip = ObjectFormatter.Format(e.ToolTip, View.CurrentObject);
            }
        }

        protected override void OnDeactivated() {
            if (logon != null) {
                // Removes the handler from the cached controller's action so it no longer calls
                // back into this deactivated controller.
                logon.AcceptAction.Executing -= Logon_Executing;
            }
            logon = null;
            View.ControlsCreated -= View_ControlsCreated;
            base.OnDeactivated();
        }
    }    
}
