/*
 * Stores one activity's figures for a visit as a persistent XPO record: a previous and a current
 * value, a second Surdo pair, and a growth ratio computed from each pair without being stored.
 * Each record belongs to one Visita through a two-sided association. Validation requires both the
 * visit and the activity. A second, non-persistent class backs a dialog that picks a congregation
 * and a substitute for a parallel visit. Its congregation list is filtered by a series id that
 * must be set on the object first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;

namespace CircuitManager.Module.BusinessObjects
{
    [ImageName("Action_Chart_Printing_Preview")]
    [NavigationItem("Tabelas"), VisibleInReports, VisibleInDashboards]
    [DefaultProperty(nameof(Atividade))]
    [XafDisplayName("Atividades da Visita")]
    [Persistent("VisitaAtividades")]
    [CircuitoScope("Visita.Serie.Circuito.Ativo")]
    public class VisitaAtividade : BaseObject, IEditorInLoco, INoSort
    {
        double valorSurdo;
        double anteriorSurdo;
        double anterior;
        Visita visita;
        double valor;
        Atividade atividade;

        public VisitaAtividade(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// This is the record-side end of the "Visita-Atividades" association, so assigning a
        /// Visita also places this record in that visit's collection.
        /// </summary>
        [Association("Visita-Atividades"), RuleRequiredField]
        public Visita Visita
        {
            get { return visita; }
            set { SetPropertyValue(nameof(Visita), ref visita, value); }
        }

        [RuleRequiredField]
        public Atividade Atividade
        {
            get { return atividade; }
            set { SetPropertyValue(nameof(Atividade), ref atividade, value); }
        }

        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public double Anterior
        {
            get { return anterior; }
            set { SetPropertyValue(nameof(Anterior), ref anterior, value); }
        }
        
        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public double Valor
        {
            get { return valor; }
            set { SetPropertyValue(nameof(Valor), ref valor, value); }
        }

        /// <summary>
        /// Gives the ratio of Valor to Anterior minus one, so Anterior 80 and Valor 100 give 0.25,
        /// displayed as 25.0%. A zero Anterior returns 0, because dividing would give infinity or
        /// NaN.
        /// </summary>
        [ModelDefault("DisplayFormat", "#,##0.0%")]
        public double Crescimento
        {
            get
            {
                if (Anterior == 0)
                {
                    return 0;
                }

                return (Valor / Anterior) - 1;
            }
        }

        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public double AnteriorSurdo
        {
            get { return anteriorSurdo; }
            set { SetPropertyValue(nameof(AnteriorSurdo), ref anteriorSurdo, value); }
        }
        
        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public double ValorSurdo
        {
            get { return valorSurdo; }
            set { SetPropertyValue(nameof(ValorSurdo), ref valorSurdo, value); }
        }

        /// <summary>
        /// Uses the same rule on the Surdo pair: AnteriorSurdo 40 and ValorSurdo 30 give -0.25,
        /// shown as -25.0%.
        /// </summary>
        [ModelDefault("DisplayFormat", "#,##0.0%")]
        public double CrescimentoSurdo
        {
            get
            {
                if (AnteriorSurdo == 0)
                {
                    return 0;
                }

                return (ValorSurdo / AnteriorSurdo) - 1;
            }
        }

        public override string ToString()
        {
            return Atividade.Descricao;
        }
    }

    [DomainComponent]
    [XafDisplayName("Visita Pararela")]
    [ImageName("BO_Task")]
    public class VisitaPararelaDialogObject
    {
        [Browsable(false)]
        public Guid SeieOid { get; set; }

        /// <summary>
        /// Lookup offers only active congregations in active circuits that have no visit whose
        /// Serie.Oid equals this object's SeieOid.
        /// </summary>
        [XafDisplayName("Congregação")]
        [ToolTip("Escolha a congregação que receberá a visita paralela do substituto")]
        [DataSourceCriteria("[Ativa] = True And [Circuito.Ativo] = True And [Visitas][[Serie.Oid] = '@This.SeieOid'].Count() = 0")]
        [RuleRequiredField]
        public Congregacao Congregacao { get; set; }

        /// <summary>
        /// Lookup lists only Irmao records flagged SupSubstituto.
        /// </summary>
        [XafDisplayName("Sup. Substituto")]
        [ToolTip("Escolha a sup. substituto que fará a visita paralela")]
        [DataSourceCriteria("SupSubstituto = True"), RuleRequiredField]
        public Irmao SupSubstitutoParalelo { get; set; }
    }
}
