/*
 * Puts a drop-down button in the main ribbon form's status bar that shows the current circuit and
 * offers a menu to switch circuits or toggle Windows-account login. The button and its menu are
 * created on activation, rebuilt whenever the frame template changes, and removed on deactivation.
 * The menu is refilled on every opening from a fresh object space. Picking another circuit stores
 * it and logs off with CircuitAuthentication.TrocandoCircuito raised, while the toggle rewrites
 * the Windows login records before saving the preference.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using System;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Security;
using System.Linq;

namespace CircuitManager.Controllers {
    // Botao no rodape do programa: mostra o circuito em que esta e permite trocar de circuito
    // ou escolher se o usuario entra com ou sem pedir senha.
    public class CircuitoRodapeController : WindowController {
        /// <summary>
        /// Created together by Criar and cleared together by Remover; a non-null botao means both
        /// exist.
        /// </summary>
        BarButtonItem botao;
        PopupMenu menu;

        public CircuitoRodapeController() {
            TargetWindowType = WindowType.Main;
        }

        protected override void OnActivated() {
            base.OnActivated();
            // Criar alone does nothing while the template is not a RibbonForm, so the event lets a
            // later template still get the button.
            Frame.TemplateChanged += Frame_TemplateChanged;
            Criar();
        }

        protected override void OnDeactivated() {
            Frame.TemplateChanged -= Frame_TemplateChanged;
            Remover();
            base.OnDeactivated();
        }

        void Frame_TemplateChanged(object sender, EventArgs e) {
            // Criar returns early while botao is set, so the old button must be removed first or
            // it would stay on the old ribbon manager.
            Remover();
            Criar();
        }

        void Criar() {
            if(botao != null)
                return;
            var janela = Frame.Template as RibbonForm;
            // Without a ribbon form and status bar nothing is created and Remover stays a no-op.
            if(janela == null || janela.StatusBar == null)
                return;
            var ribbon = janela.Ribbon;

            menu = new PopupMenu(ribbon.Manager) { Ribbon = ribbon };
            menu.BeforePopup += Menu_BeforePopup;

            botao = new BarButtonItem(ribbon.Manager, "Circuito: " + AppInformation.CircuitoName) {
                ButtonStyle = BarButtonStyle.DropDown,
                ActAsDropDown = true,
                DropDownControl = menu,
                Hint = "Trocar o circuito ou a forma de entrar no Circuit Manager"
            };
            // True starts a new group, separating the button from earlier status bar items.
            janela.StatusBar.ItemLinks.Add(botao, true);
        }

        void Remover() {
            if(botao == null)
                return;
            // Unhooked before disposal so the disposed menu holds no reference to this controller.
            menu.BeforePopup -= Menu_BeforePopup;
            menu.Dispose();
            botao.Dispose();
            menu = null;
            botao = null;
        }

        void Menu_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e) {
            // Items from the previous opening are disposed and cleared, so each popup shows
            // current data and items do not pile up in the manager.
            foreach(var link in menu.ItemLinks.Cast<BarItemLink>().ToList())
                link.Item.Dispose();
            menu.ItemLinks.Clear();
            var bar = menu.Manager;

            using(var objectSpace = Application.CreateObjectSpace(typeof(Circuito))) {
                foreach(var circuito in objectSpace.GetObjects<Circuito>().OrderBy(c => c.Descricao)) {
                    // Checked only for the circuit whose Oid equals AppInformation.CircuitoId; the
                    // Oid kept in Tag is read back by Circuito_ItemClick.
                    var item = new BarCheckItem(bar, circuito.Oid == AppInformation.CircuitoId) {
                        Caption = circuito.Descricao,
                        Tag = circuito.Oid
                    };
                    item.ItemClick += Circuito_ItemClick;
                    menu.ItemLinks.Add(item);
                }
            }

            // Checked when the Windows-login preference is on; true on Add places it in its own
            // group below the circuits.
            var rede = new BarCheckItem(bar, PreferenciasLogin.Rede) {
                Caption = "Entrar direto",
                Hint = "Login de rede: abre neste circuito sem pedir usuário e senha enquanto você estiver na conta " +
                    PreferenciasLogin.ContaWindows + "."
            };
            rede.ItemClick += Rede_ItemClick;
            menu.ItemLinks.Add(rede, true);
        }

        void Circuito_ItemClick(object sender, ItemClickEventArgs e) {
            var id = (Guid)e.Item.Tag;
            // Clicking the circuit already in use does nothing.
            if(id == AppInformation.CircuitoId)
                return;
            var direto = PreferenciasLogin.Rede;
            if(XtraMessageBox.Show("Trocar para o circuito " + e.Item.Caption + "?\n\nAs telas abertas serão fechadas e o Circuit Manager " +
                (direto ? "entra de novo já nesse circuito." : "pede usuário e senha para entrar nele."),
                "Trocar circuito", System.Windows.Forms.MessageBoxButtons.OKCancel,
                System.Windows.Forms.MessageBoxIcon.Question) != System.Windows.Forms.DialogResult.OK)
                return;
            PreferenciasLogin.DefinirCircuito(id);
            // The flag is raised only for the duration of LogOff, and finally resets it even if
            // LogOff throws.
            CircuitAuthentication.TrocandoCircuito = true;
            try {
                Application.LogOff();
            } finally {
                CircuitAuthentication.TrocandoCircuito = false;
            }
        }

        // Liga ou desliga o login automatico pela conta do Windows, sem o usuario decorar
        // nenhum nome: o programa grava sozinho o login Windows da pessoa no cadastro de usuarios.
        void Rede_ItemClick(object sender, ItemClickEventArgs e) {
            // Each click inverts the saved preference.
            var ligar = !PreferenciasLogin.Rede;
            var conta = PreferenciasLogin.ContaWindows;
            using(var objectSpace = Application.CreateObjectSpace(typeof(ApplicationUserLoginInfo))) {
                var usuario = objectSpace.GetObject((ApplicationUser)SecuritySystem.CurrentUser);
                // Collects every Windows-provider login whose key matches this account, ignoring
                // case, whichever user owns it.
                var logins = objectSpace.GetObjects<ApplicationUserLoginInfo>()
                    .Where(i => i.LoginProviderName == SecurityDefaults.WindowsAuthenticationProviderName &&
                        string.Equals(i.ProviderUserKey, conta, StringComparison.OrdinalIgnoreCase))
                    .ToList();
                // Turning on deletes records owned by other users and keeps the current user's;
                // turning off deletes them all.
                foreach(var login in logins.Where(i => !ligar || i.User != usuario))
                    objectSpace.Delete(login);
                // Creates a record only when the current user has none, so repeated toggles never
                // duplicate it.
                if(ligar && !logins.Any(i => i.User == usuario))
                    ((ISecurityUserWithLoginInfo)usuario).CreateUserLoginInfo(SecurityDefaults.WindowsAuthenticationProviderName, conta);
                objectSpace.CommitChanges();
            }
            // Saved after the commit, so a failed commit leaves the preference unchanged.
            PreferenciasLogin.Salvar(AppInformation.CircuitoId, ligar);
            Application.ShowViewStrategy.ShowMessage(ligar
                ? "Pronto: nas próximas vezes o Circuit Manager entra direto no circuito " + AppInformation.CircuitoName + " com a conta " + conta + "."
                : "Pronto: nas próximas vezes o Circuit Manager vai pedir usuário e senha.",
                InformationType.Success, 3000);
        }
    }
}
