// Stand-in for DevExpress mail messages (DevExpress.Mail, DevExpress.Mime): plain message, address and attachment
// objects keeping what they are given.
namespace DevExpress.Mail
{
    public class MailAddress
    {
        public MailAddress(string address, string displayName) { Address = address; DisplayName = displayName; }
        public string Address { get; }
        public string DisplayName { get; }
    }
}

namespace DevExpress.Mime
{
    public class MailMessage
    {
        public List<DevExpress.Mail.MailAddress> To { get; } = new();
        public string Subject { get; set; }
        public string Body { get; set; }
        public string BodyText { get; set; }
        public string BodyHtml { get; set; }
        public string ContentType { get; set; }
        public List<MimePart> Attachments { get; } = new();
    }

    /// <summary>A message part; an attachment refers to its file by path.</summary>
    public class MimePart
    {
        private MimePart(string filePath, string fileName) { FilePath = filePath; FileName = fileName; }
        public string FilePath { get; }
        public string FileName { get; }
        public static MimePart CreateAttachment(string filePath, string fileName) => new(filePath, fileName);
    }
}
