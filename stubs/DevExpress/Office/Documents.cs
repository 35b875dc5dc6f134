// Stand-in for DevExpress Office, Reports and Pdf (DevExpress.XtraRichEdit, DevExpress.XtraReports, DevExpress.XtraPrinting, DevExpress.Pdf):
// the members the project calls; the rendering work comes with the documents job.
using System.Collections;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Doc, Mht, OpenDocument, WordML, ePub }

    public class RichEditDocumentServer : IDisposable
    {
        public API.Native.Document Document { get; } = new();
        public byte[] DocmBytes => throw new NotImplementedException();
        public byte[] OpenXmlBytes { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Text { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string HtmlText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string RtfText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public bool LoadDocument(byte[] buffer) => throw new NotImplementedException();
        public void LoadDocument(byte[] buffer, DocumentFormat format) => throw new NotImplementedException();
        public void LoadDocument(string fileName) => throw new NotImplementedException();
        public void LoadDocument(Stream stream, DocumentFormat format) => throw new NotImplementedException();
        public void SaveDocument(string fileName, DocumentFormat format) => throw new NotImplementedException();
        public void SaveDocument(Stream stream, DocumentFormat format) => throw new NotImplementedException();
        public API.Native.MailMergeOptions CreateMailMergeOptions() => new();
        public void MailMerge(API.Native.MailMergeOptions options, API.Native.Document targetDocument) => throw new NotImplementedException();
        public void ExportToPdf(string fileName) => throw new NotImplementedException();
        public void ExportToPdf(Stream stream) => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public class DocumentRange { }

    public class MailMergeOptions
    {
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public int FirstRecordIndex { get; set; }
        public int LastRecordIndex { get; set; } = -1;
        public bool CopyTemplateStyles { get; set; }
        public MergeMode MergeMode { get; set; }
    }

    public enum MergeMode { NewParagraph, NewSection, JoinTables }

    public class Document
    {
        public DocumentRange Range { get; } = new();
        public string GetHtmlText(DocumentRange range, object uriProvider) => throw new NotImplementedException();
        public string GetText(DocumentRange range) => throw new NotImplementedException();
    }
}

namespace DevExpress.XtraPrinting
{
    public class PdfExportOptions
    {
        public bool ExportEditingFieldsToAcroForms { get; set; }
    }
}

namespace DevExpress.XtraReports.UI
{
    /// <summary>A report kept as its layout: a plain XML file (root XtraReport with ObjectTypeName, bands of labels whose
    /// Expression is a criteria expression bound to the data object).</summary>
    public class XtraReport : IDisposable
    {
        public System.Xml.Linq.XDocument Layout { get; private set; } = new(new System.Xml.Linq.XElement("XtraReport"));
        public object DataSource { get; set; }
        public string DisplayName
        {
            get => (string)Layout.Root.Attribute("DisplayName");
            set => Layout.Root.SetAttributeValue("DisplayName", value);
        }
        public string FilterString { get; set; }
        public void LoadLayout(string fileName) => Layout = System.Xml.Linq.XDocument.Load(fileName);
        public void LoadLayout(Stream stream) => Layout = System.Xml.Linq.XDocument.Load(stream);
        public void LoadLayoutFromXml(Stream stream) => LoadLayout(stream);
        public void SaveLayoutToXml(Stream stream) => Layout.Save(stream);
        public void ExportToPdf(string path) => throw new NotImplementedException();
        public void ExportToPdf(string path, DevExpress.XtraPrinting.PdfExportOptions options) => throw new NotImplementedException();
        public void CreateDocument() => throw new NotImplementedException();
        public void Dispose() { }
    }
}

namespace DevExpress.ExpressApp.ReportsV2
{
    public sealed class ReportsModuleV2 : ModuleBase { }

    public interface IReportStorage
    {
        DevExpress.XtraReports.UI.XtraReport LoadReport(IReportDataV2 reportData);
    }
    public interface IReportDataV2
    {
        string DisplayName { get; }
        byte[] Content { get; }
        Type DataType { get; }
        bool IsInplaceReport { get; }
    }

    public interface IReportDataV2Writable
    {
        void SetContent(byte[] content);
        void SetDisplayName(string displayName);
    }

}

namespace DevExpress.Persistent.Base.ReportsV2 { internal static class NamespaceMarker { } }

namespace DevExpress.Pdf
{
    public class PdfIncorrectPasswordException : Exception { }

    public class PdfInteractiveFormField
    {
        public string Name { get; set; }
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
        public PdfFormData GetFormData() => throw new NotImplementedException();
        public void ApplyFormData(PdfFormData data) => throw new NotImplementedException();
        public void SaveDocument(string path) => throw new NotImplementedException();
        public void SaveDocument(Stream stream) => throw new NotImplementedException();
        public void Dispose() { }
    }
}
