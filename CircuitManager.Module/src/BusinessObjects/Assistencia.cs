/*
 * Holds one month's attendance figures for a Visita: midweek, weekend and deaf weekend counts. The
 * text shown for a record is built from the midweek and weekend counts only. The class implements
 * INoSort, IHideToolBar and IEditorInLoco.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.DC;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;

namespace CircuitManager.Module.BusinessObjects {
    [DefaultProperty(nameof(Assistencia.Descricao))]
    [ImageName("Enum"), NavigationItem("Tabelas")]
    [XafDisplayName("Assistências")]
    [Persistent("Assistencia")]
    [VisibleInReports()]
    [VisibleInDashboards()]
    [CircuitoScope("Visita.Serie.Circuito.Ativo")]
    public class Assistencia : BaseObject, INoSort, IHideToolBar, IEditorInLoco {
        private DateTime? mes;
        private int meioSemana;
        private int finalSemanaSurdos;
        private Visita visita;
        private int finalSemana;
        [Association("Visita-Assistencias")]
        public Visita Visita
        {
            get { return visita; }
            set { SetPropertyValue(nameof(Visita), ref visita, value); }
        }
        /// <summary>
        /// Nullable month. Only the month and year are displayed, and the field is not editable in
        /// the UI.
        /// </summary>
        [XafDisplayName("Mês"), ModelDefault("DisplayFormat", "{0:MMM/yyyy}"), ModelDefault("AllowEdit", "False")]
        public DateTime? Mes
        {
            get { return mes; }
            set { SetPropertyValue(nameof(Mes), ref mes, value); }
        }
        /// <summary>
        /// The format inserts group separators, so 1234 is shown as 1,234 in cultures that use a
        /// comma.
        /// </summary>
        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public int MeioSemana
        {
            get { return meioSemana; }
            set { SetPropertyValue(nameof(MeioSemana), ref meioSemana, value); }
        }

        /// <summary>
        /// For example, 85 midweek and 120 weekend give "85-120". FinalSemanaSurdos is not
        /// included.
        /// </summary>
        public String Descricao => $"{MeioSemana}-{FinalSemana}";
        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public int FinalSemana
        {
            get { return finalSemana; }
            set { SetPropertyValue(nameof(FinalSemana), ref finalSemana, value); }
        }
        [ModelDefault("DisplayFormat", "#,#,##0.#")]
        public int FinalSemanaSurdos
        {
            get { return finalSemanaSurdos; }
            set { SetPropertyValue(nameof(FinalSemanaSurdos), ref finalSemanaSurdos, value); }
        }

        public Assistencia(Session session) : base(session) { }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        public override string ToString()
        {

            return Descricao;
        }
    }
}
