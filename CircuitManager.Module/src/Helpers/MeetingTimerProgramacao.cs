using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using System.Globalization;
using System.Text.Json;

namespace CircuitManager.Module.Helpers;

/// <summary>
/// Importa o programa da Reunião do Meio de Semana do app Meeting Timer
/// (https://codtec.com.br/meetingtimer/). O app publica um JSON com a programação de uma semana;
/// este helper o interpreta e preenche as partes da visita.
/// </summary>
public static class MeetingTimerProgramacao {
    const String Endereco = "https://meetingtimerapi.codtec.com.br/FileDownload/WeeklyFile";
    const String IdiomaPadrao = "pt-BR";

    /// <summary>
    /// One shared client for all calls; reusing it avoids opening a new connection pool per
    /// download.
    /// </summary>
    static readonly HttpClient http = new(){ Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>As semanas sao contadas a partir do primeiro dia do ano, comecando na segunda-feira.</summary>
    public static (int ano, int semana) SemanaDe (DateTime data) =>
        (data.Year, CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(data, CalendarWeekRule.FirstDay, DayOfWeek.Monday));

    /// <summary>Busca a programacao da semana da data informada. Retorna <c>null</c> se o app ainda nao tem esse programa.</summary>
    public static async Task<List<Parte>?> BaixarAsync (DateTime data, CancellationToken cancelamento = default) {
        var (ano, semana) = SemanaDe(data);
        // a primeira tentativa e com o idioma da aplicacao, a segunda com o idioma padrao
        foreach (var idioma in new[] { CultureInfo.CurrentUICulture.Name, IdiomaPadrao }.Where(i => !String.IsNullOrEmpty(i)).Distinct()) {
            using var conteudo = new FormUrlEncodedContent(new Dictionary<String, String> {
                ["locale"] = idioma, ["year"] = ano.ToString(CultureInfo.InvariantCulture), ["week"] = semana.ToString(CultureInfo.InvariantCulture) });
            using var resposta = await http.PostAsync(Endereco, conteudo, cancelamento).ConfigureAwait(false);
            // 400 and 404 mean no programme for this language and week, so the next language is
            // tried; other failures throw.
            if (resposta.StatusCode is System.Net.HttpStatusCode.BadRequest or System.Net.HttpStatusCode.NotFound)
                continue;
            resposta.EnsureSuccessStatusCode();
            // The first successful response is returned, even if it yields no parts.
            return Ler(await resposta.Content.ReadAsStringAsync(cancelamento).ConfigureAwait(false));
            }
        return null;
        }

    public sealed record Parte (SecaoMeioSemana Secao, Int32 Numero, String? Tema, Int32 Minutos);

    /// <summary>Interpreta o JSON do app e retorna as partes exibidas, na ordem da programacao.</summary>
    public static List<Parte> Ler (String json) {
        using var documento = JsonDocument.Parse(json);
        var itens = documento.RootElement.GetProperty("Items").EnumerateArray().ToList();
        // os cabecalhos (MeetHeader) visiveis sao as secoes, na ordem em que aparecem
        var secoes = new Dictionary<String, SecaoMeioSemana>();
        // At most three visible headers become sections, numbered 1, 2, 3 in order of appearance;
        // further headers and their items are ignored.
        foreach (var item in itens.Where(i => Tipo(i) == "MeetHeader" && Bool(i, "Show")))
            if (secoes.Count < 3)
                secoes[Texto(item, "Oid")!] = (SecaoMeioSemana)(secoes.Count + 1);
        // Items whose parent is not one of those sections, or that are hidden, are left out.
        var partes = itens.Where(i => Tipo(i) == "MeetItem" && Bool(i, "Show") && secoes.ContainsKey(Texto(i, "ParentOid")!))
            .Select(i => (Secao: secoes[Texto(i, "ParentOid")!], Tema: Texto(i, "Label")?.Trim(), Minutos: Minutos(Texto(i, "PartTimer"))))
            .ToList();
        // o Estudo Biblico de Congregacao nao entra nas partes da visita; sem o tema, vale o ultimo item de 30 min da Vida Crista
        var estudo = partes.FindLastIndex(p => p.Secao == SecaoMeioSemana.VidaCrista && EstudoBiblico(p.Tema));
        if (estudo < 0)
            estudo = partes.FindLastIndex(p => p.Secao == SecaoMeioSemana.VidaCrista && p.Minutos == 30);
        // Only one item is removed: the last match.
        if (estudo >= 0) partes.RemoveAt(estudo);
        // Numbers are reassigned 1..n after the removal, so they stay consecutive.
        return partes.Select((p, i) => new Parte(p.Secao, i + 1, p.Tema, p.Minutos)).ToList();
        }

    /// <summary>Substitui as partes da visita pelas retornadas do servidor.</summary>
    public static void Preencher (IObjectSpace objectSpace, Visita visita, IEnumerable<Parte> partes) {
        // Existing parts are deleted first, so importing twice replaces rather than duplicates.
        objectSpace.Delete(visita.PartesMeioSemana.ToList());
        foreach (var parte in partes) {
            var item = objectSpace.CreateObject<VisitaParteMeioSemana>();
            item.Numero = parte.Numero;
            item.Secao = parte.Secao;
            item.Tema = parte.Tema;
            item.Duracao = parte.Minutos;
            item.Visita = visita;
            }
        }

    static Boolean EstudoBiblico (String? tema) =>
        CatalogoAtividades.Normalizar(tema).Contains("estudobiblicodecongregacao");

    static String? Tipo (JsonElement item) => Texto(item, "$type");
    static String? Texto (JsonElement item, String propriedade) =>
        item.TryGetProperty(propriedade, out var valor) && valor.ValueKind == JsonValueKind.String ? valor.GetString() : null;
    static Boolean Bool (JsonElement item, String propriedade) =>
        item.TryGetProperty(propriedade, out var valor) && valor.ValueKind == JsonValueKind.True;
    /// <summary>
    /// Unparseable or missing timer gives 0 minutes; e.g. "00:04:40" rounds to 5.
    /// </summary>
    static Int32 Minutos (String? tempo) => TimeSpan.TryParse(tempo, CultureInfo.InvariantCulture, out var duracao) ? (Int32)Math.Round(duracao.TotalMinutes) : 0;
    }
