// Stand-in for DevExpress XAF Win Office and Scheduler (DevExpress.ExpressApp.Office.Win, DevExpress.ExpressApp.Scheduler.Win):
// the rich text property editor (reading and writing its member) with its customization event, the ribbon merge controller, the scheduler list editor and
// the label and status editors of appointments.
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.UI;
using System.Windows.Forms;

namespace DevExpress.ExpressApp.Office.Win
{
    public class CustomizeRichEditEventArgs(RichEditControl richEditControl, PropertyEditor propertyEditor) : EventArgs
    {
        public RichEditControl RichEditControl { get; } = richEditControl;
        public PropertyEditor PropertyEditor { get; } = propertyEditor;
    }

    /// <summary>Raises CustomizeRichEditControl for each rich text editor of the view once its control exists.</summary>
    public class RichTextServiceController : ViewController<DetailView>
    {
        public event EventHandler<CustomizeRichEditEventArgs> CustomizeRichEditControl;

        protected override void OnActivated()
        {
            base.OnActivated();
            View.CustomizeViewItemControl<RichTextPropertyEditor>(this, e => CustomizeRichEditControl?.Invoke(e, new CustomizeRichEditEventArgs((RichEditControl)e.Control, e)));
        }
    }

    /// <summary>A byte[] (Word document) or string (plain text) member edited in a rich text control.</summary>
    public class RichTextPropertyEditor(Type objectType, IModelMemberViewItem model) : PropertyEditor(objectType, model)
    {
        private bool lendo;
        public RichEditControl RichEditControl => (RichEditControl)Control;
        private bool Texto => MemberInfo?.MemberType == typeof(string);

        protected override object CreateControlCore()
        {
            var editor = new RichEditControl { Dock = DockStyle.Fill, Height = 320 };
            editor.TextChanged += (s, e) => { if (!lendo) OnControlValueChanged(); };
            return editor;
        }

        protected override void OnControlCreated() => ReadValue();

        protected override void ReadValueCore()
        {
            lendo = true;
            if (Texto) RichEditControl.Text = PropertyValue as string ?? "";
            else RichEditControl.OpenXmlBytes = PropertyValue as byte[];
            lendo = false;
        }

        protected override object GetControlValueCore() => Texto ? RichEditControl.Text : RichEditControl.OpenXmlBytes;
    }

    /// <summary>Merges the rich text editor's ribbon pages into the window's ribbon.</summary>
    public class OfficeMenuManagerController : ViewController<DetailView>
    {
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            if (Frame?.Template is RibbonForm janela && janela.Ribbon != null && View.GetItems<RichTextPropertyEditor>().Count > 0)
            {
                MergeRibbons(janela.Ribbon);
            }
        }

        protected virtual void MergeRibbons(RibbonControl ribbonControl) { }
    }
}

namespace DevExpress.ExpressApp.Scheduler.Win
{
    /// <summary>A list of events: shown as the grid's rows, and kept as appointments in its scheduler's storage.</summary>
    public class SchedulerListEditor(IModelListView model) : DevExpress.ExpressApp.Win.Editors.GridListEditor(model)
    {
        public SchedulerControl SchedulerControl { get; } = new() { Dock = DockStyle.Fill };

        public override void Refresh(ListView view)
        {
            base.Refresh(view);
            var itens = SchedulerControl.Storage.Appointments.Items;
            itens.Clear();
            foreach (var evento in view.CollectionSource.List.OfType<DevExpress.Persistent.BaseImpl.Event>())
                itens.Add(new Appointment(evento) { Subject = evento.Subject, Description = evento.Description, Location = evento.Location, Start = evento.StartOn, End = evento.EndOn, AllDay = evento.AllDay });
        }
    }

    /// <summary>An event's label or status number, picked by its position in the storage's list.</summary>
    public abstract class SchedulerIndexPropertyEditor(Type objectType, IModelMemberViewItem model) : PropertyEditor(objectType, model)
    {
        private bool lendo;
        protected abstract ComboBox CreateEditor();

        protected override object CreateControlCore()
        {
            ComboBox editor = CreateEditor();
            editor.DropDownStyle = ComboBoxStyle.DropDownList;
            editor.SelectedIndexChanged += (s, e) => { if (!lendo) OnControlValueChanged(); };
            return editor;
        }

        protected override void OnControlCreated() => ReadValue();

        protected override void ReadValueCore()
        {
            var editor = (ComboBox)Control;
            lendo = true;
            editor.SelectedIndex = PropertyValue is int i && i >= 0 && i < editor.Items.Count ? i : -1;
            lendo = false;
        }

        protected override object GetControlValueCore() => Math.Max(((ComboBox)Control).SelectedIndex, 0);
    }

    public class SchedulerLabelPropertyEditor(Type objectType, IModelMemberViewItem model) : SchedulerIndexPropertyEditor(objectType, model)
    {
        protected override ComboBox CreateEditor() => new AppointmentLabelEdit { Storage = new SchedulerDataStorage() };
    }

    public class SchedulerStatusPropertyEditor(Type objectType, IModelMemberViewItem model) : SchedulerIndexPropertyEditor(objectType, model)
    {
        protected override ComboBox CreateEditor() => new AppointmentStatusEdit { Storage = new SchedulerDataStorage() };
    }
}
