// Stand-in for DevExpress PDF (DevExpress.Pdf document processor and model, DevExpress.XtraPdfViewer): the members the
// project calls. The processor hands the PDF work on to PDFsharp: loading, appending pages, the text of a page, the
// AcroForm's text and check box fields read and filled, saving.
using System.Collections;
using System.Windows.Forms;
using DevExpress.Office.Internal;
using Sharp = PdfSharp.Pdf;

namespace DevExpress.Pdf
{
    public class PdfIncorrectPasswordException : Exception { }

    public enum PdfFormFieldType { Text, CheckBox }

    /// <summary>A terminal field of the form, named by its full name.</summary>
    public class PdfInteractiveFormField
    {
        internal Sharp.PdfDictionary Dictionary { get; set; }
        public string Name { get; set; }
        public PdfFormFieldType Type { get; set; }
        /// <summary>A text field's text.</summary>
        public string Text => PdfForms.GetValue(Dictionary);
        /// <summary>A check box's state name ("Yes", "Off", ...).</summary>
        public string State => PdfForms.GetValue(Dictionary);
    }

    public class PdfAnnotation { }

    public class PdfWidgetAnnotation : PdfAnnotation
    {
        public PdfInteractiveFormField InteractiveFormField { get; set; }
    }

    public class PdfPage
    {
        public IList<PdfAnnotation> Annotations { get; } = new List<PdfAnnotation>();
    }

    public class PdfInteractiveForm
    {
        public IList<PdfInteractiveFormField> Fields { get; } = new List<PdfInteractiveFormField>();
    }

    /// <summary>The document's pages with their widgets and the fields of its AcroForm, as read when it was loaded.</summary>
    public class PdfDocument
    {
        internal PdfDocument(Sharp.PdfDocument pdf)
        {
            var campos = new Dictionary<Sharp.PdfDictionary, PdfInteractiveFormField>();
            PdfInteractiveFormField Campo(Sharp.PdfDictionary d) => campos.TryGetValue(d, out var c) ? c : campos[d] = new PdfInteractiveFormField
                { Dictionary = d, Name = PdfForms.FullName(d), Type = PdfForms.IsCheckBox(d) ? PdfFormFieldType.CheckBox : PdfFormFieldType.Text };
            foreach (var d in PdfForms.Fields(pdf)) AcroForm.Fields.Add(Campo(d));
            foreach (Sharp.PdfPage p in pdf.Pages)
            {
                var pagina = new PdfPage();
                foreach (var d in PdfForms.WidgetFields(p)) pagina.Annotations.Add(new PdfWidgetAnnotation { InteractiveFormField = d == null ? null : Campo(d) });
                Pages.Add(pagina);
            }
        }
        public IList<PdfPage> Pages { get; } = new List<PdfPage>();
        public PdfInteractiveForm AcroForm { get; } = new();
    }

    /// <summary>Form data: the root holds one item per field (Name, Value: the text, or the check box's state name).</summary>
    public class PdfFormData : IEnumerable<PdfFormData>
    {
        private readonly List<PdfFormData> itens = new();
        internal PdfFormData() { }
        internal PdfFormData(IEnumerable<PdfFormData> itens) => this.itens.AddRange(itens);
        public string Name { get; set; }
        public object Value { get; set; }
        public PdfFormData this[string name] => itens.FirstOrDefault(i => i.Name == name) ?? throw new ArgumentException($"The form has no field named '{name}'.", nameof(name));
        public IEnumerable<string> GetFieldNames() => itens.Select(i => i.Name);
        public IEnumerator<PdfFormData> GetEnumerator() => itens.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfDocumentProcessor : IDisposable
    {
        private Sharp.PdfDocument pdf;
        private string destino;

        public PdfDocument Document { get; private set; }

        private Sharp.PdfDocument Pdf => pdf ?? throw new InvalidOperationException("No document is loaded.");

        private void Abrir(Sharp.PdfDocument novo, string arquivo = null)
        {
            if (!ReferenceEquals(pdf, novo)) pdf?.Dispose();
            pdf = novo;
            pdf.Options.NoCompression = true;
            pdf.Options.CompressContentStreams = false;
            destino = arquivo;
            Document = new PdfDocument(pdf);
        }

        private static Sharp.PdfDocument Ler(Stream fonte, Sharp.IO.PdfDocumentOpenMode modo)
        {
            try
            {
                return Sharp.IO.PdfReader.Open(fonte, modo);
            }
            catch (Exception ex) when (ex is not IOException)
            {
                if (ex.Message.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0) throw new PdfIncorrectPasswordException();
                throw new ArgumentException("The file is not a PDF document that can be read: " + ex.Message, ex);
            }
        }

        private static Sharp.PdfDocument Ler(string arquivo, Sharp.IO.PdfDocumentOpenMode modo)
        {
            using var fonte = new MemoryStream(File.ReadAllBytes(arquivo));
            return Ler(fonte, modo);
        }

        /// <summary>Starts an empty document that is written to the file when the processor is disposed.</summary>
        public void CreateEmptyDocument(string path) => Abrir(PdfForms.New(), path);
        public void CreateEmptyDocument() => Abrir(PdfForms.New());
        /// <summary>Adds the pages of another PDF at the end; its form fields join this document's AcroForm.</summary>
        public void AppendDocument(string path)
        {
            using var outro = Ler(path, Sharp.IO.PdfDocumentOpenMode.Import);
            foreach (Sharp.PdfPage pagina in outro.Pages) Pdf.AddPage(pagina);
            var widgets = Pdf.Pages.Cast<Sharp.PdfPage>().SelectMany(PdfForms.WidgetFields).Where(d => d != null).ToList();
            if (widgets.Count > 0) PdfForms.Register(Pdf, widgets);
            Abrir(pdf, destino);
        }
        public void LoadDocument(string path) => Abrir(Ler(path, Sharp.IO.PdfDocumentOpenMode.Modify));
        public void LoadDocument(string path, bool detachStreamAfterLoadComplete) => LoadDocument(path);
        public void LoadDocument(Stream stream) => Abrir(Ler(stream, Sharp.IO.PdfDocumentOpenMode.Modify));
        public void LoadDocument(Stream stream, bool detachStreamAfterLoadComplete) => LoadDocument(stream);
        /// <summary>The text of a page, numbered from 1.</summary>
        public string GetPageText(int pageNumber) => PdfForms.PageText(Pdf.Pages[pageNumber - 1]);
        /// <summary>One item for each field of Document.AcroForm.Fields (the ones registered by the caller included).</summary>
        public PdfFormData GetFormData() => new(Document.AcroForm.Fields.Select(c => new PdfFormData { Name = c.Name, Value = PdfForms.GetValue(c.Dictionary) }));
        public void ApplyFormData(PdfFormData data)
        {
            var campos = Document.AcroForm.Fields.Where(c => c.Dictionary != null).ToList();
            foreach (PdfFormData item in data)
                foreach (var campo in campos.Where(c => c.Name == item.Name))
                    PdfForms.SetValue(Pdf, campo.Dictionary, Convert.ToString(item.Value, System.Globalization.CultureInfo.InvariantCulture));
            PdfForms.Register(Pdf, campos.Select(c => c.Dictionary));
        }
        public void SaveDocument(string path) { using var saida = File.Create(path); SaveDocument(saida); }
        public void SaveDocument(Stream stream) => Pdf.Save(stream, false);
        public void Dispose()
        {
            if (destino != null && pdf != null) SaveDocument(destino);
            destino = null;
            pdf?.Dispose();
            pdf = null;
        }
    }
}

namespace DevExpress.XtraPdfViewer
{
    public enum PdfNavigationPaneVisibility { Default, Hidden }

    public enum PdfNavigationPanePageVisibility { Default, None }

    /// <summary>The PDF viewer: a plain control that keeps the file it loads and writes it back unchanged on save
    /// (no page is drawn, so nothing can be edited in it).</summary>
    public class PdfViewer : Control
    {
        private byte[] _document;
        public bool HighlightFormFields { get; set; }
        public PdfNavigationPaneVisibility NavigationPaneInitialVisibility { get; set; }
        public PdfNavigationPanePageVisibility NavigationPanePageVisibility { get; set; }
        public void LoadDocument(string path) => _document = File.ReadAllBytes(path);
        public void CloseDocument() => _document = null;
        public void SaveDocument(string path) => File.WriteAllBytes(path, _document ?? throw new InvalidOperationException("No document is loaded."));
    }
}
