/*
 * Defines a simple lookup of participation kinds. Each kind has a required description and a
 * required abbreviation, each stored in up to 100 characters. ConfiguracaoParticipacao references
 * it to pair a participation kind with its report layouts.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.Eventos
{
    [DefaultClassOptions]

    [ImageName("BO_MyDetails")]
    [NavigationItem("Sistema")]
    [XafDisplayName("Participação")]
    [DefaultProperty(nameof(Descricao))]
    [Persistent("Participacoes")]
    public class Participacao : BaseObject
    {
        public Participacao(Session session)
            : base(session)
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Both text fields use RuleRequiredField, so a Participacao with an empty Descricao or
        /// Abreviatura fails validation on save.
        /// </summary>
        [RuleRequiredField]
        [XafDisplayName("Descrição")]
        [Size(100)]
        public string Descricao
        {
            get { return descricao; }
            set { SetPropertyValue(nameof(Descricao), ref descricao, value); }
        }

        [RuleRequiredField]
        [Size(100)]
        public string Abreviatura
        {
            get { return abreviatura; }
            set { SetPropertyValue(nameof(Abreviatura), ref abreviatura, value); }
        }

        private string abreviatura;
        private string descricao;
    }
}
