/*
 * Message contract with an IMailContact array, a subject, a body, and attachments held as an array
 * of strings.
 */
namespace CircuitManager.Module.Models.Emails
{
    public interface IMailMessage
    {
        IMailContact[] Contacts { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        string[] Attachments { get; set; }
    }
}
