/*
 * Produces PDF files from reports. CreateFile loads a stored report definition, binds the given
 * objects as its data source and exports through the ExportIOToPdf extension. That extension, like
 * its rich-text overload, catches any export exception and shows it as a three-second error
 * message instead of rethrowing. Callers therefore get no exception when the export fails.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit;

namespace CircuitManager.Module.Helpers;

public static class ReportHelper
{

  public static void CreateFile(IReportStorage reportStorage, ReportDataV2 reportData, string filename, object[] objects, XafApplication application)
  {
    XtraReport xtraReport = reportStorage.LoadReport(reportData);
    xtraReport.DataSource = objects;

    PdfExportOptions pdfOptions = new PdfExportOptions
    {
      ExportEditingFieldsToAcroForms = true
    };
    xtraReport.ExportIOToPdf(filename, pdfOptions, application);
  }
  public static void ExportIOToPdf(this XtraReport report, string filename, PdfExportOptions options, XafApplication application)
  {
    try
    {
      report.ExportToPdf(filename, options);
    }
    catch (Exception ex)
    {
      HandleException(ex, application);
    }
  }

  public static void ExportIOToPdf(this RichEditDocumentServer report, string filename, XafApplication application)
  {
    try
    {
      report.ExportToPdf(filename);
    }
    catch (Exception ex)
    {
      HandleException(ex, application);
    }
  }

  private static void HandleException(Exception ex, XafApplication application)
  {
    // IOException and its subclasses, such as a file locked by another program, get a fixed hint
    // about the file being in use. Any other exception shows its own message text.
    string message = ex is IOException
        ? @"Ocorreu um erro ao acessar o arquivo. Certifique-se de que o arquivo não está sendo usado por outro programa e tente novamente."
        : "Ocorreu um erro inesperado: " + ex.Message;

    application.ShowViewStrategy.ShowMessage(message, DevExpress.ExpressApp.InformationType.Error, 3000);
  }

}
