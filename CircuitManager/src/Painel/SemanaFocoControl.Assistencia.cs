using CircuitManager.Module.Painel;
using DevExpress.Utils;
using DevExpress.XtraCharts;

namespace CircuitManager.Painel;

public partial class SemanaFocoControl
{
    /// <summary>
    /// Assistência da visita em foco (ou da anterior, conforme AssistenciaFonte): uma linha para o meio
    /// de semana e outra para o fim de semana, com a fonte no subtítulo.
    /// </summary>
    void PreencherAssistencia(VisitaFoco foco)
    {
        graficoAssistencia.Series.Clear();
        DefinirSubtitulo(graficoAssistencia, foco?.AssistenciaFonte);
        if (foco == null || foco.Assistencia.Count == 0) return;
        var meio = new Series("Meio de semana", ViewType.Line) { ArgumentScaleType = ScaleType.Qualitative };
        var fim = new Series("Fim de semana", ViewType.Line) { ArgumentScaleType = ScaleType.Qualitative };
        foreach (var ponto in foco.Assistencia)
        {
            meio.Points.Add(new SeriesPoint(ponto.Rotulo, ponto.MeioSemana));
            fim.Points.Add(new SeriesPoint(ponto.Rotulo, ponto.FimSemana));
        }
        foreach (var serie in new[] { meio, fim })
        {
            var linha = (LineSeriesView)serie.View;
            linha.LineStyle.Thickness = 2;
            linha.MarkerVisibility = DefaultBoolean.True;
            linha.LineMarkerOptions.Size = 8;
        }
        graficoAssistencia.Series.AddRange([meio, fim]);
        AplicarCores();
    }
}
