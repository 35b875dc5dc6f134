/*
 * Cuts one section out of a Word document and saves it as its own .docx in an "Introduções" folder
 * beside the source. The section starts at the first case-sensitive match of the start text. It
 * runs to the first match of the end text that begins after the start match, or to the end of the
 * document when no end text is given. Null is returned when either marker is missing.
 */
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit;
using System.IO;
using DevExpress.XtraRichEdit.Services;




namespace CircuitManager.Helpers
{
    public static class DocxPartExtractor
    {
        public static string? ExportPartPages(string file, string searchText, string searchTextEnd)
        {
            var paginasDir = Path.Combine(Path.GetDirectoryName(file), "Introduções");
            if (!Directory.Exists(paginasDir))
                Directory.CreateDirectory(paginasDir);

            using (var server = new RichEditDocumentServer())
            {
                // Load the document
                server.LoadDocument(file);
                Document document = server.Document;

                // Search for text in the document
                SearchOptions searchOptions = SearchOptions.CaseSensitive;
                DocumentRange startRange = document.FindAll(searchText, searchOptions).FirstOrDefault();
                if (startRange == null)
                    return null;
                int searchTextPosition = startRange.Start.ToInt();

                int endRangePosition;
                if (!string.IsNullOrEmpty(searchTextEnd))
                {
                    var closestEndRage = document.FindAll(searchTextEnd, searchOptions).FirstOrDefault(r => r.Start.ToInt() >= startRange.End.ToInt());
                    if (closestEndRage == null)
                        return null;
                    // Stops two positions before the end marker: a start at 100 and an end marker
                    // at 350 give a range from 100 of length 248.
                    endRangePosition = closestEndRage.Start.ToInt() - 2;
                }
                else
                    endRangePosition = document.CreateRange(document.Range.End, 0).Start.ToInt();

                var pageRange = document.CreateRange(searchTextPosition, endRangePosition - searchTextPosition);

                using (var exportServer = new RichEditDocumentServer())
                {
                    exportServer.CreateNewDocument(false);
                    exportServer.Document.InsertDocumentContent(exportServer.Document.Range.Start, pageRange);
                    // Save the document
                    var filename = string.Join("_", searchText.Split(Path.GetInvalidFileNameChars()));
                    // Invalid file-name characters in the start text become underscores, so "Parte
                    // 1: Início" is saved as "Parte 1_ Início.docx" on Windows. The same start
                    // text always maps to the same file, which is overwritten.
                    var pagefile = Path.Combine(paginasDir, filename + ".docx");
                    
                    exportServer.SaveDocument(pagefile, DocumentFormat.OpenXml);
                    return pagefile;
                }
            }
        }
    }
}
