using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Templates;
using CircuitManager.Module.Models;

public class ListViewHideToolBarController : ViewController<DevExpress.ExpressApp.ListView>
{
    public ListViewHideToolBarController()
    {
        // Applies only to list views whose object type implements IHideToolBar.
        TargetObjectType = typeof(IHideToolBar);
    }

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        // The frame's actions stay available; only the toolbar that shows them is hidden.
        if (Frame.Template is ISupportActionsToolbarVisibility template)
        {
            template.SetVisible(false);
        }
    }
}
