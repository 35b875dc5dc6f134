/*
 * Activates only on the standard logon parameters detail view, where it attaches a handler to the
 * ViewControlsCreated event of the frame's WinTextEditController.
 */
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;

namespace CircuitManager.Win.Controllers;

public class WinTextEditController : ViewController {
    public WinTextEditController() {
        // TargetViewId makes the framework activate this controller only for the view with this
        // id.
        TargetViewId = "AuthenticationStandardLogonParameters_DetailView";
    }

    protected override void OnActivated() {
        base.OnActivated();

        WinTextEditController controller = Frame.GetController<WinTextEditController>();
        if (controller != null) {
            controller.ViewControlsCreated += Controller_ViewControlsCreated;
        }
    }

    private void Controller_ViewControlsCreated(object sender, EventArgs e) {

    }
}
