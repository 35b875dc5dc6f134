/*
 * Holds the helper link rows for departments, plus a small style lookup.
 * DepartamentoParteAjudantePermanente attaches a helper to one DepartamentoParte, and its lookup
 * offers only people from the same Parte. DepartamentoAjudantePermanente attaches a helper
 * directly to a Departamento, filtered only by active circuit. MeetingTimerStyle is a lightweight
 * XPO object with a GUID key and a label.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.Eventos {

    /// <summary>
    /// Child of the aggregated DepartamentoParte.Ajudantes collection. CircuitoScope receives the
    /// path Departamento.Parte.Circuito.Ativo.
    /// </summary>
    [ImageName("BO_Department")]
    [XafDisplayName("Ajudantes do Permanente")]
    [DefaultProperty("Ajudantes")]
    [Persistent("DepartamentoParteAjudantePermanentes")]
    [CircuitoScope("Departamento.Parte.Circuito." + nameof(Circuito.Ativo))]
    public class DepartamentoParteAjudantePermanente : BaseObject, IEditorInLoco {

        public DepartamentoParteAjudantePermanente(Session session)
            : base(session) {
        }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        [Association("DepartamentoParte-AjudantePermanente")]
        public DepartamentoParte Departamento {
            get => departamento;
            set => SetPropertyValue(nameof(Departamento), ref departamento, value);
        }

        [RuleRequiredField]
        [XafDisplayName("Assistente do Departamento")]
        [DataSourceCriteria($"{nameof(Irma)} = False" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Parte)}.Oid = '@This.{nameof(Departamento)}.{nameof(DepartamentoParte.Parte)}.Oid'")]
        public Irmao Ajudante {
            get => ajudante;
            set => SetPropertyValue(nameof(Ajudante), ref ajudante, value);
        }

        private DepartamentoParte departamento;
        private Irmao ajudante;
    }

    /// <summary>
    /// Child of the hidden Departamento.Ajudantes collection. Its CircuitoScope path runs through
    /// the chosen Ajudante's congregation to the circuit's active flag, not through Departamento.
    /// </summary>
    [ImageName("BO_Department")]
    [XafDisplayName("Ajudantes do Permanente")]
    [DefaultProperty("Ajudantes ")]
    [Persistent("DepartamentoAjudantePermanentes")]
    [CircuitoScope("Ajudante." + nameof(Irmao.Congregacao) + "." + nameof(Congregacao.Circuito) + "." + nameof(Circuito.Ativo))]
    public class DepartamentoAjudantePermanente : BaseObject, IEditorInLoco {

        public DepartamentoAjudantePermanente(Session session)
            : base(session) {
        }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        [Association("Departamento-AjudantePermanente")]
        public Departamento Departamento {
            get => departamento;
            set => SetPropertyValue(nameof(Departamento), ref departamento, value);
        }

        /// <summary>
        /// Unlike the per-Parte helper, this lookup is not required and has no Parte filter.
        /// </summary>
        [XafDisplayName("Assistente do Departamento")]
        [DataSourceCriteria($"{nameof(Irma)} = False" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True")]
        public Irmao Ajudante {
            get => ajudante;
            set => SetPropertyValue(nameof(Ajudante), ref ajudante, value);
        }

        private Departamento departamento;
        private Irmao ajudante;
    }

    /// <summary>
    /// XPLiteObject omits the deferred-deletion and optimistic-locking fields that BaseObject
    /// carries, so the table holds only the key and the label.
    /// </summary>
    [DefaultProperty(nameof(Label))]
    [Persistent("MeetingTimerStyles")]
    public class MeetingTimerStyle : DevExpress.Xpo.XPLiteObject {
        public MeetingTimerStyle(Session session)
            : base(session) {
        }

        /// <summary>
        /// AutoGenerate makes XPO assign a new Guid when the object is first saved.
        /// </summary>
        [Key(AutoGenerate = true)]
        [Browsable(false)]
        public Guid Oid { get; set; }
        [Size(100)]
        public string Label {
            get => label;
            set => SetPropertyValue(nameof(Label), ref label, value);
        }

        private string label;
    }

}
