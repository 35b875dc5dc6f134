// Stand-in for DevExpress WinForms editors (DevExpress.XtraEditors, .Controls, .Repository, .Mask, .DXErrorProvider): the members the program calls, on System.Windows.Forms controls.
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Html;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }
    public enum ImageAlignToText { None, LeftCenter, RightCenter, TopCenter, BottomCenter }
    public enum FormBorderEffect { Default, None, Shadow }
    public enum SvgImageSizeMode { Clip, Zoom, Squeeze }

    public class FormIconOptions
    {
        public SvgImage SvgImage { get; set; }
        public Image Image { get; set; }
        public SvgImageColorizationMode SvgImageColorizationMode { get; set; }
    }

    public class ImageOptionsBase
    {
        internal event EventHandler Changed;
        Image image;
        public SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }
    public class SimpleButtonImageOptions : ImageOptionsBase { public ImageAlignToText ImageToTextAlignment { get; set; } }

    public class XtraForm : Form
    {
        /// <summary>Mono's Windows Forms has no Control.DeviceDpi: the screen's DPI, read from a Graphics of the control.</summary>
        public new int DeviceDpi { get { using var g = CreateGraphics(); return (int)g.DpiX; } }
        public new int LogicalToDeviceUnits(int value) => (int)Math.Round(value * DeviceDpi / 96f);

        public XtraForm() => Appearance.Changed += (_, _) => Appearance.ApplyTo(this);
        /// <summary>
        /// IconOptions and FormBorderEffect are only stored here: the form's Icon is not set from
        /// them and no shadow is drawn, as DevExpress does.
        /// </summary>
        public FormIconOptions IconOptions { get; } = new();
        public AppearanceObject Appearance { get; } = new();
        public FormBorderEffect FormBorderEffect { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new();
        /// <summary>A window opened under the dark palette is painted with it before its Load handlers add their views.</summary>
        protected override void OnLoad(EventArgs e) { Paleta.Pintar(this); base.OnLoad(e); }
    }

    public class XtraUserControl : UserControl
    {
        /// <summary>Mono's Windows Forms has no Control.DeviceDpi: the screen's DPI, read from a Graphics of the control.</summary>
        public new int DeviceDpi { get { using var g = CreateGraphics(); return (int)g.DpiX; } }
        public new int LogicalToDeviceUnits(int value) => (int)Math.Round(value * DeviceDpi / 96f);

        public XtraUserControl() => Appearance.Changed += (_, _) => Appearance.ApplyTo(this);
        public AppearanceObject Appearance { get; } = new();
        public UserLookAndFeel LookAndFeel { get; } = new();
    }

    public class XtraScrollableControl : ScrollableControl
    {
        /// <summary>Mono's Windows Forms has no Control.DeviceDpi: the screen's DPI, read from a Graphics of the control.</summary>
        public new int DeviceDpi { get { using var g = CreateGraphics(); return (int)g.DpiX; } }
        public new int LogicalToDeviceUnits(int value) => (int)Math.Round(value * DeviceDpi / 96f);

        public XtraScrollableControl() => Appearance.Changed += (_, _) => Appearance.ApplyTo(this);
        public AppearanceObject Appearance { get; } = new();
    }

    public class SimpleButton : Button
    {
        internal static readonly ToolTip Tips = new();
        string toolTip;
        public SimpleButton()
        {
            Appearance.Changed += (_, _) => Appearance.ApplyTo(this);
            // Only ImageOptions.Image reaches the button; SvgImage and SvgImageSize are kept but
            // never drawn, unlike DevExpress, which renders the SVG.
            ImageOptions.Changed += (_, _) => { Image = ImageOptions.Image; TextImageRelation = Relation(ImageOptions.ImageToTextAlignment); };
        }
        static TextImageRelation Relation(ImageAlignToText a) => a switch
        {
            ImageAlignToText.TopCenter => TextImageRelation.ImageAboveText, ImageAlignToText.BottomCenter => TextImageRelation.TextAboveImage,
            ImageAlignToText.RightCenter => TextImageRelation.TextBeforeImage, _ => TextImageRelation.ImageBeforeText
        };
        public SimpleButtonImageOptions ImageOptions { get; } = new();
        public AppearanceObject Appearance { get; } = new();
        public string ToolTip { get => toolTip; set { toolTip = value; Tips.SetToolTip(this, value); } }
    }

    public class LabelControl : Label
    {
        LabelAutoSizeMode mode;
        BorderStyles border;
        public LabelControl()
        {
            AutoSize = true;
            Appearance.Changed += (_, _) => { Appearance.ApplyTo(this); TextAlign = Appearance.TextOptions.ToContentAlignment(TextAlign); FitHeight(); };
        }
        public AppearanceObject Appearance { get; } = new();
        public bool LineVisible { get; set; }
        /// <summary>With HTML allowed, the tags (such as &lt;b&gt;) are left out of the plain text shown.</summary>
        public bool AllowHtmlString { get; set; }
        public override string Text
        {
            get => base.Text;
            set => base.Text = AllowHtmlString && value != null ? System.Text.RegularExpressions.Regex.Replace(value, "<[^>]+>", "") : value;
        }
        public new BorderStyles BorderStyle
        {
            get => border;
            set { border = value; base.BorderStyle = value is BorderStyles.NoBorder or BorderStyles.Default ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
        public LabelAutoSizeMode AutoSizeMode
        {
            get => mode;
            set { mode = value; AutoSize = value is LabelAutoSizeMode.Default or LabelAutoSizeMode.Horizontal; FitHeight(); }
        }
        void FitHeight()
        {
            if (mode != LabelAutoSizeMode.Vertical || Width <= 0) return;
            var size = TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, Width - Padding.Horizontal), int.MaxValue), TextFormatFlags.WordBreak);
            Height = size.Height + Padding.Vertical + (base.BorderStyle == System.Windows.Forms.BorderStyle.None ? 0 : 2);
        }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); FitHeight(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitHeight(); }
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); FitHeight(); }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!LineVisible) return;
            int x = TextRenderer.MeasureText(Text, Font).Width + 4, y = ClientSize.Height / 2;
            if (x < ClientSize.Width) e.Graphics.DrawLine(SystemPens.ControlDark, x, y, ClientSize.Width, y);
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        BorderStyles border = BorderStyles.Default;
        public PanelControl()
        {
            base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Appearance.Changed += (_, _) => Appearance.ApplyTo(this);
        }
        public AppearanceObject Appearance { get; } = new();
        public new BorderStyles BorderStyle
        {
            get => border;
            set { border = value; base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
    }

    public class DirectXFormContainerControl : Panel { }

    /// <summary>Base of the editors: an EditValue shown by inner WinForms controls, and the settings in Properties.</summary>
    public class BaseEdit : Control, ISupportInitialize
    {
        object editValue;
        public BaseEdit()
        {
            Properties = CreateRepositoryItem();
            Properties.Changed += (_, _) => OnPropertiesChanged();
        }
        // Mono lays out the children of a plain Control only once they have handles.
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); BeginInvoke(new Action(PerformLayout)); }
        protected virtual RepositoryItem CreateRepositoryItem() => new();
        public RepositoryItem Properties { get; }
        public virtual object EditValue { get => editValue; set => SetEditValue(value, true); }
        public event EventHandler EditValueChanged;
        public object StyleController { get; set; }
        protected void SetEditValue(object value, bool updateDisplay)
        {
            if (Equals(editValue, value)) return;
            editValue = value;
            if (updateDisplay) UpdateDisplay();
            OnEditValueChanged(EventArgs.Empty);
        }
        protected virtual void UpdateDisplay() { }
        protected virtual void OnEditValueChanged(EventArgs e) => EditValueChanged?.Invoke(this, e);
        protected virtual void OnPropertiesChanged() => Properties.Appearance.ApplyTo(this);
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class TextEdit : BaseEdit
    {
        bool updating;
        public TextEdit()
        {
            MaskBox = new TextBox { Dock = DockStyle.Fill };
            MaskBox.TextChanged += (_, e) => { if (!updating && !Mascarar()) SetEditValue(ParseText(MaskBox.Text), false); OnTextChanged(e); };
            MaskBox.KeyDown += (_, e) => OnKeyDown(e);
            Controls.Add(MaskBox);
            Size = new Size(100, MaskBox.PreferredHeight);
        }
        protected TextBox MaskBox { get; }

        /// <summary>
        /// A simple digit mask ("(99) 99999-9999", "00.000-000") lays the typed digits into its places with its literals
        /// between them; true when the text was rewritten (its own change then stores the value).
        /// </summary>
        private bool Mascarar()
        {
            string mascara = Properties.Mask.EditMask;
            if (string.IsNullOrEmpty(mascara) || !mascara.Any(c => c is '0' or '9') || mascara.Any(char.IsLetter))
            {
                return false;
            }
            // Unlike a DevExpress mask, nothing holds places for digits not yet typed and other
            // characters are dropped: literals appear only up to the last digit, so typing 1, 1, 9
            // under "(99) 99999-9999" gives "(11) 9". A mask with letters, or with neither 0 nor
            // 9, is not applied at all.
            var digitos = new Queue<char>(MaskBox.Text.Where(char.IsDigit));
            var texto = new System.Text.StringBuilder();
            foreach (char c in mascara.TakeWhile(_ => digitos.Count > 0))
            {
                texto.Append(c is '0' or '9' ? digitos.Dequeue() : c);
            }
            if (texto.ToString() == MaskBox.Text)
            {
                return false;
            }
            MaskBox.Text = texto.ToString();
            MaskBox.SelectionStart = MaskBox.Text.Length;
            return true;
        }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();
        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;
        public override string Text { get => MaskBox?.Text ?? ""; set => EditValue = value; }
        protected virtual object ParseText(string text) => text;
        protected virtual string FormatValue(object value) => Properties.DisplayFormat.GetDisplayText(value);
        protected override void UpdateDisplay()
        {
            updating = true;
            try { MaskBox.Text = EditValue is null ? "" : FormatValue(EditValue); }
            finally { updating = false; }
        }
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            var p = Properties;
            p.Appearance.ApplyTo(MaskBox);
            MaskBox.TextAlign = p.Appearance.TextOptions.HAlignment switch { HorzAlignment.Center => HorizontalAlignment.Center, HorzAlignment.Far => HorizontalAlignment.Right, _ => HorizontalAlignment.Left };
            MaskBox.UseSystemPasswordChar = p.UseSystemPasswordChar;
            MaskBox.PasswordChar = p.PasswordChar;
            MaskBox.ReadOnly = p.ReadOnly || p is RepositoryItemButtonEdit { TextEditStyle: not TextEditStyles.Standard };
            if (p.MaxLength > 0) MaskBox.MaxLength = p.MaxLength;
        }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            MaskBox.Multiline = true; MaskBox.AcceptsReturn = true; MaskBox.ScrollBars = ScrollBars.Vertical;
            Size = new Size(100, 96);
        }
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoEdit();
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;
    }

    public class ButtonEdit : TextEdit
    {
        readonly PictureBox contextImage = new() { Dock = DockStyle.Left, SizeMode = PictureBoxSizeMode.Zoom, Visible = false };
        readonly List<Button> buttons = [];
        public ButtonEdit()
        {
            Controls.Add(contextImage);
            Properties.Buttons.CollectionChanged += (_, _) => BuildButtons();
            contextImage.Click += (_, _) => OnClick(EventArgs.Empty);
        }
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;
        public event ButtonPressedEventHandler ButtonClick;
        void BuildButtons()
        {
            foreach (var b in buttons) { Controls.Remove(b); b.Dispose(); }
            buttons.Clear();
            foreach (var eb in Properties.Buttons.Where(b => b.Visible))
            {
                var b = new Button
                {
                    Dock = eb.IsLeft ? DockStyle.Left : DockStyle.Right, Enabled = eb.Enabled, Tag = eb, TabStop = false,
                    Width = eb.Width > 0 ? eb.Width : Math.Max(20, Height), Image = eb.ImageOptions.Image,
                    Padding = Padding.Empty,
                    Text = eb.Caption is { Length: > 0 } c ? c : eb.Kind switch { ButtonPredefines.Ellipsis => "…", ButtonPredefines.Glyph => "", _ => "▾" }
                };
                if (!string.IsNullOrEmpty(eb.ToolTip)) SimpleButton.Tips.SetToolTip(b, eb.ToolTip);
                b.Click += (_, _) => PerformClick(eb);
                buttons.Add(b);
                Controls.Add(b);
            }
            MaskBox.BringToFront();
        }
        public void PerformClick(EditorButton button) => OnClickButton(button);
        protected virtual void OnClickButton(EditorButton button) => ButtonClick?.Invoke(this, new ButtonPressedEventArgs(button));
        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            contextImage.Image = Properties.ContextImageOptions.Image;
            contextImage.Visible = contextImage.Image != null;
            contextImage.Width = Height;
        }
    }

    /// <summary>An editor whose value is picked in a drop-down window.</summary>
    public class PopupBaseEdit : ButtonEdit
    {
        ToolStripDropDown popup;
        public PopupBaseEdit()
        {
            Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));
            MaskBox.Click += (_, _) => { if (Properties.TextEditStyle != TextEditStyles.Standard) ShowPopup(); };
        }
        protected virtual Control CreatePopupControl() => null;
        protected override void OnClickButton(EditorButton button)
        {
            base.OnClickButton(button);
            if (button.Kind is ButtonPredefines.Combo or ButtonPredefines.DropDown) ShowPopup();
        }
        public virtual void ShowPopup()
        {
            if (Properties.ReadOnly || CreatePopupControl() is not { } content) return;
            ClosePopup();
            // Mono sizes an auto-sized drop-down from the host's preferred size, which is a line high for a list.
            popup = new ToolStripDropDown { Padding = Padding.Empty, AutoClose = true, AutoSize = false, Size = content.Size + new Size(2, 4) };
            popup.Items.Add(new ToolStripControlHost(content) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = content.Size });
            // Focus comes back to this editor however the drop-down closes, so a scrolled layout keeps it in view. Mono's
            // drop-down keeps the keyboard after Close (only a click outside lets it go), so it is let go here first.
            popup.Closed += (s, _) => { typeof(ToolStrip).GetProperty("KeyboardActive", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.SetValue(s, false); Focus(); };
            popup.Show(this, new Point(0, Height));
        }
        public void ClosePopup() { popup?.Close(); popup = null; }
        /// <summary>A list for the drop-down, which sets EditValue when an entry is clicked.</summary>
        protected ListBox PopupList(IEnumerable entries, Func<object, string> text, Func<object, object> value)
        {
            var list = new ListBox { IntegralHeight = false, Width = Math.Max(Width, 120), FormattingEnabled = true };
            list.Format += (_, e) => e.Value = text(e.ListItem);
            foreach (var entry in entries) list.Items.Add(entry ?? DBNull.Value);
            list.Height = Math.Min(240, Math.Max(2, list.Items.Count) * (list.ItemHeight + 4) + 8);
            list.Click += (_, _) =>
            {
                if (list.SelectedItem is { } s) { EditValue = value(s is DBNull ? null : s); ClosePopup(); }
            };
            return list;
        }
    }

    public class DateEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();
        public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;
        string Format => string.IsNullOrEmpty(Properties.DisplayFormat.FormatString) ? "d" : Properties.DisplayFormat.FormatString;
        protected override string FormatValue(object value) => value is DateTime d ? d.ToString(Format) : base.FormatValue(value);
        protected override object ParseText(string text) =>
            string.IsNullOrWhiteSpace(text) ? null
            : DateTime.TryParseExact(text, Format, null, DateTimeStyles.None, out var d) || DateTime.TryParse(text, out d) ? d : EditValue;
        protected override Control CreatePopupControl()
        {
            var calendar = new MonthCalendar { MaxSelectionCount = 1 };
            if (EditValue is DateTime d) calendar.SetDate(d);
            // CalendarView is not read: the drop-down is always a plain MonthCalendar, not
            // DevExpress's own calendar.
            calendar.DateSelected += (_, e) => { EditValue = e.Start; ClosePopup(); };
            return calendar;
        }
    }

    public class ComboBoxEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemComboBox();
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;
        protected override Control CreatePopupControl() => PopupList(Properties.Items, i => Convert.ToString(i), i => i);
    }

    public class LookUpEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEdit();
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;
        IList Items => Properties.DataSource is null ? new object[0] : ListBindingHelper.GetList(Properties.DataSource) as IList ?? new object[0];
        static object Member(object item, string member) =>
            item is null || string.IsNullOrEmpty(member) ? item : TypeDescriptor.GetProperties(item).Find(member, true)?.GetValue(item);
        public object GetSelectedDataRow() =>
            string.IsNullOrEmpty(Properties.ValueMember) ? EditValue : Items.Cast<object>().FirstOrDefault(i => Equals(Member(i, Properties.ValueMember), EditValue));
        protected override string FormatValue(object value) =>
            GetSelectedDataRow() is { } row ? Convert.ToString(Member(row, Properties.DisplayMember)) : Properties.NullText;
        protected override void UpdateDisplay()
        {
            base.UpdateDisplay();
            if (EditValue is null) MaskBox.Text = Properties.NullText;
        }
        /// <summary>
        /// The drop-down is a one-column list of DisplayMember texts, with a NullText entry first
        /// unless AllowNullInput is False; Columns, ShowHeader and ShowFooter are never read, while
        /// DevExpress shows a grid of the listed columns with a header.
        /// </summary>
        protected override Control CreatePopupControl()
        {
            var entries = Items.Cast<object>().ToList();
            if (Properties.AllowNullInput != DefaultBoolean.False) entries.Insert(0, null);
            return PopupList(entries, i => i is DBNull ? Properties.NullText : Convert.ToString(Member(i, Properties.DisplayMember)),
                i => Member(i, Properties.ValueMember));
        }
    }

    public class CheckEdit : BaseEdit
    {
        readonly CheckBox box = new() { Dock = DockStyle.Fill };
        public CheckEdit()
        {
            box.CheckedChanged += (_, e) => { SetEditValue(box.Checked, false); CheckedChanged?.Invoke(this, e); };
            Controls.Add(box);
            Size = new Size(100, box.PreferredSize.Height);
            EditValue = false;
        }
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();
        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;
        public event EventHandler CheckedChanged;
        public bool Checked { get => box.Checked; set => box.Checked = value; }
        public override string Text { get => box?.Text ?? ""; set { if (box != null) { box.Text = value; Fit(); } } }
        protected override void UpdateDisplay() => box.Checked = EditValue is true;
        protected override void OnPropertiesChanged() { base.OnPropertiesChanged(); Fit(); }
        void Fit() { if (Properties.AutoWidth) Width = box.PreferredSize.Width; }
    }

    public class ProgressBarControl : BaseEdit
    {
        readonly ProgressBar bar = new() { Dock = DockStyle.Fill };
        public ProgressBarControl() { Controls.Add(bar); Size = new Size(100, 18); }
        /// <summary>
        /// The value is clamped to 0 to 100, and there is no Minimum or Maximum to change that
        /// range, as DevExpress's progress bar has.
        /// </summary>
        protected override void UpdateDisplay() => bar.Value = Math.Max(0, Math.Min(100, EditValue is null ? 0 : Convert.ToInt32(EditValue)));
    }

    public class MarqueeProgressBarControl : BaseEdit
    {
        readonly ProgressBar bar = new() { Dock = DockStyle.Fill, Style = ProgressBarStyle.Marquee };
        public MarqueeProgressBarControl() { Controls.Add(bar); Size = new Size(100, 18); }
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMarqueeProgressBar();
        public new RepositoryItemMarqueeProgressBar Properties => (RepositoryItemMarqueeProgressBar)base.Properties;
        protected override void OnPropertiesChanged() { base.OnPropertiesChanged(); bar.MarqueeAnimationSpeed = Properties.MarqueeAnimationSpeed; }
    }

    public class ListBoxHtmlElementMouseEventArgs(object item, string elementId) : EventArgs
    {
        public object Item { get; } = item;
        public string ElementId { get; } = elementId;
    }

    /// <summary>A ListBox; with an HTML template each item is drawn from it (${Member} filled from the item) and a click on an element with an id raises HtmlElementMouseClick.</summary>
    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        public ListBoxControl() => Appearance.Changed += (_, _) => Appearance.ApplyTo(this);
        HtmlView Vista(int index, Graphics g)
        {
            object item = Items[index];
            string html = System.Text.RegularExpressions.Regex.Replace(HtmlTemplates[0].Template, @"\$\{(\w+)\}", m =>
                TypeDescriptor.GetProperties(item)[m.Groups[1].Value]?.GetValue(item) is { } v ? System.Net.WebUtility.HtmlEncode(v is string[] a ? string.Join(", ", a) : Convert.ToString(v)) : "");
            return HtmlView.Create(html, HtmlTemplates[0].Styles, Font, ForeColor, ClientSize.Width, g, _ => null);
        }
        protected override void OnHandleCreated(EventArgs e)
        {
            if (HtmlTemplates.Count > 0) DrawMode = DrawMode.OwnerDrawVariable;
            base.OnHandleCreated(e);
        }
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            base.OnMeasureItem(e);
            // A Windows list box item can be at most 255 pixels high, so taller template views are
            // cut off here; ItemAutoHeight is stored but not read.
            if (HtmlTemplates.Count > 0 && e.Index >= 0) e.ItemHeight = Math.Min(255, Vista(e.Index, e.Graphics).Height);
        }
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            base.OnDrawItem(e);
            if (HtmlTemplates.Count == 0 || e.Index < 0) return;
            e.DrawBackground();
            var estado = e.Graphics.Save();
            e.Graphics.TranslateTransform(e.Bounds.X, e.Bounds.Y);
            Vista(e.Index, e.Graphics).Paint(e.Graphics);
            e.Graphics.Restore(estado);
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            int index = IndexFromPoint(e.Location);
            if (HtmlTemplates.Count == 0 || index < 0) return;
            var caixa = GetItemRectangle(index);
            using var g = CreateGraphics();
            if (Vista(index, g).HitTest(new Point(e.X - caixa.X, e.Y - caixa.Y)) is { Id: { Length: > 0 } id })
                HtmlElementMouseClick?.Invoke(this, new ListBoxHtmlElementMouseEventArgs(Items[index], id));
        }
        public AppearanceObject Appearance { get; } = new();
        public int ItemCount => Items.Count;
        public bool ItemAutoHeight { get; set; }
        public HtmlTemplateCollection HtmlTemplates { get; } = new();
        public event EventHandler<ListBoxHtmlElementMouseEventArgs> HtmlElementMouseClick;
        /// <summary>
        /// ListBox.Sorted only sorts ascending, so Descending gives an ascending list here, unlike
        /// DevExpress.
        /// </summary>
        public SortOrder SortOrder { get => Sorted ? SortOrder.Ascending : SortOrder.None; set => Sorted = value != SortOrder.None; }
    }

    /// <summary>Holds an SVG image; the stand-in has no SVG renderer, so nothing is drawn.</summary>
    public class SvgImageBox : Control, ISupportInitialize
    {
        public SvgImage SvgImage { get; set; }
        public SvgImageSizeMode SizeMode { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class HtmlContentControlHitInfo(DxHtmlElement element)
    {
        public DxHtmlElement Element { get; } = element;
    }

    /// <summary>Shows an HTML template with a plain layout (blocks, flex rows, text, font size and weight, colours, padding and bitmaps of an ImageCollection).</summary>
    public class HtmlContentControl : XtraScrollableControl
    {
        HtmlView view;
        public HtmlContentControl()
        {
            DoubleBuffered = true; ResizeRedraw = true;
            HtmlTemplate.Changed += (_, _) => Relayout();
        }
        public HtmlTemplate HtmlTemplate { get; } = new();
        public object HtmlImages { get; set; }
        public event EventHandler<DxHtmlElementMouseEventArgs> ElementMouseClick;
        Point ToContent(Point p) => new(p.X - AutoScrollPosition.X, p.Y - AutoScrollPosition.Y);
        public HtmlContentControlHitInfo CalcHitInfo(Point point) => new(view?.HitTest(ToContent(point)));
        void Relayout()
        {
            using var g = CreateGraphics();
            view = HtmlView.Create(HtmlTemplate.Template, HtmlTemplate.Styles, Font, ForeColor, ClientSize.Width, g, Image);
            AutoScrollMinSize = AutoScroll ? new Size(0, view.Height) : Size.Empty;
            Invalidate();
        }
        Image Image(string key) => HtmlImages is ImageCollection c ? c.Images[key] : null;
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); if (view != null && view.Width != ClientSize.Width) Relayout(); }
        /// <summary>The text colour is laid out with the view, so a new one (the dark palette's) lays it out again.</summary>
        protected override void OnForeColorChanged(EventArgs e) { base.OnForeColorChanged(e); if (view != null) Relayout(); }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
            view?.Paint(e.Graphics);
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (CalcHitInfo(e.Location).Element is { } element) ElementMouseClick?.Invoke(this, new(element, e));
        }
    }

    public class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1) =>
            MessageBox.Show(text, caption, buttons, icon, defaultButton);
        public static DialogResult Show(IWin32Window owner, string text, string caption = "", MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1) =>
            MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
    }

    /// <summary>A modal form around a control, with the buttons asked for.</summary>
    public class XtraDialog
    {
        public static DialogResult Show(Control content, string caption, MessageBoxButtons buttons = MessageBoxButtons.OKCancel) => Show(null, content, caption, buttons);
        public static DialogResult Show(IWin32Window owner, Control content, string caption, MessageBoxButtons buttons = MessageBoxButtons.OKCancel)
        {
            using var form = new XtraForm { Text = caption, StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(6) };
            DialogResult[] results = buttons switch
            {
                MessageBoxButtons.OK => [DialogResult.OK], MessageBoxButtons.OKCancel => [DialogResult.OK, DialogResult.Cancel],
                MessageBoxButtons.YesNo => [DialogResult.Yes, DialogResult.No], MessageBoxButtons.YesNoCancel => [DialogResult.Yes, DialogResult.No, DialogResult.Cancel],
                MessageBoxButtons.RetryCancel => [DialogResult.Retry, DialogResult.Cancel], _ => [DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore]
            };
            // Button captions are the DialogResult names (OK, Cancel, Yes and so on) in English,
            // where DevExpress uses its localised captions.
            foreach (var r in results.Reverse()) bar.Controls.Add(new SimpleButton { Text = r.ToString(), DialogResult = r });
            form.AcceptButton = (IButtonControl)bar.Controls[bar.Controls.Count - 1];
            content.Dock = DockStyle.Fill;
            form.ClientSize = new Size(Math.Max(content.Width, 320), content.Height + bar.PreferredSize.Height);
            form.Controls.Add(content);
            form.Controls.Add(bar);
            var result = form.ShowDialog(owner);
            form.Controls.Remove(content);
            return result;
        }
    }

    public class XtraInputBoxArgs
    {
        public IWin32Window Owner { get; set; }
        public string Caption { get; set; }
        public string Prompt { get; set; }
        public object DefaultResponse { get; set; }
        public BaseEdit Editor { get; set; }
    }

    public class XtraInputBox
    {
        /// <summary>Returns the editor's value, or null when the box is cancelled.</summary>
        public static object Show(XtraInputBoxArgs args)
        {
            var editor = args.Editor ?? new TextEdit();
            editor.EditValue = args.DefaultResponse;
            editor.Dock = DockStyle.Top;
            var panel = new Panel { Size = new Size(360, 70), Padding = new Padding(10) };
            panel.Controls.Add(editor);
            panel.Controls.Add(new Label { Text = args.Prompt, Dock = DockStyle.Top, AutoSize = true });
            return XtraDialog.Show(args.Owner, panel, args.Caption, MessageBoxButtons.OKCancel) == DialogResult.OK ? editor.EditValue : null;
        }
    }

    public class XtraFolderBrowserDialog : Component
    {
        public bool Multiselect { get; set; }
        public bool UseParentFormIcon { get; set; }
        public string SelectedPath { get; set; } = "";
        public DialogResult ShowDialog(IWin32Window owner = null)
        {
            using var dialog = new FolderBrowserDialog { SelectedPath = SelectedPath };
            var result = dialog.ShowDialog(owner);
            if (result == DialogResult.OK) SelectedPath = dialog.SelectedPath;
            return result;
        }
    }

    public class XtraOpenFileDialog : Component
    {
        public string Filter { get; set; } = "";
        public bool Multiselect { get; set; }
        public bool UseParentFormIcon { get; set; }
        public bool ValidateNames { get; set; } = true;
        public string FileName { get; set; } = "";
        public DialogResult ShowDialog(IWin32Window owner = null)
        {
            using var dialog = new OpenFileDialog { Filter = Filter, Multiselect = Multiselect, ValidateNames = ValidateNames, FileName = FileName };
            var result = dialog.ShowDialog(owner);
            // Only FileName is copied back, which is the first file picked when Multiselect is on;
            // there is no FileNames here, as DevExpress's dialog has.
            if (result == DialogResult.OK) FileName = dialog.FileName;
            return result;
        }
    }

    public static class WindowsFormsSettings
    {
        /// <summary>
        /// Nothing here reads TouchScaleFactor, so setting it scales no control, unlike DevExpress,
        /// where it enlarges the UI for touch.
        /// </summary>
        public static float TouchScaleFactor { get; set; } = 1f;
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, DashLargeDot }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum EditValueChangedFiringMode { Default, Buffered }
    public enum ButtonPredefines { Ellipsis, Glyph, Combo, DropDown }

    public class EditorButtonImageOptions : DevExpress.XtraEditors.ImageOptionsBase
    {
        public DefaultBoolean AllowGlyphSkinning { get; set; }
        public bool EnableTransparency { get; set; } = true;
    }

    public class EditorButton
    {
        public EditorButton() { }
        public EditorButton(ButtonPredefines kind) => Kind = kind;
        public EditorButton(ButtonPredefines kind, string caption, int width, bool enabled, bool visible, bool isLeft,
            EditorButtonImageOptions imageOptions, KeyShortcut shortcut, AppearanceObject appearance, AppearanceObject appearanceHovered,
            AppearanceObject appearancePressed, AppearanceObject appearanceDisabled, string toolTip, object tag, SuperToolTip superTip, ToolTipAnchor toolTipAnchor)
        {
            (Kind, Caption, Width, Enabled, Visible, IsLeft, ImageOptions, Shortcut, ToolTip, Tag, SuperTip, ToolTipAnchor) =
                (kind, caption, width, enabled, visible, isLeft, imageOptions ?? new(), shortcut, toolTip, tag, superTip, toolTipAnchor);
            if (appearance != null) Appearance.Assign(appearance);
        }
        public ButtonPredefines Kind { get; set; } = ButtonPredefines.Ellipsis;
        public string Caption { get; set; } = "";
        public int Width { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool IsLeft { get; set; }
        public EditorButtonImageOptions ImageOptions { get; } = new();
        public KeyShortcut Shortcut { get; set; }
        public AppearanceObject Appearance { get; } = new();
        public string ToolTip { get; set; } = "";
        public object Tag { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public ToolTipAnchor ToolTipAnchor { get; set; }
    }

    public class EditorButtonCollection : ObservableCollection<EditorButton>
    {
        public void AddRange(IEnumerable<EditorButton> buttons) { foreach (var b in buttons) Add(b); }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
    public class ButtonPressedEventArgs(EditorButton button) : EventArgs
    {
        public EditorButton Button { get; } = button;
    }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }
        public LookUpColumnInfo(string fieldName, string caption = null) => (FieldName, Caption) = (fieldName, caption ?? fieldName);
        public string FieldName { get; set; }
        public string Caption { get; set; }
    }
    public class LookUpColumnInfoCollection : ObservableCollection<LookUpColumnInfo>
    {
    }
    public class ComboBoxItemCollection : ObservableCollection<object>
    {
        public void AddRange(IEnumerable<object> items) { foreach (var i in items) Add(i); }
    }

    public class ContextImageOptions
    {
        internal event EventHandler Changed;
        Image image;
        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public SvgImage SvgImage { get; set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public enum CalendarView { Default, Classic, Vista }

    /// <summary>Editor settings; Changed tells the editor to apply them.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        bool readOnly;
        public RepositoryItem()
        {
            foreach (var a in new[] { Appearance, AppearanceDisabled, AppearanceFocused, AppearanceReadOnly }) a.Changed += (_, _) => OnChanged();
        }
        public event EventHandler Changed;
        protected internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        public AppearanceObject Appearance { get; } = new();
        public AppearanceObject AppearanceDisabled { get; } = new();
        public AppearanceObject AppearanceFocused { get; } = new();
        public AppearanceObject AppearanceReadOnly { get; } = new();
        public FormatInfo DisplayFormat { get; } = new();
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnChanged(); } }
        /// <summary>
        /// BorderStyle on the settings is only stored: it raises no Changed and no editor reads it,
        /// so the editor's border does not follow it as it does in DevExpress.
        /// </summary>
        public BorderStyles BorderStyle { get; set; }
        /// <summary>
        /// Buffered is not honoured: EditValueChanged is raised at once on each change of the
        /// value, while DevExpress delays it until typing pauses.
        /// </summary>
        public EditValueChangedFiringMode EditValueChangedFiringMode { get; set; }
        public void BeginInit() { }
        public void EndInit() => OnChanged();
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        bool useSystemPasswordChar; char passwordChar; int maxLength;
        public MaskProperties Mask { get; } = new();
        public MaskSettings MaskSettings { get; } = new();
        public bool UseMaskAsDisplayFormat { get; set; }
        public bool UseSystemPasswordChar { get => useSystemPasswordChar; set { useSystemPasswordChar = value; OnChanged(); } }
        public char PasswordChar { get => passwordChar; set { passwordChar = value; OnChanged(); } }
        public int MaxLength { get => maxLength; set { maxLength = value; OnChanged(); } }
        public string NullValuePrompt { get; set; } = "";
        public bool NullValuePromptShowForEmptyValue { get; set; }
        /// <summary>
        /// NullText, NullValuePrompt and DisplayFormat raise no Changed, so a change to them shows
        /// only at the value's next display update; NullValuePrompt is never drawn, unlike
        /// DevExpress's grey prompt.
        /// </summary>
        public string NullText { get; set; } = "";
    }
    public class RepositoryItemMemoEdit : RepositoryItemTextEdit { }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        TextEditStyles style;
        public RepositoryItemButtonEdit() => ContextImageOptions.Changed += (_, _) => OnChanged();
        /// <summary>
        /// Buttons starts empty here, while a DevExpress button edit gets one ellipsis button by
        /// default.
        /// </summary>
        public EditorButtonCollection Buttons { get; } = new();
        public TextEditStyles TextEditStyle { get => style; set { style = value; OnChanged(); } }
        public ContextImageOptions ContextImageOptions { get; } = new();
    }
    public class RepositoryItemPopupBase : RepositoryItemButtonEdit { }
    public class RepositoryItemDateEdit : RepositoryItemPopupBase { public CalendarView CalendarView { get; set; } }
    public class RepositoryItemComboBox : RepositoryItemPopupBase { public ComboBoxItemCollection Items { get; } = new(); }
    public class RepositoryItemLookUpEdit : RepositoryItemPopupBase
    {
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = "";
        public string ValueMember { get; set; } = "";
        public LookUpColumnInfoCollection Columns { get; } = new();
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public DefaultBoolean AllowNullInput { get; set; }
    }
    public class RepositoryItemTimeSpanEdit : RepositoryItemButtonEdit { }
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        bool autoWidth;
        public bool AutoWidth { get => autoWidth; set { autoWidth = value; OnChanged(); } }
    }
    public class RepositoryItemMarqueeProgressBar : RepositoryItem
    {
        public int MarqueeAnimationSpeed { get; set; } = 100;
        public DevExpress.Utils.Drawing.ProgressAnimationMode ProgressAnimationMode { get; set; }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>Mask settings; a text editor lays typed digits into a simple digit mask, other masks are only kept.</summary>
    public class MaskProperties
    {
        public string EditMask { get; set; } = "";
        public bool UseMaskAsDisplayFormat { get; set; }
    }

    public abstract class MaskManagerSettings { }

    public class MaskSettings
    {
        public MaskManagerSettings Current { get; private set; }
        public void Configure<T>(Action<T> configure) where T : MaskManagerSettings, new()
        {
            if (Current is not T settings) Current = settings = new T();
            configure(settings);
        }
        /// <summary>Writes the settings as "name=value" lines, the kind first.</summary>
        public void Save(Stream stream)
        {
            var writer = new StreamWriter(stream);
            if (Current != null)
            {
                writer.WriteLine("MaskManager=" + Current.GetType().Name);
                foreach (var p in Current.GetType().GetProperties())
                    writer.WriteLine(p.Name + "=" + Convert.ToString(p.GetValue(Current), CultureInfo.InvariantCulture));
            }
            writer.Flush();
        }

        public class TimeSpan : MaskManagerSettings
        {
            public string MaskExpression { get; set; } = "";
            public DevExpress.Data.Mask.TimeSpanMaskInputMode InputMode { get; set; }
            public bool UseAdvancingCaret { get; set; }
        }
    }
}

namespace DevExpress.XtraEditors.TextEditController { internal static class NamespaceMarker { } }

namespace DevExpress.XtraEditors.DXErrorProvider
{
    public enum ValidationMode { Default, Auto, Manual }
    public enum ConditionOperator { None, Equals, NotEquals, IsBlank, IsNotBlank }

    public abstract class ValidationRuleBase
    {
        public string ErrorText { get; set; } = "";
        public abstract bool Validate(Control control, object value);
    }

    public class ConditionValidationRule : ValidationRuleBase
    {
        public ConditionOperator ConditionOperator { get; set; }
        public object Value1 { get; set; }
        public object Value2 { get; set; }
        public override bool Validate(Control control, object value)
        {
            // Only five operators exist and Value2 is never read, so range checks such as
            // DevExpress's Between are absent; any operator not named below is treated as
            // not-equal.
            bool blank = value is null or DBNull || value is string s && string.IsNullOrWhiteSpace(s);
            return ConditionOperator switch
            {
                ConditionOperator.None => true,
                ConditionOperator.IsBlank => blank,
                ConditionOperator.IsNotBlank => !blank,
                ConditionOperator.Equals => Equals(value, Value1),
                _ => !Equals(value, Value1)
            };
        }
    }

    /// <summary>Checks editors against their rules and marks the invalid ones with an ErrorProvider.</summary>
    public class DXValidationProvider : Component, ISupportInitialize
    {
        readonly Dictionary<Control, ValidationRuleBase> rules = [];
        readonly ErrorProvider errors = new();
        public DXValidationProvider() { }
        public DXValidationProvider(IContainer container) => container?.Add(this);
        public ValidationMode ValidationMode { get; set; }
        public void SetValidationRule(Control control, ValidationRuleBase rule)
        {
            if (!rules.ContainsKey(control)) control.Validating += (_, _) => { if (ValidationMode == ValidationMode.Auto) Validate(control); };
            rules[control] = rule;
        }
        public bool Validate() => rules.Keys.ToList().Select(Validate).Aggregate(true, (a, b) => a & b);
        public bool Validate(Control control)
        {
            if (!rules.TryGetValue(control, out var rule)) return true;
            bool ok = rule.Validate(control, control is BaseEdit edit ? edit.EditValue : control.Text);
            errors.SetError(control, ok ? "" : rule.ErrorText);
            return ok;
        }
        public void BeginInit() { }
        public void EndInit() { }
    }
}
