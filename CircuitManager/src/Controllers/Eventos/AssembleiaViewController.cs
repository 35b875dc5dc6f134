/*
 * Targets Assembleia detail views. Its working pieces are report helpers: one loads a stored
 * report layout, binds it to given objects and exports it to a PDF with editable fields. Two other
 * handlers supply a report data source from the view's current object. The empty action handler
 * and the lifecycle overrides add nothing beyond the base behaviour.
 */
using System.ComponentModel;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.XtraPrinting;

namespace CircuitManager.Controllers.Eventos;

public class AssembleiaViewController : ViewController
{
    private IContainer components;

    #region Construtor
    public AssembleiaViewController()
    {
        InitializeComponent();
        TargetObjectType = typeof(Assembleia);
        TargetViewType = ViewType.DetailView;
    }
    #endregion

    #region Events

    private void AssembleiaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
    }

    #endregion Events

    #region Private
    /// <summary>
    /// Loads the layout from the report storage of the application's service provider, so
    /// reportData must refer to a stored report. The objects array becomes the data source, one
    /// record per element. When abrirArquivo is false, the PDF is written but neither opened nor
    /// announced.
    /// </summary>
    private void ShowReportStorage(DevExpress.Persistent.BaseImpl.ReportDataV2 reportData, string filename, DevExpress.Persistent.BaseImpl.BaseObject[] objects, bool abrirArquivo = true)
    {
        var reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);
        DevExpress.XtraReports.UI.XtraReport xltr = reportStorage.LoadReport(reportData);
        xltr.DataSource = objects;

        PdfExportOptions pdfExportOptions = new PdfExportOptions();
        // Configura o PDF para exportar campos editáveis
        pdfExportOptions.ExportEditingFieldsToAcroForms = true;

        // Writes the PDF to filename using the editable-field options set above.
        CircuitManager.Module.Helpers.ReportHelper.ExportIOToPdf(xltr, filename, pdfExportOptions, Application);
        if (abrirArquivo)
        {
            // Opens the written file with its associated program, then shows a ten-second success
            // message at the top of the window.
            CircuitManager.Helpers.UtilWin.ProcessStart(filename, "");
            Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
        }
    }
    private void ReportsDataSourceHelper_ReportVisita(object sender, CustomSetupReportDataSourceEventArgs e)
    {
        // Binds the whole current object as the report's data source.
        e.Report.DataSource = View.CurrentObject;
    }
    private void ReportsDataSourceHelper_ReportSerie(object sender, CustomSetupReportDataSourceEventArgs e)
    {
        // Binds the Serie reached through the current object, read as a Visita, rather than the
        // object itself.
        e.Report.DataSource = (View.CurrentObject as Visita).Serie;
    }

    #endregion

    #region Override methods
    protected override void OnActivated()
    {
        base.OnActivated();
    }
    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
    }
    protected override void OnDeactivated()
    {
        base.OnDeactivated();
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #endregion

    #region Component Designer generated code

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
    }

    #endregion
}
