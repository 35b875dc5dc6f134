/*
 * Reads every PDF under a folder, identifies each form by the field names it contains, and turns
 * its field values into monthly totals or monthly attendance. Anything that cannot be read or does
 * not match becomes a warning string instead of an exception, so a single bad file does not stop
 * the batch. LerPasta collects everything into one LeituraTotalizacao, together with how many
 * files were actually parsed. LerS21 and LerS88 work on a plain name-to-value dictionary built by
 * Lista, so they can also be called without a PDF.
 */
using System.Text.RegularExpressions;
using CircuitManager.Module.Helpers;
using DevExpress.Pdf;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Lê os totais mensais e o resumo de assistência a partir dos cartões em PDF (S-21/S-88).
/// Tudo o que não casa vira aviso, para ser digitado na tela.
/// </summary>
public static partial class TotalizacaoPdf
{
    /// <summary>
    /// Row number of the first month's fields; each following month is read from the next row, and
    /// the card total is read from row 32.
    /// </summary>
    private const int PrimeiraLinhaS21 = 20;

    public static LeituraTotalizacao LerPasta(string pasta)
    {
        var totais = new List<TotalLido>();
        var assistencia = new List<AssistenciaMensal>();
        var avisos = new List<string>();
        var lidos = 0;
        // Subfolders are included, and sorting by path gives a repeatable order for results and
        // warnings.
        foreach (var arquivo in Directory.GetFiles(pasta, "*.pdf", SearchOption.AllDirectories).OrderBy(a => a))
        {
            var nome = Path.GetFileName(arquivo);
            // Only the exception types listed in the filter become warnings; any other exception
            // escapes and ends the whole read.
            try
            {
                using var processador = new PdfDocumentProcessor();
                processador.LoadDocument(arquivo, true);
                S21Preenchedor.RegistrarCampos(processador);
                var formulario = processador.GetFormData();
                var campos = formulario.GetFieldNames().ToHashSet();
                // The attendance marker is tested first, so a file that has both marker fields is
                // read as attendance.
                if (campos.Contains("1-Meeting_1"))
                {
                    assistencia.AddRange(LerS88(Lista(formulario, campos), nome, avisos));
                }
                else if (campos.Contains("900_13_Text_C_SanSerif"))
                {
                    totais.AddRange(LerS21(Lista(formulario, campos), nome, avisos));
                }
                else
                {
                    avisos.Add($"{nome}: não é um S-88 nem um S-21 editável. Digite os valores na tela.");
                    // Skips the counter, so files that are not recognised forms are not counted as
                    // read.
                    continue;
                }
                lidos++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or PdfIncorrectPasswordException
                or ArgumentException or InvalidOperationException)
            {
                avisos.Add($"{nome}: não foi possível ler ({ex.Message}).");
            }
        }
        return new LeituraTotalizacao(totais, assistencia, avisos, lidos);
    }

    /// <summary>
    /// Null field values become empty strings and every value is trimmed, so the parsers never see
    /// null for a field that exists.
    /// </summary>
    private static Dictionary<string, string> Lista(PdfFormData campos, HashSet<string> nomes) =>
        nomes.ToDictionary(n => n, n => campos[n].Value?.ToString()?.Trim() ?? string.Empty);

    /// <summary>S-21, já preenchido.</summary>
    public static IReadOnlyList<TotalLido> LerS21(
        IReadOnlyDictionary<string, string> campos, string arquivo, ICollection<string> avisos)
    {
        var titulo = campos.GetValueOrDefault("900_1_Text_SanSerif");
        var categoria = Categoria(titulo);
        if (categoria == null)
        {
            avisos.Add($"{arquivo}: o nome \"{titulo}\" não indica Publicadores, Pioneiros Auxiliares ou Pioneiros Regulares.");
            return [];
        }
        // A year that does not parse, or parses as 0, rejects the whole card, because the months
        // cannot be placed without it.
        if (!int.TryParse(campos.GetValueOrDefault("900_13_Text_C_SanSerif"), out var anoServico) || anoServico == 0)
        {
            avisos.Add($"{arquivo}: o cartão está sem o ano de serviço.");
            return [];
        }
        var totais = new List<TotalLido>();
        var somaColunas = 0;
        var semQuantidade = new List<string>();
        var linha = PrimeiraLinhaS21;
        foreach (var mes in AnoServico.Meses(anoServico))
        {
            var publicacoes = CartaoValores.Inteiro(campos.GetValueOrDefault($"902_{linha}_Text_C_SanSerif"));
            var horas = CartaoValores.Inteiro(campos.GetValueOrDefault($"904_{linha}_S21_Value"));
            var observacao = campos.GetValueOrDefault($"905_{linha}_Text_SanSerif");
            // Takes the first run of digits in the remarks as the number who reported, so "12
            // relataram" gives 12.
            var quantidade = Numero().Match(observacao ?? string.Empty);
            // The row advances before any skip, which keeps each row aligned with its month even
            // when rows are blank.
            linha++;
            // A row with no number of reports, no hours and no value in the 902 column is treated
            // as empty and skipped.
            if (publicacoes == 0 && horas == 0 && !quantidade.Success) continue;
            if (!quantidade.Success) semQuantidade.Add(mes.ToString("MMM/yyyy"));
            // Hours are added for every category, but the sum is compared with the card total only
            // for pioneers.
            somaColunas += horas;
            // A missing count is stored as 0 and reported once in the warning below, and
            // publishers keep 0 hours.
            totais.Add(new TotalLido(mes, categoria.Value,
                new TotalGrupo(quantidade.Success ? int.Parse(quantidade.Value) : 0,
                    categoria.Value == CategoriaTotal.Publicadores ? 0 : horas, publicacoes)));
        }
        if (semQuantidade.Count > 0)
        {
            avisos.Add($"{arquivo}: sem a quantidade nas Observações em {string.Join(", ", semQuantidade)}. Informe \"Relataram\" na tela.");
        }
        var total = CartaoValores.Inteiro(campos.GetValueOrDefault("904_32_S21_Value"));
        // With months of 10 and 20 hours and a card total of 35, the warning reports 35 against
        // 30; a total of 0 is never checked.
        if (categoria.Value != CategoriaTotal.Publicadores && total > 0 && total != somaColunas)
        {
            avisos.Add($"{arquivo}: o total informado ({total}) difere da soma dos meses ({somaColunas}).");
        }
        return totais;
    }

    /// <summary>S-88: as colunas 1 e 2 são do meio de semana, as colunas 3 e 4 do fim de semana.</summary>
    public static IReadOnlyList<AssistenciaMensal> LerS88(
        IReadOnlyDictionary<string, string> campos, string arquivo, ICollection<string> avisos)
    {
        // Each column's year is the last four-digit run in its header, so "2023/2024" gives 2024,
        // and a header with no such run gives null.
        var anosDaColuna = Enumerable.Range(1, 4).ToDictionary(b => b, b =>
        {
            var anos = Ano().Matches(campos.GetValueOrDefault($"Service Year_{b}") ?? string.Empty);
            return anos.Count == 0 ? (int?)null : int.Parse(anos[^1].Value);
        });
        // With column years 2023, 2024, 2023 and 2023, column 4 is taken to repeat column 3 by
        // mistake and is read as 2024, like column 2.
        if (anosDaColuna[4] is { } emBranco && emBranco == anosDaColuna[3] && anosDaColuna[2] is { } repetido && repetido != emBranco)
        {
            avisos.Add($"{arquivo}: o fim de semana repete o ano de serviço nas duas colunas; a segunda foi lida como {anosDaColuna[2] - 1}/{anosDaColuna[2]}.");
            anosDaColuna[4] = anosDaColuna[2];
        }
        // The sorted map returns months in order, each holding a (midweek, weekend) pair that the
        // columns fill in separately.
        var meses = new SortedDictionary<DateTime, (int?, int?)>();
        foreach (var (bloco, ano) in anosDaColuna)
        {
            var diaUtil = bloco <= 2;
            for (var linha = 1; linha <= 12; linha++)
            {
                var media = Media(campos, bloco, linha);
                if (media == null) continue;
                // The first value found in a column without a year adds one warning and drops the
                // rest of that column.
                if (ano is not { } anoDaColuna) { avisos.Add($"{arquivo}: há valores em uma coluna sem ano de serviço; ela foi ignorada."); break; }
                // Row 1 is the first month of the service year and each later row is one month
                // further on.
                var mes = AnoServico.Inicio(anoDaColuna).AddMonths(linha - 1);
                var atual = meses.GetValueOrDefault(mes);
                // Only one side of the pair changes; a later column for the same month overwrites
                // that side.
                meses[mes] = diaUtil ? (media, atual.Item2) : (atual.Item1, media);
            }
        }
        return meses.Select(m => new AssistenciaMensal(m.Key, m.Value.Item1, m.Value.Item2)).ToList();
    }

    /// <summary>
    /// Média informada no cartão; à falta dela, a assistência total dividida pelo número de reuniões.
    /// </summary>
    private static int? Media(IReadOnlyDictionary<string, string> campos, int bloco, int linha)
    {
        // An average of 0 or less falls back to dividing attendance by meetings.
        var informado = CartaoValores.Inteiro(campos.GetValueOrDefault($"{bloco}-Average_{linha}"));
        if (informado > 0) return informado;
        var participou = CartaoValores.Inteiro(campos.GetValueOrDefault($"{bloco}-Meeting_{linha}"));
        var foi = CartaoValores.Inteiro(campos.GetValueOrDefault($"{bloco}-Attendance_{linha}"));
        // With 4 meetings and 250 attendees the result is 62.5, rounded to 63; if either value is
        // 0 the row has no figure.
        return participou > 0 && foi > 0 ? (int)Math.Round(foi / (double)participou, MidpointRounding.AwayFromZero) : null;
    }

    private static CategoriaTotal? Categoria(string? titulo)
    {
        var texto = CatalogoAtividades.Normalizar(titulo);
        // "regular" is tested first, so a title that contains both "regular" and "auxiliar" counts
        // as Regulares.
        if (texto.Contains("regular")) return CategoriaTotal.Regulares;
        if (texto.Contains("auxiliar")) return CategoriaTotal.Auxiliares;
        return texto.Contains("publicador") ? CategoriaTotal.Publicadores : null;
    }

    /// <summary>
    /// Numero matches any run of digits; Ano matches exactly four consecutive digits.
    /// </summary>
    [GeneratedRegex(@"\d+")] private static partial Regex Numero();
    [GeneratedRegex(@"\d{4}")] private static partial Regex Ano();
}
