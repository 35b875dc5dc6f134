/*
 * Persistent record for one unit of the pioneer school: a description and a theme, each capped at
 * 100 characters by Size, plus a section and a weekday held as EventSection and EventDayOfWeek
 * values. It has no behaviour of its own. Each setter goes through SetPropertyValue, so XPO tracks
 * the change and raises notifications. Descricao is the default display text.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace CircuitManager.Module.BusinessObjects.ESP
{
    [DefaultClassOptions, ImageName("EnableClustering"), DefaultProperty("Descricao")]
    [NavigationItem("Eventos/Escola de Pioneiros")]
    [XafDisplayName("Unidades"), Persistent("EscolaUnidades")]
    public class EscolaUnidade : BaseObject
    {
        public EscolaUnidade(Session session) : base(session) { }

        private EventSection secao;
        private string tema;
        private string descricao;
        private EventDayOfWeek dia;

        [XafDisplayName("Descrição"), Size(100)]
        public string Descricao { get => descricao; set => SetPropertyValue(nameof(Descricao), ref descricao, value); }

        [Size(100)]
        public string Tema { get => tema; set => SetPropertyValue(nameof(Tema), ref tema, value); }

        [XafDisplayName("Seção")]
        public EventSection Secao { get => secao; set => SetPropertyValue(nameof(Secao), ref secao, value); }
        public EventDayOfWeek Dia { get => dia; set => SetPropertyValue(nameof(Dia), ref dia, value); }
    }
}
