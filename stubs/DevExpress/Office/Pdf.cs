// Stand-in for DevExpress PDF (DevExpress.Pdf document processor and model, DevExpress.XtraPdfViewer): the members the
// project calls. Reading, merging, filling and writing PDF files come with the documents job and throw until then.
using System.Collections;
using System.Windows.Forms;

namespace DevExpress.Pdf
{
    public class PdfIncorrectPasswordException : Exception { }

    public enum PdfFormFieldType { Text, CheckBox }

    public class PdfInteractiveFormField
    {
        public string Name { get; set; }
        public PdfFormFieldType Type { get; set; }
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

    public class PdfDocument
    {
        public IList<PdfPage> Pages { get; } = new List<PdfPage>();
        public PdfInteractiveForm AcroForm { get; } = new();
    }

    public class PdfFormData : IEnumerable<PdfFormData>
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public PdfFormData this[string name] => throw new NotImplementedException();
        public IEnumerable<string> GetFieldNames() => throw new NotImplementedException();
        public IEnumerator<PdfFormData> GetEnumerator() => throw new NotImplementedException();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PdfDocumentProcessor : IDisposable
    {
        public PdfDocument Document { get; private set; }
        public void CreateEmptyDocument(string path) => throw new NotImplementedException();
        public void CreateEmptyDocument() => throw new NotImplementedException();
        public void AppendDocument(string path) => throw new NotImplementedException();
        public void LoadDocument(string path) => throw new NotImplementedException();
        public void LoadDocument(string path, bool detachStreamAfterLoadComplete) => throw new NotImplementedException();
        public void LoadDocument(Stream stream) => throw new NotImplementedException();
        public void LoadDocument(Stream stream, bool detachStreamAfterLoadComplete) => throw new NotImplementedException();
        /// <summary>The text of a page, numbered from 1.</summary>
        public string GetPageText(int pageNumber) => throw new NotImplementedException();
        public PdfFormData GetFormData() => throw new NotImplementedException();
        public void ApplyFormData(PdfFormData data) => throw new NotImplementedException();
        public void SaveDocument(string path) => throw new NotImplementedException();
        public void SaveDocument(Stream stream) => throw new NotImplementedException();
        public void Dispose() { }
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
        public void SaveDocument(string path) => File.WriteAllBytes(path, _document ?? throw new InvalidOperationException("No document is loaded."));
    }
}
