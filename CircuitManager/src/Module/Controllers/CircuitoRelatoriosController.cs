/*
 * Applies the active Circuito's criteria to report data through two hooks on the ReportsV2 data
 * source helper, attached only while the main window is active. CustomSetCriteria merges the
 * filter into the criteria the helper is setting and marks the event handled. BeforeShowPreview
 * walks the report: its main source and its ComponentStorage sources, then the FilterString of
 * detail bands bound to link members, then every subreport the same way. Each step checks the
 * criteria text first, so an existing filter is not added twice.
 */
using System;
using System.Linq;
using System.Reflection;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.Base.ReportsV2;
using DevExpress.XtraReports.UI;

namespace CircuitManager.Module.Controllers;

/// <summary>
/// Restringe relatórios ao Circuito aberto.
///
/// Cada camada cobre uma situação:
///   - A fonte do relatório e as fontes guardadas nele recebem o critério
///     do Circuito.
///   - As faixas de detalhe dos vínculos recebem o critério em FilterString,
///     também nos sub-relatórios.
/// </summary>
public class CircuitoRelatoriosController : WindowController
{
    /// <summary>
    /// Kept so OnDeactivated can detach from the same helper instance it attached to.
    /// </summary>
    private ReportDataSourceHelper helper;

    public CircuitoRelatoriosController()
    {
        TargetWindowType = WindowType.Main;
    }

    protected override void OnActivated()
    {
        base.OnActivated();

        // If the Reports module is missing or its helper is not a ReportDataSourceHelper, the
        // controller stays inert.
        helper = ReportsModuleV2.FindReportsModule(Application.Modules)?.ReportsDataSourceHelper as ReportDataSourceHelper;
        if (helper == null) return;

        helper.CustomSetCriteria   += Helper_CustomSetCriteria;
        helper.BeforeShowPreview   += Helper_BeforeShowPreview;
    }

    protected override void OnDeactivated()
    {
        if (helper != null)
        {
            helper.CustomSetCriteria   -= Helper_CustomSetCriteria;
            helper.BeforeShowPreview   -= Helper_BeforeShowPreview;
            helper = null;
        }

        base.OnDeactivated();
    }

    private void Helper_CustomSetCriteria(object sender, CustomSetCriteriaEventArgs e)
    {
        // Sources that are not DataSourceBase, or types that get no Circuito criteria, are left to
        // the helper's default handling.
        if (e.DataSource is not DataSourceBase fonte) return;

        var filtro = Filtro(fonte);
        if (filtro is null) return;

        fonte.SetCriteria(DevExpress.Data.Filtering.CriteriaOperator.And(e.Criteria, filtro));

        // Impede o helper de criar uma segunda fonte sem o filtro.
        e.Handled = true;
    }

    private void Helper_BeforeShowPreview(object sender, BeforeShowPreviewEventArgs e)
    {
        Aplicar(e.Report);
    }

    private static void Aplicar(XtraReport relatorio)
    {
        // Distinct stops a source that is both the main DataSource and in ComponentStorage from
        // being processed twice. OfType drops a null DataSource.
        var fontes = new[] { relatorio.DataSource }.Concat(relatorio.ComponentStorage.Cast<object>())
            .OfType<DataSourceBase>().Distinct();

        foreach (var fonte in fontes)
        {
            var filtro = Filtro(fonte);
            if (filtro is null) continue;

            var atual = DevExpress.Data.Filtering.CriteriaOperator.ToString(fonte.Criteria);
            // The text check keeps a repeated preview, or a source already filtered in
            // CustomSetCriteria, from receiving the same filter again.
            if (!atual.Contains(DevExpress.Data.Filtering.CriteriaOperator.ToString(filtro), StringComparison.Ordinal))
                fonte.SetCriteria(DevExpress.Data.Filtering.CriteriaOperator.And(fonte.Criteria, filtro));
        }

        // Detail bands without their own DataSource fall back to the report's main source.
        FiltrarVinculos(relatorio.Bands, relatorio.DataSource as DataSourceBase);

        // Each subreport's ReportSource goes through the same source, band and subreport steps
        // recursively.
        foreach (var sub in relatorio.AllControls<XRSubreport>().Where(s => s.ReportSource != null))
            Aplicar(sub.ReportSource);
    }

    private static void FiltrarVinculos(BandCollection faixas, DataSourceBase fontePrincipal)
    {
        foreach (var faixa in faixas.OfType<DetailReportBand>())
        {
            var fonte = faixa.DataSource as DataSourceBase ?? fontePrincipal;
            // Resolves which type the band's DataMember points to, and returns null when it is not
            // a Circuito link.
            var tipo = TipoVinculado(fonte?.DataType, faixa.DataMember);
            if (tipo != null)
            {
                var critério = CircuitoScopeHelper.GetActiveCircuitoCriteria(tipo);
                if (critério is not null)
                {
                    var atual = faixa.FilterString ?? string.Empty;
                    var filtroAtual = DevExpress.Data.Filtering.CriteriaOperator.ToString(critério);
                    // A null FilterString counts as empty. When the criteria text is absent, the
                    // existing filter is parsed and combined with the criteria using And.
                    if (atual.IndexOf(filtroAtual, StringComparison.Ordinal) < 0)
                        faixa.FilterString = DevExpress.Data.Filtering.CriteriaOperator.ToString(
                            DevExpress.Data.Filtering.CriteriaOperator.And(
                                DevExpress.Data.Filtering.CriteriaOperator.Parse(faixa.FilterString), critério));
                }
            }

            // Nested detail bands still fall back to the main source, not to the parent band's
            // source.
            FiltrarVinculos(faixa.Bands, fontePrincipal);
        }
    }

    /// <summary>
    /// Walks every segment of the path except the last, taking a generic property's first type
    /// argument as the element type. The last segment goes to TipoDoVinculo. Example:
    /// "Visitas.Atividades" on T moves to the element type of T.Visitas, then asks TipoDoVinculo
    /// about "Atividades". A missing property returns null.
    /// </summary>
    private static System.Type TipoVinculado(System.Type tipo, string caminho)
    {
        if (tipo == null || string.IsNullOrEmpty(caminho)) return null;

        var partes = caminho.Split('.');
        foreach (var parte in partes.SkipLast(1))
        {
            var propriedade = tipo.GetProperty(parte);
            if (propriedade == null) return null;

            tipo = propriedade.PropertyType.IsGenericType
                ? propriedade.PropertyType.GetGenericArguments()[0]
                : propriedade.PropertyType;
        }

        return CircuitoScopeHelper.TipoDoVinculo(tipo, partes[^1]);
    }

    /// <summary>
    /// A source with no DataType gets no filter.
    /// </summary>
    private static DevExpress.Data.Filtering.CriteriaOperator Filtro(DataSourceBase fonte) =>
        fonte.DataType == null
            ? null
            : CircuitoScopeHelper.GetActiveCircuitoCriteria(fonte.DataType);
}
