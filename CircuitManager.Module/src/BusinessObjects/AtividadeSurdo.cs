/*
 * Holds one set of meeting averages and people counts, each kept as a general figure and a
 * deaf-only figure, attached to a Visita. It is an XAF domain component that implements the entity
 * and change-notification interfaces itself rather than deriving from an XPO base class. Its key
 * is a Guid assigned in the constructor. Every stored figure is a plain auto-property with no
 * change notification of its own. One figure, the total of graduates, is computed on read from two
 * stored counts.
 */
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects
{
    [DomainComponent]
    [DefaultClassOptions]
    public class AtividadeSurdo : IXafEntityObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged; with no argument the compiler supplies the calling member's
        /// name, so a call from inside a setter reports that property.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Assigning the Guid here gives each instance its key at creation, before XAF ever asks
        /// for it.
        /// </summary>
        public AtividadeSurdo() { Oid = Guid.NewGuid(); }

        /// <summary>
        /// Marked as the XAF key so objects of this type can be identified, and hidden from
        /// generated views.
        /// </summary>
        [DevExpress.ExpressApp.Data.Key]
        [Browsable(false)]
        public Guid Oid { get; set; }

        public Visita Visita { get; set; }
        public double MediaGeralReuniaoMeioSemana { get; set; }
        public double MediaSurdosReuniaoMeioSemana { get; set; }
        public double MediaGeralReuniaoFimDeSemana { get; set; }
        public double MediaSurdosReuniaoFimDeSemana { get; set; }

        public double QuantidadePublicadoresGeral { get; set; }
        public double QuantidadePublicadoresSurdos { get; set; }
        public double QuantidadePublicadoresNaoEntendemPortugues { get; set; }

        public double QuantidadePioneirosRegularesGeral { get; set; }
        public double QuantidadePioneirosRegularesSurdos { get; set; }

        public double QuantidadeServosMinisteriaisGeral { get; set; }
        public double QuantidadeServosMinisteriaisSurdos { get; set; }

        public double QuantidadeAncioesGeral { get; set; }
        public double QuantidadeAncioesSurdos { get; set; }

        /// <summary>
        /// Has no setter and is recomputed on every read; for example, 3 EBCC plus 2 EER gives 5.
        /// </summary>
        public double QuantidadeFormadosGeral => QuantidadeFormadosEBCC + QuantidadeFormadosEER;
        public double QuantidadeFormadosEBCC { get; set; }
        public double QuantidadeFormadosEER { get; set; }

        public double QuantidadePioneirosEspeciaisGeral { get; set; }
        public double QuantidadePioneirosEspeciaisSurdos { get; set; }

        public double QuantidadeEstudantesBibliaSurdosNativos { get; set; }
        public double QuantidadeSurdosNativosTerritorio { get; set; }
        public double QuantidadeEnderecosSurdosNativos { get; set; }

        /// <summary>
        /// The interface requires these lifecycle hooks; here they do nothing.
        /// </summary>
        void IXafEntityObject.OnCreated() { }
        void IXafEntityObject.OnLoaded() { }
        void IXafEntityObject.OnSaving() { }
        public event PropertyChangedEventHandler PropertyChanged;
    }    
}
