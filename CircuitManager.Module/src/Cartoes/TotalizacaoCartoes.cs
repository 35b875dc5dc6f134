/*
 * Builds and merges monthly totals and attendance figures, and sums field reports into
 * per-category monthly totals. ComGrupo swaps one category of one month into a list of totals, and
 * ComAssistencia merges attendance month by month. Somar groups each month's participating reports
 * by the pioneer category that Categoria resolves. The methods share no state and return new lists
 * rather than changing their inputs.
 */
using CircuitManager.Module.Models;

namespace CircuitManager.Module.Cartoes;

public sealed record TotalLido(DateTime Mes, CategoriaTotal Categoria, TotalGrupo Valores);

public sealed record LeituraTotalizacao(
    IReadOnlyList<TotalLido> Totais,
    IReadOnlyList<AssistenciaMensal> Assistencia,
    IReadOnlyList<string> Avisos,
    int Arquivos);

public static class TotalizacaoCartoes
{
    /// <summary>
    /// A null total yields null, and any category other than the first two falls through to
    /// Regulares.
    /// </summary>
    public static TotalGrupo Grupo(TotalMensal? total, CategoriaTotal categoria) => categoria switch
    {
        CategoriaTotal.Publicadores => total?.Publicadores,
        CategoriaTotal.Auxiliares => total?.Auxiliares,
        _ => total?.Regulares,
    };

    /// <summary>Substitui (ou cria) um grupo de um mês sem tocar nos outros.</summary>
    public static List<TotalMensal> ComGrupo(IEnumerable<TotalMensal> totais, DateTime mes, CategoriaTotal categoria, TotalGrupo valores)
    {
        // Every entry for the month is dropped here, but only the first one found is used as the
        // base for the update.
        var resultado = totais.Where(t => t.Mes != mes).ToList();
        var existente = totais.FirstOrDefault(t => t.Mes == mes) ?? new TotalMensal(mes, null, null, null, true);
        var atualizado = categoria switch
        {
            CategoriaTotal.Publicadores => existente with { Publicadores = valores },
            CategoriaTotal.Auxiliares => existente with { Auxiliares = valores },
            _ => existente with { Regulares = valores },
        };
        // If the update leaves all three groups null, for example by passing null as the only
        // group, the month is removed instead of kept empty.
        if (atualizado.Publicadores != null || atualizado.Auxiliares != null || atualizado.Regulares != null)
        {
            resultado.Add(atualizado);
        }
        // Keeps the list ordered by month whether the entry was replaced, created or removed.
        return resultado.OrderBy(t => t.Mes).ToList();
    }

    /// <summary>Assistência é por mês; cada leitura preenche só os campos que traz.</summary>
    public static List<AssistenciaMensal> ComAssistencia(
        IEnumerable<AssistenciaMensal> existentes, IEnumerable<AssistenciaMensal> novas)
    {
        // Duplicate months in the existing list make ToDictionary throw.
        var atual = existentes.ToDictionary(a => a.Mes);
        foreach (var nova in novas)
        {
            atual.TryGetValue(nova.Mes, out var velha);
            // Only fields the new reading brings replace old ones: an old (50, 70) merged with a
            // new (null, 80) becomes (50, 80).
            atual[nova.Mes] = new AssistenciaMensal(
                nova.Mes, nova.MeioSemana ?? velha?.MeioSemana, nova.FimSemana ?? velha?.FimSemana);
        }
        return atual.Values.OrderBy(a => a.Mes).ToList();
    }

    /// <summary>
    /// O que os relatórios de campo dizem, mês a mês, por categoria. Publicadores são os que não
    /// estão com pioneirismo no mês; pioneiros são os que estão.
    /// </summary>
    public static IReadOnlyList<TotalMensal> Somar(IEnumerable<Publicador> publicadores, IEnumerable<DateTime> meses)
    {
        var ativos = publicadores.Where(p => !p.Removido).ToList();
        var resultado = new List<TotalMensal>();
        foreach (var mes in meses)
        {
            // Only reports for this exact month with Participou set count, each tagged with its
            // resolved category.
            var doMes = ativos.SelectMany(p => p.Relatorios.Where(r => r.Mes == mes && r.Participou)
                .Select(r => (Relatorio: r, Tipo: Categoria(p, r)))).ToList();
            // Hours are summed only for pioneer groups, so the publishers group always carries 0
            // hours.
            TotalGrupo Grupo(TipoPioneiro categoria, bool horas)
            {
                var relatorios = doMes.Where(x => x.Tipo == categoria).Select(x => x.Relatorio).ToList();
                return new TotalGrupo(
                    relatorios.Count,
                    horas ? relatorios.Sum(r => r.Horas) : 0,
                    relatorios.Sum(r => r.Estudos));
            }
            // Months with no participating report produce no entry at all.
            if (doMes.Count == 0) continue;
            // Only the Nenhum, Auxiliar and Regular groups are built, so reports resolved as
            // Especial or Missionario add to none of them.
            resultado.Add(new TotalMensal(mes,
                Grupo(TipoPioneiro.Nenhum, false), Grupo(TipoPioneiro.Auxiliar, true), Grupo(TipoPioneiro.Regular, true), false));
        }
        return resultado;
    }

    /// <summary>
    /// The category recorded on the report wins, then the auxiliary flag on the report, then the
    /// publisher's own flags in this order.
    /// </summary>
    private static TipoPioneiro Categoria(Publicador publicador, Relatorio relatorio)
    {
        if (relatorio.Categoria is { } registrada) return registrada;
        if (relatorio.PioneiroAuxiliar) return TipoPioneiro.Auxiliar;
        if (publicador.PioneiroEspecial) return TipoPioneiro.Especial;
        if (publicador.Missionario) return TipoPioneiro.Missionario;
        return publicador.Pioneiro ? TipoPioneiro.Regular : TipoPioneiro.Nenhum;
    }
}
