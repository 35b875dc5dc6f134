// Stand-in for DevExpress Rich Text (DevExpress.XtraRichEdit, its API.Native document model, Services, Commands) and
// DevExpress.Office.Utils: the members the project calls. The stand-in's document never holds content: loading, merging,
// searching, field and picture editing and export come with the documents job and throw until then.
using System.Windows.Forms;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Doc, Mht, OpenDocument, WordML, ePub }

    public enum RichEditViewType { Simple, PrintLayout }

    public class RichEditDocumentServer : IDisposable
    {
        public Document Document { get; private set; } = new();
        public byte[] DocmBytes => throw new NotImplementedException();
        public byte[] OpenXmlBytes { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Text { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string HtmlText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string RtfText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>Replaces the document by a new empty one.</summary>
        public void CreateNewDocument(bool raiseInvalidOperation = false) => Document = new();
        public bool LoadDocument(byte[] buffer) => throw new NotImplementedException();
        public void LoadDocument(byte[] buffer, DocumentFormat format) => throw new NotImplementedException();
        public void LoadDocument(string fileName) => throw new NotImplementedException();
        public void LoadDocument(Stream stream, DocumentFormat format) => throw new NotImplementedException();
        public void SaveDocument(string fileName, DocumentFormat format) => throw new NotImplementedException();
        public void SaveDocument(Stream stream, DocumentFormat format) => throw new NotImplementedException();
        public MailMergeOptions CreateMailMergeOptions() => new();
        public void MailMerge(MailMergeOptions options, Document targetDocument) => throw new NotImplementedException();
        public void ExportToPdf(string fileName) => throw new NotImplementedException();
        public void ExportToPdf(Stream stream) => throw new NotImplementedException();
        public void Dispose() { }
    }

    /// <summary>The rich text editor: a plain control keeping its document, view type, spell checker and options.</summary>
    public class RichEditControl : Control
    {
        public Document Document { get; } = new();
        public RichEditViewType ActiveViewType { get; set; } = RichEditViewType.PrintLayout;
        public DevExpress.XtraSpellChecker.SpellChecker SpellChecker { get; set; }
        public RichEditControlOptions Options { get; } = new();
        public event CalculateDocumentVariableEventHandler CalculateDocumentVariable;
        /// <summary>The horizontal resolution of the screen.</summary>
        public float DpiX { get { using var g = Graphics.FromHwnd(IntPtr.Zero); return g.DpiX; } }
        /// <summary>Raised by field calculation (DOCVARIABLE fields), which comes with the documents job.</summary>
        protected virtual void OnCalculateDocumentVariable(CalculateDocumentVariableEventArgs e) => CalculateDocumentVariable?.Invoke(this, e);
    }

    public class RichEditControlOptions
    {
        public RichEditMailMergeOptions MailMerge { get; } = new();
    }

    public class RichEditMailMergeOptions
    {
        public bool ViewMergedData { get; set; }
    }

    public delegate void CalculateDocumentVariableEventHandler(object sender, CalculateDocumentVariableEventArgs e);

    public class CalculateDocumentVariableEventArgs : EventArgs
    {
        public CalculateDocumentVariableEventArgs(string variableName, params string[] arguments)
        {
            VariableName = variableName;
            Arguments = new ArgumentCollection();
            Arguments.AddRange(arguments.Select(a => new Argument(a)));
        }
        public string VariableName { get; }
        public ArgumentCollection Arguments { get; }
        /// <summary>The result: a string or a RichEditDocumentServer whose content is the field result.</summary>
        public object Value { get; set; }
        public bool Handled { get; set; }
    }

    public class ArgumentCollection : List<Argument> { }

    public class Argument
    {
        public Argument(string value) => Value = value;
        public string Value { get; }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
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

    [Flags] public enum SearchOptions { None = 0, CaseSensitive = 1, WholeWord = 2 }

    public enum TextWrappingType { Inline, Square, Tight, Through, TopAndBottom, BehindText, InFrontOfText }

    /// <summary>A position in a document, counted in characters from its start.</summary>
    public class DocumentPosition
    {
        private readonly int _position;
        internal DocumentPosition(SubDocument document, int position) { Document = document; _position = position; }
        internal SubDocument Document { get; }
        public int ToInt() => _position;
        /// <summary>The document this position belongs to, opened for changes.</summary>
        public SubDocument BeginUpdateDocument() { Document.BeginUpdate(); return Document; }
        public void EndUpdateDocument(SubDocument document) => document.EndUpdate();
        public override string ToString() => _position.ToString();
    }

    public class DocumentRange
    {
        internal DocumentRange(DocumentPosition start, DocumentPosition end) { Start = start; End = end; }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
        public int Length => End.ToInt() - Start.ToInt();
    }

    public class Field
    {
        internal Field(DocumentRange codeRange) => CodeRange = codeRange;
        public DocumentRange CodeRange { get; }
        public bool ShowCodes { get; set; }
    }

    public class FieldCollection
    {
        public Field Create(DocumentPosition start, string code) => throw new NotImplementedException();
        public void Update() => throw new NotImplementedException();
    }

    public class Shape
    {
        public TextWrappingType TextWrapping { get; set; }
    }

    public class ShapeCollection
    {
        public Shape InsertPicture(DocumentPosition pos, Image image) => throw new NotImplementedException();
    }

    public class SectionPage
    {
        public float Width { get; set; }
    }

    public class Section
    {
        public SectionPage Page { get; } = new();
    }

    /// <summary>A part of a document (main body, header, ...). The stand-in's document is always empty (length 0).</summary>
    public class SubDocument
    {
        private int _updateLevel;
        internal SubDocument() { }
        public DocumentRange Range => CreateRange(0, 0);
        public FieldCollection Fields { get; } = new();
        public ShapeCollection Shapes { get; } = new();
        public void BeginUpdate() => _updateLevel++;
        public void EndUpdate() { if (_updateLevel > 0) _updateLevel--; }
        public DocumentRange CreateRange(int start, int length) => new(new(this, start), new(this, start + length));
        public DocumentRange CreateRange(DocumentPosition start, int length) => CreateRange(start.ToInt(), length);
        public DocumentRange[] FindAll(string text, SearchOptions options) => throw new NotImplementedException();
        public DocumentRange[] FindAll(string text, SearchOptions options, DocumentRange range) => throw new NotImplementedException();
        public void Delete(DocumentRange range) => throw new NotImplementedException();
        public DocumentRange InsertDocumentContent(DocumentPosition pos, DocumentRange range) => throw new NotImplementedException();
        public string GetHtmlText(DocumentRange range, object uriProvider) => throw new NotImplementedException();
        public string GetText(DocumentRange range) => throw new NotImplementedException();
    }

    public class Document : SubDocument
    {
        public DocumentPosition CaretPosition => Range.Start;
        /// <summary>Page layout comes with the documents job.</summary>
        public IList<Section> Sections => throw new NotImplementedException();
    }
}

namespace DevExpress.XtraRichEdit.Services { internal static class NamespaceMarker { } }

namespace DevExpress.XtraRichEdit.Commands { internal static class NamespaceMarker { } }

namespace DevExpress.Office.Utils
{
    /// <summary>Unit conversions; a document unit is 1/300 inch.</summary>
    public static class Units
    {
        public static float DocumentsToPixelsF(float value, float dpi) => value * dpi / 300f;
    }
}
