/*
 * Reads a TSWin export into one ImportacaoCartoes, either from a .zip or from the .xml and .csv
 * files in the same folder as a given file. Ler collects the raw bytes through Conteudos and
 * passes them to Converter. Converter sorts each content by its shape into publisher XML, the
 * summary CSV or the attendance CSV. Publishers are deduplicated by id, and their monthly entries
 * are read into MesLido. UltimoMesValido then picks a cut-off month that trims cards, totals and
 * attendance alike. Gaps such as a missing file or an unknown pioneer code become warnings, while
 * contents with no publisher XML raise ImportacaoFormatoException.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Lê uma pasta exportada do TSWin: o XML dos ativos, o dos inativos (sem ele,
/// quem saiu da congregação some da impressão), o resumo (é onde vêm os totais
/// da congregação) e a assistência às reuniões. Mexeu aqui, confira com
/// a exportação do TSWin (Arquivo › Exportar ou Importar › Exportar para XML).
/// </summary>
public static class TswinImportador
{
    public const string Sistema = "TSWin";

    public const string Instrucoes = "No TSWin, abra Arquivo › Exportar ou Importar:\r\n" +
        "1. Exportar assistência às reuniões\r\n" +
        "2. Exportar para XML: uma vez com os publicadores ativos e outra com os inativos\r\n" +
        "3. Exportar resumo\r\n\r\n" +
        "Antes de exportar, confira se os relatórios do último mês foram lançados.\r\n" +
        "Compacte a pasta em um arquivo .zip e me envie por um meio seguro. ";

    // fração da mediana de relatórios abaixo da qual um mês conta como não
    // lançado: a importação para no mês anterior a ele.
    private const double FracaoMesVazio = 0.25;

    /// <summary>
    /// Month element names in calendar order: the index found plus one is the month number, so Mar
    /// gives 3. Matching against element names is case-sensitive.
    /// </summary>
    private static readonly string[] NomesMeses =
        ["Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec"];

    /// <summary>
    /// Converter can also be called directly with contents already in memory, but LerCsv asks for
    /// code page 1252, so the provider must already be registered, as Ler does here.
    /// </summary>
    public static ImportacaoCartoes Ler(string arquivo)
    {
        // o TSWin grava Windows-1252; precisa registrar para o .NET decodificar.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Converter(Conteudos(arquivo));
    }

    /// <summary>
    /// Returns the raw bytes of each candidate file without looking inside them; deciding what each
    /// one is falls to Converter, and the order of the list follows the zip entries or the folder
    /// listing.
    /// </summary>
    private static List<byte[]> Conteudos(string arquivo)
    {
        var bytes = new List<byte[]>();
        if (string.Equals(Path.GetExtension(arquivo), ".zip", StringComparison.OrdinalIgnoreCase))
        {
            using ZipArchive documento = ZipFile.OpenRead(arquivo);
            // Zero-length entries, such as folder entries, are skipped; entries inside subfolders
            // of the zip still count.
            foreach (ZipArchiveEntry entrada in documento.Entries.Where(e => e.Length > 0))
            {
                using Stream fluxo = entrada.Open();
                using var saida = new MemoryStream();
                fluxo.CopyTo(saida);
                bytes.Add(saida.ToArray());
            }
        }
        else
        {
            // The argument only locates the folder: every .xml and .csv directly in it is read,
            // subfolders are not, and the named file itself counts only if it has one of those
            // extensions.
            string pasta = Path.GetDirectoryName(Path.GetFullPath(arquivo))!;
            foreach (string caminho in Directory.GetFiles(pasta))
            {
                string extensao = Path.GetExtension(caminho).ToLowerInvariant();
                if (extensao is ".xml" or ".csv")
                    bytes.Add(File.ReadAllBytes(caminho));
            }
        }
        return bytes;
    }

    public static ImportacaoCartoes Converter(IEnumerable<byte[]> conteudos)
    {
        var publicadores = new List<(XElement Pub, bool Inativo)>();
        var resumo = new List<string[]>();
        var reunioes = new List<string[]>();
        bool arquivo_inativo = false;

        foreach (byte[] bytes in conteudos)
        {
            // XML is tried first; anything that is not a PUBLIST document falls through to the CSV
            // tests below.
            XElement? lista = LerXml(bytes);
            if (lista is not null)
            {
                foreach (XElement grupo in lista.Elements().Where(e =>
                    e.Name.LocalName is "Active" or "Inactive"))
                {
                    bool inativo = grupo.Name.LocalName == "Inactive";
                    // Set as soon as any file holds an Inactive group, which is what suppresses
                    // the missing-inactives warning below.
                    arquivo_inativo |= inativo;
                    publicadores.AddRange(grupo.Elements("Pub").Select(p => (p, inativo)));
                }
                continue;
            }

            var linhas = LerCsv(bytes);
            // A CSV needs a header plus at least one row, and every data row needs a yyyy-MM month
            // in its second field; one bad row discards the whole file. This is what lets Totais
            // and Assistencia use Mes(...)! without a null check.
            if (linhas.Count < 2) continue;
            if (linhas.Skip(1).Any(l => l.Length < 2 || Mes(l[1]) is null)) continue;
            // só conta arquivos conhecidos: o número de colunas do cabeçalho diz
            // qual é qual, e somar um no outro duplicaria reuniões e totais.
            if (linhas[0].Length == 9) resumo.AddRange(linhas.Skip(1));
            else if (linhas[0].Length == 6) reunioes.AddRange(linhas.Skip(1));
        }

        if (publicadores.Count == 0)
            throw new ImportacaoFormatoException(
                "Não encontrei o XML de publicadores do TSWin (Arquivo › Exportar ou Importar › Exportar para XML).");

        var avisos = new List<string>();
        if (!arquivo_inativo)
            avisos.Add("Faltou o XML dos publicadores inativos: eles ficaram fora dos cartões e das contagens.");
        if (resumo.Count == 0)
            avisos.Add("Faltou o Resumo: os totais virão da soma dos cartões.");
        if (reunioes.Count == 0)
            avisos.Add("Faltou a assistência às reuniões: lance-a na visita.");
        avisos.Add("As exportações do TSWin não dizem quem é ungido: confira os cartões, se for o caso.");

        var códigos = new SortedSet<string>();
        // Grouping by id keeps the first occurrence, so when an id is in both the active and
        // inactive exports, the one read first wins. Reading the months also fills códigos with
        // any unrecognised pioneer codes.
        var pessoas = (from p in publicadores
                       group p by Texto(p.Pub, "id") into grupo
                       select grupo.First() into p
                       select (p.Pub, Meses: LerMeses(p.Pub, códigos))).ToList();

        List<TotalMensal> totais = Totais(resumo);
        DateTime? ultimo = UltimoMesValido(totais, pessoas.SelectMany(t => t.Meses).ToList());
        // Latest month on any card; with no months at all, DefaultIfEmpty yields
        // DateTime.MinValue, which never exceeds ultimo.
        DateTime lido = (from t in pessoas from m in t.Meses select m.Mes)
            .DefaultIfEmpty().Max();
        if (ultimo is not null && lido > ultimo)
            avisos.Add($"Os lançamentos parecem ter parado em {ultimo.Value:MMM/yyyy}: os meses seguintes, até {lido:MMM/yyyy}, trazem dados antigos e ficaram de fora. " +
                       "Peça uma exportação com os relatórios em dia.");
        if (códigos.Count > 0)
            avisos.Add("Tipo de pioneiro não reconhecido (" + string.Join(", ", códigos) + "), tratado como publicador.");

        // Months after ultimo are dropped per person, and a null ultimo keeps everything. Names
        // sort by the current culture, ignoring case.
        var registros = pessoas
            .Select(t => Pessoa(t.Pub, t.Meses.Where(m => ultimo is null || m.Mes <= ultimo).ToList()))
            .OrderBy(p => p.Nome, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Earliest month left after the cut, or null when no card has any month.
        DateTime? primeiro = registros.SelectMany(p => p.Meses).Select(m => (DateTime?)m.Mes).Min();

        return new ImportacaoCartoes(
            Sistema, null, null,
            registros,
            totais.Where(t => ultimo is null || t.Mes <= ultimo).ToList(),
            Assistencia(reunioes, ultimo, avisos), primeiro, ultimo, avisos);
    }

    private static XElement? LerXml(byte[] bytes)
    {
        // Cheap sniff before parsing: leading CR, LF, spaces and the UTF-8 byte-order-mark bytes
        // are skipped, and the first remaining byte must be '<'. Content made only of those bytes
        // gives 0 from FirstOrDefault and is rejected.
        if (bytes.Length == 0 || bytes.SkipWhile(
            b => b is 0x0A or 0x0D or 0x20 or 0xBB or 0xBF or 0xEF).FirstOrDefault() != '<')
            return null;
        try
        {
            using var fluxo = new MemoryStream(bytes);
            XElement? raiz = XDocument.Load(fluxo).Root;
            // Well-formed XML with another root is not a publisher list either; malformed XML is
            // caught below and also returns null, so the content is then tried as CSV.
            return raiz?.Name.LocalName == "PUBLIST" ? raiz : null;
        }
        catch (System.Xml.XmlException)
        {
            return null;
        }
    }

    private static List<string[]> LerCsv(byte[] bytes)
    {
        // Always decoded as Windows-1252 and split on LF only; the trailing CR is removed per line
        // in CamposCsv. Rows with a single field, blank lines included, are dropped here.
        Encoding enc = Encoding.GetEncoding(1252);
        return [.. enc.GetString(bytes)
            .Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(CamposCsv)
            .Where(c => c.Length > 1)];
    }

    /// <summary>Campos separados por vírgula; entre aspas, a vírgula faz parte do campo.</summary>
    private static string[] CamposCsv(string linha)
    {
        var campos = new List<string>();
        var atual = new StringBuilder();
        // Quote marks only toggle the state and are never copied into the field. For example,
        // a,"b,c" , d gives a, b,c and d, each trimmed.
        bool aspas = false;
        foreach (char c in linha.TrimEnd('\r'))
        {
            if (c == '"') { aspas = !aspas; continue; }
            if (c == ',' && !aspas) { campos.Add(atual.ToString().Trim()); atual.Clear(); continue; }
            atual.Append(c);
        }
        // The last field is added after the loop, so a trailing comma yields a final empty field.
        campos.Add(atual.ToString().Trim());
        return [.. campos];
    }

    private static DateTime? Mes(string texto)
        => DateTime.TryParseExact(texto, "yyyy-MM", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out DateTime d) ? d : null;

    /// <summary>
    /// Uses the invariant culture: "1.5" reads as 1.5, but "1,5", empty text and null all give 0.
    /// </summary>
    private static double Numero(string? texto)
        => double.TryParse(texto?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;

    private static string Texto(XElement elemento, string nome)
        => elemento.Element(nome)?.Value.Trim() ?? string.Empty;

    private static DateTime? Data(XElement pub, string nome)
        => DateTime.TryParseExact(Texto(pub, nome), "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out DateTime d) ? d : null;

    /// <summary>
    /// Each child named after a month with an integer Year attribute becomes one MesLido; &lt;Mar
    /// Year="2024"&gt; is 1 March 2024. Missing Hours, BiSt. or PioCredit read as 0, and studies
    /// are truncated to int.
    /// </summary>
    private static List<MesLido> LerMeses(XElement pub, ISet<string> códigos)
    {
        var meses = new List<MesLido>();
        foreach (XElement filho in pub.Elements())
        {
            int indice = Array.IndexOf(NomesMeses, filho.Name.LocalName);
            if (indice < 0) continue;
            if (!int.TryParse(filho.Attribute("Year")?.Value, out int ano)) continue;

            meses.Add(new MesLido(
                new DateTime(ano, indice + 1, 1),
                Numero(Texto(filho, "Hours")),
                (int)Numero(Texto(filho, "BiSt.")),
                Numero(Texto(filho, "PioCredit")),
                Pioneiro(Texto(filho, "Pio"), códigos),
                Texto(filho, "Remark")));
        }
        // If a month appears twice, the later element wins; the list is returned in ascending
        // month order.
        return [.. meses.GroupBy(m => m.Mes).Select(g => g.Last()).OrderBy(m => m.Mes)];
    }

    /// <summary>
    /// Unknown codes are recorded in the set for the warning and read as no pioneer; the result of
    /// Add does not change the outcome.
    /// </summary>
    private static TipoPioneiro Pioneiro(string codigo, ISet<string> desconhecidos) => codigo switch
    {
        "" => TipoPioneiro.Nenhum,
        "Aux" => TipoPioneiro.Auxiliar,
        "Reg" => TipoPioneiro.Regular,
        "Spe" or "Spec" or "Esp" => TipoPioneiro.Especial,
        _ => desconhecidos.Add(codigo) ? TipoPioneiro.Nenhum : TipoPioneiro.Nenhum
    };

    private static RegistroPublicador Pessoa(XElement pub, List<MesLido> lidos)
    {
        var meses = new List<RegistroMes>();
        TipoPioneiro? anterior = null;
        foreach (MesLido m in lidos)
        {
            // sem relatório no mês, o cartão não mostra situação de pioneiro.
            TipoPioneiro situacao = m.Participou ? m.Pioneiro : TipoPioneiro.Nenhum;

            var partes = new List<string>();
            // The change is measured against the situation of the previous month in the list,
            // which is null before the first month; a month without a report enters that
            // comparison as Nenhum.
            string? mudanca = ObservacoesCartao.MudancaDeSituacao(anterior, situacao);
            if (mudanca is not null) partes.Add(mudanca);
            if (m.Credito > 0) partes.Add(ObservacoesCartao.Credito(m.Credito));
            if (m.Observacao.Length > 0) partes.Add(m.Observacao);

            meses.Add(new RegistroMes(m.Mes, m.Participou, m.Estudos, situacao,
                situacao == TipoPioneiro.Nenhum ? 0 : (int)Math.Floor(m.Horas),
                string.Join("; ", partes)));
            anterior = situacao;
        }

        string nome = Texto(pub, "longname");
        // Fallback name from first and last name, trimmed so that a missing part leaves no stray
        // space.
        if (nome.Length == 0) nome = (Texto(pub, "fname") + " " + Texto(pub, "lname")).Trim();

        string cargo = Texto(pub, "svt");
        // Standing pioneer status comes from the last month with a report; an auxiliary there is
        // stored as Nenhum, so only regular or special remain.
        TipoPioneiro atual = lidos.LastOrDefault(m => m.Participou)?.Pioneiro ?? TipoPioneiro.Nenhum;

        return new RegistroPublicador(
            Texto(pub, "id"), nome, Data(pub, "birdate"), Data(pub, "bapdate"),
            Texto(pub, "gender") == "Male",
            false,
            cargo == "Elder",
            cargo == "MinSvt",
            atual == TipoPioneiro.Auxiliar ? TipoPioneiro.Nenhum : atual,
            null,
            meses);
    }

    /// <summary>
    /// One TotalMensal per summary month. Rows whose first field contains Aux or Reg, ignoring
    /// case, are auxiliaries or regulars, and the rest are publishers. Only the first row of each
    /// group in a month counts, and hours are read only for the pioneer groups.
    /// </summary>
    private static List<TotalMensal> Totais(List<string[]> resumo)
        => [.. from l in resumo
               group l by Mes(l[1])!.Value into g
               orderby g.Key
               select new TotalMensal(
                   g.Key,
                   Grupo(g.Where(l => !Auxiliar(l) && !Regular(l)), horas: false),
                   Grupo(g.Where(Auxiliar), horas: true),
                   Grupo(g.Where(Regular), horas: true),
                   true)];

    /// <summary>
    /// Último mês lançado: o primeiro mês, depois do primeiro da série, com menos
    /// de um quarto da mediana de relatórios encerra a série no mês anterior.
    /// </summary>
    private static DateTime? UltimoMesValido(List<TotalMensal> totais, List<MesLido> lidos)
    {
        // The series holds reporters per month: taken from the summary when there is one,
        // otherwise from the cards, counting people with hours or studies in each month.
        List<(DateTime Mes, double Publicadores)> serie = totais.Count > 0
            ? [.. totais.Select(t => (t.Mes,
                (t.Publicadores?.Relataram ?? 0) + (t.Auxiliares?.Relataram ?? 0) + (t.Regulares?.Relataram ?? 0)))]
            : [.. from m in lidos
                  group m by m.Mes into g
                  orderby g.Key
                  select (g.Key, (double)g.Count(m => m.Participou))];

        if (serie.Count == 0) return null;

        List<double> ordenada = [.. serie.Select(c => c.Publicadores).OrderBy(q => q)];
        // Middle of the sorted counts, taking the upper one when the count is even: for 5, 40, 41,
        // 42 it is 41, so any month below 10.25 reporters ends the series.
        double mediana = ordenada[ordenada.Count / 2];

        // The first month is exempt, since cutting there would return a month before the series
        // starts. Once a thin month is found, every later month is dropped even if counts recover:
        // 40, 42, 41, 5 ends at the third month. With no thin month, the last month is returned.
        DateTime? corte = serie.Skip(1)
            .Where(c => c.Publicadores < mediana * FracaoMesVazio)
            .Select(c => (DateTime?)c.Mes)
            .FirstOrDefault();
        return corte is not null ? corte.Value.AddMonths(-1) : serie[^1].Mes;
    }

    /// <summary>
    /// Uma linha por tipo de reunião e mês: o último tipo lido vai para a
    /// segunda média e os demais para a primeira. Um número de tipos diferente
    /// de dois gera aviso para conferir os valores.
    /// </summary>
    private static List<AssistenciaMensal> Assistencia(List<string[]> reunioes, DateTime? ultimo, List<string> avisos)
    {
        // Rows whose third column is zero or unreadable are discarded before the types are
        // counted.
        List<string[]> lidas = [.. reunioes.Where(l => Numero(l[2]) > 0)];
        List<string> tipos = [.. lidas.Select(l => l[0]).Distinct()];
        if (tipos.Count == 0) return [];
        if (tipos.Count != 2)
            avisos.Add($"A assistência tem {tipos.Count} tipo(s) de reunião, e o esperado são 2: confira os valores.");

        // Distinct keeps the order of first appearance, so fim is the type whose first row comes
        // last in the files.
        string fim = tipos[^1];
        return [.. from g in lidas.GroupBy(l => Mes(l[1])!.Value)
                   where ultimo is null || g.Key <= ultimo
                   orderby g.Key
                   select new AssistenciaMensal(
                       g.Key,
                       Media(g.Where(l => l[0] != fim)),
                       Media(g.Where(l => l[0] == fim)))];
    }

    /// <summary>
    /// Only the first row passed in is used; with no rows the group is null, which UltimoMesValido
    /// counts as zero reporters.
    /// </summary>
    private static TotalGrupo? Grupo(IEnumerable<string[]> linhas, bool horas)
    {
        string[]? l = linhas.FirstOrDefault();
        return l is null ? null : new TotalGrupo(Numero(l[2]), horas ? Numero(l[5]) : 0, Numero(l[7]));
    }

    private static bool Auxiliar(string[] l) => l[0].Contains("Aux", StringComparison.OrdinalIgnoreCase);

    private static bool Regular(string[] l) => l[0].Contains("Reg", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Takes the fifth column of the first row, rounded to the nearest integer with ties going to
    /// the even number: 12.5 gives 12 and 13.5 gives 14.
    /// </summary>
    private static int? Media(IEnumerable<string[]> linhas)
    {
        string[]? l = linhas.FirstOrDefault();
        return l is null ? null : (int)Math.Round(Numero(l[4]));
    }

    private sealed record MesLido(
        DateTime Mes, double Horas, int Estudos, double Credito, TipoPioneiro Pioneiro, string Observacao)
    {
        /// <summary>
        /// A month counts as reported with any hours or any studies; credit alone does not make it
        /// count.
        /// </summary>
        public bool Participou => Horas > 0 || Estudos > 0;
    }
}
