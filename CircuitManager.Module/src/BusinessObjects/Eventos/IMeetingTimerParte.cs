/*
 * Contract for a program part tied to an Assembleia and a Parte. It exposes get-only XPO
 * collections of designations and pre-designations, plus a settable RealizaPre flag.
 */
using DevExpress.Xpo;

namespace CircuitManager.Module.BusinessObjects.Eventos
{
    public interface IMeetingTimerParte
    {
        Assembleia Assembleia
        {
            get;
            set;
        }

        XPCollection<ParteProgramaDesignacao> Designacoes
        {
            get;
        }

        XPCollection<PartePreDesignacao> PreDesignacoes 
        { 
            get;
        }

        Parte Parte
        {
            get;
            set;
        }

        bool RealizaPre
        {
            get;
            set;
        }
    }
}
