using CircuitManager.Module.Models;

namespace CircuitManager.Module.Cartoes;

/// <summary>
/// Regularidade de um publicador nos seis meses que terminam no mês avaliado.
/// </summary>
public static class SituacaoPublicador
{
    /// <summary>Tamanho da avaliação.</summary>
    public const int MesesAvaliados = 6;

    /// <summary>
    /// A situação no fim da janela. Sem relatórios na janela, nada é marcado. Se participou em algum
    /// mês, o primeiro valor é verdadeiro e o segundo indica que deixou de participar em algum deles.
    /// Se não participou em nenhum, o terceiro é verdadeiro quando a janela tem os seis meses; com
    /// menos meses, marca-se o segundo.
    /// </summary>
    public static (bool Ativo, bool Irregular, bool Inativo) Classificar(IEnumerable<Relatorio> relatorios, DateTime fim)
    {
        var janela = Janela(relatorios, fim);
        if (janela.Count == 0)
        {
            return (false, false, false);
        }
        var pioneiras = janela.Count(r => r.Participou);
        if (pioneiras == 0)
        {
            // A full six-month window without participation marks the third flag; a shorter one
            // counts as irregular.
            return janela.Count != MesesAvaliados ? (false, true, false) : (false, false, true);
        }
        // Irregular means at least one month in the window without participation; missing months
        // are not counted.
        return (true, pioneiras < janela.Count, false);
    }

    /// <summary>
    /// Os meses da janela em que a pessoa não participou.
    /// </summary>
    public static IReadOnlyList<DateTime> MesesSemRelatorio(IEnumerable<Relatorio> relatorios, DateTime fim) =>
        Janela(relatorios, fim).Where(r => !r.Participou).Select(r => r.Mes).ToList();

    static List<Relatorio> Janela(IEnumerable<Relatorio> relatorios, DateTime fim)
    {
        // The window covers fim and the five months before; with fim 2024-06-01 it starts
        // 2024-01-01.
        var inicio = fim.AddMonths(-(MesesAvaliados - 1));
        // Months are compared as full dates, so report months must be stored on the first day like
        // fim.
        return relatorios.Where(r => r.Mes >= inicio && r.Mes <= fim).OrderBy(r => r.Mes).ToList();
    }
}
