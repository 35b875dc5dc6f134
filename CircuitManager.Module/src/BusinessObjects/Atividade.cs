/*
 * Defines an activity within a TipoAtividade group, with an order, an active flag and a system
 * lock. Locked activities keep their name and group read-only in the UI and cannot be deleted.
 * Activities already referenced by any VisitaAtividade also cannot be deleted; the rule messages
 * point users to clearing Ativo instead. On save, the pair of Tipo and Descricao must be unique.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.ConditionalAppearance;
using CircuitManager.Module.Models;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects
{
    [DefaultProperty(nameof(Atividade.Descricao))]
    [ImageName("Action_Chart_Options"), NavigationItem("Tabelas")]
    [XafDisplayName("Atividades")]
    [Persistent("Atividades")]
    [VisibleInReports()]
    [VisibleInDashboards()]
    // Atividades que o sistema usa: nome e grupo travados para a tela.
    [Appearance("AtividadeDoSistema", AppearanceItemType = "ViewItem", Criteria = "Bloqueado = True", Enabled = false, TargetItems = "Descricao;Tipo")]
    // Atividades do sistema não podem ser excluídas.
    [RuleCriteria("AtividadeDoSistemaNaoExclui", DefaultContexts.Delete, "Bloqueado = False", CustomMessageTemplate = "'{TargetObject}' é uma atividade do sistema e não pode ser excluída. Se não quiser usá-la, desmarque 'Ativo'.")]
    [RuleCriteria("AtividadeEmUsoNaoExclui", DefaultContexts.Delete, "EmUso = False", CustomMessageTemplate = "'{TargetObject}' já tem valores em visitas. Para não perder esse histórico, desmarque 'Ativo' em vez de excluir.")]
    [RuleCombinationOfPropertiesIsUnique("AtividadeUnicaNoGrupo", DefaultContexts.Save, "Tipo, Descricao", CustomMessageTemplate = "Já existe uma atividade com esse nome neste grupo.")]
    [CircuitoGlobal()]
    public class Atividade : BaseObject, INoSort
    {
        private bool bloqueado;
        private TipoAtividade tipo;
        private int ordem;
        private bool ativo;
        private string descricao;

        [RuleRequiredField]
        [Association("TipoAtividade-Atividades")]
        public TipoAtividade Tipo
        {
            get { return tipo; }
            set { SetPropertyValue(nameof(Tipo), ref tipo, value); }
        }

        [RuleRequiredField]
        [Size(100)]
        public string Descricao
        {
            get { return descricao; }
            set { SetPropertyValue(nameof(Descricao), ref descricao, value); }
        }

        public int Ordem
        {
            get { return ordem; }
            set { SetPropertyValue(nameof(Ordem), ref ordem, value); }
        }

        public bool Ativo
        {
            get { return ativo; }
            set { SetPropertyValue(nameof(Ativo), ref ativo, value); }
        }

        /// <summary>
        /// Read-only in the UI. It drives both the appearance lock and the delete rule.
        /// </summary>
        [XafDisplayName("Do sistema")]
        [ModelDefault("AllowEdit", "False")]
        [ToolTip("Atividade usada nos cálculos do sistema: o nome e o grupo não podem ser alterados.")]
        public bool Bloqueado
        {
            get { return bloqueado; }
            set { SetPropertyValue(nameof(Bloqueado), ref bloqueado, value); }
        }

        /// <summary>
        /// New objects return false without a query. Otherwise the property counts the
        /// VisitaAtividade rows that point to this activity, and a count of 3, for example, makes
        /// it true. It is hidden from the UI but read by the delete rule.
        /// </summary>
        [Browsable(false)]
        public bool EmUso => !Session.IsNewObject(this) &&
                             Convert.ToInt32(Session.Evaluate<VisitaAtividade>(
                                 CriteriaOperator.Parse("Count()"),
                                 CriteriaOperator.Parse("Atividade = ?", this))) > 0;

        public Atividade(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New activities start active.
            Ativo = true;
        }

        public override string ToString()
        {
            // Returns null until Descricao is set.
            return Descricao;
        }
    }
}
