/*
 * Contract that builds an AgendaPlanejada from an object space and a supplied current time.
 */
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Helpers
{
    public interface IEventGenerator
    {
        AgendaPlanejada GerarEventos(IObjectSpace objectSpace, DateTime agora);
    }
}
