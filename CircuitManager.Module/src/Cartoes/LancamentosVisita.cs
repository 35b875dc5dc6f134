using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Leva para a visita os totais mensais e a assistência importados: cada cartão recebe uma linha
/// por mês e a assistência também.
///
/// O total principal vem da linha "Total" do XLS. Quando ele falta e a linha do mês está vazia,
/// a soma das linhas de cartão faz o seu papel.
/// </summary>
public static class LancamentosVisita
{
    /// <summary>Quantos meses uma visita trata.</summary>
    public const int MesesPorVisita = 6;

    private const string OrigemReal = "Total real";

    private const string OrigemSoma = "Soma dos cartões";

    private static readonly (string Grupo, Func<TotalMensal, TotalGrupo> Valores)[] Grupos =
    [
        ("Totais dos Publicadores", t => t.Publicadores),
        ("Totais dos P. Auxiliares", t => t.Auxiliares),
        ("Totais dos P.Regulares", t => t.Regulares)
    ];

    /// <summary>
    /// Os <see cref="MesesPorVisita"/> meses anteriores ao mês da data da visita.
    /// A data da visita pode cair em qualquer dia; cada linha guarda o mês como primeiro dia.
    /// </summary>
    public static IReadOnlyList<DateTime> MesesDaVisita(DateTime data)
    {
        // An unset date gives no months, so RotularMeses writes nothing and returns false.
        if (data == default)
        {
            return [];
        }

        var mes = new DateTime(data.Year, data.Month, 1);
        // A visit dated on any day of month M yields the first days of months M-6 through M-1,
        // oldest first; the visit month itself is never included.
        return [.. Enumerable.Range(0, MesesPorVisita).Select(i => mes.AddMonths(i - MesesPorVisita))];
    }

    /// <summary>
    /// Marca cada linha com o mês a que pertence. As linhas sem mês são atribuídas na ordem em
    /// que aparecem. Devolve se algo precisou ser escrito.
    /// </summary>
    public static bool RotularMeses(Visita visita)
    {
        var meses = MesesDaVisita(visita.Data);
        if (meses.Count == 0)
        {
            return false;
        }

        var mudou = false;
        // The flag is set only inside the setter, so it is true only if some row actually received
        // a month.
        Rotular(visita.Assistencias, meses, a => a.Mes, (a, m) => { a.Mes = m; mudou = true; }, Vazia);

        foreach (var cartao in visita.Cartoes)
        {
            Rotular(cartao.Lancamentos, meses, l => l.Mes, (l, m) => { l.Mes = m; mudou = true; }, Vazia);
        }

        return mudou;
    }

    /// <summary>
    /// Uma por soma de grupo ou média de assistência que a importação mudaria, sem tocar na visita.
    /// </summary>
    public static IReadOnlyList<AlteracaoPrevista> Prever(Visita visita, LancamentosImportados lancamentos)
    {
        var alteracoes = new List<AlteracaoPrevista>();

        void Linha(string grupo, string item, double atual, double novo, string origem)
        {
            // Values are compared at two decimals so floating-point noise in the sums does not
            // produce change rows.
            if (Math.Round(atual, 2) != Math.Round(novo, 2))
            {
                alteracoes.Add(new AlteracaoPrevista(grupo, item, Math.Round(atual, 2), Math.Round(novo, 2), origem));
            }
        }

        var meses = lancamentos.Meses;
        // ToDictionary throws if the import has two entries for the same month.
        var totais = lancamentos.Totais.ToDictionary(t => t.Mes);
        // The card sum may be absent; then only declared totals are used.
        var somas = (lancamentos.SomaCartoes ?? []).ToDictionary(t => t.Mes);

        foreach (var (grupo, valores) in Grupos)
        {
            var cartao = visita.Cartoes.FirstOrDefault(c => c.Tipo?.Descricao == grupo);
            var lancamento = cartao?.Lancamentos.ToList() ?? [];
            var porMes = cartao == null
                ? new Dictionary<DateTime, CartaoLancamento>()
                : Rotular(cartao.Lancamentos, meses, l => l.Mes,
                    (_, _) => { }, Vazia);
            // With no card yet, every group except publishers is assumed to report hours, which
            // matches what a created card's type would usually say.
            var informaHora = cartao?.Tipo.InformaHora ?? grupo != "Totais dos Publicadores";

            double atualRelataram = lancamento.Sum(l => l.Relataram);
            double atualEstudos = lancamento.Sum(l => l.Estudos);
            double atualHoras = lancamento.Sum(l => l.Horas);
            var novoRelataram = atualRelataram;
            var novoEstudos = atualEstudos;
            var novoHoras = atualHoras;
            var origens = new SortedSet<string>();

            foreach (var mes in meses)
            {
                var linha = porMes.GetValueOrDefault(mes);
                if (Decidir(totais.GetValueOrDefault(mes), somas.GetValueOrDefault(mes), valores, linha == null || Vazia(linha)) is { } decisao)
                {
                    origens.Add(decisao.Origem);
                    // The imported value replaces the row's value, so the sum moves by their
                    // difference. A missing row counts as zero.
                    novoRelataram += decisao.Dados.Relataram - (linha?.Relataram ?? 0d);
                    novoEstudos += decisao.Dados.Estudos - (linha?.Estudos ?? 0d);
                    if (informaHora)
                    {
                        novoHoras += decisao.Dados.Horas - (linha?.Horas ?? 0d);
                    }
                }
            }

            var de = string.Join(" e ", origens);
            Linha(grupo, "Relataram (soma)", atualRelataram, novoRelataram, de);
            Linha(grupo, "Estudos (soma)", atualEstudos, novoEstudos, de);
            if (informaHora)
            {
                Linha(grupo, "Horas (soma)", atualHoras, novoHoras, de);
            }
        }

        var linhasAssistencia = Rotular(visita.Assistencias, meses, a => a.Mes, (_, _) => { }, Vazia);
        // Rows not mapped to a period month still count toward the projected average.
        var restantes = visita.Assistencias.Except(linhasAssistencia.Values).ToList();
        var assistencia = lancamentos.Assistencia.ToDictionary(a => a.Mes);

        double Media(IEnumerable<int> valores)
        {
            // Zeros count as not filled and are left out of the average. If every value is zero
            // the average is 0.
            var preenchidos = valores.Where(v => v != 0).ToList();
            return preenchidos.Count == 0 ? 0 : preenchidos.Average();
        }

        var mediaMS = Media(restantes.Select(a => a.MeioSemana)
            .Concat(meses.Select(m => assistencia.GetValueOrDefault(m)?.MeioSemana ?? linhasAssistencia.GetValueOrDefault(m)?.MeioSemana ?? 0)));
        var mediaFS = Media(restantes.Select(a => a.FinalSemana)
            .Concat(meses.Select(m => assistencia.GetValueOrDefault(m)?.FimSemana ?? linhasAssistencia.GetValueOrDefault(m)?.FinalSemana ?? 0)));
        Linha("Assistência", "Meio de semana (média)", Media(visita.Assistencias.Select(a => a.MeioSemana)), mediaMS, OrigemReal);
        Linha("Assistência", "Fim de semana (média)", Media(visita.Assistencias.Select(a => a.FinalSemana)), mediaFS, OrigemReal);

        return alteracoes;
    }

    /// <summary>Grava na visita os lançamentos e a assistência importados.</summary>
    public static Resultado Aplicar(IObjectSpace objectSpace, Visita visita, LancamentosImportados lancamentos)
    {
        var meses = lancamentos.Meses;
        var totais = lancamentos.Totais.ToDictionary(t => t.Mes);
        var somas = (lancamentos.SomaCartoes ?? []).ToDictionary(t => t.Mes);
        var assistencias = lancamentos.Assistencia.ToDictionary(a => a.Mes);

        var foraDoPeriodo = 0;

        foreach (var (grupo, valores) in Grupos)
        {
            var cartao = visita.Cartoes.FirstOrDefault(c => c.Tipo?.Descricao == grupo)
                ?? CriarCartao(objectSpace, visita, grupo);
            if (cartao == null)
            {
                continue;
            }

            var porMes = Rotular(cartao.Lancamentos, meses, l => l.Mes, (l, m) => l.Mes = m, Vazia,
                () => { var novo = objectSpace.CreateObject<CartaoLancamento>(); cartao.Lancamentos.Add(novo); return novo; });

            // This is counted after relabelling, so it only covers filled rows from months outside
            // the period, which Rotular leaves untouched.
            foraDoPeriodo += cartao.Lancamentos.Count(l => !Vazia(l) && l.Mes is { } mes && !meses.Contains(mes));

            foreach (var mes in meses)
            {
                // Indexing is safe here because the creator guarantees a row for every period
                // month.
                var linha = porMes[mes];

                if (Decidir(totais.GetValueOrDefault(mes), somas.GetValueOrDefault(mes), valores, Vazia(linha)) is { } decisao)
                {
                    Preencher(linha, cartao, decisao.Dados);
                }
            }
        }

        var porMesAssistencia = Rotular(visita.Assistencias, meses, a => a.Mes, (a, m) => a.Mes = m, Vazia,
            () => { var novo = objectSpace.CreateObject<Assistencia>(); visita.Assistencias.Add(novo); return novo; });

        foraDoPeriodo += visita.Assistencias.Count(a => !Vazia(a) && a.Mes is { } mes && !meses.Contains(mes));

        foreach (var mes in meses)
        {
            if (!assistencias.TryGetValue(mes, out var indicado))
            {
                continue;
            }

            // Valor que o XLS não trouxe não apaga o que a linha já tinha.
            if (indicado.MeioSemana.HasValue)
            {
                porMesAssistencia[mes].MeioSemana = indicado.MeioSemana.Value;
            }

            if (indicado.FimSemana.HasValue)
            {
                porMesAssistencia[mes].FinalSemana = indicado.FimSemana.Value;
            }
        }

        return new Resultado(
            meses.Count(totais.ContainsKey),
            meses.Count(assistencias.ContainsKey),
            meses.Count(m => !totais.ContainsKey(m) && somas.ContainsKey(m)),
            foraDoPeriodo,
            [.. meses.Where(m => !totais.ContainsKey(m) && !somas.ContainsKey(m))],
            [.. meses.Where(m => !assistencias.ContainsKey(m))]);
    }

    /// <summary>
    /// O valor a gravar nas colunas de um grupo num mês e de onde ele veio.
    /// O declarado vem da linha "Total" do XLS; sem ele, e com a linha do mês vazia, vale a soma
    /// das linhas de cartão.
    /// </summary>
    private static (TotalGrupo Dados, string Origem)? Decidir(TotalMensal? total, TotalMensal? soma, Func<TotalMensal, TotalGrupo> valores, bool linhaVazia)
    {
        if (total != null)
        {
            var dados = valores(total);
            if (dados != null)
            {
                return (dados, OrigemReal);
            }
        }

        // A declared total overwrites even a filled row. The card sum only fills an empty month,
        // so sums never replace values already typed in. A null group in the total line falls
        // through to the sum.
        return linhaVazia && soma != null ? (valores(soma), OrigemSoma) : null;
    }

    /// <summary>Copia os valores do grupo para a linha; as horas só quando o tipo do cartão as informa.</summary>
    private static void Preencher(CartaoLancamento linha, Cartao cartao, TotalGrupo dados)
    {
        linha.Relataram = dados.Relataram;
        linha.Estudos = dados.Estudos;
        // When the type does not report hours, the row's existing hours are left unchanged.
        if (cartao.Tipo.InformaHora)
        {
            linha.Horas = dados.Horas;
        }
    }

    private static bool Vazia(CartaoLancamento l) => l.Relataram == 0 && l.Horas == 0 && l.Estudos == 0;

    private static bool Vazia(Assistencia a) => a.MeioSemana == 0 && a.FinalSemana == 0 && a.FinalSemanaSurdos == 0;

    /// <summary>
    /// Reaproveita as linhas que já têm um dos meses. As linhas sem mês e as vazias de um mês
    /// fora do período recebem, na ordem em que estão, os meses que faltam; o que ainda falta é
    /// criado quando há como criar.
    /// </summary>
    private static Dictionary<DateTime, T> Rotular<T>(IEnumerable<T> existentes, IReadOnlyList<DateTime> meses,
        Func<T, DateTime?> mesDa, Action<T, DateTime?> definir, Func<T, bool> vazia, Func<T>? criar = null)
        where T : class
    {
        var linhas = existentes.ToList();
        var resultado = new Dictionary<DateTime, T>();
        foreach (var linha in linhas)
        {
            if (mesDa.Invoke(linha) is { } mes && meses.Contains(mes))
            {
                // TryAdd keeps the first row found for a month. Later rows with the same month are
                // neither reused nor queued as leftovers, so they stay as they are.
                resultado.TryAdd(mes, linha);
            }
        }

        // Rows without a month are used first, then empty rows from months outside the period.
        // Filled rows from other months are never relabelled, so their values are kept.
        var sobras = new Queue<T>(
            linhas.Where(l => mesDa.Invoke(l) == null)
                .Concat(linhas.Where(l => mesDa.Invoke(l) is { } m && !meses.Contains(m) && vazia(l))));

        foreach (var mes in meses.Where(m => !resultado.ContainsKey(m)))
        {
            // Without a creator, months left over after the queue runs out are simply absent from
            // the result.
            var linha = sobras.Count > 0 ? sobras.Dequeue() : criar?.Invoke();
            if (linha == null)
            {
                continue;
            }

            definir.Invoke(linha, mes);
            resultado[mes] = linha;
        }

        return resultado;
    }

    private static Cartao? CriarCartao(IObjectSpace objectSpace, Visita visita, string grupo)
    {
        var tipo = objectSpace.FirstOrDefault<TipoAtividade>(t => t.Descricao == grupo);
        if (tipo == null)
        {
            return null;
        }

        var novo = objectSpace.CreateObject<Cartao>();
        novo.Tipo = tipo;
        visita.Cartoes.Add(novo);
        return novo;
    }

    /// <summary>
    /// O que a aplicação preencheu: meses com total declarado, com assistência, servidos pela soma
    /// dos cartões, linhas com valores fora do período e os meses que ficaram sem totais ou sem
    /// assistência.
    /// </summary>
    public sealed record Resultado(
        int MesesCartoes,
        int MesesAssistencia,
        int MesesPelaSoma,
        int LinhasForaDoPeriodo,
        IReadOnlyList<DateTime> SemTotais,
        IReadOnlyList<DateTime> SemAssistencia);
}
