namespace CircuitManager.Module.Models.Emails
{
    // Marker for objects that can be mailed; it must not derive from IMailMessage.
    public interface IMail { }
}
