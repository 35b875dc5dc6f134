/*
 * Reports Yes when the text of page 1 of the PDF contains "N.º 1 ", and No otherwise.
 */
using DevExpress.Pdf;
using System.Windows.Forms;

namespace CircuitManager.Helpers
{
	public class PdfDocumentHelper
	{
		public DialogResult EditFast(string file)
		{
			using (var pdfProcessor = new PdfDocumentProcessor())
			{
				pdfProcessor.LoadDocument(file);
				// Page numbers for GetPageText start at 1.
				var content = pdfProcessor.GetPageText(1);
				var source = "N.º 1 ";
				if (content.Contains(source))
					return DialogResult.Yes;
				else
					return DialogResult.No;

			}
		}
	}
}
