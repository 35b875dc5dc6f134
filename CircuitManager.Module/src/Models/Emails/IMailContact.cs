/*
 * An email address and name pair; IMailMessage holds an array of these as Contacts.
 */
namespace CircuitManager.Module.Models.Emails
{
    public interface IMailContact
    {
        string Email { get; set; }
        string Name { get; set; }

    }
}
