/*
 * Caches the first Configuracao found in the detail view's object space when the controller
 * activates, and gives subclasses a hook to adjust property editors. PropertyEditorCreated passes
 * each editor to SetControlMaskSettings, an empty virtual method for subclasses to override, but
 * only while the view has a current object.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Controllers
{
    public class ChangeMaskControllerBase<T> : ObjectViewController<DetailView, T> where T : BaseObject
    {
        public Configuracao Config { get; set; }

        protected override void OnActivated()
        {
            base.OnActivated();
            // A Config value assigned before activation is kept. FindObject with a null criteria
            // returns the first Configuracao it finds, or null if there is none.
            if (Config == null)
                Config = ObjectSpace.FindObject<Configuracao>(null);
        }

        public void PropertyEditorCreated(PropertyEditor propertyEditor)
        {
            UpdateMaskSettings(propertyEditor);
        }
        private void UpdateMaskSettings(PropertyEditor propertyEditor)
        {
            if (ViewCurrentObject != null)
                SetControlMaskSettings(propertyEditor);
        }
        protected virtual void SetControlMaskSettings(PropertyEditor propertyEditor)
        {
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }
    }
}
