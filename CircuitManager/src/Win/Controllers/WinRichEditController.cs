/*
 * On activation, it subscribes to the frame's RichTextServiceController customization event. Every
 * rich edit control customized afterwards gets spell checking as you type and opens in print
 * layout view.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSpellChecker;
using DevExpress.XtraSpellChecker.Native;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Win.Controllers;

public class WinRichEditController : ViewController {
    protected override void OnActivated() {
        base.OnActivated();
        RichTextServiceController controller = Frame.GetController<RichTextServiceController>();
        // Without that controller in the frame, rich edit controls are left as they are.
        if (controller != null) {
            controller.CustomizeRichEditControl += Controller_CustomizeRichEditControl;
        }
    }

    private void Controller_CustomizeRichEditControl(object sender, CustomizeRichEditEventArgs e) {
        // Each control gets its own new SpellChecker with default OptionsSpelling instead of
        // sharing one.
        DevExpress.XtraSpellChecker.SpellChecker spellChecker = new DevExpress.XtraSpellChecker.SpellChecker();
        spellChecker.SetSpellCheckerOptions(e.RichEditControl, new OptionsSpelling());
        spellChecker.SpellCheckMode = SpellCheckMode.AsYouType;
        e.RichEditControl.SpellChecker = spellChecker;
        e.RichEditControl.ActiveViewType = RichEditViewType.PrintLayout;
    }
}
