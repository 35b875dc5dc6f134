/*
 * Plain data holders for an e-mail draft: recipients, subject, body and a list of attachment file
 * paths.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CircuitManager.Controllers.Email
{
    public class EmailDraft
    {
        public string Name { get; set; }
        public string[] Destinations { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Rebuilt from Files on each read, so it follows the current attachment list; a null Files
        /// makes it throw.
        /// </summary>
        public string[] FileNames => Files.Select(s => s.FileName).ToArray();
        public List<EmailAttachment> Files { get; set; } = new List<EmailAttachment>();
    }
    public class EmailAttachment
    {
        public EmailAttachment(string file)
        {
            File = file;
        }
        public string File { get; set; }
        public string FileName => Path.GetFileName(File);

        public override string ToString()
        {
            return FileName;
        }
    }
}
