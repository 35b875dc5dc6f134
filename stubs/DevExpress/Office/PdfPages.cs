// No DevExpress counterpart: the PDF work shared by the Rich Text, Reports and Pdf stand-ins, handed on to PDFsharp.
// PdfPages writes plain A4 pages (text wrapped in lines, AcroForm text fields); PdfForms reads and fills the AcroForm
// fields of any PDF and reads a page's text back.
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;

namespace DevExpress.Office.Internal
{
    /// <summary>Plain pages of 11 pt text with 2 cm margins; a line that does not fit is wrapped, a page that is full is followed by another.</summary>
    internal sealed class PdfPages : IDisposable
    {
        private const double Margem = 56.7, Tamanho = 11, Altura = 15;
        private readonly XFont fonte;
        private PdfPage pagina;
        private XGraphics g;
        private double y;

        static PdfPages()
        {
            // Outside Windows no system font is found by PDFsharp itself: the Segoe WP fonts shipped in its package serve.
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new SegoeWp();
        }

        /// <summary>Serves "Segoe WP" (regular and bold) from PdfSharp.WPFonts.</summary>
        private sealed class SegoeWp : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
                string.Equals(familyName, "Segoe WP", StringComparison.OrdinalIgnoreCase) ? new FontResolverInfo(isBold ? "SegoeWPBold" : "SegoeWP", false, isItalic) : null;

            public byte[] GetFont(string faceName) => faceName == "SegoeWPBold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
        }

        public PdfPages()
        {
            fonte = new XFont("Segoe WP", Tamanho, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            Document = PdfForms.New();
        }

        public PdfDocument Document { get; }

        private double Largura => pagina.Width.Point - 2 * Margem;

        private void Linha()
        {
            if (pagina != null && y + Altura <= pagina.Height.Point - Margem) return;
            g?.Dispose();
            pagina = Document.AddPage();
            pagina.Size = PdfSharp.PageSize.A4;
            g = XGraphics.FromPdfPage(pagina);
            y = Margem;
        }

        /// <summary>A paragraph: its lines ("\n") each wrapped at the page width; an empty one leaves a blank line.</summary>
        public void Paragraph(string texto)
        {
            foreach (string linha in (texto ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                Linha();
                foreach (string parte in Quebrar(linha.Replace('\t', ' ')))
                {
                    Linha();
                    g.DrawString(parte, fonte, XBrushes.Black, Margem, y + Tamanho);
                    y += Altura;
                }
            }
        }

        private IEnumerable<string> Quebrar(string linha)
        {
            if (linha.Length == 0) { yield return ""; yield break; }
            var atual = new StringBuilder();
            foreach (string palavra in System.Text.RegularExpressions.Regex.Split(linha, @"(?<= )"))
            {
                if (atual.Length > 0 && g.MeasureString(atual + palavra.TrimEnd(), fonte).Width > Largura)
                {
                    yield return atual.ToString().TrimEnd();
                    atual.Clear();
                }
                atual.Append(palavra);
                // A word wider than the page is cut where it reaches the margin.
                while (g.MeasureString(atual.ToString().TrimEnd(), fonte).Width > Largura && atual.Length > 1)
                {
                    int n = atual.Length - 1;
                    while (n > 1 && g.MeasureString(atual.ToString(0, n), fonte).Width > Largura) n--;
                    yield return atual.ToString(0, n);
                    atual.Remove(0, n);
                }
            }
            if (atual.Length > 0) yield return atual.ToString().TrimEnd();
        }

        /// <summary>A line with the label's text followed by a fillable text field holding the value up to the right margin.</summary>
        public void Field(string rotulo, string nome, string valor)
        {
            Linha();
            g.DrawString(rotulo ?? "", fonte, XBrushes.Black, Margem, y + Tamanho);
            double x = Margem + g.MeasureString(rotulo ?? "", fonte).Width + 2, h = pagina.Height.Point;
            PdfForms.AddTextField(Document, pagina, nome, valor, new PdfRectangle(new XPoint(x, h - y - Altura), new XPoint(Margem + Largura, h - y)));
            y += Altura;
        }

        public void Save(Stream destino) { Linha(); g.Dispose(); Document.Save(destino, false); }

        public void Save(string arquivo) { using var destino = File.Create(arquivo); Save(destino); }

        public void Dispose() { g?.Dispose(); Document.Dispose(); }
    }

    /// <summary>The AcroForm of a PDF, read and written through its dictionaries.</summary>
    internal static class PdfForms
    {
        /// <summary>A new document whose streams are written uncompressed: under Mono PDFsharp's Flate streams lack their
        /// zlib checksum, which readers warn about.</summary>
        public static PdfDocument New()
        {
            var documento = new PdfDocument();
            documento.Options.NoCompression = true;
            documento.Options.CompressContentStreams = false;
            return documento;
        }

        private static PdfDictionary Resolve(PdfItem item) => item is PdfReference r ? r.Value as PdfDictionary : item as PdfDictionary;

        private static PdfItem Herdado(PdfDictionary campo, string chave)
        {
            for (var d = campo; d != null; d = Resolve(d.Elements["/Parent"]))
                if (d.Elements.ContainsKey(chave)) return d.Elements[chave] is PdfReference r ? r.Value : d.Elements[chave];
            return null;
        }

        public static string FullName(PdfDictionary campo)
        {
            var partes = new List<string>();
            for (var d = campo; d != null; d = Resolve(d.Elements["/Parent"]))
                if (d.Elements.GetString("/T") is { Length: > 0 } t) partes.Insert(0, t);
            return string.Join(".", partes);
        }

        public static bool IsCheckBox(PdfDictionary campo) => (Herdado(campo, "/FT") as PdfName)?.Value == "/Btn";

        /// <summary>The terminal fields of the AcroForm, with their full names.</summary>
        public static List<PdfDictionary> Fields(PdfDocument documento)
        {
            var lista = new List<PdfDictionary>();
            void Andar(PdfArray campos)
            {
                foreach (var campo in campos?.Elements.Select(Resolve).Where(c => c != null) ?? [])
                {
                    var filhos = campo.Elements.GetArray("/Kids");
                    if (filhos != null && filhos.Elements.Select(Resolve).Any(k => k?.Elements.ContainsKey("/T") == true)) Andar(filhos);
                    else lista.Add(campo);
                }
            }
            Andar(AcroForm(documento, false)?.Elements.GetArray("/Fields"));
            return lista;
        }

        /// <summary>The widget annotations of a page, each with the field it shows.</summary>
        public static IEnumerable<PdfDictionary> WidgetFields(PdfPage pagina) =>
            (pagina.Elements.GetArray("/Annots")?.Elements.Select(Resolve) ?? []).Where(a => a?.Elements.GetName("/Subtype") == "/Widget")
                .Select(a => a.Elements.ContainsKey("/T") ? a : Resolve(a.Elements["/Parent"]));

        private static PdfDictionary AcroForm(PdfDocument documento, bool criar)
        {
            var form = Resolve(documento.Internals.Catalog.Elements["/AcroForm"]);
            if (form != null || !criar) return form;
            form = new PdfDictionary(documento);
            documento.Internals.AddObject(form);
            form.Elements["/Fields"] = new PdfArray(documento);
            documento.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
            return form;
        }

        private static PdfReference Helvetica(PdfDocument documento, PdfDictionary form)
        {
            var recursos = Resolve(form.Elements["/DR"]) ?? new PdfDictionary(documento);
            form.Elements["/DR"] = recursos;
            var fontes = Resolve(recursos.Elements["/Font"]) ?? new PdfDictionary(documento);
            recursos.Elements["/Font"] = fontes;
            if (fontes.Elements["/Helv"] is PdfReference existente) return existente;
            var helv = new PdfDictionary(documento);
            helv.Elements["/Type"] = new PdfName("/Font");
            helv.Elements["/Subtype"] = new PdfName("/Type1");
            helv.Elements["/BaseFont"] = new PdfName("/Helvetica");
            helv.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
            documento.Internals.AddObject(helv);
            fontes.Elements["/Helv"] = helv.Reference;
            return helv.Reference;
        }

        /// <summary>Puts a field (merged with its widget) on the page and in the AcroForm.</summary>
        public static PdfDictionary AddField(PdfDocument documento, PdfPage pagina, string nome, bool caixa, PdfRectangle area)
        {
            var form = AcroForm(documento, true);
            form.Elements["/DA"] = new PdfString("/Helv 0 Tf 0 g");
            Helvetica(documento, form);
            var campo = new PdfDictionary(documento);
            documento.Internals.AddObject(campo);
            campo.Elements["/Type"] = new PdfName("/Annot");
            campo.Elements["/Subtype"] = new PdfName("/Widget");
            campo.Elements["/FT"] = new PdfName(caixa ? "/Btn" : "/Tx");
            campo.Elements["/T"] = new PdfString(nome);
            campo.Elements["/Rect"] = area;
            campo.Elements["/F"] = new PdfInteger(4);
            campo.Elements["/P"] = pagina.Reference;
            campo.Elements["/DA"] = new PdfString(caixa ? "/ZaDb 0 Tf 0 g" : "/Helv 0 Tf 0 g");
            var anotacoes = pagina.Elements.GetArray("/Annots");
            if (anotacoes == null) pagina.Elements["/Annots"] = anotacoes = new PdfArray(documento);
            anotacoes.Elements.Add(campo.Reference);
            form.Elements.GetArray("/Fields").Elements.Add(campo.Reference);
            return campo;
        }

        public static void AddTextField(PdfDocument documento, PdfPage pagina, string nome, string valor, PdfRectangle area) =>
            SetValue(documento, AddField(documento, pagina, nome, false, area), valor);

        /// <summary>A text field's text, or a check box's state name ("Yes", "Off", ...); null when the field has no value.</summary>
        public static string GetValue(PdfDictionary campo) => Herdado(campo, "/V") switch
        {
            PdfString s => s.Value,
            PdfName n => n.Value.TrimStart('/'),
            _ => null
        };

        /// <summary>Sets the value and redraws each widget: a text field shows its text in Helvetica; a check box takes
        /// the state named by the value when its widgets define that state, and "Off" otherwise.</summary>
        public static void SetValue(PdfDocument documento, PdfDictionary campo, string valor)
        {
            var widgets = campo.Elements.GetArray("/Kids")?.Elements.Select(Resolve).Where(k => k != null).ToList() ?? [campo];
            if (IsCheckBox(campo))
            {
                string estado = "/" + (string.IsNullOrEmpty(valor) ? "Off" : valor);
                bool existe = widgets.Any(w => Resolve(Resolve(w.Elements["/AP"])?.Elements["/N"])?.Elements.ContainsKey(estado) == true);
                if (!existe) estado = "/Off";
                campo.Elements["/V"] = new PdfName(estado);
                foreach (var w in widgets) w.Elements["/AS"] = new PdfName(estado);
                return;
            }
            valor ??= "";
            campo.Elements["/V"] = new PdfString(valor, valor.Any(c => c > 126) ? PdfStringEncoding.Unicode : PdfStringEncoding.PDFDocEncoding);
            var form = AcroForm(documento, true);
            var helv = Helvetica(documento, form);
            foreach (var w in widgets)
            {
                var area = w.Elements.GetRectangle("/Rect");
                double largura = area.Width, altura = area.Height, tamanho = Math.Min(10, altura * 0.7);
                // The text is written in Helvetica's WinAnsi encoding (code page 1252), with ( ) \ escaped.
                var texto = new List<byte>();
                foreach (byte b in Encoding.GetEncoding(1252).GetBytes(valor.Replace("\r", "").Replace('\n', ' ')))
                {
                    if (b is (byte)'(' or (byte)')' or (byte)'\\') texto.Add((byte)'\\');
                    texto.Add(b);
                }
                string inicio = FormattableString.Invariant($"/Tx BMC q BT /Helv {tamanho:0.##} Tf 0 g 2 {(altura - tamanho) / 2 + 1:0.##} Td (");
                byte[] conteudo = Encoding.ASCII.GetBytes(inicio).Concat(texto).Concat(Encoding.ASCII.GetBytes(") Tj ET Q EMC")).ToArray();
                var aparencia = new PdfDictionary(documento);
                aparencia.Elements["/Type"] = new PdfName("/XObject");
                aparencia.Elements["/Subtype"] = new PdfName("/Form");
                aparencia.Elements["/BBox"] = new PdfRectangle(new XRect(0, 0, largura, altura));
                var fontes = new PdfDictionary(documento);
                fontes.Elements["/Helv"] = helv;
                var recursos = new PdfDictionary(documento);
                recursos.Elements["/Font"] = fontes;
                aparencia.Elements["/Resources"] = recursos;
                aparencia.CreateStream(conteudo);
                documento.Internals.AddObject(aparencia);
                var ap = new PdfDictionary(documento);
                ap.Elements["/N"] = aparencia.Reference;
                w.Elements["/AP"] = ap;
            }
        }

        /// <summary>Makes sure each field is reachable from the AcroForm's /Fields (through its topmost parent).</summary>
        public static void Register(PdfDocument documento, IEnumerable<PdfDictionary> campos)
        {
            var lista = AcroForm(documento, true).Elements.GetArray("/Fields");
            foreach (var campo in campos)
            {
                var raiz = campo;
                while (Resolve(raiz.Elements["/Parent"]) is { } pai) raiz = pai;
                if (raiz.Reference != null && !lista.Elements.Any(e => e is PdfReference r && ReferenceEquals(r.Value, raiz))) lista.Elements.Add(raiz.Reference);
            }
        }

        /// <summary>The text shown on a page, read from its content stream: each text object on its own line. Strings are
        /// read as single-byte text (WinAnsi), as this stand-in writes them; text in two-byte font encodings is not decoded.</summary>
        public static string PageText(PdfPage pagina)
        {
            var texto = new StringBuilder();
            void Andar(CObject o)
            {
                switch (o)
                {
                    case CSequence s: foreach (var x in s) Andar(x); break;
                    case COperator { OpCode.Name: "Tj" or "'" or "\"" or "TJ" } op:
                        foreach (var a in op.Operands)
                            foreach (var cs in a is CArray arr ? arr.OfType<CString>() : a is CString c ? [c] : Enumerable.Empty<CString>())
                                texto.Append(cs.Value.All(ch => ch <= 255) ? Encoding.GetEncoding(1252).GetString(cs.Value.Select(ch => (byte)ch).ToArray()) : cs.Value);
                        break;
                    case COperator { OpCode.Name: "Td" or "TD" or "T*" or "ET" } when texto.Length > 0 && texto[^1] != '\n': texto.Append('\n'); break;
                }
            }
            Andar(ContentReader.ReadContent(pagina));
            return texto.ToString().TrimEnd('\n');
        }
    }
}
