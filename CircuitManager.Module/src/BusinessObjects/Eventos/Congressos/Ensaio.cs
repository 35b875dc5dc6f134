/*
 * Stores one rehearsal of a congress, with a description, date and time, and place. It is linked
 * to its congress through the Congresso-Ensaios association. CongressoPrograma items can point to
 * a rehearsal through their Ensaio property, while the rehearsal itself holds no list of those
 * items.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.Models.Emails;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos
{

    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("ProductSpecificationsSummary")]
    [XafDisplayName("Ensaios")]
    [DefaultProperty("DataHora")]
    [Persistent("Ensaios")]
    [CircuitoScope("Congresso.Circuito.Ativo")]

    public class Ensaio : BaseObject, IEditorInLoco, IMail
    {
        private string descricap;
        private Congresso congresso;
        private string local;
        private DateTime dataHora;

        public Ensaio(Session session) : base(session) { }

        /// <summary>
        /// Only calls the base, so DataHora starts as DateTime.MinValue until the user sets it.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

        }


        /// <summary>
        /// Hidden, and its lookup is limited to congresses whose circuit is active. The association
        /// name pairs it with Congresso.Ensaios.
        /// </summary>
        [Association("Congresso-Ensaios")]
        [HideInUI]
        [DataSourceCriteria("Circuito.Ativo = True")]
        public Congresso Congresso
        {
            get => congresso;
            set => SetPropertyValue(nameof(Congresso), ref congresso, value);
        }

        [XafDisplayName("Descrição")]
        [Size(100)]
        public string Descricao
        {
            get => descricap;
            set => SetPropertyValue(nameof(Descricao), ref descricap, value);
        }


        /// <summary>
        /// Both the edit mask and the display format use day, month, year, hours and minutes on a
        /// 24-hour clock, so seconds are neither entered nor shown.
        /// </summary>
        [ModelDefault("EditMask", "dd/MM/yyyy HH:mm")]
        [ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
        public DateTime DataHora
        {
            get => dataHora;
            set => SetPropertyValue(nameof(DataHora), ref dataHora, value);
        }

        [Size(100)]
        public string Local
        {
            get => local;
            set => SetPropertyValue(nameof(Local), ref local, value);
        }
    }
}
