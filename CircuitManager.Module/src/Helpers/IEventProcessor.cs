/*
 * Contract whose Processar takes the current time and returns a ResultadoSincronizacao.
 */
namespace CircuitManager.Module.Helpers
{
    public interface IEventProcessor
    {
        ResultadoSincronizacao Processar(DateTime agora);
    }
}
