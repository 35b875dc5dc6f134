/*
 * Loads a PDF into a viewer with its form fields highlighted for filling in; Salvar writes it back
 * to the same path, and Cancelar closes without saving.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace CircuitManager.Forms
{
    public partial class PdfFastEditorForm : DevExpress.XtraEditors.XtraForm
    {
        private readonly string filename;

        public PdfFastEditorForm(string filename)
        {

            InitializeComponent();
            this.filename = filename;

            pdfFastViewer.HighlightFormFields = true;
            pdfFastViewer.LoadDocument(filename);

            labelFile.Text = $"Editando arquivo {Path.GetFileNameWithoutExtension(filename)}...";
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            // Saving first means a failed save throws before the dialog can close with OK.
            pdfFastViewer.SaveDocument(filename);
            DialogResult = DialogResult.OK;
        }
    }
}
