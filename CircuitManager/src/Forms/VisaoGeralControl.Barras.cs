using CircuitManager.Module.Cartoes;
using DevExpress.XtraCharts;

namespace CircuitManager.Forms;

public sealed partial class VisaoGeralControl
{
    /// <summary>
    /// Uma série de barras de um grupo, mês a mês; meses sem o grupo ficam sem ponto, para não
    /// aparecerem como zero.
    /// </summary>
    private static Series Barra(string nome, Color cor, IReadOnlyList<MesPanorama> meses,
        System.Func<MesPanorama, TotalGrupo> grupo, System.Func<TotalGrupo, double> valor)
    {
        Series serie = new(nome, ViewType.Bar) { ArgumentScaleType = ScaleType.Qualitative };
        foreach (MesPanorama mes in meses)
        {
            if (grupo(mes) is { } total)
            {
                serie.Points.Add(new SeriesPoint(mes.Mes.ToString("MMM/yy"), valor(total)));
            }
        }
        ((BarSeriesView)serie.View).Color = cor;
        return serie;
    }
}
