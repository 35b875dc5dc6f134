using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.XtraReports.UI;

namespace CircuitManager.Module.Painel;

/// <summary>
/// Monta, grava (HTML protegido por senha) e lê o painel portátil da visita e importa as anotações
/// feitas nele. Ainda por fazer.
/// </summary>
public static partial class PainelPortatil
{
    /// <summary>O que a importação das anotações alterou.</summary>
    public sealed record ResultadoImportacao(bool Observacoes, bool Relatorio, int Pessoas, bool JaImportado);

    public static PortatilDados Montar(IObjectSpace objectSpace, Visita visita, DateTime agora) => throw new NotImplementedException();

    public static void ColocarFotos(IObjectSpace objectSpace, Visita visita, PortatilDados dados, Func<Irmao, string> foto) => throw new NotImplementedException();

    public static PortatilRelatorio? RelatorioAnterior(IObjectSpace objectSpace, Visita visita, Func<IReportDataV2, XtraReport> carregar) => throw new NotImplementedException();

    public static PortatilRelatorio? RelatorioAtual(IObjectSpace objectSpace, Visita visita, Func<IReportDataV2, XtraReport> carregar) => throw new NotImplementedException();

    public static string GerarHtml(PortatilConteudo conteudo, string? senha) => throw new NotImplementedException();

    public static PortatilConteudo LerHtml(string html, string? senha) => throw new NotImplementedException();

    public static ResultadoImportacao Importar(IObjectSpace objectSpace, PortatilConteudo conteudo) => throw new NotImplementedException();
}
