/*
 * Merges PDFs. An empty document is created at fileMerge, then each source file is appended in
 * array order, and the same path is returned.
 */
using DevExpress.Pdf;

namespace CircuitManager.Module.Helpers;

public static class PdfHelper
{
  public static string Marge(string fileMerge, string[] files)
  {
    using (PdfDocumentProcessor pdfProcessor = new PdfDocumentProcessor())
    {
      pdfProcessor.CreateEmptyDocument(fileMerge);
      foreach (string file in files)
      {
        pdfProcessor.AppendDocument(file);
      }
    }
    return fileMerge;
  }
}
