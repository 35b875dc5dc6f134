using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Formato de exportação de dados do aplicativo Hourglass: um único JSON com a congregação, os
/// publicadores, os relatórios mensais, os totais mensais e, opcionalmente, a assistência às
/// reuniões.
/// </summary>
/// <remarks>
/// <para>
/// Se a exportação traz os totais mensais fechados (<c>monthlyTotals</c>), eles prevalecem sobre a
/// soma dos relatórios; sem eles, os totais são calculados pelos relatórios individuais.
/// </para>
/// <para>
/// Dados criptografados de ponta a ponta (<c>e2e_firstname</c>) não são suportados: a chave não
/// acompanha a exportação.
/// </para>
/// </remarks>
public sealed class HourglassExportacao
{
    [JsonPropertyName("congregation")]
    public HourglassCongregacao Congregacao { get; set; }

    [JsonPropertyName("publishers")]
    public List<HourglassPublicador> Publicadores { get; set; }

    [JsonPropertyName("reports")]
    public List<HourglassRelatorio> Relatorios { get; set; }

    [JsonPropertyName("monthlyTotals")]
    public List<HourglassTotalMensal> TotaisMensais { get; set; }

    [JsonPropertyName("attendance")]
    public HourglassAssistencia Assistencia { get; set; }
}

public sealed class HourglassCongregacao
{
    [JsonPropertyName("name")]
    public string Nome { get; set; }

    [JsonPropertyName("number")]
    public int? Numero { get; set; }
}

public sealed class HourglassPublicador
{
    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("firstname")]
    public string Nome { get; set; }

    [JsonPropertyName("middlename")]
    public string NomeDoMeio { get; set; }

    [JsonPropertyName("lastname")]
    public string Sobrenome { get; set; }

    [JsonPropertyName("suffix")]
    public string Sufixo { get; set; }

    [JsonPropertyName("sex")]
    public string Sexo { get; set; }

    [JsonPropertyName("birth")]
    public string Nascimento { get; set; }

    [JsonPropertyName("baptism")]
    public string Batismo { get; set; }

    [JsonPropertyName("appt")]
    public string Designacao { get; set; }

    [JsonPropertyName("status")]
    public string Situacao { get; set; }

    [JsonPropertyName("anointed")]
    public bool? Ungido { get; set; }

    [JsonPropertyName("firstmonth")]
    public string PrimeiroMes { get; set; }

    [JsonPropertyName("e2e_iv")]
    public string CriptografiaIv { get; set; }

    [JsonPropertyName("e2e_firstname")]
    public string NomeCriptografado { get; set; }
}

public sealed class HourglassRelatorio
{
    [JsonPropertyName("user")]
    public HourglassReferencia Usuario { get; set; }

    [JsonPropertyName("year")]
    public int Ano { get; set; }

    [JsonPropertyName("month")]
    public int Mes { get; set; }

    [JsonPropertyName("minutes")]
    public double? Minutos { get; set; }

    [JsonPropertyName("pioneer")]
    public string Pioneiro { get; set; }

    [JsonPropertyName("studies")]
    public double? Estudos { get; set; }

    [JsonPropertyName("credithours")]
    public double? HorasCredito { get; set; }

    [JsonPropertyName("remarks")]
    public string Observacoes { get; set; }

    [JsonPropertyName("submitted_month")]
    public string MesEntregue { get; set; }
}

public sealed class HourglassReferencia
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
}

public sealed class HourglassTotalMensal
{
    [JsonPropertyName("month")]
    public string Mes { get; set; }

    [JsonPropertyName("pub")]
    public HourglassTotalGrupo Publicadores { get; set; }

    [JsonPropertyName("aux")]
    public HourglassTotalGrupo Auxiliares { get; set; }

    [JsonPropertyName("reg")]
    public HourglassTotalGrupo Regulares { get; set; }
}

public sealed class HourglassTotalGrupo
{
    // O Hourglass conta as pessoas que relataram ("count") e o total de horas ("hours").
    [JsonPropertyName("count")]
    public double Relataram { get; set; }

    [JsonPropertyName("hours")]
    public double Horas { get; set; }

    [JsonPropertyName("studies")]
    public double Estudos { get; set; }

    [JsonPropertyName("createdAt")]
    public string Fechamento { get; set; }
}

public sealed class HourglassAssistencia
{
    [JsonPropertyName("attendance")]
    public List<HourglassAssistenciaMes> Meses { get; set; }
}

public sealed class HourglassAssistenciaMes
{
    [JsonPropertyName("month")]
    public string Mes { get; set; }

    [JsonPropertyName("mwAvg")]
    public double? MediaMeioSemana { get; set; }

    [JsonPropertyName("mwCount")]
    public int? ReunioesMeioSemana { get; set; }

    [JsonPropertyName("weAvg")]
    public double? MediaFimSemana { get; set; }

    [JsonPropertyName("weCount")]
    public int? ReunioesFimSemana { get; set; }
}

/// <summary>Transforma a exportação do Hourglass no resultado comum da importação.</summary>
public static class HourglassImportador
{
    private static readonly JsonSerializerOptions Opcoes = new()
    {
        // Contagens e horas podem chegar como texto. As datas são lidas como texto e convertidas
        // à mão — ver Data e Mes abaixo.
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
    };

    // Formatos de data aceitos diretamente: dia ("2000-02-01"), data e hora em UTC
    // ("1900-01-01T00:00:00Z") e só ano-mês; os demais caem na leitura genérica.
    private static readonly string[] FormatosData =
    [
        "yyyy-MM-dd",
        "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", "yyyy-MM",
    ];

    public static ImportacaoCartoes Ler(string json)
    {
        HourglassExportacao exportacao;
        try
        {
            exportacao = JsonSerializer.Deserialize<HourglassExportacao>(json, Opcoes);
        }
        catch (JsonException)
        {
            throw new ImportacaoFormatoException(
                "O arquivo não é uma exportação do Hourglass (o conteúdo não é um JSON válido).");
        }

        // Deserialize returns null for a JSON "null" document; that case is rejected here together
        // with the missing lists.
        if (exportacao?.Publicadores is null || exportacao.Relatorios is null)
        {
            throw new ImportacaoFormatoException(
                "O arquivo não parece ser uma exportação do Hourglass: faltam os publicadores ou os relatórios.");
        }

        // When the data is end-to-end encrypted ("e2e_firstname" field), the plain publisher
        // names come back empty — better to reject than to create blank records.
        if (exportacao.Publicadores.Any(p => string.IsNullOrWhiteSpace(p.Nome)
            && !string.IsNullOrEmpty(p.NomeCriptografado)))
        {
            throw new ImportacaoFormatoException(
                "Os dados pessoais desta exportação estão criptografados (criptografia de ponta a ponta do Hourglass) e não podem ser lidos.");
        }

        var avisos = new List<string>();
        var desconhecidos = new SortedSet<string>();

        // Reports with no member or whose date is invalid are ignored whole; reports whose
        // member is no longer in the congregation list are left out of the totals below.
        var relatorios = exportacao.Relatorios
            .Where(r => r.Usuario is not null && r.Mes is >= 1 and <= 12 && r.Ano > 1900)
            .ToList();

        // Indexing by publisher up front turns the per-publisher lookup from a full scan over
        // every loaded report (O(publishers x reports)) into a dictionary read.
        var porPublicador = relatorios.ToLookup(r => r.Usuario.Id);

        var registros = exportacao.Publicadores
            .Select(p => Converter(p, porPublicador[p.Id], desconhecidos))
            .OrderBy(p => p.Nome, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        var ids = exportacao.Publicadores.Select(p => p.Id).ToHashSet();
        // Reports whose member id is not in the publisher list are counted only for the warning.
        // They are excluded from the totals but still affect inicio and fim.
        var ignorados = relatorios.Count(r => !ids.Contains(r.Usuario.Id));
        if (ignorados > 0)
        {
            avisos.Add($"{ignorados} relatório(s) de pessoas que não estão mais na lista de publicadores foram ignorados.");
        }

        if (desconhecidos.Count > 0)
        {
            avisos.Add("Situação não reconhecida, tratada como publicador: "
                + string.Join(", ", desconhecidos) + ".");
        }

        // Totais por mês fechados na exportação (monthlyTotals) prevalecem sobre a recontagem
        // dos relatórios. Sem eles, os totais são calculados pelos relatórios e ultimoFechado
        // passa a ser o último mês com relatório.
        var totaisOficiais = TotaisOficiais(exportacao.TotaisMensais);

        // inicio and fim are null when no report survives the filter.
        var inicio = relatorios.Count == 0 ? (DateTime?)null
            : relatorios.Min(r => new DateTime(r.Ano, r.Mes, 1));
        var fim = relatorios.Count == 0 ? (DateTime?)null
            : relatorios.Max(r => new DateTime(r.Ano, r.Mes, 1));
        // The latest closed month takes precedence over the latest report month.
        var ultimoFechado = totaisOficiais.Count > 0
            ? totaisOficiais.Max(t => t.Mes) : fim;

        // The warning is given only when there are reports to recount.
        if (totaisOficiais.Count == 0 && fim is not null)
        {
            avisos.Add("A exportação não traz os totais mensais fechados: os totais da visita serão calculados pelos relatórios.");
        }

        return new ImportacaoCartoes(
            "Hourglass",
            exportacao.Congregacao?.Nome,
            exportacao.Congregacao?.Numero,
            registros,
            Totais(totaisOficiais, relatorios.Where(r => ids.Contains(r.Usuario.Id)), ultimoFechado),
            Assistencia(exportacao.Assistencia?.Meses),
            inicio,
            ultimoFechado,
            avisos);
    }

    private static RegistroPublicador Converter(HourglassPublicador p,
        IEnumerable<HourglassRelatorio> relatorios, ISet<string> desconhecidos)
    {
        // Blank name parts are skipped and the others are trimmed, so there are no double spaces
        // in the name. The result is empty when every part is blank.
        var nome = string.Join(" ", new[] { p.Nome, p.NomeDoMeio, p.Sobrenome, p.Sufixo }
            .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));

        var meses = new List<RegistroMes>();
        // Estado anterior da situação, para detectar mudanças de situação no histórico.
        TipoPioneiro? anterior = null;
        // Only one report per month is kept: duplicates for the same year and month are grouped,
        // and the last one in the export order wins. Months are walked in ascending order so that
        // the situation-change note compares each month with the previous one.
        foreach (var r in relatorios
            .GroupBy(r => new DateTime(r.Ano, r.Mes, 1))
            .OrderBy(g => g.Key)
            .Select(g => g.Last()))
        {
            var comeco = new DateTime(r.Ano, r.Mes, 1);
            var horas = r.Minutos ?? 0;
            var tipo = Pioneiro(r.Pioneiro, desconhecidos);
            var estudos = (int)Math.Round(r.Estudos ?? 0);
            var observacoes = new List<string>();
            var mudanca = ObservacoesCartao.MudancaDeSituacao(anterior, tipo);
            if (mudanca is not null) observacoes.Add(mudanca);
            if (((r.HorasCredito ?? 0) > 0))
                observacoes.Add(ObservacoesCartao.Credito(r.HorasCredito.Value));
            if (!string.IsNullOrWhiteSpace(r.Observacoes)) observacoes.Add(r.Observacoes.Trim());
            meses.Add(new RegistroMes(
                comeco,
                Participou: horas > 0 || tipo != TipoPioneiro.Nenhum || estudos > 0,
                Estudos: estudos,
                Pioneiro: tipo,
                Horas: tipo == TipoPioneiro.Nenhum ? 0 : (int)Math.Floor(horas / 60),
                Observacoes: string.Join("; ", observacoes)));
            // This is updated after the month is added, so the next month compares against this
            // one.
            anterior = tipo;
        }

        return new RegistroPublicador(
            p.Id.ToString(CultureInfo.InvariantCulture),
            nome,
            Data(p.Nascimento),
            Data(p.Batismo),
            Masculino: string.Equals(p.Sexo, "Male", StringComparison.OrdinalIgnoreCase),
            Ungido: p.Ungido ?? false,
            Anciao: string.Equals(p.Designacao, "Elder", StringComparison.OrdinalIgnoreCase),
            Servo: p.Designacao is not null
                && (p.Designacao.Equals("MS", StringComparison.OrdinalIgnoreCase)
                    || p.Designacao.Contains("Servant", StringComparison.OrdinalIgnoreCase)),
            SituacaoAtual: SituacaoAtual(p.Situacao, desconhecidos),
            PrimeiroMes: Data(p.PrimeiroMes),
            Meses: meses);
    }

    private static TipoPioneiro SituacaoAtual(string situacao, ISet<string> desconhecidos)
    {
        if (string.IsNullOrWhiteSpace(situacao)) return TipoPioneiro.Nenhum;
        // The checks run in order, so the first keyword found decides the type. Auxiliary is not
        // recognized here: such a value falls through to the Publisher test.
        if (situacao.Contains("Regular", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Regular;
        if (situacao.Contains("Special", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Especial;
        if (situacao.Contains("Missionary", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Missionario;
        // "Baptized Publisher" é publicador; as demais situações também são tratadas como
        // publicador, mas entram na lista de não reconhecidas.
        if (!situacao.Contains("Publisher", StringComparison.OrdinalIgnoreCase)) desconhecidos.Add(situacao);
        return TipoPioneiro.Nenhum;
    }

    private static TipoPioneiro Pioneiro(string valor, ISet<string> desconhecidos)
    {
        if (string.IsNullOrWhiteSpace(valor)) return TipoPioneiro.Nenhum;
        // Auxiliary is checked before Regular, so a value naming both is treated as auxiliary.
        // Unmatched non-blank values are recorded for the warning.
        if (valor.Contains("Auxiliary", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Auxiliar;
        if (valor.Contains("Regular", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Regular;
        if (valor.Contains("Special", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Especial;
        if (valor.Contains("Mission", StringComparison.OrdinalIgnoreCase)) return TipoPioneiro.Missionario;
        desconhecidos.Add(valor);
        return TipoPioneiro.Nenhum;
    }

    private static DateTime? Data(string valor)
    {
        if (string.IsNullOrWhiteSpace(valor)) return null;
        // The exact formats are tried first, then the generic invariant parse. The time of day is
        // always dropped, so only the date is kept.
        return DateTime.TryParseExact(valor.Trim(), FormatosData, CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d) ? d.Date
            : DateTime.TryParse(valor, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d.Date
            : null;
    }

    /// <summary>
    /// This reduces any accepted date to the first day of its month, so "2000-02-15" and "2000-02"
    /// both give 1 February 2000.
    /// </summary>
    private static DateTime? Mes(string valor) => Data(valor) is { } d ? new DateTime(d.Year, d.Month, 1) : null;

    /// <summary>Totais por mês da exportação (informados pelo usuário), já convertidos.</summary>
    private static List<TotalMensal> TotaisOficiais(List<HourglassTotalMensal> totais)
    {
        var resultado = new List<TotalMensal>();
        foreach (var total in totais ?? new List<HourglassTotalMensal>())
        {
            if (Mes(total.Mes) is not { } mes) continue;
            // Só meses com ao menos um grupo fechado ("createdAt" preenchido) entram na
            // contagem oficial.
            if (!new[] { total.Publicadores, total.Auxiliares, total.Regulares }
                .Any(g => !string.IsNullOrEmpty(g?.Fechamento))) continue;
            resultado.Add(new TotalMensal(mes,
                total.Publicadores is { } pub
                    ? new TotalGrupo(pub.Relataram, 0, pub.Estudos) : TotalGrupo.Vazio,
                Grupo(total.Auxiliares), Grupo(total.Regulares), Oficial: true));
        }
        return resultado;
    }

    private static TotalGrupo Grupo(HourglassTotalGrupo g) => g is null
        ? TotalGrupo.Vazio : new TotalGrupo(g.Relataram, g.Horas, g.Estudos);

    /// <summary>
    /// <paramref name="oficiais"/>: totais de cada mês informados pelo usuário, que prevalecem
    /// sobre a recontagem dos relatórios (e ficam marcados como vindos da exportação).
    /// </summary>
    private static List<TotalMensal> Totais(List<TotalMensal> oficiais, IEnumerable<HourglassRelatorio> relatorios,
        DateTime? ultimoFechado)
    {
        var totais = oficiais.ToDictionary(t => t.Mes);

        // Relatórios de meses acima do mês do último total publicado são relatórios em
        // andamento, que ainda não entram em um mês fechado.
        foreach (var mes in relatorios
            .GroupBy(r => Mes(r.MesEntregue) ?? new DateTime(r.Ano, r.Mes, 1))
            .Where(g => !totais.ContainsKey(g.Key) && ultimoFechado is not null && g.Key <= ultimoFechado))
        {
            TotalGrupo Somar(Func<HourglassRelatorio, bool> filtro, bool horas)
            {
                // Pessoas que relataram (não contar publicadores sem relatório) e horas, com a
                // convenção do sistema antigo: minutos que não completam uma hora não entram nas horas.
                var itens = mes.Where(r => (r.Minutos ?? 0) > 0 || !string.IsNullOrWhiteSpace(r.Pioneiro)
                    || (r.Estudos ?? 0) > 0).Where(filtro).ToList();
                return new TotalGrupo(itens.Count,
                    horas ? itens.Sum(r => Math.Floor((r.Minutos ?? 0) / 60)) : 0,
                    itens.Sum(r => r.Estudos ?? 0));
            }
            {
                // This is a throwaway set, so pioneer values seen while recounting never reach the
                // warning list. Those reports come only from listed publishers, so Converter has
                // already collected their unknown values.
                var nenhum = new HashSet<string>();
                // The publishers group is summed without hours, matching the closed totals, which
                // also carry 0 hours for that group.
                totais[mes.Key] = new TotalMensal(mes.Key,
                    Somar(r => Pioneiro(r.Pioneiro, nenhum) == TipoPioneiro.Nenhum, false),
                    Somar(r => Pioneiro(r.Pioneiro, nenhum) == TipoPioneiro.Auxiliar, true),
                    Somar(r => Pioneiro(r.Pioneiro, nenhum) == TipoPioneiro.Regular, true),
                    Oficial: false);
            }
        }

        // The closed and recounted months are merged and returned in ascending month order.
        return totais.Values.OrderBy(t => t.Mes).ToList();
    }

    private static List<AssistenciaMensal> Assistencia(List<HourglassAssistenciaMes> meses)
    {
        var resultado = new List<AssistenciaMensal>();
        foreach (var a in meses ?? new List<HourglassAssistenciaMes>())
        {
            if (Mes(a.Mes) is not { } mes) continue;
            // An average is kept only when at least one meeting was counted. Otherwise it becomes
            // null, even if an average value is present.
            int? media(double? media, int? contagem)
                => (contagem ?? 0) > 0 && media is not null ? (int)Math.Round(media.Value) : (int?)null;
            var meio = media(a.MediaMeioSemana, a.ReunioesMeioSemana);
            var fim = media(a.MediaFimSemana, a.ReunioesFimSemana);
            // A month with neither average is left out entirely.
            if (meio is not null || fim is not null) resultado.Add(new AssistenciaMensal(mes, meio, fim));
        }
        return resultado.OrderBy(a => a.Mes).ToList();
    }
}
