// Stand-in for the DevExpress layout control (DevExpress.XtraLayout, .Utils): the members the program calls; LayoutControl stacks its items top to bottom, each control beside (or under) its caption, groups indented under theirs.
using System.Collections.ObjectModel;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility { Always, Never, OnlyInCustomization, OnlyInRuntime }
}

namespace DevExpress.XtraLayout
{
    public enum TextAlignModeItem { UseParentOptions, AutoSize, CustomSize }

    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        string text = "";
        bool textVisible = true;
        LayoutVisibility visibility;
        Locations textLocation;
        internal LayoutGroup ParentGroup;
        internal void Relayout() => Owner?.PerformLayout();
        public LayoutControl Owner => ParentGroup?.Owner ?? (this as LayoutGroup)?.OwnerControl;
        public LayoutGroup Parent => ParentGroup;
        public string Name { get; set; } = "";
        public string Text { get => text; set { text = value ?? ""; Relayout(); } }
        public bool TextVisible { get => textVisible; set { textVisible = value; Relayout(); } }
        public Locations TextLocation { get => textLocation; set { textLocation = value; Relayout(); } }
        public LayoutVisibility Visibility { get => visibility; set { visibility = value; Relayout(); } }
        public bool Visible => visibility is LayoutVisibility.Always or LayoutVisibility.OnlyInRuntime;
        /// <summary>
        /// Location and Size are never updated by the arrangement in this stub, and only an
        /// EmptySpaceItem's Size.Height is read. In DevExpress they give the item's actual place
        /// and size within the layout.
        /// </summary>
        public Point Location { get; set; }
        public Size Size { get; set; }
        /// <summary>The narrowest this item can be in the stacked layout: caption beside the control's minimum width.</summary>
        public abstract Size MinSize { get; }
        public void BeginInit() { }
        public void EndInit() => Relayout();
    }

    public class LayoutControlItem : BaseLayoutItem
    {
        Control control;
        TextAlignModeItem alignMode;
        public LayoutControlItem() { }
        public LayoutControlItem(LayoutControl layout, Control control) { Control = control; layout?.Root.Items.Add(this); }
        public Control Control
        {
            get => control;
            set { control = value; if (value != null && Owner != null && value.Parent != Owner) Owner.Controls.Add(value); Relayout(); }
        }
        public TextAlignModeItem TextAlignMode { get => alignMode; set { alignMode = value; Relayout(); } }
        internal int CaptionWidth(Font font) => TextVisible && Text.Length > 0 ? TextRenderer.MeasureText(Text, font).Width + 6 : 0;
        public override Size MinSize
        {
            get
            {
                var font = Owner?.Font ?? Control.DefaultFont;
                int caption = TextLocation is Locations.Top or Locations.Bottom ? 0 : CaptionWidth(font);
                return new Size(caption + Math.Max(control?.MinimumSize.Width ?? 0, 20), Math.Max(control?.Height ?? 0, font.Height));
            }
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        public override Size MinSize => new(0, Size.Height);
    }

    public class LayoutGroupItemCollection : ObservableCollection<BaseLayoutItem>
    {
        public void AddRange(IEnumerable<BaseLayoutItem> items) { foreach (var i in items) Add(i); }
    }

    public class LayoutGroup : BaseLayoutItem
    {
        bool borders = true;
        internal LayoutControl OwnerControl;
        public LayoutGroup()
        {
            Items.CollectionChanged += (_, _) => { AttachControls(); Relayout(); };
        }
        /// <summary>Adopts the items and puts their controls into the layout control.</summary>
        internal void AttachControls()
        {
            foreach (var item in Items)
            {
                item.ParentGroup = this;
                if (item is LayoutControlItem { Control: { } c } && Owner is { } o && c.Parent != o) o.Controls.Add(c);
                if (item is LayoutGroup sub) sub.AttachControls();
            }
        }
        public LayoutGroupItemCollection Items { get; } = new();
        public bool GroupBordersVisible { get => borders; set { borders = value; Relayout(); } }
        /// <summary>
        /// Stored but never read in this stub: a group's indent depends only on
        /// GroupBordersVisible. In DevExpress this property decides whether a group with hidden
        /// borders still indents its content.
        /// </summary>
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        internal bool ShowsCaption => GroupBordersVisible && TextVisible && Text.Length > 0;
        internal int Indent => GroupBordersVisible ? 8 : 0;
        public LayoutControlItem AddItem(string text, Control control)
        {
            var item = new LayoutControlItem { Text = text };
            Items.Add(item);
            item.Control = control;
            return item;
        }
        public override Size MinSize
        {
            get
            {
                var shown = Items.Where(i => i.Visible).Select(i => i.MinSize).ToList();
                return new Size((shown.Count == 0 ? 0 : shown.Max(s => s.Width)) + 2 * Indent, shown.Sum(s => s.Height + 4));
            }
        }
    }

    public class LayoutControlGroup : LayoutGroup { }

    /// <summary>Places the controls of its items, top to bottom.</summary>
    public class LayoutControl : ContainerControl, ISupportInitialize
    {
        LayoutControlGroup root;
        int updates;
        readonly List<(string Text, Rectangle Bounds, bool Group)> captions = [];
        public LayoutControl() { Root = new LayoutControlGroup { GroupBordersVisible = false, TextVisible = false, Name = "Root" }; ResizeRedraw = true; AutoScroll = true; }
        public LayoutControlGroup Root
        {
            get => root;
            set { if (root != null) root.OwnerControl = null; root = value; if (value != null) { value.OwnerControl = this; value.AttachControls(); } PerformLayout(); }
        }
        public ReadOnlyCollection<BaseLayoutItem> Items => All(root).ToList().AsReadOnly();
        static IEnumerable<BaseLayoutItem> All(LayoutGroup g) => g == null ? [] : g.Items.SelectMany(i => (i is LayoutGroup sub ? All(sub) : []).Prepend(i));
        public LayoutControlItem AddItem(string text, Control control) => root.AddItem(text, control);
        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (--updates <= 0) { updates = 0; PerformLayout(); } }
        public void BeginInit() => updates++;
        public void EndInit() => EndUpdate();
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            if (updates > 0 || root == null) return;
            captions.Clear();
            var area = DisplayRectangle;
            int bottom = Arrange(root, 4, area.Y + 4, ClientSize.Width - 8 - (VerticalScroll.Visible ? 0 : SystemInformation.VerticalScrollBarWidth)) - area.Y;
            // The captions are kept in content coordinates and drawn at the current scroll position.
            for (int i = 0; i < captions.Count; i++) captions[i] = (captions[i].Text, new Rectangle(captions[i].Bounds.X, captions[i].Bounds.Y - area.Y, captions[i].Bounds.Width, captions[i].Bounds.Height), captions[i].Group);
            if (AutoScrollMinSize.Height != bottom) AutoScrollMinSize = new Size(0, bottom);
            Invalidate();
        }
        int Arrange(LayoutGroup group, int x, int y, int width)
        {
            if (group.ShowsCaption) { captions.Add((group.Text, new Rectangle(x, y, width, Font.Height + 4), true)); y += Font.Height + 6; }
            x += group.Indent; width -= 2 * group.Indent;
            var items = group.Items.Where(i => i.Visible).ToList();
            int shared = items.OfType<LayoutControlItem>().Where(i => i.TextAlignMode == TextAlignModeItem.UseParentOptions && i.TextLocation is not (Locations.Top or Locations.Bottom))
                .Select(i => i.CaptionWidth(Font)).DefaultIfEmpty(0).Max();
            foreach (var item in items)
            {
                switch (item)
                {
                    case LayoutGroup sub: y = Arrange(sub, x, y, width); break;
                    case EmptySpaceItem space: y += space.Size.Height; break;
                    case LayoutControlItem lci:
                        int caption = lci.CaptionWidth(Font), top = y;
                        bool above = lci.TextLocation is Locations.Top or Locations.Bottom;
                        if (caption > 0 && above) { captions.Add((lci.Text, new Rectangle(x, y, width, Font.Height + 2), false)); y += Font.Height + 2; caption = 0; }
                        else if (caption > 0) caption = lci.TextAlignMode == TextAlignModeItem.UseParentOptions ? shared : caption;
                        int height = lci.Control?.Height ?? Font.Height;
                        if (caption > 0) captions.Add((lci.Text, new Rectangle(x, y, caption, Math.Min(height, Font.Height + 8)), false));
                        lci.Control?.SetBounds(x + caption, y, Math.Max(1, width - caption), height);
                        y += height + 4;
                        break;
                }
            }
            return y;
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (var (text, conteudo, isGroup) in captions)
            {
                var bounds = new Rectangle(conteudo.X, conteudo.Y + AutoScrollPosition.Y, conteudo.Width, conteudo.Height);
                using var font = isGroup ? new Font(Font, FontStyle.Bold) : null;
                TextRenderer.DrawText(e.Graphics, text, font ?? Font, bounds, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                if (isGroup) e.Graphics.DrawLine(SystemPens.ControlDark, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
            }
        }
    }
}
