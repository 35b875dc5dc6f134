/*
 * Stores one pioneer-school edition per year and ties it to a circuit. A new record is bound to a
 * Circuito with Ativo = true, and saving repeats that lookup when none was found, so a record
 * normally persists with an active circuit. Its Turma rows hang off the EscolaPioneiro-Turmas
 * association. Turma, TurmaDesignacao and TurmaPioneiro reach the circuit through it.
 */
using System.Linq;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;

namespace CircuitManager.Module.BusinessObjects.ESP
{
    [DefaultClassOptions, ImageName("Actions_Book"),DefaultProperty("Descricao")]
    [NavigationItem("Eventos")][XafDisplayName("Escola de Pioneiros")]
    [Persistent("EscolaPioneiros"), CircuitoScope("Circuito.Ativo")]
    public class EscolaPioneiro : BaseObject
    {
        public EscolaPioneiro(Session session) : base(session) { }
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // FindObject returns null when no circuit is active, and with several active ones the
            // criteria does not pick a specific one.
            Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
        }
        protected override void OnSaving()
        {
            // Covers records created while no circuit was active; a Circuito that is already set
            // is kept.
            if (Circuito == null)
                Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
            base.OnSaving();
        }
        #region Props
        private int ano;
        private Circuito circuito;

        [XafDisplayName("Descrição")]
        public string Descricao {
            // Computed and not stored; with Ano left at its default 0 the text ends in "de 0".
            get => $"Escola do Serviço de Pioneiro de {Ano}";
        }
        [HideInUI(HideInUI.All)]
        [DataSourceCriteria("Ativo = True")]
        public Circuito Circuito { get => circuito; set => SetPropertyValue(nameof(Circuito), ref circuito, value); }
        public int Ano { get => ano; set => SetPropertyValue(nameof(Ano), ref ano, value); }

        [Association("EscolaPioneiro-Turmas")]
        public XPCollection<Turma> Turmas { get { return GetCollection<Turma>(nameof(Turmas)); } }
        #endregion
    }
}
