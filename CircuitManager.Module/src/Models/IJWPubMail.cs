/*
 * Contract that exposes a single nullable Contato, which may be null when no contact is set.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Models.Emails;

namespace CircuitManager.Module.Models
{
    public interface IJWPubMail
    {
        Contato? Contato { get; set; }
    }
}
