/*
 * Day and shift enums for congress events; EventoTurno is also what a school assignment's Turno
 * returns.
 */
using DevExpress.ExpressApp.DC;

namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos
{
    public enum CongressoDia
    {
        Sexta,
        [XafDisplayName("Sábado")]
        Sabado,
        Domingo
    }

    public enum EventoTurno
    {
        [XafDisplayName("Manhã")]
        Manha,
        Tarde
    }
}
