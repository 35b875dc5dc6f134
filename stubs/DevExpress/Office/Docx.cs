// No DevExpress counterpart: the Word (.docx) work of the Rich Text stand-in, handed on to DocumentFormat.OpenXml:
// a new document, the text of its paragraphs (for the editor with fields as their codes, and set back from it), and
// the mail merge that fills its fields (MERGEFIELD with its \@, \#, \*, \b and \f switches, IF comparisons, DATE and
// TIME; DOCVARIABLE gives an empty result, as for a variable that no handler computes) with a record's values.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace DevExpress.Office.Internal
{
    internal static class Docx
    {
        /// <summary>A new document with one empty paragraph per line of the text.</summary>
        public static byte[] Create(params string[] linhas)
        {
            using var memoria = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(memoria, WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new W.Document(new Body(linhas.DefaultIfEmpty("").Select(l => new Paragraph(Run(l, null)))));
            }
            return memoria.ToArray();
        }

        /// <summary>True when the bytes are a Word document that can be read.</summary>
        public static bool IsDocx(byte[] bytes)
        {
            try
            {
                using var doc = WordprocessingDocument.Open(new MemoryStream(bytes ?? []), false);
                return doc.MainDocumentPart?.Document?.Body != null;
            }
            catch (Exception ex) when (ex is OpenXmlPackageException or IOException or InvalidDataException or FileFormatException or System.Xml.XmlException)
            {
                return false;
            }
        }

        /// <summary>The text of each paragraph of the body (tables' cells included), in document order: runs' text,
        /// tabs as "\t" and line breaks as "\n"; field codes and deleted text are left out.</summary>
        public static List<string> Paragraphs(byte[] bytes, bool codigos = false)
        {
            using var doc = WordprocessingDocument.Open(new MemoryStream(bytes), false);
            return doc.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => Texto(p, codigos)).ToList();
        }

        /// <summary>The document with its paragraphs' text (as Paragraphs gives it with field codes) set to the lines of the
        /// text: a paragraph whose text changed keeps its properties and its first run's, lines beyond the paragraphs are
        /// added after the last one, and paragraphs beyond the lines are removed.</summary>
        public static byte[] SetText(byte[] pacote, string texto)
        {
            var linhas = texto.Replace("\r\n", "\n").Split('\n');
            var memoria = new MemoryStream();
            memoria.Write(pacote, 0, pacote.Length);
            using (var doc = WordprocessingDocument.Open(memoria, true))
            {
                var corpo = doc.MainDocumentPart.Document.Body;
                var paragrafos = corpo.Descendants<Paragraph>().ToList();
                Paragraph anterior = null;
                for (int i = 0; i < Math.Max(linhas.Length, paragrafos.Count); i++)
                {
                    if (i >= linhas.Length) { paragrafos[i].Remove(); continue; }
                    var p = i < paragrafos.Count ? paragrafos[i] : null;
                    if (p == null)
                    {
                        p = new Paragraph();
                        if (anterior != null) anterior.InsertAfterSelf(p); else corpo.PrependChild(p);
                    }
                    anterior = p;
                    if (Texto(p, true) == linhas[i]) continue;
                    var propriedades = p.Descendants<RunProperties>().FirstOrDefault();
                    foreach (var filho in p.ChildElements.Where(c => c is not ParagraphProperties).ToList()) filho.Remove();
                    p.Append(Campos(linhas[i], propriedades));
                }
                doc.MainDocumentPart.Document.Save();
            }
            return memoria.ToArray();
        }

        /// <summary>The runs of a line: each "{code}" a field (fields inside it nested in its code), a brace without its pair
        /// plain text.</summary>
        private static List<Run> Campos(string linha, RunProperties propriedades)
        {
            var pares = new HashSet<int>();
            var abertas = new Stack<int>();
            for (int i = 0; i < linha.Length; i++)
            {
                if (linha[i] == '{') abertas.Push(i);
                else if (linha[i] == '}' && abertas.Count > 0) { pares.Add(abertas.Pop()); pares.Add(i); }
            }
            var runs = new List<Run>();
            var parte = new StringBuilder();
            int nivel = 0;
            void Fechar()
            {
                if (parte.Length > 0) runs.Add(nivel == 0 ? Run(parte.ToString(), propriedades) : Run(new FieldCode(parte.ToString()) { Space = SpaceProcessingModeValues.Preserve }, propriedades));
                parte.Clear();
            }
            for (int i = 0; i < linha.Length; i++)
            {
                if (!pares.Contains(i)) { parte.Append(linha[i]); continue; }
                Fechar();
                runs.Add(Run(new FieldChar { FieldCharType = linha[i] == '{' ? FieldCharValues.Begin : FieldCharValues.End }, propriedades));
                nivel += linha[i] == '{' ? 1 : -1;
            }
            Fechar();
            return runs;
        }

        private static Run Run(OpenXmlElement conteudo, RunProperties propriedades)
        {
            var run = new Run();
            if (propriedades != null) run.Append(propriedades.CloneNode(true));
            run.Append(conteudo);
            return run;
        }

        /// <summary>The page width of each section, in documents (1/300 inch); Word's 12240 twips (8.5 in) where a section
        /// gives none.</summary>
        public static List<float> PageWidths(byte[] bytes)
        {
            using var doc = WordprocessingDocument.Open(new MemoryStream(bytes), false);
            var secoes = doc.MainDocumentPart.Document.Body.Descendants<SectionProperties>().ToList();
            return secoes.DefaultIfEmpty(null).Select(s => (s?.GetFirstChild<PageSize>()?.Width?.Value ?? 12240u) * 300f / 1440f).ToList();
        }

        /// <summary>The paragraph's text; with codigos, each field as its code in braces in place of its result.</summary>
        private static string Texto(Paragraph p, bool codigos = false)
        {
            var texto = new StringBuilder();
            var campos = new Stack<bool>();   // the complex fields open, each true once in its result
            foreach (var e in p.Descendants())
            {
                if (e.Ancestors<Paragraph>().First() != p) continue;
                if (codigos)
                {
                    bool oculto = campos.Contains(true) || e.Ancestors<SimpleField>().Any();
                    var marca = (e as FieldChar)?.FieldCharType?.Value;
                    if (marca == FieldCharValues.Begin) { if (!oculto) texto.Append('{'); campos.Push(false); }
                    else if (marca == FieldCharValues.Separate && campos.Count > 0) { campos.Pop(); campos.Push(true); }
                    else if (marca == FieldCharValues.End && campos.Count > 0) { campos.Pop(); if (!campos.Contains(true) && !e.Ancestors<SimpleField>().Any()) texto.Append('}'); }
                    else if (oculto) continue;
                    else if (e is SimpleField s) texto.Append('{').Append(s.Instruction?.Value).Append('}');
                    else if (e is FieldCode c) texto.Append(c.Text);
                    if (marca != null || e is SimpleField or FieldCode) continue;
                }
                if (e is W.Text t) texto.Append(t.Text);
                else if (e is TabChar) texto.Append('\t');
                else if (e is Break or CarriageReturn) texto.Append('\n');
            }
            return texto.ToString();
        }

        private static Run Run(string texto, RunProperties propriedades)
        {
            var run = new Run();
            if (propriedades != null) run.Append(propriedades.CloneNode(true));
            var linhas = (texto ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < linhas.Length; i++)
            {
                if (i > 0) run.Append(new Break());
                run.Append(new W.Text(linhas[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            return run;
        }

        /// <summary>The template's body repeated for each record with its fields filled by the record's values; records
        /// are joined by a new paragraph or, in NewSection mode, by a section break.</summary>
        public static byte[] Merge(byte[] modelo, IList<object> registros, bool novaSecao)
        {
            var memoria = new MemoryStream();
            memoria.Write(modelo, 0, modelo.Length);
            using (var doc = WordprocessingDocument.Open(memoria, true))
            {
                var corpo = doc.MainDocumentPart.Document.Body;
                var secao = corpo.Elements<SectionProperties>().LastOrDefault();
                var conteudo = corpo.ChildElements.Where(e => e is not SectionProperties).ToList();
                corpo.RemoveAllChildren();
                for (int i = 0; i < registros.Count; i++)
                {
                    if (i > 0 && novaSecao) corpo.Append(new Paragraph(new ParagraphProperties(secao?.CloneNode(true) ?? new SectionProperties())));
                    var parte = new Body(conteudo.Select(e => e.CloneNode(true)));
                    Preencher(parte, registros[i]);
                    corpo.Append(parte.ChildElements.Select(e => e.CloneNode(true)));
                }
                if (secao != null) corpo.Append(secao.CloneNode(true));
                doc.MainDocumentPart.Document.Save();
            }
            return memoria.ToArray();
        }

        /// <summary>The paragraphs of the source touched by its characters from inicio to fim, copied whole into the target
        /// before the paragraph holding the position; the number of characters inserted.</summary>
        public static byte[] Insert(byte[] destino, int posicao, byte[] origem, int inicio, int fim, out int inseridos)
        {
            var copias = new List<Paragraph>();
            using (var doc = WordprocessingDocument.Open(new MemoryStream(origem), false))
            {
                int p = 0;
                foreach (var paragrafo in doc.MainDocumentPart.Document.Body.Descendants<Paragraph>())
                {
                    int proximo = p + Texto(paragrafo).Length + 1;
                    if (proximo > inicio && p < Math.Max(fim, inicio + 1)) copias.Add((Paragraph)paragrafo.CloneNode(true));
                    p = proximo;
                }
            }
            inseridos = copias.Sum(c => Texto(c).Length + 1);
            var memoria = new MemoryStream();
            memoria.Write(destino, 0, destino.Length);
            using (var doc = WordprocessingDocument.Open(memoria, true))
            {
                var corpo = doc.MainDocumentPart.Document.Body;
                int p = 0;
                var antes = corpo.Elements<Paragraph>().FirstOrDefault(par => (p += Texto(par).Length + 1) > posicao);
                foreach (var copia in copias)
                {
                    if (antes != null) antes.InsertBeforeSelf(copia);
                    else if (corpo.Elements<SectionProperties>().LastOrDefault() is SectionProperties secao) secao.InsertBeforeSelf(copia);
                    else corpo.Append(copia);
                }
                doc.MainDocumentPart.Document.Save();
            }
            return memoria.ToArray();
        }

        private sealed class Campo(Run inicio)
        {
            public Run Inicio { get; } = inicio;
            public StringBuilder Codigo { get; } = new();
            public bool NoResultado { get; set; }
            public List<Run> Runs { get; } = new();
        }

        /// <summary>Replaces each simple and complex field whose code is understood by a run holding its result; nested
        /// fields give their result to the code of the field around them.</summary>
        private static void Preencher(OpenXmlElement parte, object registro)
        {
            foreach (var simples in parte.Descendants<SimpleField>().ToList())
            {
                string valor = Resultado(simples.Instruction?.Value ?? "", registro);
                if (valor != null) simples.Parent.ReplaceChild(Run(valor, simples.Descendants<RunProperties>().FirstOrDefault()), simples);
            }
            var pilha = new Stack<Campo>();
            foreach (var run in parte.Descendants<Run>().ToList())
            {
                var marca = run.GetFirstChild<FieldChar>()?.FieldCharType?.Value;
                if (marca == FieldCharValues.Begin) { pilha.Push(new Campo(run)); }
                if (pilha.Count == 0) continue;
                var atual = pilha.Peek();
                atual.Runs.Add(run);
                if (marca == FieldCharValues.Separate) atual.NoResultado = true;
                else if (marca != FieldCharValues.End && !atual.NoResultado) foreach (var codigo in run.Elements<FieldCode>()) atual.Codigo.Append(codigo.Text);
                if (marca != FieldCharValues.End) continue;
                pilha.Pop();
                string valor = Resultado(atual.Codigo.ToString(), registro);
                if (pilha.Count > 0)
                {
                    var fora = pilha.Peek();
                    fora.Runs.AddRange(atual.Runs);
                    if (!fora.NoResultado) fora.Codigo.Append(valor == null ? "" : Regex.IsMatch(valor, @"^\S+$") ? valor : "\"" + valor + "\"");
                }
                else if (valor != null)
                {
                    atual.Inicio.InsertBeforeSelf(Run(valor, atual.Inicio.RunProperties));
                    foreach (var r in atual.Runs) r.Remove();
                }
            }
        }

        private static List<string> Partes(string codigo) =>
            Regex.Matches(codigo, "\"([^\"]*)\"|(\\S+)").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();

        private static string Chave(List<string> partes, string chave)
        {
            int i = partes.FindIndex(p => string.Equals(p, chave, StringComparison.OrdinalIgnoreCase));
            return i >= 0 && i + 1 < partes.Count ? partes[i + 1] : null;
        }

        /// <summary>The result of a field code, or null for a field this stand-in does not compute (its result is kept).</summary>
        private static string Resultado(string codigo, object registro)
        {
            var partes = Partes(codigo);
            if (partes.Count == 0) return null;
            switch (partes[0].ToUpperInvariant())
            {
                case "MERGEFIELD" when partes.Count > 1:
                    // A field naming a member the record lacks merges empty, as the mail merge of a document does.
                    object valor;
                    try { valor = registro == null ? null : CriteriaOperator.Parse("[" + partes[1] + "]").Evaluate(registro); }
                    catch (InvalidOperationException) { valor = null; }
                    string texto = Formatar(valor, Chave(partes, "\\@"), Chave(partes, "\\#"));
                    if (texto.Length > 0) texto = Chave(partes, "\\b") + texto + Chave(partes, "\\f");
                    return Caixa(texto, Chave(partes, "\\*"));
                case "DATE":
                    return DateTime.Now.ToString(Chave(partes, "\\@") ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                case "TIME":
                    return DateTime.Now.ToString(Chave(partes, "\\@") ?? CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);
                case "IF" when partes.Count >= 4:
                    return Comparar(partes[1], partes[2], partes[3]) ? (partes.Count > 4 ? partes[4] : "") : (partes.Count > 5 ? partes[5] : "");
                case "DOCVARIABLE":
                    return "";
                default:
                    return null;
            }
        }

        private static string Formatar(object valor, string data, string numero)
        {
            var cultura = CultureInfo.CurrentCulture;
            switch (valor)
            {
                case null: return "";
                case DateTime d when data != null: return d.ToString(data, cultura);
                case TimeSpan t when data != null: return DateTime.Today.Add(t).ToString(data, cultura);
                case IFormattable f when numero != null && valor is not DateTime and not Enum:
                    // Word reads the picture with the locale's separators: "0,00" has two decimals where the comma is
                    // the decimal separator.
                    if (cultura.NumberFormat.NumberDecimalSeparator == "," && !numero.Contains('.')) numero = numero.Replace(',', '.');
                    return f.ToString(numero, cultura);
                default: return Convert.ToString(valor, cultura);
            }
        }

        private static string Caixa(string texto, string formato) => formato?.ToUpperInvariant() switch
        {
            "UPPER" => texto.ToUpper(),
            "LOWER" => texto.ToLower(),
            "CAPS" => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(texto.ToLower()),
            "FIRSTCAP" when texto.Length > 0 => char.ToUpper(texto[0]) + texto.Substring(1),
            _ => texto
        };

        /// <summary>An IF comparison: numbers compare as numbers, other text ordinally (= and &lt;&gt; ignore case).</summary>
        private static bool Comparar(string a, string operador, string b)
        {
            var cultura = CultureInfo.CurrentCulture;
            int ordem = double.TryParse(a, NumberStyles.Any, cultura, out double x) && double.TryParse(b, NumberStyles.Any, cultura, out double y)
                ? x.CompareTo(y)
                : operador is "=" or "<>" ? string.Compare(a, b, StringComparison.OrdinalIgnoreCase) : string.CompareOrdinal(a, b);
            return operador switch
            {
                "=" => ordem == 0,
                "<>" => ordem != 0,
                "<" => ordem < 0,
                ">" => ordem > 0,
                "<=" => ordem <= 0,
                ">=" => ordem >= 0,
                _ => throw new NotImplementedException($"IF operator '{operador}'.")
            };
        }
    }
}
