/*
 * Contract implemented by EscolaMinisterioReinoProgramaDesignacao, covering the assigned Irmao, a
 * free-text name, a substitute, and read-only access to the program item it belongs to.
 */
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using DevExpress.Xpo;
using System.Reflection.Emit;

namespace CircuitManager.Module.BusinessObjects.Eventos
{
    public interface IMeetingTimerDesignacao
    {
        Irmao Designado 
        { 
            get; 
            set; 
        }

        string DesignadoNome
        {
            get; set;
        }

        Irmao Substituto
        {
            get; set;
        }
        IMeetingTimerPrograma MeetingTimerPrograma { get; }
    }
}
