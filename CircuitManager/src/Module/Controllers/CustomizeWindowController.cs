/*
 * Adds a fixed version text to the window's status messages. It subscribes to
 * WindowTemplateController's CustomizeWindowStatusMessages event on activation and unsubscribes on
 * deactivation.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;

namespace CircuitManager.Module.Controllers
{
    public class CustomizeWindowController : WindowController
    {
        protected override void OnActivated()
        {
            base.OnActivated();
            Frame.GetController<WindowTemplateController>().CustomizeWindowStatusMessages += Controller_CustomizeWindowStatusMessages;
        }
        private void Controller_CustomizeWindowStatusMessages(object sender, CustomizeWindowStatusMessagesEventArgs e)
        {
            e.StatusMessages.Add("Versão: 26.2.10");
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            // Detaching here matches the subscription made in OnActivated, so the handler does not
            // stay attached to the frame's WindowTemplateController after this controller
            // deactivates.
            Frame.GetController<WindowTemplateController>().CustomizeWindowStatusMessages -= Controller_CustomizeWindowStatusMessages;
        }
    }
}
