/*
 * In the main window only, hides the model editor, skin configuration, validate-all-contexts and
 * about actions by adding a false entry to each action's Active list.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.ExpressApp.Validation.AllContextsView;
namespace CircuitManager.Module.Controllers;

public class GetActionController : WindowController
{
    public GetActionController() : base()
    {
        TargetWindowType = WindowType.Main;
    }
    protected override void OnActivated()
    {
        base.OnActivated();

        Frame.GetController<EditModelController>()?.EditModelAction.Active.SetItemValue("AlwaysActive", false);
        Frame.GetController<ConfigureSkinController>()?.ConfigureSkinAction.Active.SetItemValue("myReason", false);
        // Unlike the other lines, this one requires ShowAllContextsController to be present in the
        // frame.
        Frame.GetController<ShowAllContextsController>().ValidateAction.Active.SetItemValue("myReason", false);
        Frame.GetController<AboutInfoController>()?.AboutInfoAction.Active.SetItemValue("AlwaysActive", false);
    }

}
