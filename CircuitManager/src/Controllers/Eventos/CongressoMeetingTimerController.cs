/*
 * Adds an image-only Meeting Timer button to detail views of saved CongressoPrograma objects. The
 * button hands the program's owning Congresso to MeetingTimerManager.ProgramaToMeet. The lifecycle
 * overrides only call their base methods.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace CircuitManager.Controllers.Eventos;

public class CongressoMeetingTimerController : ViewController
{
    private SimpleAction congressoMeetingtimerAction;

    public CongressoMeetingTimerController()
    {
        TargetObjectType = typeof(CongressoPrograma);
        TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;

        // Single selection plus the not-new criteria keep the button disabled until the program
        // has been saved. PaintStyle Image shows the icon without its caption.
        congressoMeetingtimerAction = new SimpleAction(this, "congressoMeetingtimerAction", PredefinedCategory.Export)
        {
            Caption = "Meeting Timer",
            ImageName = "meetingtimercolor",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            TargetObjectsCriteria = "not IsNewObject(This)",
            PaintStyle = ActionItemPaintStyle.Image,
        };
        congressoMeetingtimerAction.Execute += MeetingtimerAction_Execute;
    }
    private void MeetingtimerAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        // The whole congress is passed on, not the single program; e.CurrentObject is the program
        // shown in the detail view.
        MeetingTimerManager.ProgramaToMeet((e.CurrentObject as CongressoPrograma).Congresso);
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
}
