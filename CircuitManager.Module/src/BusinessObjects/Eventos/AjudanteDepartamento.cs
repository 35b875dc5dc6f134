/*
 * Links one helper, an Irmao, to a ParteDepartamento through the Departamento-Ajudantes
 * association, so each row is one entry in that department's helper list. The picker offers only
 * men whose congregation's circuit is active. The path given to CircuitoScope walks Departamento,
 * Parte and Assembleia to reach the circuit.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;

namespace CircuitManager.Module.BusinessObjects.Eventos
{
    [ImageName("BO_Department"), DefaultProperty("Ajudante")]
    [XafDisplayName("Ajudantes do Departamento"), Persistent("AjudanteDepartamentos")]
    [CircuitoScope("Departamento.Parte.Assembleia.Circuito.Ativo")]
    public class AjudanteDepartamento : BaseObject , IEditorInLoco
    {
        public AjudanteDepartamento(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #region Props
        private ParteDepartamento departamento;
        private Irmao ajudante;

        [Association("Departamento-Ajudantes")]
        public ParteDepartamento Departamento { get => departamento; set => SetPropertyValue(nameof(Departamento), ref departamento, value); }

        /// <summary>
        /// A person with no Congregacao has no circuit on this path and is left out of the picker.
        /// </summary>
        [DataSourceCriteria("Irma = False And Congregacao.Circuito.Ativo = True")]
        public Irmao Ajudante { get => ajudante; set => SetPropertyValue(nameof(Ajudante), ref ajudante, value); }
        #endregion
    }
}
