/*
 * Privilegio is a catalog entry naming a privilege by a required Descricao. It is linked
 * many-to-many to people through the Irmao-Privilegios association, whose other end is
 * Irmao.Privilegios.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects
{
    [DefaultClassOptions]
    [ImageName("BO_Position_v92")]
    [NavigationItem("Tabelas")]
    [XafDisplayName("Privilégios")]
    [DefaultProperty("Descricao")]
    [Persistent("Privilegios")]
    [CircuitoGlobal]
    public class Privilegio : BaseObject
    {
        public Privilegio(Session session) : base(session) { }
        public override void AfterConstruction() 
        { 
            base.AfterConstruction(); 
        }

        private string descricao;
        [RuleRequiredField]
        [Size(100)]
        [XafDisplayName("Descrição")]
        public string Descricao
        {
            get => descricao;
            set => SetPropertyValue(nameof(Descricao), ref descricao, value);
        }

        /// <summary>
        /// Shares the association name with Irmao.Privilegios, so a person added here also appears
        /// with this privilege in Irmao.Privilegios and Irmao.PrivilegiosAtuais.
        /// </summary>
        [Association("Irmao-Privilegios")]
        [XafDisplayName("Irmãos com esse privilégio")]
        public XPCollection<Irmao> Irmaos
        {
            get
            {
                return GetCollection<Irmao>(nameof(Irmaos));
            }
        }

        /// <summary>
        /// Returns Descricao, the same text lookups show through DefaultProperty.
        /// </summary>
        public override string ToString()
        {
            return Descricao;
        }
    }
}
