/*
 * Parte is a named part with a required description, owned by a circuit and carrying a hidden
 * ImportId. When a new Parte is created, it is assigned an active Circuito found in its own
 * Session, and it displays itself by Descricao.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using System;

namespace CircuitManager.Module.BusinessObjects
{
    [ImageName("ModelEditor_Action_Modules")]
    [NavigationItem("Tabelas")]
    [XafDisplayName("Partes")]
    [DefaultProperty("Descricao")]
    [Persistent("Partes")]
    [CircuitoScope("Circuito.Ativo")]
    public class Parte : BaseObject
    {
        public Parte(Session session) : base(session) { }

        /// <summary>
        /// Runs only for newly created objects, not loaded ones; if no circuit is active, Circuito
        /// stays null, and if several are, just one is taken.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
        }
        private Guid importId;
        private string descricao;
        private Circuito circuito;
        /// <summary>
        /// Hidden in detail and list views; any editor that does show it lists only active
        /// circuits.
        /// </summary>
        [DataSourceCriteria("Ativo = True"), HideInUI(HideInUI.DetailView | HideInUI.ListView)]
        public Circuito Circuito
        {
            get => circuito;
            set => SetPropertyValue(nameof(Circuito), ref circuito, value);
        }
        [RuleRequiredField, XafDisplayName("Descrição"), Size(100)]
        public string Descricao
        {
            get => descricao;
            set => SetPropertyValue(nameof(Descricao), ref descricao, value);
        }
        [HideInUI(HideInUI.All)]
        public Guid ImportId
        {
            get => importId;
            set => SetPropertyValue(nameof(ImportId), ref importId, value);
        }

        /// <summary>
        /// Returns Descricao, which is null until one is entered.
        /// </summary>
        public override string ToString()
        {
            return Descricao;
        }
    }
}
