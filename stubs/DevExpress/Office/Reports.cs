// Stand-in for DevExpress Reports and Printing (DevExpress.XtraReports.UI, DevExpress.XtraPrinting and its Preview,
// Native and Control namespaces): a report is its XML layout; its PDF export (through PDFsharp) prints the labels of the
// header bands once and those of the Detail band for each data object, bound values evaluated as criteria expressions.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Office.Internal;

namespace DevExpress.XtraPrinting
{
    public class PdfExportOptions
    {
        public bool ExportEditingFieldsToAcroForms { get; set; }
    }

    public enum PrintingSystemCommand { HighlightEditingFields }

    /// <summary>Keeps the commands given to it with their arguments (the viewer draws nothing).</summary>
    public class PrintingSystemBase
    {
        public Dictionary<PrintingSystemCommand, object[]> ExecutedCommands { get; } = new();
        public void ExecCommand(PrintingSystemCommand command, object[] args) => ExecutedCommands[command] = args;
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    /// <summary>The print preview control: keeps its document source; no page is rendered.</summary>
    public class DocumentViewer : System.Windows.Forms.Control
    {
        public object DocumentSource { get; set; }
        public DevExpress.XtraPrinting.PrintingSystemBase PrintingSystem { get; } = new();
    }
}

namespace DevExpress.XtraPrinting.Native { internal static class NamespaceMarker { } }

namespace DevExpress.XtraPrinting.Control { internal static class NamespaceMarker { } }

namespace DevExpress.XtraReports.UI
{
    /// <summary>A report element, backed by an element of the report's XML layout (Band, DetailReport, Label, Subreport).</summary>
    public abstract class XRControl
    {
        private static readonly ConditionalWeakTable<XElement, XRControl> Controls = new();
        private readonly XElement _element;
        private protected XRControl(XElement element) => _element = element;
        internal virtual XElement Element => _element;

        /// <summary>The one control object of a layout element (so values not kept in the XML, like DataSource, stay with it).</summary>
        internal static XRControl For(XElement e) => e.Name.LocalName switch
        {
            "Band" or "DetailReport" or "Label" or "Subreport" => Controls.GetValue(e, Create),
            _ => null
        };
        private static XRControl Create(XElement e) => e.Name.LocalName switch
        {
            "Band" => new Band(e),
            "DetailReport" => new DetailReportBand(e),
            "Label" => new XRLabel(e),
            _ => new XRSubreport(e)
        };

        private protected string Attribute(string name) => (string)Element.Attribute(name);
        private protected void SetAttribute(string name, string value) => Element.SetAttributeValue(name, value);
    }

    public class XRLabel : XRControl
    {
        internal XRLabel(XElement element) : base(element) { }
        public string Text { get => Attribute("Text"); set => SetAttribute("Text", value); }
    }

    public class XRSubreport : XRControl
    {
        private XtraReport _source;
        internal XRSubreport(XElement element) : base(element) { }
        /// <summary>The report written inside the Subreport element of the layout, or null.</summary>
        public XtraReport ReportSource => _source ??= Element.Element("XtraReport") is { } root ? new XtraReport(root) : null;
    }

    /// <summary>A report parameter, written in the layout as a Parameter element (Name, and an optional initial Value).</summary>
    public class Parameter
    {
        private static readonly ConditionalWeakTable<XElement, Parameter> Parameters = new();
        private readonly XElement _element;
        private Parameter(XElement element) { _element = element; Value = (string)element.Attribute("Value"); }
        internal static Parameter For(XElement e) => Parameters.GetValue(e, x => new Parameter(x));
        public string Name => (string)_element.Attribute("Name");
        public object Value { get; set; }
    }

    public class ParameterCollection
    {
        private readonly XtraReport _report;
        internal ParameterCollection(XtraReport report) => _report = report;
        /// <summary>The parameter of that name, or null when the report has none.</summary>
        public Parameter this[string name] => _report.Element.Elements("Parameter").Where(e => (string)e.Attribute("Name") == name).Select(Parameter.For).FirstOrDefault();
    }

    public class Band : XRControl
    {
        internal Band(XElement element) : base(element) { }
    }

    /// <summary>The bands directly inside a report or detail report, in layout order.</summary>
    public class BandCollection : IEnumerable<Band>
    {
        private readonly XRControl _owner;
        internal BandCollection(XRControl owner) => _owner = owner;
        public IEnumerator<Band> GetEnumerator() => _owner.Element.Elements().Select(XRControl.For).OfType<Band>().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class XtraReportBase : Band
    {
        private protected XtraReportBase(XElement element) : base(element) => Bands = new(this);
        public BandCollection Bands { get; }
        public object DataSource { get; set; }
        public string DataMember { get => Attribute("DataMember"); set => SetAttribute("DataMember", value); }
        public string FilterString { get => Attribute("FilterString"); set => SetAttribute("FilterString", value); }
    }

    public class DetailReportBand : XtraReportBase
    {
        internal DetailReportBand(XElement element) : base(element) { }
    }

    /// <summary>A report kept as its layout: a plain XML file (root XtraReport with ObjectTypeName, bands of labels whose
    /// Expression is a criteria expression bound to the data object; Parameter elements; DetailReport bands with DataMember
    /// and FilterString; Subreport elements holding a nested XtraReport).</summary>
    public class XtraReport : XtraReportBase, IDisposable
    {
        private XElement _root;
        public XtraReport() : base(null) => Parameters = new(this);
        internal XtraReport(XElement root) : base(root) { _root = root; Layout = root.Document; Parameters = new(this); }
        internal override XElement Element => _root ?? Layout.Root;

        /// <summary>The layout document (for a subreport's ReportSource: the layout of the report that holds it).</summary>
        public XDocument Layout { get; private set; } = new(new XElement("XtraReport"));
        public string DisplayName { get => Attribute("DisplayName"); set => SetAttribute("DisplayName", value); }
        public ParameterCollection Parameters { get; }
        /// <summary>The components kept with the report (data sources); the XML layout stores none.</summary>
        public List<IComponent> ComponentStorage { get; } = new();
        /// <summary>Every control of the report and its bands, nested reports' controls excluded.</summary>
        public IEnumerable<T> AllControls<T>() where T : XRControl
            => Element.Descendants().Where(e => !e.Ancestors().TakeWhile(a => a != Element).Any(a => a.Name.LocalName == "XtraReport"))
                .Select(XRControl.For).OfType<T>();

        public void LoadLayout(string fileName) { Layout = XDocument.Load(fileName); _root = null; }
        public void LoadLayout(Stream stream) { Layout = XDocument.Load(stream); _root = null; }
        public void LoadLayoutFromXml(Stream stream) => LoadLayout(stream);
        public void SaveLayoutToXml(Stream stream) => (_root == null ? Layout : new XDocument(new XElement(_root))).Save(stream);
        public void ExportToPdf(string path) => ExportToPdf(path, null);

        /// <summary>Writes the report as plain PDF pages: ReportHeader and PageHeader labels once (bound to the first data
        /// object), the Detail labels for each data object (a blank line between objects), then ReportFooter and PageFooter
        /// labels (bound to the last). A label prints its Text followed by the value of its Expression; with
        /// ExportEditingFieldsToAcroForms, a Detail label's value goes into a fillable text field named after the expression
        /// (with "_2", "_3", ... for later objects). DetailReport bands and subreports print nothing.</summary>
        public void ExportToPdf(string path, DevExpress.XtraPrinting.PdfExportOptions options)
        {
            var registros = Registros().ToList();
            using var paginas = new PdfPages();
            void Faixas(object registro, bool campos, int ordem, params string[] tipos)
            {
                foreach (var faixa in Element.Elements("Band").Where(b => tipos.Contains((string)b.Attribute("Kind"))))
                    foreach (var rotulo in faixa.Elements("Label"))
                    {
                        string texto = (string)rotulo.Attribute("Text") ?? "", expressao = (string)rotulo.Attribute("Expression");
                        if (string.IsNullOrWhiteSpace(expressao)) { paginas.Paragraph(texto); continue; }
                        // A label bound to a member the record lacks prints empty, as a report does.
                        string valor;
                        try { valor = registro == null ? "" : Convert.ToString(CriteriaOperator.Parse(expressao).Evaluate(registro)); }
                        catch (InvalidOperationException) { valor = ""; }
                        if (campos) paginas.Field(texto, NomeCampo(expressao) + (ordem > 1 ? "_" + ordem : ""), valor);
                        else paginas.Paragraph(texto + valor);
                    }
            }
            Faixas(registros.FirstOrDefault(), false, 0, "ReportHeader", "PageHeader");
            // Without data the Detail band is printed once, with empty bound values.
            IList<object> detalhes = registros.Count == 0 ? new object[] { null } : registros;
            for (int i = 0; i < detalhes.Count; i++)
            {
                if (i > 0) paginas.Paragraph("");
                Faixas(detalhes[i], options?.ExportEditingFieldsToAcroForms == true, i + 1, "Detail");
            }
            Faixas(registros.LastOrDefault(), false, 0, "ReportFooter", "PageFooter");
            paginas.Save(path);
        }

        private static string NomeCampo(string expressao) => System.Text.RegularExpressions.Regex.Replace(expressao.Trim().Trim('[', ']'), @"[^\w]+", "_");

        /// <summary>The data objects: the DataSource itself, its items when it is a list, or for an XAF data source the
        /// objects of its type that its criteria allow (read through the application's object space); FilterString then
        /// keeps those it fits.</summary>
        private IEnumerable<object> Registros()
        {
            IEnumerable<object> fonte = DataSource switch
            {
                null => Array.Empty<object>(),
                string texto => new object[] { texto },
                DevExpress.ExpressApp.ReportsV2.DataSourceBase xaf => Objetos(xaf),
                IEnumerable lista => lista.Cast<object>(),
                var objeto => new[] { objeto }
            };
            if (string.IsNullOrWhiteSpace(FilterString)) return fonte;
            var filtro = CriteriaOperator.Parse(FilterString);
            return fonte.Where(o => Equals(filtro.Evaluate(o), true));
        }

        /// <summary>The application whose object spaces serve the XAF data sources (the one the reports module was set up in).</summary>
        internal static DevExpress.ExpressApp.XafApplication Application { get; set; }

        private static IEnumerable<object> Objetos(DevExpress.ExpressApp.ReportsV2.DataSourceBase fonte)
        {
            if (fonte.ObjectType == null) throw new InvalidOperationException("The report's data source has no object type.");
            var aplicacao = Application ?? throw new InvalidOperationException("No application is set up with the reports module to read the report's objects.");
            return aplicacao.CreateObjectSpace(fonte.ObjectType).GetObjects(fonte.ObjectType, fonte.Criteria).Cast<object>();
        }

        public void CreateDocument() => throw new NotImplementedException();
        public void Dispose() { }
    }
}
