// Stand-in for DevExpress tab, wizard, vertical grid, splash screen and wait form controls (DevExpress.XtraTab, .XtraWizard, .XtraVerticalGrid, .XtraSplashScreen, .XtraWaitForm): the members the program calls, on System.Windows.Forms controls.
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace DevExpress.XtraTab
{
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        public XtraTabPage SelectedTabPage { get => SelectedTab as XtraTabPage; set => SelectedTab = value; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A TabPage; hiding it takes it out of its TabControl and showing it puts it back where it was.</summary>
    public class XtraTabPage : TabPage
    {
        bool visible = true;
        TabControl home;
        int homeIndex;
        /// <summary>
        /// Hiding here removes the page from TabPages, so Count and IndexOf skip it until it is
        /// shown again; DevExpress keeps a hidden page in TabPages and only hides its header.
        /// </summary>
        public bool PageVisible
        {
            get => visible;
            set
            {
                if (visible == value) return;
                visible = value;
                if (!value && Parent is TabControl tabs)
                {
                    (home, homeIndex) = (tabs, tabs.TabPages.IndexOf(this));
                    tabs.TabPages.Remove(this);
                }
                else if (value && home != null)
                {
                    home.TabPages.Insert(Math.Min(homeIndex, home.TabPages.Count), this);
                    home = null;
                }
            }
        }
    }
}

namespace DevExpress.XtraWizard
{
    public enum Direction { Forward, Backward }

    public delegate void WizardPageValidatingEventHandler(object sender, WizardPageValidatingEventArgs e);
    public class WizardPageValidatingEventArgs(Direction direction) : EventArgs
    {
        public Direction Direction { get; } = direction;
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }
    public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);
    public class WizardCommandButtonClickEventArgs(BaseWizardPage page) : EventArgs
    {
        public BaseWizardPage Page { get; } = page;
        public bool Handled { get; set; }
    }
    public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);
    public class WizardPageChangedEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction) : EventArgs
    {
        public BaseWizardPage PrevPage { get; } = prevPage;
        public BaseWizardPage Page { get; } = page;
        public Direction Direction { get; } = direction;
    }

    public class BaseWizardPage : Panel
    {
        public bool AllowBack { get; set; } = true;
        public event WizardPageValidatingEventHandler PageValidating;
        internal bool Validate(Direction direction)
        {
            var e = new WizardPageValidatingEventArgs(direction);
            PageValidating?.Invoke(this, e);
            if (!e.Valid && !string.IsNullOrEmpty(e.ErrorText)) MessageBox.Show(e.ErrorText, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return e.Valid;
        }
    }
    public class WizardPage : BaseWizardPage
    {
        public string DescriptionText { get; set; } = "";
    }

    public class WizardPageCollection : ObservableCollection<BaseWizardPage>
    {
        public void AddRange(IEnumerable<BaseWizardPage> pages) { foreach (var p in pages) Add(p); }
    }

    /// <summary>Pages shown one at a time under a title, with Back, Next (or Finish on the last page) and Cancel buttons.</summary>
    public class WizardControl : Control
    {
        readonly Label title = new() { Dock = DockStyle.Top, AutoSize = false, Height = 28, Padding = new Padding(8, 6, 8, 0) };
        readonly Label description = new() { Dock = DockStyle.Top, AutoSize = false, Height = 34, Padding = new Padding(8, 2, 8, 6) };
        readonly Panel content = new() { Dock = DockStyle.Fill, Padding = new Padding(8) };
        readonly FlowLayoutPanel buttons = new() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
        /// <summary>
        /// These captions are fixed and in Portuguese, with no PreviousText, NextText or CancelText
        /// to set them, as DevExpress's wizard has.
        /// </summary>
        readonly Button back = new() { Text = "< &Voltar" }, next = new(), cancel = new() { Text = "Cancelar" };
        BaseWizardPage selected;
        string finishText = "&Concluir";
        const string nextText = "&Próximo >";
        public WizardControl()
        {
            title.Font = new Font(Font.FontFamily, 11f, FontStyle.Bold);
            buttons.Controls.AddRange([cancel, next, back]);
            Controls.AddRange([content, buttons, description, title]);
            back.Click += (_, _) => Back();
            next.Click += (_, _) => Next();
            cancel.Click += (_, _) => CancelClick?.Invoke(this, new CancelEventArgs());
            Pages.CollectionChanged += (_, _) => { if (selected == null || !Pages.Contains(selected)) SelectedPage = Pages.FirstOrDefault(); else UpdateButtons(); };
        }
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); BeginInvoke(new Action(PerformLayout)); }
        public WizardPageCollection Pages { get; } = new();
        public string FinishText { get => finishText; set { finishText = value; UpdateButtons(); } }
        public event WizardCommandButtonClickEventHandler NextClick;
        public event WizardCommandButtonClickEventHandler PrevClick;
        public event CancelEventHandler FinishClick;
        public event CancelEventHandler CancelClick;
        public event WizardPageChangedEventHandler SelectedPageChanged;
        public int SelectedPageIndex { get => Pages.IndexOf(selected); set => SelectedPage = value >= 0 && value < Pages.Count ? Pages[value] : null; }
        public BaseWizardPage SelectedPage
        {
            get => selected;
            set
            {
                if (selected == value) return;
                var previous = selected;
                selected = value;
                content.Controls.Clear();
                if (value != null) { value.Dock = DockStyle.Fill; content.Controls.Add(value); }
                title.Text = value?.Text ?? "";
                description.Text = (value as WizardPage)?.DescriptionText ?? "";
                UpdateButtons();
                var direction = previous != null && value != null && Pages.IndexOf(value) < Pages.IndexOf(previous) ? Direction.Backward : Direction.Forward;
                SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(previous, value, direction));
            }
        }
        bool IsLast => selected != null && Pages.IndexOf(selected) == Pages.Count - 1;
        void UpdateButtons()
        {
            next.Text = IsLast ? finishText : nextText;
            back.Enabled = selected != null && selected.AllowBack && Pages.IndexOf(selected) > 0;
            next.Enabled = selected != null;
        }
        void Next()
        {
            if (selected == null) return;
            if (IsLast)
            {
                if (selected.Validate(Direction.Forward)) FinishClick?.Invoke(this, new CancelEventArgs());
                return;
            }
            var e = new WizardCommandButtonClickEventArgs(selected);
            NextClick?.Invoke(this, e);
            if (e.Handled || !selected.Validate(Direction.Forward)) return;
            SelectedPageIndex = Pages.IndexOf(selected) + 1;
        }
        void Back()
        {
            if (selected == null) return;
            var e = new WizardCommandButtonClickEventArgs(selected);
            PrevClick?.Invoke(this, e);
            if (!e.Handled && Pages.IndexOf(selected) > 0) SelectedPageIndex = Pages.IndexOf(selected) - 1;
        }
    }
}

namespace DevExpress.XtraVerticalGrid
{
    public class PGridOptionsView { public DefaultBoolean AllowReadOnlyRowAppearance { get; set; } }
    public class PGridOptionsBehavior { public bool Editable { get; set; } = true; }

    /// <summary>The WinForms PropertyGrid; with Editable off it is read-only.</summary>
    public class PropertyGridControl : PropertyGrid
    {
        public PGridOptionsView OptionsView { get; } = new();
        public PGridOptionsBehavior OptionsBehavior { get; } = new();
        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            // The edit is let through and the old value is written back, so the property's setter
            // runs twice; in DevExpress a grid with Editable off opens no editor at all.
            if (!OptionsBehavior.Editable && e.ChangedItem?.PropertyDescriptor is { } p && SelectedObject != null)
            {
                p.SetValue(SelectedObject, e.OldValue);
                Refresh();
                return;
            }
            base.OnPropertyValueChanged(e);
        }
    }
}

namespace DevExpress.XtraWaitForm
{
    /// <summary>A caption and a description under it.</summary>
    public class ProgressPanel : Control
    {
        string caption = "", description = "";
        public ProgressPanel()
        {
            DoubleBuffered = true; ResizeRedraw = true;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true); // a transparent background is taken, as the designer sets it
            Appearance.Changed += (_, _) => { Appearance.ApplyTo(this); Invalidate(); };
            Size = new Size(246, 66);
        }
        public AppearanceObject Appearance { get; } = new();
        public string Caption { get => caption; set { caption = value ?? ""; Invalidate(); } }
        public string Description { get => description; set { description = value ?? ""; Invalidate(); } }
        /// <summary>
        /// ContentAlignment and WaitAnimationType are only stored: no animated indicator is drawn,
        /// just the two texts centred, unlike DevExpress's ProgressPanel.
        /// </summary>
        public ContentAlignment ContentAlignment { get; set; } = ContentAlignment.MiddleLeft;
        public DevExpress.Utils.Animation.WaitingAnimatorType WaitAnimationType { get; set; }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using var bold = new Font(Font.FontFamily, Font.Size + 2, FontStyle.Bold);
            var half = new Rectangle(0, 0, Width, Height / 2);
            TextRenderer.DrawText(e.Graphics, caption, bold, half, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Bottom);
            TextRenderer.DrawText(e.Graphics, description, Font, new Rectangle(0, Height / 2, Width, Height / 2), ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
        }
    }
}

namespace DevExpress.XtraSplashScreen
{
    public interface IOverlaySplashScreenHandle : IDisposable
    {
        void Close();
    }

    /// <summary>The overlay is a wait cursor over the owner's form; the default wait form is a small plain form.</summary>
    public static class SplashScreenManager
    {
        static Form waitForm;

        sealed class Overlay : IOverlaySplashScreenHandle
        {
            readonly Control target;
            readonly bool before;
            public Overlay(Control owner)
            {
                // Only the wait cursor of the owner's top-level form is turned on, where
                // DevExpress draws a dimmed layer with a wait indicator over the owner control.
                target = owner?.TopLevelControl ?? owner;
                if (target == null) return;
                before = target.UseWaitCursor;
                target.UseWaitCursor = true;
            }
            public void Close() { if (target != null && !target.IsDisposed) target.UseWaitCursor = before; }
            public void Dispose() => Close();
        }

        public static IOverlaySplashScreenHandle ShowOverlayForm(Control owner) => new Overlay(owner);
        public static void CloseOverlayForm(IOverlaySplashScreenHandle handle) => handle?.Close();

        public static void ShowDefaultWaitForm(string caption = "Aguarde", string description = "Carregando...")
        {
            CloseDefaultWaitForm();
            waitForm = new XtraForm
            {
                FormBorderStyle = FormBorderStyle.FixedToolWindow, ControlBox = false, ShowInTaskbar = false, TopMost = true,
                StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(260, 80), Text = ""
            };
            waitForm.Controls.Add(new DevExpress.XtraWaitForm.ProgressPanel { Dock = DockStyle.Fill, Caption = caption, Description = description });
            // The form is shown on the calling thread and painted once, so it repaints only while
            // that thread pumps messages; DevExpress runs its default wait form on a thread of its
            // own.
            waitForm.Show();
            waitForm.Refresh();
        }
        public static void CloseDefaultWaitForm()
        {
            waitForm?.Close();
            waitForm?.Dispose();
            waitForm = null;
        }
    }
}
