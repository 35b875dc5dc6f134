using System.Data.Common;
using System.Globalization;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;

namespace CircuitManager.Module.Cartoes;

/// <summary>Lê duas fontes em que o "Secretário da Congregação" guarda os dados: a cópia interna dele
/// (um banco SQLite) e a exportação «Pronto para importar» (um livro .xlsx com as abas de publicadores
/// e de relatórios). Leitura simples, colunas fixas: os publicadores, o resumo mensal de cada um e,
/// no banco, as reuniões, os meses bloqueados e os ajustes.</summary>
public sealed partial class ServiceSecretaryDados
{
    /// <summary>Abas da exportação «Pronto para importar» que a importação lê.</summary>
    private const string AbaRelatorios = "IMPORT_REPORTS_24_CS";
    private const string AbaPublicadores = "IMPORT_PUBLISHERS_CS";

    public List<ServiceSecretaryPessoa> Pessoas { get; } = [];
    public List<ServiceSecretaryRelatorio> Relatorios { get; } = [];
    public List<ServiceSecretaryReuniao> Reunioes { get; } = [];
    public List<ServiceSecretaryAjuste> Ajustes { get; } = [];
    /// <summary>Meses que o Secretário marcou como fechados (os seus «meses bloqueados»).</summary>
    public HashSet<DateTime> MesesFechados { get; } = [];

    // --- A cópia interna (o banco SQLite) -----------------------------------------------------

    /// <summary>Lê a cópia interna do Secretário pela ligação dada. Lança formato inválido se as
    /// tabelas não são as esperadas.</summary>
    public static ServiceSecretaryDados LerBanco(DbConnection conexao)
    {
        // Table names are matched without regard to case, so "Publishers" and "publishers" both
        // count.
        var tabelas = Consultar(conexao, "SELECT name FROM sqlite_master WHERE type = 'table'")
            .Select(l => l.Texto("name")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!tabelas.Contains("publishers") || !tabelas.Contains("reports"))
            throw new ImportacaoFormatoException("O arquivo não é uma cópia interna do Secretário da Congregação: faltam as tabelas de publicadores e relatórios.");

        var dados = new ServiceSecretaryDados();

        // The "_id" text becomes the person's Id, which the reports refer to through
        // "idPublisher".
        foreach (var l in Consultar(conexao, "SELECT * FROM publishers"))
            dados.Pessoas.Add(new ServiceSecretaryPessoa(
                l.Texto("_id"),
                NomeCompleto(l.Texto("FirstName"), l.Texto("MiddleName"), l.Texto("LastName")),
                (int?)l.Inteiro("Pioneer") ?? 0,
                (int?)l.Inteiro("Servant") > 0,
                (int?)l.Inteiro("Elder") > 0,
                (int?)l.Inteiro("Anointed") > 0,
                (int?)l.Inteiro("SexMF") == 1,
                Data(l.Inteiro("YearBirth"), l.Inteiro("MonthBirth"), l.Inteiro("DayBirth")),
                Data(l.Inteiro("YearBapt"), l.Inteiro("MonthBapt"), l.Inteiro("DayBapt")),
                (int?)l.Inteiro("Disabled") > 0 || (int?)l.Inteiro("disfellowshipped") > 0));

        // O mês dos relatórios vem no banco de 0 a 11.
        foreach (var l in Consultar(conexao, "SELECT * FROM reports"))
        {
            // Rows whose year or month is out of range are dropped. For example, Year 2024 with
            // Month 11 gives 1 December 2024.
            var mes = Mes(l.Inteiro("Year"), l.Inteiro("Month"));
            if (mes is null) continue;
            dados.Relatorios.Add(new ServiceSecretaryRelatorio(
                l.Texto("idPublisher"), mes.Value,
                (int?)l.Inteiro("PioneerReport"),
                (int?)l.Inteiro("Hours") ?? 0, (int?)l.Inteiro("Minutes") ?? 0,
                (int?)l.Inteiro("BibleStudies") ?? 0,
                ((int?)l.Inteiro("HoursLDC") ?? 0) + ((int?)l.Inteiro("TSHours") ?? 0),
                (int?)l.Inteiro("OtherCongregation") > 0,
                Juntar(l.Texto("Notes"), l.Texto("AANotes"), l.Texto("TSNotes")),
                ((int?)l.Inteiro("Placements") ?? 0) + ((int?)l.Inteiro("Video") ?? 0) + ((int?)l.Inteiro("ReturnVisits") ?? 0) > 0));
        }

        // As reuniões vêm do diário – que tem uma linha por registo; guarda-se o total por dia e tipo.
        if (tabelas.Contains("attendance"))
            foreach (var g in Consultar(conexao, "SELECT * FROM attendance")
                .Select(a => (Data(a.Inteiro("Year"), a.Inteiro("Month"), a.Inteiro("Day")),
                              Reuniao: (int?)a.Inteiro("Meeting") == 1, Quantos: (int?)a.Inteiro("Attendance") ?? 0))
                .Where(a => a.Item1 is not null)
                .GroupBy(a => (a.Item1!.Value, a.Reuniao)))
                dados.Reunioes.Add(new ServiceSecretaryReuniao(g.Key.Value, g.Key.Reuniao,
                    g.Sum(a => a.Quantos)));

        // Os "meses bloqueados" são a fonte mais direta para saber que um mês está fechado.
        if (tabelas.Contains("months_locked"))
            foreach (var l in Consultar(conexao, "SELECT * FROM months_locked"))
            {
                var mes = Mes(l.Inteiro("Year"), l.Inteiro("Month"));
                // Duplicate locked rows for the same month collapse into one entry in the set.
                if (mes is not null) dados.MesesFechados.Add(mes.Value);
            }

        // Os ajustes manuais dos totais do mês (só os que têm dados).
        if (tabelas.Contains("adjustments"))
            foreach (var l in Consultar(conexao, "SELECT * FROM adjustments").Where(a => (int?)a.Inteiro("HasData") > 0))
            {
                var mes = Mes(l.Inteiro("Year"), l.Inteiro("Month"));
                if (mes is null) continue;
                dados.Ajustes.Add(new ServiceSecretaryAjuste(mes.Value,
                    new TotalGrupo((double)(l.Inteiro("ReportCount") ?? 0), 0, (double)(l.Inteiro("BibleStudies") ?? 0)),
                    new TotalGrupo((double)(l.Inteiro("ReportCountPA") ?? 0), (double)(l.Inteiro("HoursPA") ?? 0), (double)(l.Inteiro("BibleStudiesPA") ?? 0)),
                    new TotalGrupo((double)(l.Inteiro("ReportCountPR") ?? 0), (double)(l.Inteiro("HoursPR") ?? 0), (double)(l.Inteiro("BibleStudiesPR") ?? 0))));
            }

        return dados;
    }

    /// <summary>Executa uma consulta e devolve as linhas, com as colunas por nome (sem distinguir
    /// maiúsculas de minúsculas).</summary>
    private static List<Linha> Consultar(DbConnection conexao, string sql)
    {
        using var cmd = conexao.CreateCommand();
        cmd.CommandText = sql;
        using var le = cmd.ExecuteReader();
        var lista = new List<Linha>();
        while (le.Read())
        {
            var valores = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            // If a query returns two columns with the same name, differing only in case, the later
            // column's value replaces the earlier one.
            for (var i = 0; i < le.FieldCount; i++) valores[le.GetName(i)] = le.GetValue(i);
            lista.Add(new Linha(valores));
        }
        return lista;
    }

    /// <summary>Mês do banco do Secretário: Month vai de 0 (janeiro) a 11 (dezembro).</summary>
    private static DateTime? Mes(int? ano, int? mesDoBanco)
        => ano is > 1900 and < 3000 && mesDoBanco is >= 0 and <= 11
            ? new DateTime(ano.Value, mesDoBanco.Value + 1, 1)
            : null;

    /// <summary>Data completa do banco (nascimento, batismo, presenças). Dia em falta, grande demais
    /// para o mês ou zero vira dia 1.</summary>
    private static DateTime? Data(int? ano, int? mesDoBanco, int? dia)
    {
        // The day is only used once year and month are valid. Otherwise the whole date is null.
        if (Mes(ano, mesDoBanco) is not DateTime mes) return null;
        // A missing day, a zero day or a day past the month's end falls back to day 1. For
        // example, 31 with February gives 1 February.
        return dia is >= 1 and var d && d <= DateTime.DaysInMonth(mes.Year, mes.Month)
            ? mes.AddDays(d - 1) : mes;
    }

    // --- A exportação «Pronto para importar» (o livro .xlsx) -----------------------------------

    /// <summary>Lê a exportação «Pronto para importar» por colunas fixas: a aba de publicadores e a
    /// de relatórios, saltando a primeira linha de cada uma.</summary>
    public static ServiceSecretaryDados LerPlanilha(Stream arquivo)
    {
        Dictionary<string, List<string?[]>> abas;
        // Only zip and XML errors are turned into the format message. Any other exception passes
        // through unchanged.
        try { abas = LerAbas(arquivo); }
        catch (Exception e) when (e is InvalidDataException or XmlException)
        { throw new ImportacaoFormatoException("O arquivo não é uma planilha do Excel (.xlsx) válida."); }

        // Sheet names are compared without regard to case, because the dictionary from LerAbas
        // uses OrdinalIgnoreCase.
        if (!abas.TryGetValue(AbaRelatorios, out var reports) || !abas.TryGetValue(AbaPublicadores, out var publishers))
            throw new ImportacaoFormatoException("A planilha não é a exportação \"Pronto para importar\" do Secretário da Congregação: faltam as abas IMPORT_REPORTS_24_CS e IMPORT_PUBLISHERS_CS.");

        var dados = new ServiceSecretaryDados();

        // Colunas: 1 a 3 o nome; 5 o tipo de pioneiro; 6 a 8 servo, ancião e ungido;
        // 9 e 10 os estados de inativo; 11 e 12 nascimento e batismo; 13 o sexo.
        foreach (var l in publishers.Skip(1))
        {
            var nome = NomeCompleto(Celula(l, 1), Celula(l, 2), Celula(l, 3));
            if (string.IsNullOrEmpty(nome)) continue;
            // The spreadsheet has no publisher id, so the full name serves as both Id and name.
            // Reports refer to people by that name in column 0.
            dados.Pessoas.Add(new ServiceSecretaryPessoa(nome, nome,
                Numero(Celula(l, 5)) ?? 0,
                Numero(Celula(l, 6)) > 0,
                Numero(Celula(l, 7)) > 0,
                Numero(Celula(l, 8)) > 0,
                Numero(Celula(l, 13)) == 1,
                DataTexto(Celula(l, 11)),
                DataTexto(Celula(l, 12)),
                Numero(Celula(l, 9)) > 0 || Numero(Celula(l, 10)) > 0));
        }

        // Colunas: 0 a pessoa, 1 o ano, 2 o mês; as linhas sem pessoa, ano ou mês válidos são saltadas.
        foreach (var l in reports.Skip(1))
        {
            var pessoa = Celula(l, 0)?.Trim();
            if (string.IsNullOrEmpty(pessoa)) continue;
            if (Numero(Celula(l, 1)) is not { } year || Numero(Celula(l, 2)) is not { } month
                || month is < 1 or > 12 || year < 1900) continue;
            dados.Relatorios.Add(new ServiceSecretaryRelatorio(pessoa, new DateTime(year, month, 1),
                Numero(Celula(l, 3)) == 0 ? -1 : Numero(Celula(l, 6)) ?? 0,
                Numero(Celula(l, 7)) ?? 0, 0, Numero(Celula(l, 4)) ?? 0,
                (Numero(Celula(l, 8)) ?? 0) + (Numero(Celula(l, 9)) ?? 0),
                Numero(Celula(l, 11)) > 0, Celula(l, 10), false));
        }
        return dados;
    }

    /// <summary>Junta os livros escolhidos num só (o último ganha para a mesma pessoa e mês).</summary>
    public static ServiceSecretaryDados JuntarPlanilhas(IEnumerable<ServiceSecretaryDados> planilhas)
    {
        var total = new ServiceSecretaryDados();
        // People from different workbooks are merged by Id, ignoring case. A later workbook
        // replaces an earlier one with the same name.
        var pessoas = new Dictionary<string, ServiceSecretaryPessoa>(StringComparer.CurrentCultureIgnoreCase);
        var relatorios = new Dictionary<(string, DateTime), ServiceSecretaryRelatorio>();
        foreach (var planilha in planilhas)
        {
            foreach (var p in planilha.Pessoas) pessoas[p.Id] = p;
            // The key upper-cases the person's name, so reports that differ only in case land on
            // the same key. The last one read wins.
            foreach (var r in planilha.Relatorios) relatorios[(r.Pessoa.ToUpperInvariant(), r.Mes)] = r;
        }
        total.Pessoas.AddRange(pessoas.Values);
        total.Relatorios.AddRange(relatorios.Values);
        return total;
    }

    private sealed partial class Linha
    {
        private readonly Dictionary<string, object?> valores;

        public Linha(Dictionary<string, object?> valores)
        {
            this.valores = valores;
        }

        public string? Texto(string coluna) => valores.TryGetValue(coluna, out var v) && v is not null and not DBNull
            ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
    }

    /// <summary>Todas as abas do livro, por nome, com as células já resolvidas (índice → texto).</summary>
    private static Dictionary<string, List<string?[]>> LerAbas(Stream arquivo)
    {
        using var zip = new ZipArchive(arquivo, ZipArchiveMode.Read, leaveOpen: true);
        XNamespace m = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        XNamespace rel = "http://schemas.openxmlformats.org/package/2006/relationships";

        XDocument LerXml(string caminho)
        {
            // A missing part raises InvalidDataException, so LerPlanilha reports it as an invalid
            // workbook.
            var entrada = zip.GetEntry(caminho) ?? throw new InvalidDataException(caminho);
            using var fluxo = entrada.Open();
            return XDocument.Load(fluxo);
        }

        // O texto de uma string partida em várias partes conta todas juntas.
        string Texto(XElement si) => string.Concat(si.Descendants(m + "t").Select(t => t.Value));

        // As células guardam o índice na sst; as inline trazem o texto logo na célula.
        var sst = zip.GetEntry("xl/sharedStrings.xml") is null ? []
            : LerXml("xl/sharedStrings.xml").Root!.Elements(m + "si").Select(Texto).ToList();
        // O livro aponta as suas abas por um caminho relativo ao próprio livro (xl/).
        var caminhosDasAbas = LerXml("xl/_rels/workbook.xml.rels").Root!.Elements(rel + "Relationship")
            .ToDictionary(e => ((string?)e.Attribute("Id"))!, e => ((string?)e.Attribute("Target"))!);

        var abas = new Dictionary<string, List<string?[]>>(StringComparer.OrdinalIgnoreCase);
        foreach (var aba in LerXml("xl/workbook.xml").Root!.Descendants(m + "sheet"))
        {
            // Sheets without a matching relationship are skipped rather than failing the read.
            if (!caminhosDasAbas.TryGetValue((string?)aba.Attribute(r + "id") ?? string.Empty, out var caminhoDaAba)) continue;
            // A Target starting with '/' is an absolute path inside the package. Otherwise it is
            // relative to xl/, so "worksheets/sheet1.xml" becomes "xl/worksheets/sheet1.xml".
            var caminho = caminhoDaAba.StartsWith('/') ? caminhoDaAba.TrimStart('/') : "xl/" + caminhoDaAba;
            var linhas = new List<string?[]>();
            foreach (var row in LerXml(caminho).Descendants(m + "row"))
            {
                var celulas = new Dictionary<int, string?>();
                foreach (var c in row.Elements(m + "c"))
                {
                    var valor = (string?)c.Element(m + "v");
                    // Cells of any other type keep the raw text of <v>, which may be null when
                    // there is no value.
                    celulas[Coluna((string?)c.Attribute("r"))] = (string?)c.Attribute("t") switch
                    {
                        "s" when int.TryParse(valor, out var i) && i >= 0 && i < sst.Count => sst[i],
                        "inlineStr" => string.Concat(c.Descendants(m + "t").Select(t => t.Value)),
                        _ => valor
                    };
                }
                // Rows may skip cells, so the gaps are filled with null up to the highest column.
                // This keeps index N as column N. A row with no cells gives an empty array, and
                // Celula then returns null for every column.
                linhas.Add(celulas.Count == 0 ? [] : Enumerable.Range(0, celulas.Keys.Max() + 1)
                    .Select(i => celulas.GetValueOrDefault(i)).ToArray());
            }
            abas[(string?)aba.Attribute("name") ?? string.Empty] = linhas;
        }
        return abas;
    }

    /// <summary>Coluna de uma referência como B3 (a parte da linha é ignorada): índice a partir de zero, A = 0.</summary>
    private static int Coluna(string? referencia)
    {
        var coluna = 0;
        foreach (var letra in referencia ?? string.Empty)
        {
            // Reading stops at the first character that is not an uppercase letter, which is where
            // the row digits begin.
            if (!char.IsAsciiLetterUpper(letra)) break;
            // The letters are read as base 26 with A = 1. "B3" gives 2 and "AA1" gives 27, before
            // the final subtraction.
            coluna = coluna * 26 + (letra - 'A' + 1);
        }
        // An empty or missing reference gives -1.
        return coluna - 1;
    }

    /// <summary>
    /// Columns past the end of a short row read as null instead of throwing.
    /// </summary>
    private static string? Celula(string?[] linha, int coluna) => coluna < linha.Length ? linha[coluna] : null;

    /// <summary>Número inteiro de uma célula (arredondado), ou nulo se o texto não for um número.</summary>
    private static int? Numero(string? valor)
        => double.TryParse(valor, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? (int)Math.Round(d) : null;

    /// <summary>Data de uma célula do .xlsx: texto nos formatos da exportação (dd/MM/yyyy ou ISO) ou
    /// número-série do Excel.</summary>
    private static DateTime? DataTexto(string? valor)
    {
        if (string.IsNullOrWhiteSpace(valor)) return null;
        // Text dates are tried first. Only after these fail is the value read as a serial number.
        if (DateTime.TryParseExact(valor.Trim(), ["dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd"],
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
        return double.TryParse(valor, NumberStyles.Float, CultureInfo.InvariantCulture, out var serie)
               && serie is > 1 and < 2958466 ? DateTime.FromOADate(serie).Date : null;
    }

    private static string NomeCompleto(params string?[] partes)
        => string.Join(" ", partes.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));

    private static string? Juntar(params string?[] textos)
        => string.Join("; ", textos.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));
}
