/*
 * Shows the circuit overview as a strip of indicator cards above a two-by-two grid of charts. The
 * controls are built once in the constructor. Atualizar rebuilds the cards from
 * Panorama.Indicadores and replaces each chart's series with new ones from Panorama.Meses.
 * Attendance is drawn as two line series, one for midweek and one for weekend meetings. The other
 * three charts are bar series per group, and a chart whose series have no points gets no series at
 * all, so its empty-chart text shows.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CircuitManager.Module.Cartoes;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms;

/// <summary>
/// A visão geral do circuito: uma linha de indicadores e quatro gráficos, em grade de dois por dois.
/// </summary>
public sealed partial class VisaoGeralControl : XtraUserControl
{
    /// <summary>
    /// Each group keeps one color in all three bar charts, so a given color means the same group
    /// wherever it appears.
    /// </summary>
    private static readonly Color CorPublicadores = ColorTranslator.FromHtml("#2A78D6");
    private static readonly Color CorAuxiliares = ColorTranslator.FromHtml("#1BAF7A");
    private static readonly Color CorRegulares = ColorTranslator.FromHtml("#D97A1F");

    private static readonly Color CorMeioSemana = ColorTranslator.FromHtml("#7B5CD6");
    private static readonly Color CorFimSemana = ColorTranslator.FromHtml("#C2417E");

    /// <summary>
    /// The height is fixed here; the columns are set on each Atualizar to match the number of
    /// indicators.
    /// </summary>
    private readonly TableLayoutPanel indicadores = new()
    {
        Dock = DockStyle.Top,
        Height = 84,
        RowCount = 1
    };

    /// <summary>
    /// The charts live for the life of the control, and Atualizar only swaps their series.
    /// </summary>
    private readonly ChartControl assistencia = Grafico("Assistência média por reunião");
    private readonly ChartControl relataram = Grafico("Quantos relataram");
    private readonly ChartControl horas = Grafico("Horas de auxiliares e regulares");
    private readonly ChartControl estudos = Grafico("Estudos bíblicos");

    public VisaoGeralControl()
    {
        TableLayoutPanel graficos = new()
        {
            Dock = DockStyle.Fill,
            ColumnCount = 2,
            RowCount = 2
        };
        graficos.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        graficos.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        graficos.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        graficos.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
        graficos.Controls.Add(assistencia, 0, 0);
        graficos.Controls.Add(relataram, 1, 0);
        graficos.Controls.Add(horas, 0, 1);
        graficos.Controls.Add(estudos, 1, 1);

        // The Fill grid is added before the Top strip because WinForms docks the later-added
        // control first. The strip takes the top 84 pixels and the grid fills the rest; reversing
        // the order would let the grid cover the strip.
        Controls.Add(graficos);
        Controls.Add(indicadores);
    }

    public void Atualizar(Panorama panorama)
    {
        // Layout is suspended while columns and cards are rebuilt, so the panel is laid out once
        // at ResumeLayout.
        indicadores.SuspendLayout();
        indicadores.Controls.Clear();
        indicadores.ColumnStyles.Clear();
        // With 4 indicators each column gets 100/4 = 25%. With none, ColumnCount is 0 and the loop
        // never runs, so the division is never reached.
        indicadores.ColumnCount = panorama.Indicadores.Count;
        for (int i = 0; i < panorama.Indicadores.Count; i++)
        {
            indicadores.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / panorama.Indicadores.Count));
            indicadores.Controls.Add(Indicador(panorama.Indicadores[i]), i, 0);
        }
        indicadores.ResumeLayout();

        IReadOnlyList<MesPanorama> meses = panorama.Meses;
        Preencher(assistencia,
            Linha("Meio de semana", CorMeioSemana, meses, m => m.MeioSemana),
            Linha("Fim de semana", CorFimSemana, meses, m => m.FimSemana));
        if (assistencia.Diagram is XYDiagram eixos)
        {
            // A assistência média varia pouco de um mês para outro: partir do zero achataria a
            // linha e esconderia a variação do mês.
            eixos.AxisY.WholeRange.AlwaysShowZeroLevel = false;
        }

        // Reporters and Bible studies include publishers; the hours chart passes false and shows
        // only auxiliaries and regulars.
        Preencher(relataram,
            Barras(meses, g => g.Relataram, true));
        Preencher(horas,
            Barras(meses, g => g.Horas, false));
        Preencher(estudos,
            Barras(meses, g => g.Estudos, true));
    }

    /// <summary>
    /// Se nenhuma série tem ponto, o gráfico fica sem séries e mostra o texto de que não há dados.
    /// </summary>
    private static void Preencher(ChartControl grafico, params Series[] series)
    {
        grafico.Series.Clear();
        // If any series has a point, all of them are added, including empty ones, so the legend
        // stays complete.
        if (series.Any(s => s.Points.Count > 0))
        {
            grafico.Series.AddRange(series);
        }
    }

    private static Series[] Barras(IReadOnlyList<MesPanorama> meses,
        System.Func<TotalGrupo, double> valor, bool comPublicadores)
    {
        // The selector chooses which TotalGrupo figure is plotted, and each Barra call supplies
        // which group of the month it is read from.
        List<Series> series = new();
        if (comPublicadores)
        {
            series.Add(Barra("Publicadores", CorPublicadores, meses, m => m.Publicadores, valor));
        }
        series.Add(Barra("Auxiliares", CorAuxiliares, meses, m => m.Auxiliares, valor));
        series.Add(Barra("Regulares", CorRegulares, meses, m => m.Regulares, valor));
        return series.ToArray();
    }

    private static Series Linha(string nome, Color cor, IReadOnlyList<MesPanorama> meses,
        System.Func<MesPanorama, int?> valor)
    {
        // The scale is qualitative, so the "MMM/yy" labels are categories placed in the order
        // points are added rather than dates.
        Series serie = new(nome, ViewType.Line) { ArgumentScaleType = ScaleType.Qualitative };
        foreach (MesPanorama mes in meses)
        {
            // A null or zero month is skipped for this series and not drawn as zero. If every
            // month is skipped, the series stays empty and Preencher leaves the chart blank.
            if (valor(mes) is { } qtd and > 0)
            {
                serie.Points.Add(new SeriesPoint(mes.Mes.ToString("MMM/yy"), qtd));
            }
        }

        // The cast holds because the series was created with ViewType.Line.
        LineSeriesView vista = (LineSeriesView)serie.View;
        vista.Color = cor;
        vista.LineStyle.Thickness = 2;
        vista.MarkerVisibility = DefaultBoolean.True;
        vista.LineMarkerOptions.Size = 8;
        vista.LineMarkerOptions.Color = cor;
        vista.LineMarkerOptions.BorderVisible = false;
        return serie;
    }

    /// <summary>
    /// Gráfico sem borda, com título à esquerda, legenda horizontal no alto à direita e um texto
    /// para quando não há dados no período.
    /// </summary>
    private static ChartControl Grafico(string titulo)
    {
        ChartControl grafico = new()
        {
            Dock = DockStyle.Fill,
            AutoLayout = false
        };
        grafico.BorderOptions.Visibility = DefaultBoolean.False;
        grafico.CrosshairEnabled = DefaultBoolean.True;
        grafico.Legend.Visibility = DefaultBoolean.True;
        grafico.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Right;
        grafico.Legend.AlignmentVertical = LegendAlignmentVertical.Top;
        grafico.Legend.Direction = LegendDirection.LeftToRight;
        grafico.Legend.Border.Visibility = DefaultBoolean.False;
        grafico.Legend.BackColor = Color.Transparent;
        grafico.EmptyChartText.Text = "Sem dados no período";
        grafico.Titles.Add(new ChartTitle
        {
            Text = titulo,
            Alignment = StringAlignment.Near,
            Font = new Font("Segoe UI", 10f, FontStyle.Bold),
            Indent = 2
        });
        return grafico;
    }

    /// <summary>
    /// All three labels dock Top, and the last one added docks first. So Titulo sits at the top,
    /// Valor below it and Detalhe at the bottom, the reverse of the order added.
    /// </summary>
    private static Control Indicador(IndicadorPanorama indicador)
    {
        PanelControl cartao = new()
        {
            Dock = DockStyle.Fill,
            Margin = new Padding(3),
            Padding = new Padding(6, 4, 4, 2)
        };
        cartao.Controls.Add(Texto(indicador.Detalhe, 7.5f));
        cartao.Controls.Add(Texto(indicador.Valor, 16f, FontStyle.Bold));
        cartao.Controls.Add(Texto(indicador.Titulo, 8.25f));
        return cartao;
    }

    /// <summary>
    /// Height follows the text because of vertical auto-size, and each call creates its own Font.
    /// </summary>
    internal static LabelControl Texto(string texto, float tamanho, FontStyle estilo = FontStyle.Regular) => new()
    {
        Text = texto,
        Dock = DockStyle.Top,
        AutoSizeMode = LabelAutoSizeMode.Vertical,
        Appearance = { Font = new Font("Segoe UI", tamanho, estilo) }
    };
}
