/*
 * On window activation, switches to the WXI compact skin when a different skin is active and
 * applies the application theme, then watches template changes so ribbon forms that store settings
 * get a handler for when their settings reload.
 */
using System;
using CircuitManager.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.LookAndFeel;

using DevExpress.Xpo;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars.Ribbon.ViewInfo;


public class CustomizeRibbonController : WindowController
{
    protected override void OnActivated()
    {
        base.OnActivated();
        // Only the skin name is compared, so an active WXI skin in any style is left as it is.
        if (UserLookAndFeel.Default.ActiveSkinName != "WXI")
        {
            UserLookAndFeel.Default.SetSkinStyle(SkinStyle.WXICompact);
        }
        Aparencia.AplicarTema();
        Window.TemplateChanged += Window_TemplateChanged;
    }

    private void Window_TemplateChanged(object sender, EventArgs e)
    {
        if (Window.Template is RibbonForm && Window.Template is ISupportStoreSettings)
        {
            ((ISupportStoreSettings)Window.Template).SettingsReloaded += OnFormReadyForCustomizations;
        }
    }

    private void OnFormReadyForCustomizations(object sender, EventArgs e)
    {
    }

    protected override void OnDeactivated()
    {
        // Unsubscribing here keeps a deactivated controller from reacting to later template
        // changes.
        Window.TemplateChanged -= Window_TemplateChanged;
        base.OnDeactivated();
    }
}
