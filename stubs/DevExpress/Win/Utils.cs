// Stand-in for DevExpress.Utils (appearance, images, SVG and HTML templates), DevExpress.LookAndFeel, DevExpress.Skins, DevExpress.Images and DevExpress.Data: the members the program calls, with no skin engine (look-and-feel calls store the name; colours come from the system palette, or its dark counterpart under the "Darkness" palette).
using System.Collections.ObjectModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, NoWrap, Wrap }
    public enum FormatType { None, Numeric, DateTime, Custom }
    public enum Locations { Default, Left, Top, Right, Bottom }
    public enum ToolTipAnchor { Default }
    public enum SvgImageColorizationMode { Default, Full }
    public enum ContextItemPanel { Center, Bottom }

    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";
        public string GetDisplayText(object value) =>
            value is null ? "" : string.IsNullOrEmpty(FormatString) ? Convert.ToString(value)
            : FormatString.Contains("{0") ? string.Format(FormatString, value)
            : value is IFormattable f ? f.ToString(FormatString, null) : Convert.ToString(value);
    }

    public class TextOptions
    {
        internal event EventHandler Changed;
        HorzAlignment h; VertAlignment v; WordWrap w;
        public HorzAlignment HAlignment { get => h; set { h = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public VertAlignment VAlignment { get => v; set { v = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public WordWrap WordWrap { get => w; set { w = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public ContentAlignment ToContentAlignment(ContentAlignment fallback)
        {
            int col = h switch { HorzAlignment.Near => 0, HorzAlignment.Center => 1, HorzAlignment.Far => 2, _ => -1 };
            int row = v switch { VertAlignment.Top => 0, VertAlignment.Center => 1, VertAlignment.Bottom => 2, _ => -1 };
            int fb = 0;
            while (fb < 11 && 1 << fb != (int)fallback) fb++;
            if (col < 0) col = fb % 4; if (row < 0) row = fb / 4;
            return (ContentAlignment)(1 << (row * 4 + col));
        }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    /// <summary>Colours, font and text options; a control applies them when Changed is raised.</summary>
    public class AppearanceObject
    {
        Color back, fore, border; Font font; FontStyle delta;
        public AppearanceObject() => TextOptions.Changed += (_, _) => { Options.UseTextOptions = true; OnChanged(); };
        public event EventHandler Changed;
        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
        public AppearanceOptions Options { get; } = new();
        public TextOptions TextOptions { get; } = new();
        public Color BackColor { get => back; set { back = value; Options.UseBackColor = true; OnChanged(); } }
        public Color ForeColor { get => fore; set { fore = value; Options.UseForeColor = true; OnChanged(); } }
        public Color BorderColor { get => border; set { border = value; Options.UseBorderColor = true; OnChanged(); } }
        public Font Font { get => font; set { font = value; Options.UseFont = true; OnChanged(); } }
        public FontStyle FontStyleDelta { get => delta; set { delta = value; OnChanged(); } }
        public Font GetFont()
        {
            var f = font ?? Control.DefaultFont;
            return delta == FontStyle.Regular || (f.Style & delta) == delta ? f : new Font(f, f.Style | delta);
        }
        public Color GetForeColor() => fore.IsEmpty ? SystemColors.ControlText : fore;
        public Color GetBackColor() => back.IsEmpty ? SystemColors.Window : back;
        public void Assign(AppearanceObject source)
        {
            back = source.back; fore = source.fore; border = source.border; font = source.font; delta = source.delta;
            Options.UseBackColor = source.Options.UseBackColor; Options.UseForeColor = source.Options.UseForeColor;
            Options.UseBorderColor = source.Options.UseBorderColor; Options.UseFont = source.Options.UseFont;
            // Setting these three values raises TextOptions.Changed, and the constructor's handler
            // then sets Options.UseTextOptions to true whatever the source held. DevExpress's
            // Assign copies the source's options, UseTextOptions included, as they are.
            TextOptions.HAlignment = source.TextOptions.HAlignment; TextOptions.VAlignment = source.TextOptions.VAlignment;
            TextOptions.WordWrap = source.TextOptions.WordWrap;
            OnChanged();
        }
        /// <summary>Copies the colours and font of this appearance onto a WinForms control.</summary>
        internal void ApplyTo(Control c)
        {
            if (!back.IsEmpty) c.BackColor = back;
            if (!fore.IsEmpty) c.ForeColor = fore;
            if (font != null || delta != FontStyle.Regular) c.Font = font != null ? GetFont() : new Font(c.Font, c.Font.Style | delta);
        }
    }

    public class SerializableAppearanceObject : AppearanceObject { }

    public class KeyShortcut(Keys key)
    {
        public Keys Key { get; } = key;
    }

    public class SuperToolTip { }

    public class ToolTipControllerShowEventArgs : EventArgs
    {
        public object SelectedObject { get; set; }
        public string ToolTip { get; set; }
    }

    /// <summary>Named SVG images. Images of the DevExpress gallery ("image://svgimages/...") are not shipped here, so such entries hold null.</summary>
    public class SvgImageCollection : Component, ISupportInitialize
    {
        readonly List<KeyValuePair<string, Svg.SvgImage>> items = [];
        public SvgImageCollection() { }
        public SvgImageCollection(IContainer container) => container?.Add(this);
        public Size ImageSize { get; set; } = new(16, 16);
        public int Count => items.Count;
        public IEnumerable<string> Keys => items.Select(i => i.Key);
        public Svg.SvgImage this[int index] => items[index].Value;
        public Svg.SvgImage this[string key] => items.FirstOrDefault(i => i.Key == key).Value;
        public void Add(string key, Svg.SvgImage image) => items.Add(new(key, image));
        public void Add(string key, string resourceUri) =>
            Add(key, DevExpress.Images.ImageResourceCache.Default.GetSvgImage(resourceUri.Replace("image://", "")));
        public void Clear() => items.Clear();
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>Named bitmaps.</summary>
    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection() { }
        public ImageCollection(IContainer container) => container?.Add(this);
        public Size ImageSize { get; set; } = new(16, 16);
        public ImageCollectionImages Images { get; } = new();
        public void AddImage(Image image, string key) { Images.Add(image); Images.Keys.Add(key); }
        public void BeginInit() { }
        public void EndInit() { }
        public class ImageCollectionImages : Collection<Image>
        {
            internal List<string> Keys { get; } = [];
            public Image this[string key] => Keys.IndexOf(key) is var i and >= 0 ? this[i] : null;
            protected override void ClearItems() { Keys.Clear(); base.ClearItems(); }
            protected override void RemoveItem(int index) { if (index < Keys.Count) Keys.RemoveAt(index); base.RemoveItem(index); }
        }
    }

    public class ContextButton
    {
        public string Caption { get; set; }
        public int Width { get; set; }
        public object Tag { get; set; }
        public ContextItemImageOptionsCollection ImageOptionsCollection { get; } = new();
        public ContextItemAlignmentOptions AlignmentOptions { get; } = new();
    }
    public class ContextItemImageOptionsCollection { public ContextItemImageOptions ItemNormal { get; } = new(); }
    public class ContextItemImageOptions { public Svg.SvgImage SvgImage { get; set; } public Image Image { get; set; } }
    public class ContextItemAlignmentOptions { public ContextItemPanel Panel { get; set; } }
    public class ContextItemCollection : ObservableCollection<ContextButton> { }
    public class ContextItemClickEventArgs(ContextButton item, object dataItem) : EventArgs
    {
        public ContextButton Item { get; } = item;
        public object DataItem { get; } = dataItem;
    }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>An SVG document kept as its bytes; Width and Height are read from the root element.</summary>
    public class SvgImage
    {
        readonly byte[] data = [];
        public SvgImage() { }
        SvgImage(byte[] bytes)
        {
            data = bytes;
            using var reader = XmlReader.Create(new MemoryStream(bytes), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore });
            reader.MoveToContent();
            if (reader.LocalName != "svg") return;
            var box = (reader.GetAttribute("viewBox") ?? "").Split([' ', ','], StringSplitOptions.RemoveEmptyEntries);
            Width = Length(reader.GetAttribute("width")) ?? (box.Length == 4 ? Length(box[2]) ?? 0 : 0);
            Height = Length(reader.GetAttribute("height")) ?? (box.Length == 4 ? Length(box[3]) ?? 0 : 0);
        }
        static double? Length(string s) =>
            s != null && double.TryParse(Regex.Match(s, @"^[\d.]+").Value, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : null;
        public double Width { get; }
        public double Height { get; }
        public static SvgImage FromStream(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            return new SvgImage(copy.ToArray());
        }
        public void Save(Stream stream) => stream.Write(data, 0, data.Length);
    }

    public class SvgBitmap
    {
        /// <summary>
        /// The image is not kept and Render always throws, so nothing here turns an SvgImage into a
        /// bitmap. DevExpress's SvgBitmap.Render draws the SVG into an Image at the given scale and
        /// colours it with the palette.
        /// </summary>
        SvgBitmap(SvgImage image) { }
        public static SvgBitmap Create(SvgImage image) => new(image);
        public Image Render(object palette, double scale) =>
            throw new NotImplementedException("The DevExpress stand-in has no SVG renderer.");
    }
}

namespace DevExpress.Utils.Html
{
    public class HtmlTemplate
    {
        string styles = "", template = "";
        public event EventHandler Changed;
        public string Name { get; set; }
        public string Styles { get => styles; set { styles = value ?? ""; Changed?.Invoke(this, EventArgs.Empty); } }
        public string Template { get => template; set { template = value ?? ""; Changed?.Invoke(this, EventArgs.Empty); } }
    }
    public class HtmlTemplateCollection : ObservableCollection<HtmlTemplate>
    {
        public void AddRange(IEnumerable<HtmlTemplate> templates) { foreach (var t in templates) Add(t); }
    }

    /// <summary>An element of a rendered HTML template, with the box it was laid out in.</summary>
    public class DxHtmlElement
    {
        public string Id { get; internal set; }
        public string TagName { get; internal set; }
        public string ClassName { get; internal set; }
        public DxHtmlElement ParentElement { get; internal set; }
        public List<DxHtmlElement> Children { get; } = [];
        public string InnerText { get; internal set; }
        public Rectangle Bounds { get; internal set; }
        internal Dictionary<string, string> Attributes { get; } = new(StringComparer.OrdinalIgnoreCase);
        public string GetAttribute(string name) => Attributes.TryGetValue(name, out var v) ? v : null;
    }

    public class DxHtmlElementMouseEventArgs(DxHtmlElement element, MouseEventArgs mouseArgs) : EventArgs
    {
        public DxHtmlElement Element { get; } = element;
        public MouseEventArgs MouseArgs { get; } = mouseArgs;
        public string ElementId => Element?.Id;
    }
}

namespace DevExpress.Utils.Html
{
    /// <summary>A plain layout of an HTML template: block and flex-row boxes, text, images, padding, margin, colours, borders, font size and weight.</summary>
    internal sealed class HtmlView
    {
        sealed class Style
        {
            public Font Font; public Color Color, Back, Border; public Padding Pad, Margin; public bool Row, None; public int W = -1, H = -1, BorderWidth;
        }
        static readonly string[] Inline = ["#text", "span", "b", "strong", "i", "em", "img", "a", "br"];
        readonly Dictionary<string, List<KeyValuePair<string, string>>> rules = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<DxHtmlElement, Style> styles = [];
        readonly Dictionary<DxHtmlElement, int> leads = [];
        readonly Graphics graphics;
        readonly Func<string, Image> images;
        DxHtmlElement root;
        public int Width { get; private set; }
        public int Height { get; private set; }
        HtmlView(Graphics g, Func<string, Image> images) => (graphics, this.images) = (g, images);

        public static HtmlView Create(string template, string css, Font font, Color color, int width, Graphics g, Func<string, Image> images)
        {
            var view = new HtmlView(g, images) { Width = width };
            // A selector holding a colon or a space, such as .item:hover or .card .title, is
            // dropped, so pseudo-class and descendant rules never apply in this layout. The
            // DevExpress HTML engine applies :hover styles, as CSS does. Comma lists are split,
            // and each selector collects its declarations in the order they appear.
            foreach (Match m in Regex.Matches(Regex.Replace(css ?? "", @"/\*.*?\*/", "", RegexOptions.Singleline), @"([^{}]+)\{([^}]*)\}"))
                foreach (var selector in m.Groups[1].Value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0 && !x.Contains(':') && !x.Contains(' ')))
                {
                    if (!view.rules.TryGetValue(selector, out var list)) view.rules[selector] = list = [];
                    list.AddRange(Declarations(m.Groups[2].Value));
                }
            view.root = Parse(template ?? "");
            var rootStyle = new Style { Font = font, Color = color };
            view.styles[view.root] = rootStyle;
            int y = 0;
            foreach (var child in view.root.Children) y += view.Layout(child, rootStyle, 0, y, Math.Max(1, width), false).Height;
            view.Height = y;
            return view;
        }

        static IEnumerable<KeyValuePair<string, string>> Declarations(string text) =>
            text.Split(';').Select(d => d.Split([':'], 2)).Where(d => d.Length == 2).Select(d => new KeyValuePair<string, string>(d[0].Trim().ToLowerInvariant(), d[1].Trim()));

        static DxHtmlElement Parse(string html)
        {
            var root = new DxHtmlElement { TagName = "#root" };
            var current = root;
            foreach (Match m in Regex.Matches(html, @"<(/?)([a-zA-Z][\w-]*)((?:\s+[\w-]+\s*=\s*(?:'[^']*'|""[^""]*""))*)\s*(/?)>|([^<]+)"))
            {
                if (m.Groups[5].Success)
                {
                    var text = System.Net.WebUtility.HtmlDecode(Regex.Replace(m.Value, @"\s+", " "));
                    if (text.Trim().Length > 0) current.Children.Add(new DxHtmlElement { TagName = "#text", InnerText = text, ParentElement = current });
                    continue;
                }
                var tag = m.Groups[2].Value.ToLowerInvariant();
                if (m.Groups[1].Value == "/")
                {
                    for (var e = current; e != root; e = e.ParentElement)
                        if (e.TagName == tag) { current = e.ParentElement; break; }
                    continue;
                }
                var element = new DxHtmlElement { TagName = tag, ParentElement = current };
                foreach (Match a in Regex.Matches(m.Groups[3].Value, @"([\w-]+)\s*=\s*(?:'([^']*)'|""([^""]*)"")"))
                    element.Attributes[a.Groups[1].Value] = System.Net.WebUtility.HtmlDecode(a.Groups[2].Success ? a.Groups[2].Value : a.Groups[3].Value);
                element.Id = element.GetAttribute("id");
                element.ClassName = element.GetAttribute("class");
                current.Children.Add(element);
                if (m.Groups[4].Value != "/" && tag is not ("img" or "br")) current = element;
            }
            return root;
        }

        static int Px(string v) => int.TryParse(Regex.Match(v ?? "", @"-?\d+").Value, out var n) ? n : 0;
        static Padding Box(string v)
        {
            var p = (v ?? "").Split([' '], StringSplitOptions.RemoveEmptyEntries).Select(Px).ToArray();
            return p.Length switch { 1 => new(p[0]), 2 => new(p[1], p[0], p[1], p[0]), 3 => new(p[1], p[0], p[1], p[2]), 4 => new(p[3], p[0], p[1], p[2]), _ => Padding.Empty };
        }
        static Color ParseColor(string v, Color fallback)
        {
            // Only #rgb and #rrggbb are read, and '#3a7' widens to '33aa77' with full alpha. A
            // colour name or an rgb() value keeps the fallback, so 'color: red' leaves the
            // inherited colour; CSS accepts both forms.
            var m = Regex.Match(v ?? "", @"#([0-9a-fA-F]{6}|[0-9a-fA-F]{3})\b");
            if (!m.Success) return fallback;
            var h = m.Groups[1].Value;
            if (h.Length == 3) h = string.Concat(h.Select(c => new string(c, 2)));
            return Color.FromArgb(Convert.ToInt32(h, 16) | unchecked((int)0xFF000000));
        }

        Style Compute(DxHtmlElement e, Style parent)
        {
            var decls = new List<KeyValuePair<string, string>>();
            // Declarations are gathered as tag rules first, then class rules in the order the
            // classes are written, then the style attribute, and the switch below lets the last
            // one win. There is no #id lookup and no other specificity, unlike CSS, where an id
            // rule outranks class and tag rules.
            if (rules.TryGetValue(e.TagName, out var t)) decls.AddRange(t);
            foreach (var c in (e.ClassName ?? "").Split(' ').Where(c => c.Length > 0))
                if (rules.TryGetValue("." + c, out var r)) decls.AddRange(r);
            decls.AddRange(Declarations(e.GetAttribute("style") ?? ""));
            float size = parent.Font.Size; var fs = e.TagName is "b" or "strong" ? parent.Font.Style | FontStyle.Bold : parent.Font.Style;
            string family = parent.Font.FontFamily.Name; bool flex = false, column = false;
            var s = new Style { Color = parent.Color };
            foreach (var (k, v) in decls.Select(d => (d.Key, d.Value)))
                switch (k)
                {
                    case "display": flex = v == "flex"; s.None = v == "none"; break;
                    case "flex-direction": column = v.StartsWith("column"); break;
                    // A pixel value becomes points at 96 dpi, so 16px gives 12pt. The first
                    // integer is read as pixels whatever unit follows it, unlike CSS, where em and
                    // % scale the parent font.
                    case "font-size": if (Px(v) > 0) size = Px(v) * 72f / 96f; break;
                    case "font-weight": fs = v is "bold" or "600" or "700" or "800" or "900" ? fs | FontStyle.Bold : fs & ~FontStyle.Bold; break;
                    case "font-style": fs = v == "italic" ? fs | FontStyle.Italic : fs & ~FontStyle.Italic; break;
                    case "font-family": family = v.Split(',')[0].Trim('\'', '"', ' '); break;
                    case "color": s.Color = ParseColor(v, s.Color); break;
                    case "background-color": case "background": s.Back = ParseColor(v, s.Back); break;
                    // border-top and border-bottom are read like border, so Paint draws a full
                    // rectangle; in CSS they mark only that edge. The width is the first integer,
                    // so '1px solid #ccc' gives 1. A border with no hex colour draws nothing, and
                    // the width takes no room in the layout, while a CSS border adds to the box
                    // size.
                    case "border": case "border-bottom": case "border-top": s.Border = ParseColor(v, s.Border); s.BorderWidth = Px(v); break;
                    case "padding": s.Pad = Box(v); break;
                    case "padding-left": s.Pad.Left = Px(v); break;
                    case "padding-right": s.Pad.Right = Px(v); break;
                    case "padding-top": s.Pad.Top = Px(v); break;
                    case "padding-bottom": s.Pad.Bottom = Px(v); break;
                    case "margin": s.Margin = Box(v); break;
                    case "margin-left": s.Margin.Left = Px(v); break;
                    case "margin-right": s.Margin.Right = Px(v); break;
                    case "margin-top": s.Margin.Top = Px(v); break;
                    case "margin-bottom": s.Margin.Bottom = Px(v); break;
                    // Only values ending in px set a fixed size. A percentage or auto is ignored
                    // and the box takes the available width, while CSS resolves a percentage
                    // against the containing block.
                    case "width": if (v.EndsWith("px")) s.W = Px(v); break;
                    case "height": if (v.EndsWith("px")) s.H = Px(v); break;
                }
            s.Row = flex && !column;
            s.Font = size == parent.Font.Size && fs == parent.Font.Style && family == parent.Font.FontFamily.Name ? parent.Font : new Font(family, size, fs);
            return s;
        }

        /// <summary>Lays e out at (x, y) within avail pixels; returns its size with margins.</summary>
        Size Layout(DxHtmlElement e, Style parent, int x, int y, int avail, bool shrink)
        {
            if (e.TagName == "#text")
            {
                styles[e] = parent;
                var flags = TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix;
                var size = TextRenderer.MeasureText(graphics, e.InnerText.Trim(), parent.Font, Size.Empty, flags | TextFormatFlags.SingleLine);
                // TextRenderer leaves out the spaces at the ends, which separate inline runs.
                int space = TextRenderer.MeasureText(graphics, "a a", parent.Font, Size.Empty, flags).Width - TextRenderer.MeasureText(graphics, "aa", parent.Font, Size.Empty, flags).Width;
                int lead = (e.InnerText.Length - e.InnerText.TrimStart().Length) * space;
                leads[e] = lead;
                size.Width += lead + (e.InnerText.Length - e.InnerText.TrimEnd().Length) * space;
                if (size.Width > avail) size = TextRenderer.MeasureText(graphics, e.InnerText.Trim(), parent.Font, new Size(Math.Max(1, avail - lead), int.MaxValue), flags | TextFormatFlags.WordBreak) + new Size(lead, 0);
                e.Bounds = new Rectangle(x, y, size.Width, size.Height);
                return size;
            }
            var s = styles[e] = Compute(e, parent);
            if (s.None || e.TagName == "br") { e.Bounds = new Rectangle(x, y, 0, e.TagName == "br" ? parent.Font.Height : 0); return e.Bounds.Size; }
            int left = x + s.Margin.Left + s.Pad.Left, top = y + s.Margin.Top + s.Pad.Top;
            int inner = s.W > 0 ? s.W : Math.Max(1, avail - s.Margin.Horizontal - s.Pad.Horizontal);
            int contentW = 0, contentH = 0;
            if (e.TagName == "img")
            {
                var image = images(e.GetAttribute("src") ?? "");
                contentW = s.W > 0 ? s.W : image?.Width ?? 0; contentH = s.H > 0 ? s.H : image?.Height ?? 0;
            }
            else
            {
                int lineX = left, lineY = top, lineH = 0;
                foreach (var child in e.Children)
                {
                    // Under display:flex every child is handled as inline: it is shrunk to its
                    // content and moved to a new line when it overflows. flex-wrap,
                    // justify-content, align-items and flex-grow are not read, whereas a CSS flex
                    // row keeps its items on one line unless flex-wrap says otherwise.
                    bool inline = s.Row || Array.IndexOf(Inline, child.TagName) >= 0;
                    if (!inline)
                    {
                        if (lineX > left) { lineY += lineH; lineX = left; lineH = 0; }
                        var b = Layout(child, s, left, lineY, inner, false);
                        lineY += b.Height; contentW = Math.Max(contentW, b.Width);
                        continue;
                    }
                    var size = Layout(child, s, lineX, lineY, left + inner - lineX, true);
                    if (lineX > left && lineX + size.Width > left + inner)
                    {
                        lineY += lineH; lineX = left; lineH = 0;
                        size = Layout(child, s, lineX, lineY, inner, true);
                    }
                    lineX += size.Width; lineH = Math.Max(lineH, size.Height);
                    contentW = Math.Max(contentW, lineX - left);
                }
                contentH = lineY + lineH - top;
            }
            if (s.H > 0) contentH = s.H;
            int width = s.W > 0 ? s.W + s.Pad.Horizontal : shrink ? contentW + s.Pad.Horizontal : Math.Max(0, avail - s.Margin.Horizontal);
            e.Bounds = new Rectangle(x + s.Margin.Left, y + s.Margin.Top, width, contentH + s.Pad.Vertical);
            return new Size(width + s.Margin.Horizontal, e.Bounds.Height + s.Margin.Vertical);
        }

        public DxHtmlElement HitTest(Point p) => Find(root, p);
        DxHtmlElement Find(DxHtmlElement e, Point p)
        {
            for (int i = e.Children.Count - 1; i >= 0; i--)
                if (Find(e.Children[i], p) is { } hit) return hit;
            if (e == root || !e.Bounds.Contains(p)) return null;
            return e.TagName != "#text" ? e : e.ParentElement == root ? null : e.ParentElement;
        }

        public void Paint(Graphics g) { foreach (var c in root.Children) Paint(g, c); }
        void Paint(Graphics g, DxHtmlElement e)
        {
            if (!styles.TryGetValue(e, out var s) || s.None) return;
            if (e.TagName == "#text")
            {
                var lead = leads.TryGetValue(e, out var l) ? l : 0;
                TextRenderer.DrawText(g, e.InnerText.Trim(), s.Font, new Rectangle(e.Bounds.X + lead, e.Bounds.Y, e.Bounds.Width - lead, e.Bounds.Height), s.Color, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak);
                return;
            }
            if (!s.Back.IsEmpty) using (var b = new SolidBrush(s.Back)) g.FillRectangle(b, e.Bounds);
            if (!s.Border.IsEmpty && s.BorderWidth > 0) using (var pen = new Pen(s.Border, s.BorderWidth)) g.DrawRectangle(pen, e.Bounds.X, e.Bounds.Y, e.Bounds.Width - 1, e.Bounds.Height - 1);
            if (e.TagName == "img" && images(e.GetAttribute("src") ?? "") is { } image)
                g.DrawImage(image, new Rectangle(e.Bounds.X + s.Pad.Left, e.Bounds.Y + s.Pad.Top, e.Bounds.Width - s.Pad.Horizontal, e.Bounds.Height - s.Pad.Vertical));
            foreach (var c in e.Children) Paint(g, c);
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    public enum ProgressAnimationMode { Default, Cycle }

    /// <summary>Drawing helpers around a Graphics.</summary>
    public class GraphicsCache(Graphics graphics)
    {
        public Graphics Graphics { get; } = graphics;
        public void DrawImage(Image image, Rectangle bounds) => Graphics.DrawImage(image, bounds);
        public void DrawString(string text, Font font, Brush brush, Rectangle bounds, StringFormat format) =>
            Graphics.DrawString(text, font, brush, bounds, format);
        /// <summary>
        /// Each colour's brush is made once and kept for the life of the cache. This stub has no
        /// Dispose, while DevExpress's GraphicsCache implements IDisposable.
        /// </summary>
        public Brush GetSolidBrush(Color color) => brushes.TryGetValue(color, out var b) ? b : brushes[color] = new SolidBrush(color);
        readonly Dictionary<Color, Brush> brushes = [];
    }
}

namespace DevExpress.Utils.Animation { public enum WaitingAnimatorType { Default, Progress } }
namespace DevExpress.Utils.Menu { internal static class NamespaceMarker { } }
namespace DevExpress.Utils.Extensions { internal static class NamespaceMarker { } }

namespace DevExpress.Utils.Frames
{
    public static class FrameHelper
    {
        /// <summary>Without skins the window colour of the system decides.</summary>
        public static bool IsDarkSkin(DevExpress.LookAndFeel.UserLookAndFeel lookAndFeel) =>
            DevExpress.LookAndFeel.LookAndFeelHelper.GetSystemColor(lookAndFeel, SystemColors.Window).GetBrightness() < 0.5f;
    }
}

namespace DevExpress.LookAndFeel
{
    using DevExpress.Utils;

    /// <summary>Skin names: stored, never painted.</summary>
    public class SkinStyle(string skinName, string paletteName = null)
    {
        public string SkinName { get; } = skinName;
        public string PaletteName { get; } = paletteName;
        public static SkinStyle WXI { get; } = new("WXI");
        public static SkinStyle WXICompact { get; } = new("WXI", "Compact");
        public override string ToString() => SkinName;
    }

    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new();
        public event EventHandler StyleChanged;
        public string ActiveSkinName { get; private set; } = "DevExpress Style";
        public string ActiveSvgPaletteName { get; private set; } = "";
        public DefaultBoolean CompactUIMode { get; set; } = DefaultBoolean.Default;
        public void SetSkinStyle(SkinStyle style) => SetSkinStyle(style.SkinName, style.PaletteName);
        public void SetSkinStyle(string skinName) => SetSkinStyle(skinName, null);
        public void SetSkinStyle(string skinName, string paletteName)
        {
            ActiveSkinName = skinName;
            ActiveSvgPaletteName = paletteName ?? "";
            if (this == Default) foreach (Form form in Application.OpenForms) Paleta.Pintar(form);
            StyleChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class LookAndFeelHelper
    {
        /// <summary>The dark palette ("Darkness") gives the dark counterpart of the light system colours; any other gives the system colour.</summary>
        public static Color GetSystemColor(UserLookAndFeel lookAndFeel, Color color) => lookAndFeel.ActiveSvgPaletteName == "Darkness" ? Paleta.Trocar(color, true) : color;
    }

    /// <summary>The only skin painted: the dark palette ("Darkness") of the default look-and-feel swaps the usual light backgrounds and
    /// dark text of the windows and of the controls added to them later for dark backgrounds and light text; another palette swaps them
    /// back. Colours set to anything else are left alone.</summary>
    internal static class Paleta
    {
        static readonly (Color Clara, Color Escura)[] Pares =
        [
            (SystemColors.Control, Color.FromArgb(45, 45, 48)), (SystemColors.Window, Color.FromArgb(30, 30, 30)), (SystemColors.AppWorkspace, Color.FromArgb(37, 37, 38)),
            (SystemColors.ControlText, Color.FromArgb(241, 241, 241)), (SystemColors.WindowText, Color.FromArgb(241, 241, 241))
        ];
        internal static Color Trocar(Color cor, bool escura) =>
            Pares.Where(p => (escura ? p.Clara : p.Escura).ToArgb() == cor.ToArgb()).Select(p => escura ? p.Escura : p.Clara).DefaultIfEmpty(cor).First();
        static bool Escura => UserLookAndFeel.Default.ActiveSvgPaletteName == "Darkness";
        internal static void Pintar(Control controle)
        {
            bool escura = Escura;
            Color fundo = Trocar(controle.BackColor, escura), texto = Trocar(controle.ForeColor, escura);
            if (fundo != controle.BackColor) controle.BackColor = fundo;
            if (texto != controle.ForeColor) controle.ForeColor = texto;
            if (controle is ToolStrip faixa)
            {
                // A tool strip keeps colours of its own for itself and its items; only the system renderer paints its background with them.
                (faixa.BackColor, faixa.ForeColor) = (Trocar(faixa.BackColor, escura), Trocar(faixa.ForeColor, escura));
                if (escura) faixa.RenderMode = ToolStripRenderMode.System;
                faixa.Invalidate();
            }
            if (controle is DataGridView grade)
            {
                grade.BackgroundColor = Trocar(grade.BackgroundColor, escura);
                foreach (var estilo in new[] { grade.DefaultCellStyle, grade.ColumnHeadersDefaultCellStyle, grade.RowHeadersDefaultCellStyle })
                    (estilo.BackColor, estilo.ForeColor) = (Trocar(estilo.BackColor, escura), Trocar(estilo.ForeColor, escura));
            }
            controle.ControlAdded -= Adicionado;
            controle.ControlAdded += Adicionado;
            foreach (Control filho in controle.Controls) Pintar(filho);
        }
        static void Adicionado(object sender, ControlEventArgs e) => Pintar(e.Control);
    }

    /// <summary>Skin colour names, mapped onto the plain palette used by the stand-in.</summary>
    public static class DXSkinColors
    {
        public static class ForeColors { public static Color Critical => Color.Red; }
        public static class FillColors { public static Color Success => Color.Green; }
    }
}

namespace DevExpress.Skins
{
    using DevExpress.LookAndFeel;

    public class Skin
    {
        public Skin(string name) => Name = name;
        public string Name { get; }
        public SkinColors Colors { get; } = new();
    }

    /// <summary>Named skin colours resolved from the plain palette; an unknown name gives Color.Empty, as a skin without it would.</summary>
    public class SkinColors
    {
        public Color this[string name] => name switch
        {
            "Primary" => SystemColors.Highlight,
            "Critical" => DXSkinColors.ForeColors.Critical,
            "Success" => DXSkinColors.FillColors.Success,
            _ => Color.Empty
        };
    }

    public static class CommonSkins
    {
        public static Skin GetSkin(UserLookAndFeel lookAndFeel) => new(lookAndFeel.ActiveSkinName);
    }
}

namespace DevExpress.Images
{
    /// <summary>The DevExpress image gallery. None of its images ship with the stand-in, so it holds no keys.</summary>
    public class ImageResourceCache
    {
        public static ImageResourceCache Default { get; } = new();
        public string[] GetAllResourceKeys() => [];
        public DevExpress.Utils.Svg.SvgImage GetSvgImage(string key) => null;
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }
    public enum CustomSummaryProcess { Start, Calculate, Finalize }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
}

namespace DevExpress.Data.Mask
{
    public enum TimeSpanMaskInputMode { Default, Duration, Clock }
}
namespace DevExpress.Data.Mask.Internal { internal static class NamespaceMarker { } }
