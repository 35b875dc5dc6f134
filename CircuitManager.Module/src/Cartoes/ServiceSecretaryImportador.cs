using CircuitManager.Module.Models;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Converte o backup completo do app do Secretário da Congregação no pacote comum do sistema:
/// publicadores, relatórios mês a mês, totais por mês e assistência às reuniões.
/// </summary>
public static class ServiceSecretaryImportador
{
    public const string Sistema = "Secretário da Congregação";

    // A partir deste mês, quem está na lista de relatórios participou; antes, a participação se lê
    // pela situação ou pelo que foi relatado.
    static readonly DateTime NovoRelatorio = new(2023, 11, 1);

    public static ImportacaoCartoes Converter(ServiceSecretaryDados dados)
    {
        if (dados.Pessoas.Count == 0 && dados.Relatorios.Count == 0)
        {
            throw new ImportacaoFormatoException(
                "O arquivo do Secretário da Congregação não tem publicadores nem relatórios.");
        }

        var avisos = new List<string>();
        var desconhecidos = new SortedSet<int>();
        // Duplicate person ids, compared ignoring case, keep the last entry in the file.
        var pessoas = dados.Pessoas.GroupBy(p => p.Id, StringComparer.CurrentCultureIgnoreCase)
            .ToDictionary(g => g.Key, g => g.Last(), StringComparer.CurrentCultureIgnoreCase);
        // Reports are kept only when their person id matches a listed person, so every later
        // lookup by id finds a record.
        var relatorios = dados.Relatorios.Where(r => pessoas.ContainsKey(r.Pessoa)).ToList();
        var ignorados = dados.Relatorios.Count - relatorios.Count;
        if (ignorados > 0)
        {
            avisos.Add($"{ignorados} relatório(s) de pessoas que não estão na lista de publicadores foram ignorados.");
        }

        var porPessoa = relatorios.ToLookup(r => r.Pessoa, StringComparer.CurrentCultureIgnoreCase);
        // Both are null when no report survives the filter, and they are passed on as the
        // package's period.
        var ultimo = relatorios.Count == 0 ? (DateTime?)null : relatorios.Max(r => r.Mes);
        var primeiro = relatorios.Count == 0 ? (DateTime?)null : relatorios.Min(r => r.Mes);
        // Eleven months back from the last report gives a twelve-month window counting the last
        // month; with a last report of 2024-08 the limit is 2023-09.
        var recente = ultimo?.AddMonths(-11);

        // Quem está desativado no app e não tem relatório no último ano fica de fora.
        var saidos = pessoas.Values.Where(p => p.Desativado
            && !porPessoa[p.Id].Any(r => recente is { } limite && r.Mes >= limite)).ToList();
        if (saidos.Count > 0)
        {
            avisos.Add($"{saidos.Count} pessoa(s) desativada(s) no app, sem relatório no último ano, ficaram de fora.");
        }

        // Records are sorted by name ignoring case; persons dropped as departed are never
        // converted, so their unknown codes add no warning.
        var registros = pessoas.Values.Except(saidos)
            .Select(p => Converter(p, porPessoa[p.Id], desconhecidos)).OrderBy(p => p.Nome, StringComparer.CurrentCultureIgnoreCase).ToList();
        if (desconhecidos.Count > 0)
        {
            avisos.Add("Situação não reconhecida (código " + string.Join(", ", desconhecidos) + "), tratada como publicador.");
        }
        if (dados.Reunioes.Count == 0)
        {
            avisos.Add("O arquivo não traz a assistência às reuniões: lance-a na visita.");
        }
        // Sem meses fechados, ou com o último fechado antes do último relatório, os totais vêm dos relatórios.
        if (dados.MesesFechados.Count == 0 || ultimo is { } fechado && dados.MesesFechados.Max() < fechado)
        {
            avisos.Add("Os totais dos meses que o secretário ainda não fechou no app foram calculados pelos relatórios.");
        }

        // The totals use the filtered reports, so reports of unlisted persons never enter the
        // monthly sums.
        return new ImportacaoCartoes(Sistema, null, null, registros, Totais(relatorios, dados.Ajustes, dados.MesesFechados), Assistencia(dados.Reunioes), primeiro, ultimo, avisos);
    }

    /// <summary>
    /// O registro de um publicador, com um mês por relatório (o último do mês vale) e as notas de
    /// mudança de situação, crédito, outra congregação e observações.
    /// </summary>
    static RegistroPublicador Converter(ServiceSecretaryPessoa p, IEnumerable<ServiceSecretaryRelatorio> relatorios, ISet<int> desconhecidos)
    {
        var meses = new List<RegistroMes>();
        TipoPioneiro? anterior = null;
        // Several reports for the same month collapse into the last one in file order, after
        // sorting by month.
        foreach (var r in relatorios.GroupBy(r => r.Mes).OrderBy(g => g.Key).Select(g => g.Last()))
        {
            var fez = Participou(r);
            // A month without participation is always a non-pioneer month, whatever code it
            // carries.
            var pioneiro = fez ? Pioneiro(r.Situacao, desconhecidos) : TipoPioneiro.Nenhum;

            var notas = new List<string>();
            // anterior starts null, so the first month's change note depends only on how
            // MudancaDeSituacao treats a null previous state.
            if (ObservacoesCartao.MudancaDeSituacao(anterior, pioneiro) is { } mudanca)
            {
                notas.Add(mudanca);
            }
            if (r.Creditos > 0)
            {
                notas.Add(ObservacoesCartao.Credito(r.Creditos));
            }
            if (r.OutraCongregacao)
            {
                notas.Add("Relatou em outra congregação");
            }
            if (!string.IsNullOrWhiteSpace(r.Observacoes))
            {
                notas.Add(r.Observacoes.Trim());
            }

            // Hours are kept only for pioneer months; studies only when the person participated.
            meses.Add(new RegistroMes(r.Mes, fez, fez ? r.Estudos : 0, pioneiro,
                pioneiro == TipoPioneiro.Nenhum ? 0 : Horas(r), string.Join("; ", notas)));
            anterior = pioneiro;
        }

        return new RegistroPublicador(p.Id, p.Nome, p.Nascimento, p.Batismo, p.Masculino, p.Ungido, p.Anciao, p.Servo,
            Pioneiro(p.Situacao, desconhecidos) is var quadro and not TipoPioneiro.Auxiliar ? quadro : TipoPioneiro.Nenhum,
            null, meses);
    }

    /// <summary>
    /// Quem não relatou não participou. A partir do novo relatório, todo relatório conta como
    /// participação; antes dele, conta a situação de pioneiro ou o que foi relatado no mês.
    /// </summary>
    static bool Participou(ServiceSecretaryRelatorio r) =>
        r.Situacao != NaoRelatado
        && (r.Mes >= NovoRelatorio || r.Situacao > 0 || r.Horas > 0 || r.Minutos > 0 || r.Estudos > 0 || r.OutrasAtividades);

    /// <summary>As horas inteiras do mês, somando os minutos.</summary>
    static int Horas(ServiceSecretaryRelatorio r) => (int)Math.Floor(r.Horas + r.Minutos / 60d);

    static TipoPioneiro Pioneiro(int? codigo, ISet<int> desconhecidos)
    {
        switch (codigo)
        {
            // The not-reported code and zero both mean no pioneer type; other unlisted codes are
            // collected for a single warning.
            case null or NaoRelatado or 0:
                return TipoPioneiro.Nenhum;
            case 1:
                return TipoPioneiro.Auxiliar;
            case 2:
                return TipoPioneiro.Regular;
            case 3:
                return TipoPioneiro.Especial;
            case 4:
                return TipoPioneiro.Missionario;
            default:
                desconhecidos.Add(codigo.Value);
                return TipoPioneiro.Nenhum;
        }
    }

    /// <summary>O código de quem não relatou naquele mês.</summary>
    const int NaoRelatado = -1;

    /// <summary>
    /// Totais por mês e por grupo: os relatórios da congregação de quem participou, somados aos
    /// ajustes que o secretário lançou para o mês.
    /// </summary>
    static List<TotalMensal> Totais(List<ServiceSecretaryRelatorio> relatorios, List<ServiceSecretaryAjuste> ajustes, ISet<DateTime> fechados)
    {
        // Codes seen here go into a local set, so the unknown-code warning comes only from person
        // conversion.
        var desconhecidos = new HashSet<int>();
        var totais = new List<TotalMensal>();
        // Several adjustments for one month keep the last.
        var porMes = ajustes.GroupBy(a => a.Mes).ToDictionary(g => g.Key, g => g.Last());
        foreach (var mes in relatorios.GroupBy(r => r.Mes).OrderBy(g => g.Key))
        {
            // Reports made in another congregation are left out of this congregation's totals.
            var daqui = mes.Where(r => !r.OutraCongregacao && Participou(r)).ToList();
            var ajuste = porMes.GetValueOrDefault(mes.Key);

            // Publishers get no hours (false), matching the hour-less publisher months in the
            // cards.
            TotalGrupo Grupo(Func<TipoPioneiro, bool> grupo, bool horas, TotalGrupo? extra = null) => new(
                // O ajuste se soma aos relatórios, sem deixar o total negativo.
                Math.Max(0, daqui.Count(r => grupo(Pioneiro(r.Situacao, desconhecidos))) + (extra?.Relataram ?? 0)),
                horas ? Math.Max(0, daqui.Where(r => grupo(Pioneiro(r.Situacao, desconhecidos))).Sum(Horas) + (extra?.Horas ?? 0)) : 0,
                Math.Max(0, daqui.Where(r => grupo(Pioneiro(r.Situacao, desconhecidos))).Sum(r => r.Estudos) + (extra?.Estudos ?? 0)));

            totais.Add(new TotalMensal(
                mes.Key,
                Grupo(t => t == TipoPioneiro.Nenhum, false, ajuste?.Publicadores),
                Grupo(t => t == TipoPioneiro.Auxiliar, true, ajuste?.Auxiliares),
                Grupo(t => t == TipoPioneiro.Regular, true, ajuste?.Regulares),
                fechados.Contains(mes.Key)));
        }
        return totais;
    }

    /// <summary>
    /// A assistência média por mês, separada entre as reuniões do meio de semana e as do fim de
    /// semana; reuniões sem assistência lançada não contam.
    /// </summary>
    static List<AssistenciaMensal> Assistencia(List<ServiceSecretaryReuniao> reunioes) => reunioes
        .Where(r => r.Assistencia > 0)
        .GroupBy(r => new DateTime(r.Dia.Year, r.Dia.Month, 1))
        .OrderBy(g => g.Key)
        .Select(g => new AssistenciaMensal(g.Key,
            Media(g.Where(r => !r.FimDeSemana)), Media(g.Where(r => r.FimDeSemana))))
        .ToList();

    /// <summary>A média arredondada ao inteiro; sem reuniões, nenhuma.</summary>
    static int? Media(IEnumerable<ServiceSecretaryReuniao> reunioes) =>
        reunioes.ToList() is { Count: > 0 } r ? (int)Math.Round(r.Average(x => x.Assistencia)) : null;
}
