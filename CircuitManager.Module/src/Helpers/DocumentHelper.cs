/*
 * Wraps RichEditDocumentServer to mail-merge a single data object into a document template and
 * turn the result into DOCM bytes, HTML or a PDF export. Each call creates its own server
 * instances and disposes them on return, so no state is shared between calls.
 */
using DevExpress.ExpressApp;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace CircuitManager.Module.Helpers
{
    public static class DocumentHelper
    {
        /// <summary>
        /// Chains the two steps: it merges into DOCM bytes, then reloads those bytes for HTML
        /// conversion.
        /// </summary>
        public static string MailMergeToHtml(byte[] documentBytes, object item)
        {
            var bytes = MailMerge(documentBytes, item);

            return ToHtml(bytes);
        }
        public static byte[] MailMerge(byte[] documentBytes, object item)
        {
            using var server = new RichEditDocumentServer();
            using var resultServer = new RichEditDocumentServer();

            server.LoadDocument(documentBytes);

            var options = server.CreateMailMergeOptions();
            options.DataSource = new object[] { item };
            // First and last record index are both 0, so exactly one copy of the template is
            // produced from the single item.
            options.FirstRecordIndex = 0;
            options.LastRecordIndex = 0;

            // The merge writes into the second server's document and leaves the template server
            // unchanged.
            server.MailMerge(options, resultServer.Document);

            // Exporta como Word processing em formato macro‑enabled Open XML (.docm)
            return resultServer.DocmBytes;
        }
        /// <summary>
        /// Performs the same single-record merge but hands resultServer to
        /// ReportHelper.ExportIOToPdf with filename and application. Both servers are disposed only
        /// at method exit, after that call, and the given filename is returned unchanged.
        /// </summary>
        public static string MailMerge(object data, byte[] document, string filename, DevExpress.ExpressApp.XafApplication application)
        {
            using var server = new RichEditDocumentServer();
            using var resultServer = new RichEditDocumentServer();

            server.LoadDocument(document);

            var options = server.CreateMailMergeOptions();
            options.DataSource = new object[] { data };
            options.FirstRecordIndex = 0;
            options.LastRecordIndex = 0;

            server.MailMerge(options, resultServer.Document);

            // Passa diretamente o RichEditDocumentServer para o gerador de PDF
            ReportHelper.ExportIOToPdf(resultServer, filename, application);

            return filename;
        }
        public static string ToHtml(byte[] documentBytes)
        {
            using var server = new RichEditDocumentServer();
            server.LoadDocument(documentBytes);

            // Exports the whole document range as HTML, passing null for the URI provider.
            return server.Document.GetHtmlText(server.Document.Range, null);
        }
    }
}
