/*
 * Identifies an object by its Guid and type name, together with an agenda Guid.
 */
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Models
{
    public interface IShowRegister
    {
        Guid ObjectOid { get; set; }
        Guid AgendaOid { get; set; }
        string ObjectTypeName { get; set; }
    }
}
