/*
 * Hides the New action in views whose objects implement IEditorInLoco without deactivating it. The
 * action stays active, but the two frame controllers are told its control is already handled, so
 * no control is created or registered for it. Handlers are attached in OnActivated and detached in
 * OnDeactivated.
 */
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates.ActionControls;
using System;
using System.ComponentModel;

namespace CircuitManager.Controllers
{
    public class HideNewActionWithoutDeactivationViewController : ViewController
    {
        private ActionControlsSiteController actionControlsSiteController;
        private FillActionContainersController fillActionsController;

        public HideNewActionWithoutDeactivationViewController()
        {
            TargetObjectType = typeof(IEditorInLoco);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Either controller may be absent from the frame, hence the null checks. The instances
            // are kept in fields so OnDeactivated detaches from the same objects.
            actionControlsSiteController = Frame.GetController<ActionControlsSiteController>();
            if (actionControlsSiteController != null)
            {
                actionControlsSiteController.CustomAddActionControlToContainer +=
                    actionControlsSiteController_CustomAddActionControlToContainer;
            }

            fillActionsController = Frame.GetController<FillActionContainersController>();
            if (fillActionsController != null)
            {
                fillActionsController.CustomRegisterActionInContainer +=
                    fillActionsController_CustomRegisterActionInContainer;
            }
        }

        /// <summary>
        /// Matches the action Id exactly. Every other action is left to the default handling.
        /// </summary>
        void DisableActionControlCreation(HandledEventArgs args, string actionId)
        {
            if (actionId == "New")
            {
                args.Handled = true;  // Disable the creation of the control for the 'New' Action
            }
        }
        void fillActionsController_CustomRegisterActionInContainer(object sender, CustomRegisterActionInContainerEventArgs e)
        {
            DisableActionControlCreation(e, e.Action.Id);
        }
        void actionControlsSiteController_CustomAddActionControlToContainer(object sender,
            CustomAddActionControlEventArgs e)
        {
            DisableActionControlCreation(e, e.Action.Id);
        }

        /// <summary>
        /// Detaching keeps the frame's controllers from calling into this controller after it is
        /// deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            if (actionControlsSiteController != null)
            {
                actionControlsSiteController.CustomAddActionControlToContainer -=
                    actionControlsSiteController_CustomAddActionControlToContainer;
            }
            if (fillActionsController != null)
            {
                fillActionsController.CustomRegisterActionInContainer -=
                    fillActionsController_CustomRegisterActionInContainer;
            }
            base.OnDeactivated();
        }
    }
}
