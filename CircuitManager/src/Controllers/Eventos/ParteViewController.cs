/*
 * Adds one action to list views of AssembleiaParte records that hands the single selected saved
 * part to MeetingTimerManager.ProgramaToMeet. It makes the same call as
 * ParteProgramaDesignacaoViewController does with a designation's part.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects.Eventos;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace CircuitManager.Controllers.Eventos {
    public class ParteViewController : ViewController {
        private SimpleAction meetingtimerAction;

        public ParteViewController() {
            TargetObjectType = typeof(AssembleiaParte);
            TargetViewType = ViewType.ListView;

            // Exactly one persisted part must be selected before the action is enabled.
            meetingtimerAction = new SimpleAction(this, "meetingtimerAssembleiaAction", PredefinedCategory.Export) {
                Caption = "Meeting Timer - Programa",
                ImageName = "meetingtimercolor",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            meetingtimerAction.Execute += MeetingtimerAction_Execute;
        }

        private void MeetingtimerAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var obj = (AssembleiaParte)e.CurrentObject;
            MeetingTimerManager.ProgramaToMeet(obj);
        }

        /// <summary>
        /// These lifecycle overrides only call the base implementation.
        /// </summary>
        protected override void OnActivated() {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }
    }
}
