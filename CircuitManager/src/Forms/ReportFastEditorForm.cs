/*
 * Loads a stored report definition, binds it to the given objects and previews it with its
 * editable fields highlighted. Confirming exports the report as a PDF to the output path and
 * closes with OK. A failed export shows the error and keeps the form open. Cancelling closes
 * without writing anything.
 */
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting.Control;
using DevExpress.XtraPrinting.Preview;

namespace CircuitManager.Forms
{
    public partial class ReportFastEditorForm : XtraForm
    {
        private readonly XtraReport report;
        private readonly string outputFilename;

        public ReportFastEditorForm(IReportStorage reportStorage, ReportDataV2 reportData, object[] dataSource, string outputFilename)
        {
            InitializeComponent();

            this.outputFilename = outputFilename;

            report = reportStorage.LoadReport(reportData) as XtraReport;
            report.DataSource = dataSource;
            
            documentViewer.DocumentSource = report;
            // Asks the preview to outline the fields the user can edit.
            documentViewer.PrintingSystem.ExecCommand(PrintingSystemCommand.HighlightEditingFields, new object[] { true });
            labelFile.Text = "Gerando relatório: " + Path.GetFileNameWithoutExtension(outputFilename);
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                string directory = Path.GetDirectoryName(outputFilename);
                // A missing target folder is created first; an empty directory part means a bare
                // file name, which needs no folder.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);

                // Editing fields become fillable AcroForm fields in the PDF instead of flat text.
                PdfExportOptions pdf = new PdfExportOptions { ExportEditingFieldsToAcroForms = true };
                report.ExportToPdf(outputFilename, pdf);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show("Erro ao salvar o relatório:\n\n" + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // None keeps the dialog open after the error, so the user can try again or cancel.
                DialogResult = DialogResult.None;
            }
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
