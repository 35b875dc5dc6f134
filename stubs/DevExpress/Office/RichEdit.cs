// Stand-in for DevExpress Rich Text (DevExpress.XtraRichEdit, its API.Native document model, Services, Commands) and
// DevExpress.Office.Utils: the members the project calls. A document is a Word (.docx) package handled through
// DocumentFormat.OpenXml: it is loaded and saved as bytes, merged with records (fields filled, see Docx), read as text
// and simple HTML, copied in part (whole paragraphs) into another, and exported to PDF through PDFsharp as its
// paragraphs' plain text. The editor is a RichTextBox showing the paragraphs as lines, fields as their codes in braces;
// its document inserts fields and deletes ranges in that text. Pictures and page layout throw.
using System.Windows.Forms;
using DevExpress.Office.Internal;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Undefined, PlainText, Rtf, Html, OpenXml, Doc, Mht, OpenDocument, WordML, ePub }

    public enum RichEditViewType { Simple, PrintLayout }

    public class RichEditDocumentServer : IDisposable
    {
        public Document Document { get; private set; } = new();
        /// <summary>The document as a Word package (the stand-in writes the same .docx package for .docm).</summary>
        public byte[] DocmBytes => Document.Package;
        public byte[] OpenXmlBytes { get => Document.Package; set => LoadDocument(value, DocumentFormat.OpenXml); }
        public string Text { get => Document.GetText(Document.Range); set => Document.Package = Docx.Create((value ?? "").Replace("\r\n", "\n").Split('\n')); }
        public string HtmlText { get => Document.GetHtmlText(Document.Range, null); set => throw new NotImplementedException(); }
        public string RtfText { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        /// <summary>Replaces the document by a new empty one.</summary>
        public void CreateNewDocument(bool raiseInvalidOperation = false) => Document = new();
        /// <summary>Loads a Word document; false (and the document left as it was) when the bytes are not one.</summary>
        public bool LoadDocument(byte[] buffer)
        {
            if (!Docx.IsDocx(buffer)) return false;
            Document.Package = (byte[])buffer.Clone();
            return true;
        }
        public void LoadDocument(byte[] buffer, DocumentFormat format)
        {
            if (format is not (DocumentFormat.OpenXml or DocumentFormat.Undefined)) throw new NotImplementedException($"Loading {format} documents.");
            if (!LoadDocument(buffer)) throw new ArgumentException("The content is not a Word (.docx) document.");
        }
        public void LoadDocument(string fileName) => LoadDocument(File.ReadAllBytes(fileName), Path.GetExtension(fileName).ToLowerInvariant() is ".docx" or ".docm" or ".dotx" ? DocumentFormat.OpenXml : DocumentFormat.Undefined);
        public void LoadDocument(Stream stream, DocumentFormat format)
        {
            using var memoria = new MemoryStream();
            stream.CopyTo(memoria);
            LoadDocument(memoria.ToArray(), format);
        }
        public void SaveDocument(string fileName, DocumentFormat format) { using var saida = File.Create(fileName); SaveDocument(saida, format); }
        public void SaveDocument(Stream stream, DocumentFormat format)
        {
            byte[] bytes = format switch
            {
                DocumentFormat.OpenXml => Document.Package,
                DocumentFormat.PlainText => System.Text.Encoding.UTF8.GetBytes(Text),
                DocumentFormat.Html => System.Text.Encoding.UTF8.GetBytes(HtmlText),
                _ => throw new NotImplementedException($"Saving {format} documents.")
            };
            stream.Write(bytes, 0, bytes.Length);
        }
        public MailMergeOptions CreateMailMergeOptions() => new();
        /// <summary>Puts into the target document this document repeated for each record of the options' data source (all
        /// of them, or those from FirstRecordIndex to LastRecordIndex), its fields filled with the record's values.</summary>
        public void MailMerge(MailMergeOptions options, Document targetDocument)
        {
            var registros = options.DataSource switch
            {
                null => throw new ArgumentException("The mail merge options have no data source."),
                string texto => new List<object> { texto },
                System.Collections.IEnumerable lista => lista.Cast<object>().ToList(),
                var objeto => new List<object> { objeto }
            };
            int primeiro = Math.Max(0, options.FirstRecordIndex), ultimo = options.LastRecordIndex < 0 ? registros.Count - 1 : Math.Min(options.LastRecordIndex, registros.Count - 1);
            targetDocument.Package = Docx.Merge(Document.Package, registros.Skip(primeiro).Take(ultimo - primeiro + 1).ToList(), options.MergeMode == MergeMode.NewSection);
        }
        /// <summary>Writes the paragraphs' text as plain PDF pages, lines wrapped at the page width.</summary>
        public void ExportToPdf(string fileName) { using var saida = File.Create(fileName); ExportToPdf(saida); }
        public void ExportToPdf(Stream stream)
        {
            using var paginas = new PdfPages();
            foreach (string paragrafo in Docx.Paragraphs(Document.Package)) paginas.Paragraph(paragrafo);
            paginas.Save(stream);
        }
        public void Dispose() { }
    }

    /// <summary>The rich text editor: a RichTextBox showing its document's paragraphs as lines, fields as their codes in
    /// braces ({ MERGEFIELD Nome }); edits go back into the document paragraph by paragraph. With a spell checker that
    /// checks it (AsYouType, or options set for it), words its dictionaries lack are marked red a moment after typing.</summary>
    public class RichEditControl : RichTextBox
    {
        private readonly System.Windows.Forms.Timer revisao = new() { Interval = 500 };
        private DevExpress.XtraSpellChecker.SpellChecker spellChecker;
        private bool carregando, marcando;

        public RichEditControl()
        {
            Document = new EditorDocument(this);
            revisao.Tick += (s, e) => { revisao.Stop(); MarcarErros(); };
        }

        public Document Document { get; }
        /// <summary>The document as a Word package; bytes that are not one load an empty document.</summary>
        public byte[] OpenXmlBytes
        {
            get => Document.Package;
            set
            {
                Document.Package = Docx.IsDocx(value) ? (byte[])value.Clone() : Docx.Create();
                carregando = true;
                Text = string.Join("\n", Docx.Paragraphs(Document.Package, true));
                carregando = false;
            }
        }
        public RichEditViewType ActiveViewType { get; set; } = RichEditViewType.PrintLayout;
        public DevExpress.XtraSpellChecker.SpellChecker SpellChecker { get => spellChecker; set { spellChecker = value; revisao.Stop(); revisao.Start(); } }
        public RichEditControlOptions Options { get; } = new();
        public event CalculateDocumentVariableEventHandler CalculateDocumentVariable;
        /// <summary>The horizontal resolution of the screen.</summary>
        public float DpiX { get { using var g = Graphics.FromHwnd(IntPtr.Zero); return g.DpiX; } }
        /// <summary>Raised by field calculation (DOCVARIABLE fields), which the editor does not do: it shows field codes.</summary>
        protected virtual void OnCalculateDocumentVariable(CalculateDocumentVariableEventArgs e) => CalculateDocumentVariable?.Invoke(this, e);

        protected override void OnTextChanged(EventArgs e)
        {
            if (marcando) return;
            if (!carregando) Document.Package = Docx.SetText(Document.Package, Text);
            base.OnTextChanged(e);
            revisao.Stop();
            revisao.Start();
        }

        /// <summary>Colours red and underlines the words outside field codes that the spell checker's dictionaries lack.</summary>
        private async void MarcarErros()
        {
            var verificador = SpellChecker;
            if (verificador == null || verificador.SpellCheckMode != DevExpress.XtraSpellChecker.SpellCheckMode.AsYouType && !verificador.ControlOptions.ContainsKey(this)) return;
            var listas = await verificador.WordLists;
            if (IsDisposed || listas.Count == 0) return;
            marcando = true;
            int inicio = SelectionStart, tamanho = SelectionLength;
            SelectAll();
            SelectionColor = ForeColor;
            SelectionFont = Font;
            int nivel = 0;
            foreach (System.Text.RegularExpressions.Match palavra in System.Text.RegularExpressions.Regex.Matches(Text, @"[{}]|\p{L}+"))
            {
                if (palavra.Value == "{") nivel++;
                else if (palavra.Value == "}") nivel = Math.Max(0, nivel - 1);
                else if (nivel == 0 && !listas.Any(l => l.Check(palavra.Value)))
                {
                    Select(palavra.Index, palavra.Length);
                    SelectionColor = Color.Red;
                    SelectionFont = new Font(Font, FontStyle.Underline);
                }
            }
            Select(inicio, tamanho);
            marcando = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) revisao.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>The editor's document: its text is the editor's (paragraph marks as line ends), the caret the editor's.</summary>
    internal sealed class EditorDocument(RichEditControl editor) : Document
    {
        internal override string Marked => editor.Text.Replace("\r\n", "\n").Replace('\n', '\r') + "\r";
        public override DocumentPosition CaretPosition => CreateRange(editor.SelectionStart, 0).Start;
        internal override void Replace(int start, int length, string text)
        {
            editor.Select(start, length);
            editor.SelectedText = text;
        }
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
        private readonly SubDocument _document;
        internal FieldCollection(SubDocument document) => _document = document;
        /// <summary>Puts the field, as its code in braces, at the position.</summary>
        public Field Create(DocumentPosition start, string code)
        {
            _document.Replace(start.ToInt(), 0, "{" + code + "}");
            return new Field(_document.CreateRange(start.ToInt() + 1, code.Length));
        }
        /// <summary>Nothing to do: field results are worked out by the mail merge.</summary>
        public void Update() { }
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

    /// <summary>A part of a document (main body, header, ...): a Word package whose positions count the characters of its
    /// paragraphs, each paragraph mark counting one.</summary>
    public class SubDocument
    {
        private int _updateLevel;
        private byte[] _package;
        internal SubDocument() => Fields = new(this);
        internal byte[] Package { get => _package ??= Docx.Create(); set => _package = value; }
        internal virtual string Marked => string.Join("\r", Docx.Paragraphs(Package)) + "\r";
        public DocumentRange Range => CreateRange(0, Marked.Length);
        public FieldCollection Fields { get; }
        public ShapeCollection Shapes { get; } = new();
        public void BeginUpdate() => _updateLevel++;
        public void EndUpdate() { if (_updateLevel > 0) _updateLevel--; }
        public DocumentRange CreateRange(int start, int length) => new(new(this, start), new(this, start + length));
        public DocumentRange CreateRange(DocumentPosition start, int length) => CreateRange(start.ToInt(), length);
        public DocumentRange[] FindAll(string text, SearchOptions options) => FindAll(text, options, Range);
        /// <summary>Each occurrence of the text inside the range (case-insensitive unless CaseSensitive; with WholeWord, only
        /// where it is not part of a longer word).</summary>
        public DocumentRange[] FindAll(string text, SearchOptions options, DocumentRange range)
        {
            string todo = Marked, parte = todo.Substring(range.Start.ToInt(), range.Length);
            string padrao = System.Text.RegularExpressions.Regex.Escape(text);
            if (options.HasFlag(SearchOptions.WholeWord)) padrao = @"(?<!\w)" + padrao + @"(?!\w)";
            var opcoes = options.HasFlag(SearchOptions.CaseSensitive) ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            return System.Text.RegularExpressions.Regex.Matches(parte, padrao, opcoes).Cast<System.Text.RegularExpressions.Match>()
                .Select(m => CreateRange(range.Start.ToInt() + m.Index, m.Length)).ToArray();
        }
        public void Delete(DocumentRange range) => Replace(range.Start.ToInt(), range.Length, "");
        /// <summary>Puts the text in place of the characters from start: only the editor's document is edited so.</summary>
        internal virtual void Replace(int start, int length, string text) => throw new NotImplementedException();
        /// <summary>Puts the paragraphs the range touches (whole) before the paragraph holding the position.</summary>
        public DocumentRange InsertDocumentContent(DocumentPosition pos, DocumentRange range)
        {
            Package = Docx.Insert(Package, pos.ToInt(), range.Start.Document.Package, range.Start.ToInt(), range.End.ToInt(), out int inseridos);
            return CreateRange(pos.ToInt(), inseridos);
        }
        /// <summary>Simple HTML of the range: one p element per paragraph, line breaks as br.</summary>
        public string GetHtmlText(DocumentRange range, object uriProvider)
        {
            var paragrafos = Marked.Substring(range.Start.ToInt(), range.Length).TrimEnd('\r').Split('\r');
            return "<html><body>" + string.Concat(paragrafos.Select(p => "<p>" + (p.Length == 0 ? "&nbsp;" : System.Net.WebUtility.HtmlEncode(p).Replace("\t", "&emsp;").Replace("\n", "<br/>")) + "</p>")) + "</body></html>";
        }
        /// <summary>The text of the range, paragraph marks written as line ends.</summary>
        public string GetText(DocumentRange range) => Marked.Substring(range.Start.ToInt(), range.Length).Replace("\r", "\r\n");
    }

    public class Document : SubDocument
    {
        public virtual DocumentPosition CaretPosition => Range.Start;
        /// <summary>The document's sections with their page width (in documents, 1/300 inch).</summary>
        public IList<Section> Sections => Docx.PageWidths(Package).Select(w => { var s = new Section(); s.Page.Width = w; return s; }).ToList();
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
