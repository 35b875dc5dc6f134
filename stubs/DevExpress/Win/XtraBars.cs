// Stand-in for DevExpress bars and ribbon (DevExpress.XtraBars, .Ribbon, .Ribbon.ViewInfo, .Navigation, .ToolbarForm, .Utils) and DevExpress.XtraNavBar: the members the program calls; the ribbon and its status bar are real controls that show their item links as ToolStrip buttons.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    public enum BarItemLinkAlignment { Default, Left, Right }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }
    public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }

    public class BarItemImageOptions
    {
        internal event EventHandler Changed;
        Image image; SvgImage svg;
        public Image Image { get => image; set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public SvgImage SvgImage { get => svg; set { svg = value; Changed?.Invoke(this, EventArgs.Empty); } }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
    public class ItemClickEventArgs(BarItem item, BarItemLink link) : EventArgs
    {
        public BarItem Item { get; } = item;
        public BarItemLink Link { get; } = link;
    }

    public class BarAndDockingController : Component
    {
        public static BarAndDockingController Default { get; } = new();
        public UserLookAndFeel LookAndFeel { get; } = new();
    }

    public class BarManager : Component
    {
        public BarManager() { }
        public BarItems Items { get; } = new();
        public BarAndDockingController Controller { get; set; }
        public BarAndDockingController GetController() => Controller ?? BarAndDockingController.Default;
        public int MaxItemId { get; set; }
    }

    public class BarItems : ObservableCollection<BarItem>
    {
        public void AddRange(IEnumerable<BarItem> items) { foreach (var i in items) if (!Contains(i)) Add(i); }
    }

    /// <summary>A command; Changed tells the strips that show it to repaint it.</summary>
    public class BarItem : Component
    {
        string caption = "", hint = "";
        bool enabled = true;
        BarItemVisibility visibility;
        public BarItem() => ImageOptions.Changed += (_, _) => OnChanged();
        protected BarItem(BarManager manager, string caption) : this()
        {
            this.caption = caption ?? "";
            Manager = manager;
            if (manager != null) { Id = manager.MaxItemId++; manager.Items.Add(this); }
        }
        internal event EventHandler Changed;
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        public BarManager Manager { get; set; }
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public object Tag { get; set; }
        public string Caption { get => caption; set { caption = value ?? ""; OnChanged(); } }
        public string Hint { get => hint; set { hint = value ?? ""; OnChanged(); } }
        public bool Enabled { get => enabled; set { enabled = value; OnChanged(); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; OnChanged(); } }
        public BarItemLinkAlignment Alignment { get; set; }
        public BarItemPaintStyle PaintStyle { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new();
        public event ItemClickEventHandler ItemClick;
        public void PerformClick() => OnClick(null);
        protected internal virtual void OnClick(BarItemLink link) { if (enabled) ItemClick?.Invoke(this, new ItemClickEventArgs(this, link)); }
        protected override void Dispose(bool disposing)
        {
            if (disposing) Manager?.Items.Remove(this);
            base.Dispose(disposing);
        }
    }

    public class BarButtonItem : BarItem
    {
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) : base(manager, caption) { }
        public BarButtonStyle ButtonStyle { get; set; }
        public bool ActAsDropDown { get; set; }
        public PopupMenu DropDownControl { get; set; }
    }

    public class BarCheckItem : BarItem
    {
        bool check;
        public BarCheckItem() { }
        public BarCheckItem(BarManager manager, bool check) : base(manager, "") => this.check = check;
        public event ItemClickEventHandler CheckedChanged;
        public bool Checked
        {
            get => check;
            set { if (check == value) return; check = value; OnChanged(); CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null)); }
        }
        protected internal override void OnClick(BarItemLink link)
        {
            if (!Enabled) return;
            Checked = !Checked;
            base.OnClick(link);
        }
    }

    public class BarItemLink
    {
        internal BarItemLink(BarItem item, bool beginGroup) => (Item, BeginGroup) = (item, beginGroup);
        public BarItem Item { get; }
        public bool BeginGroup { get; set; }
    }

    public class BarItemLinkCollection : ObservableCollection<BarItemLink>
    {
        public BarItemLink Add(BarItem item) => Add(item, false);
        public BarItemLink Add(BarItem item, bool beginGroup)
        {
            var link = new BarItemLink(item, beginGroup);
            Add(link);
            item.Disposed += (_, _) => Remove(link);
            return link;
        }
    }

    public class PopupMenu : Component
    {
        public PopupMenu() { }
        public PopupMenu(BarManager manager) => Manager = manager;
        public BarManager Manager { get; set; }
        public RibbonControl Ribbon { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new();
        public event CancelEventHandler BeforePopup;
        /// <summary>Raises BeforePopup, then fills the drop-down with the links unless cancelled.</summary>
        internal bool Fill(ToolStripItemCollection target)
        {
            var e = new CancelEventArgs();
            BeforePopup?.Invoke(this, e);
            BarStrip.Fill(target, ItemLinks, true);
            return !e.Cancel;
        }
        public void ShowPopup(Point screenPosition)
        {
            var menu = new ContextMenuStrip();
            if (!Fill(menu.Items)) { menu.Dispose(); return; }
            menu.Show(screenPosition);
        }
    }

    /// <summary>Turns item links into ToolStrip items that follow their BarItem.</summary>
    internal static class BarStrip
    {
        public static void Fill(ToolStripItemCollection target, IEnumerable<BarItemLink> links, bool menu)
        {
            foreach (ToolStripItem old in target.Cast<ToolStripItem>().ToList()) old.Dispose();
            target.Clear();
            foreach (var link in links.ToList())
            {
                if (link.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator { Alignment = Align(link.Item) });
                target.Add(Create(link, menu));
            }
        }
        static ToolStripItemAlignment Align(BarItem item) => item.Alignment == BarItemLinkAlignment.Right ? ToolStripItemAlignment.Right : ToolStripItemAlignment.Left;
        static ToolStripItem Create(BarItemLink link, bool menu)
        {
            var item = link.Item;
            ToolStripItem strip;
            // Any button with a DropDownControl becomes a drop-down that opens its menu from the
            // whole button and never raises ItemClick, whatever ButtonStyle and ActAsDropDown say.
            // In DevExpress the menu shows only when ButtonStyle is DropDown, and unless
            // ActAsDropDown is set the main part still raises ItemClick. Inside a menu the
            // DropDownControl is ignored and the item is a plain entry.
            if (item is BarButtonItem { DropDownControl: { } popup } && !menu)
            {
                var drop = new ToolStripDropDownButton();
                drop.DropDown = new ToolStripDropDown();
                drop.DropDownOpening += (_, _) => { if (!popup.Fill(drop.DropDownItems)) drop.HideDropDown(); };
                drop.DropDownItems.Add(new ToolStripMenuItem("…"));
                strip = drop;
            }
            else
            {
                strip = menu ? new ToolStripMenuItem() : new ToolStripButton();
                strip.Click += (_, _) => item.OnClick(link);
            }
            void Update()
            {
                strip.Text = item.Caption;
                strip.ToolTipText = item.Hint;
                // Only ImageOptions.Image is drawn. Setting SvgImage raises Changed and repaints,
                // but the strip still shows no glyph, whereas DevExpress renders the SVG image.
                strip.Image = item.ImageOptions.Image;
                strip.Enabled = item.Enabled;
                strip.Visible = item.Visibility is BarItemVisibility.Always or BarItemVisibility.OnlyInRuntime;
                strip.Alignment = Align(item);
                strip.DisplayStyle = item.PaintStyle == BarItemPaintStyle.Caption || strip.Image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
                if (strip is ToolStripButton b) b.Checked = item is BarCheckItem { Checked: true };
                if (strip is ToolStripMenuItem m) m.Checked = item is BarCheckItem { Checked: true };
            }
            EventHandler changed = (_, _) => Update();
            item.Changed += changed;
            strip.Disposed += (_, _) => item.Changed -= changed;
            Update();
            return strip;
        }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public enum ShowPageHeadersMode { Default, Show, Hide, ShowOnMultiplePages }
    public enum ShowPageKeyTipsMode { Default, Show, Hide, ShowOnMultiplePages }
    public enum RibbonQuickAccessToolbarLocation { Default, Above, Below }
    public enum CommandLayout { Classic, Simplified }

    public class RibbonBarManager(RibbonControl ribbon) : BarManager
    {
        public RibbonControl Ribbon { get; } = ribbon;
    }
    public class RibbonOptionsTouch
    {
        public DefaultBoolean TouchUI { get; set; }
        public bool AffectOnlyRibbon { get; set; }
    }
    public class RibbonOptionsAnimation { public DefaultBoolean PageCategoryShowAnimation { get; set; } }
    public class RibbonOptionsPageCategories { public bool ShowCaptions { get; set; } = true; }
    public class RibbonQuickAccessToolbar
    {
        public bool ShowCustomizeItem { get; set; } = true;
        public BarItemLinkCollection ItemLinks { get; } = new();
    }

    public class RibbonPageGroup : Component
    {
        bool visible = true;
        string text = "";
        public RibbonPageGroup() => ItemLinks.CollectionChanged += (_, _) => Invalidate?.Invoke();
        public RibbonPageGroup(string text) : this() => this.text = text;
        internal Action Invalidate;
        public string Name { get; set; } = "";
        public string Text { get => text; set { text = value; Invalidate?.Invoke(); } }
        public bool Visible { get => visible; set { visible = value; Invalidate?.Invoke(); } }
        public BarItemLinkCollection ItemLinks { get; } = new();
        public RibbonPage Page { get; internal set; }
    }

    public class RibbonPage : Component
    {
        bool visible = true;
        string text = "";
        public RibbonPage()
        {
            Groups.CollectionChanged += (_, e) =>
            {
                foreach (var g in Groups) { g.Invalidate = () => Invalidate?.Invoke(); g.Page = this; }
                Invalidate?.Invoke();
            };
        }
        public RibbonPage(string text) : this() => this.text = text;
        internal Action Invalidate;
        public string Name { get; set; } = "";
        public string Text { get => text; set { text = value ?? ""; Invalidate?.Invoke(); } }
        public bool Visible { get => visible; set { visible = value; Invalidate?.Invoke(); } }
        public RibbonPageGroupCollection Groups { get; } = new();
        public RibbonPageCategory Category { get; internal set; }
    }

    public class RibbonPageGroupCollection : ObservableCollection<RibbonPageGroup>
    {
        public void AddRange(IEnumerable<RibbonPageGroup> groups) { foreach (var g in groups) Add(g); }
    }
    public class RibbonPageCollection : ObservableCollection<RibbonPage>
    {
        public void AddRange(IEnumerable<RibbonPage> pages) { foreach (var p in pages) Add(p); }
    }

    public class RibbonPageCategory : Component
    {
        bool visible = true;
        public RibbonPageCategory() { }
        internal Action Invalidate;
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public bool Visible { get => visible; set { visible = value; Invalidate?.Invoke(); } }
        public RibbonPageCollection Pages { get; } = new();
    }
    public class RibbonPageCategoryCollection : ObservableCollection<RibbonPageCategory>
    {
        public RibbonPageCategory GetCategoryByText(string text) => this.FirstOrDefault(c => c.Text == text);
    }

    /// <summary>Page headers in one ToolStrip and the links of the selected page's groups in a second one.</summary>
    public class RibbonControl : Control, ISupportInitialize
    {
        readonly ToolStrip headers = new() { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        readonly ToolStrip commands = new() { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        RibbonPage selected;
        bool pending;
        ShowPageHeadersMode headersMode;
        public RibbonControl()
        {
            Manager = new RibbonBarManager(this);
            ExpandCollapseItem = new BarButtonItem { Name = "ExpandCollapseItem" };
            Dock = DockStyle.Top;
            Controls.Add(commands);
            Controls.Add(headers);
            Height = headers.PreferredSize.Height + commands.PreferredSize.Height;
            NotifyCollectionChangedEventHandler hook = (_, _) => Rebuild();
            Pages.CollectionChanged += hook;
            PageCategories.CollectionChanged += (_, _) =>
            {
                foreach (var c in PageCategories)
                {
                    c.Invalidate = Rebuild;
                    c.Pages.CollectionChanged -= hook;
                    c.Pages.CollectionChanged += hook;
                }
                Rebuild();
            };
            Toolbar.ItemLinks.CollectionChanged += hook;
            Rebuild();
        }
        public RibbonBarManager Manager { get; }
        public BarItems Items => Manager.Items;
        public BarButtonItem ExpandCollapseItem { get; }
        public int MaxItemId { get => Manager.MaxItemId; set => Manager.MaxItemId = value; }
        public RibbonPageCollection Pages { get; } = new();
        public RibbonPageCategoryCollection PageCategories { get; } = new();
        public RibbonQuickAccessToolbar Toolbar { get; } = new();
        /// <summary>
        /// This and the other option properties down to ShowToolbarCustomizeItem only store their
        /// values; no code here reads them. ShowPageHeadersMode and the collections are the only
        /// settings that affect what the stub shows, while DevExpress changes the ribbon's look and
        /// layout through these options.
        /// </summary>
        public RibbonQuickAccessToolbarLocation ToolbarLocation { get; set; }
        public RibbonOptionsTouch OptionsTouch { get; } = new();
        public RibbonOptionsAnimation OptionsAnimation { get; } = new();
        public RibbonOptionsPageCategories OptionsPageCategories { get; } = new();
        public CommandLayout CommandLayout { get; set; }
        public DefaultBoolean ShowApplicationButton { get; set; }
        public DefaultBoolean ShowDisplayOptionsMenuButton { get; set; }
        public DefaultBoolean ShowExpandCollapseButton { get; set; }
        public DefaultBoolean ShowMoreCommandsButton { get; set; }
        public DefaultBoolean ShowPageHeadersInFormCaption { get; set; }
        public ShowPageHeadersMode ShowPageHeadersMode { get => headersMode; set { headersMode = value; Rebuild(); } }
        public ShowPageKeyTipsMode ShowPageKeyTipsMode { get; set; }
        public bool ShowQatLocationSelector { get; set; }
        public bool ShowToolbarCustomizeItem { get; set; }
        IEnumerable<RibbonPage> AllPages => Pages.Concat(PageCategories.Where(c => c.Visible).SelectMany(c => c.Pages)).Where(p => p.Visible);
        public RibbonPage SelectedPage
        {
            get => selected;
            set { if (selected == value) return; selected = value; Rebuild(); }
        }
        void Rebuild()
        {
            foreach (var p in Pages.Concat(PageCategories.SelectMany(c => c.Pages))) p.Invalidate = Rebuild;
            if (pending) return;
            pending = true;
            if (IsHandleCreated) BeginInvoke(new Action(DoRebuild));
        }
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); if (pending) DoRebuild(); BeginInvoke(new Action(PerformLayout)); }
        void DoRebuild()
        {
            pending = false;
            var pages = AllPages.ToList();
            if (selected == null || !pages.Contains(selected)) selected = pages.FirstOrDefault();
            BarStrip.Fill(headers.Items, Toolbar.ItemLinks, false);
            foreach (var page in pages)
            {
                // Pages from visible categories become ordinary tabs after the plain pages, with
                // no category caption or colour, unlike the DevExpress contextual tab headers.
                var tab = new ToolStripButton(page.Text) { Checked = page == selected };
                tab.Click += (_, _) => SelectedPage = page;
                headers.Items.Add(tab);
            }
            headers.Visible = headersMode != ShowPageHeadersMode.Hide && (headersMode != ShowPageHeadersMode.ShowOnMultiplePages || pages.Count > 1);
            var links = new List<BarItemLink>();
            // Group Text is never shown; each group only starts a new run of buttons after a
            // separator. DevExpress draws each group as a box with its caption.
            foreach (var group in selected?.Groups.Where(g => g.Visible) ?? [])
                foreach (var (link, i) in group.ItemLinks.Select((l, i) => (l, i)))
                    links.Add(i == 0 && links.Count > 0 ? new BarItemLink(link.Item, true) : link);
            BarStrip.Fill(commands.Items, links, false);
            commands.Visible = links.Count > 0;
            Height = (headers.Visible ? headers.PreferredSize.Height : 0) + (commands.Visible ? commands.PreferredSize.Height : 0);
        }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RibbonStatusBar : Control
    {
        readonly StatusStrip strip = new() { Dock = DockStyle.Fill, SizingGrip = false };
        bool pending;
        public RibbonStatusBar()
        {
            Dock = DockStyle.Bottom;
            Controls.Add(strip);
            Height = Math.Max(22, strip.PreferredSize.Height);
            ItemLinks.CollectionChanged += (_, _) =>
            {
                if (pending) return;
                pending = true;
                if (IsHandleCreated) BeginInvoke(new Action(Fill));
            };
        }
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); if (pending) Fill(); BeginInvoke(new Action(PerformLayout)); }
        /// <summary>
        /// The status bar is a single StatusStrip of buttons at least 22 pixels high. Right-aligned
        /// links are put at the strip's right end instead of being laid out as DevExpress status
        /// bar panels.
        /// </summary>
        void Fill() { pending = false; BarStrip.Fill(strip.Items, ItemLinks, false); strip.PerformLayout(); Height = Math.Max(22, strip.PreferredSize.Height); }
        public RibbonControl Ribbon { get; set; }
        public BarItemLinkCollection ItemLinks { get; } = new();
    }

    /// <summary>A form with a ribbon on top and a status bar at the bottom, both added to its controls when set.</summary>
    public class RibbonForm : XtraForm
    {
        RibbonControl ribbon;
        RibbonStatusBar statusBar;
        public RibbonControl Ribbon
        {
            get => ribbon;
            set { ribbon = value; if (value != null && value.Parent == null) Controls.Add(value); }
        }
        public RibbonStatusBar StatusBar
        {
            get => statusBar;
            set { statusBar = value; if (value != null && value.Parent == null) Controls.Add(value); }
        }
        public bool MdiChildrenMinimizedAnchorBottom { get; set; } = true;
    }
}

namespace DevExpress.XtraBars.Ribbon.ViewInfo { internal static class NamespaceMarker { } }
namespace DevExpress.XtraBars.ToolbarForm { internal static class NamespaceMarker { } }
namespace DevExpress.XtraBars.Utils { internal static class NamespaceMarker { } }

namespace DevExpress.XtraBars.Navigation
{
    /// <summary>The accordion navigation control; its elements are not part of the stand-in.</summary>
    public class AccordionControl : Control { }
}

namespace DevExpress.XtraNavBar
{
    /// <summary>The navigation bar control; its groups are not part of the stand-in.</summary>
    public class NavBarControl : Control { }
}
