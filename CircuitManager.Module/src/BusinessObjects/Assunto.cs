/*
 * A free-text subject shared across circuits. Each subject can be linked to many Irmao records
 * through the "Assunto-Irmaos" association.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects {
    [DefaultClassOptions, DefaultProperty(nameof(Assunto.Descricao))]
    [ImageName("GrandTotalsOnRowsColumnsPivotTable"), NavigationItem("Tabelas")]
    [XafDisplayName("Assuntos")]
    [Persistent("Assuntos")]
    [CircuitoGlobal()]
    public class Assunto : BaseObject {
        private string descricao;
        /// <summary>
        /// Unlimited size keeps the description from being truncated to a fixed column length.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        [XafDisplayName("Descrição")]
        public string Descricao
        {
            get { return descricao; }
            set { SetPropertyValue(nameof(Descricao), ref descricao, value); }
        }

        /// <summary>
        /// The association name must match the one declared on Irmao.
        /// </summary>
        [Association("Assunto-Irmaos")]
        public XPCollection<Irmao> Irmaos
        {
            get { return GetCollection<Irmao>(nameof(Irmaos)); }
        }

        public Assunto(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
    }
}
