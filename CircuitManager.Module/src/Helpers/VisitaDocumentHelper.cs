/*
 * Produces PDF files for visits and reports. GerarCartaVisita fills a rich-text letter template
 * with one Visita through mail merge and writes the result into that visit's folder. ReportToFile
 * runs a stored report over the given objects and writes it to a chosen file. Both hand the final
 * export to ReportHelper.ExportIOToPdf together with the XafApplication.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.ReportsV2;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraReports.UI;
using System.IO;
using System.Reflection;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Utils;
using DevExpress.XtraPrinting;

namespace CircuitManager.Module.Helpers;

public class VisitaDocumentHelper
{
    public string GerarCartaVisita(Visita visita, byte[] document, XafApplication application, string nomeModelo = null)
    {
        // Holds the quoted template name for messages, or a generic wording when no name is given.
        string descricaoModelo = string.IsNullOrWhiteSpace(nomeModelo) ? "da carta" : $"\"{nomeModelo}\"";

        // Empty content is logged and raised as a UserFriendlyException, so the user is told to
        // fill in the template instead of seeing a failed load.
        if (document == null || document.Length == 0)
        {
            Tracing.Tracer.LogText("GerarCartaVisita: modelo {0} sem conteúdo.", descricaoModelo);
            throw new UserFriendlyException($"O modelo {descricaoModelo} está sem conteúdo. Abra o modelo, informe o texto e gere a carta novamente.");
        }

        // The output name is fixed, so each visit gets one letter file in its folder.
        // DiretorioCongregacaoVisita creates that folder when it is missing.
        var resultPath = Path.Combine(Util.DiretorioCongregacaoVisita(visita), "Carta para os anciãos.pdf");

        // Two document servers are used: the first holds the template, and the second receives the
        // merged text that is exported.
        using (var wordProcessor = new RichEditDocumentServer())
        using (var docServer = new RichEditDocumentServer())
        {
            if (!wordProcessor.LoadDocument(document))
            {
                Tracing.Tracer.LogText("GerarCartaVisita: não foi possível ler o modelo {0} ({1} bytes).", descricaoModelo, document.Length);
                throw new UserFriendlyException($"Não foi possível ler o conteúdo do modelo {descricaoModelo}. Abra o modelo, confira o texto e salve-o novamente.");
            }
            var options = wordProcessor.CreateMailMergeOptions();
            options.DataSource = new Visita[] { visita };
            // The data source holds only this visit and both indexes are 0, so exactly one copy of
            // the letter is produced.
            options.FirstRecordIndex = options.LastRecordIndex = 0;
            wordProcessor.MailMerge(options, docServer.Document);

            ReportHelper.ExportIOToPdf(docServer, resultPath, application);
            return resultPath;
        }
    }

    /// <summary>
    /// The report loaded from storage gets objects as its data source.
    /// ExportEditingFieldsToAcroForms, on by default, turns editable report fields into PDF form
    /// fields. filename is returned unchanged.
    /// </summary>
    public static string ReportToFile(DevExpress.ExpressApp.ReportsV2.IReportStorage reportStorage, DevExpress.Persistent.BaseImpl.ReportDataV2 reportData, string filename, object[] objects, XafApplication application, bool exportEditingFieldsToAcroForms = true)
    {
        var report = reportStorage.LoadReport(reportData);
        report.DataSource = objects;

        ReportHelper.ExportIOToPdf(report, filename, new PdfExportOptions() { ExportEditingFieldsToAcroForms = exportEditingFieldsToAcroForms }, application);

        return filename;
    }
}
