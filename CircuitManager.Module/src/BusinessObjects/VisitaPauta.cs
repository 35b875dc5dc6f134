/*
 * Persists one agenda item for a Visita: a subject of unlimited length, its source of up to 500
 * characters and who suggested it, up to 100 characters. It links to its Visita through the
 * Visita-Pautas association. When it is attached to a visit in memory, it takes the next number in
 * that visit's Pautas list as its hidden Ordem, in the same way ConfiguracaoLembrete numbers its
 * reminders.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects
{
    [XafDisplayName("Pauta para a reunião de anciãos")]
    [DefaultProperty("Assunto")]
    [ImageName("BO_Note")]
    [Persistent("VisitaPautas")]
    public class VisitaPauta : DevExpress.Persistent.BaseImpl.BaseObject
    {
        public VisitaPauta(Session session)
            : base(session)
        {
        }

        Visita visita;
        [Association("Visita-Pautas"), Browsable(false)]
        public Visita Visita
        {
            get => visita;
            // Ordem is filled only on a real change of visit made outside XPO loading and saving,
            // with a non-null visit, and while Ordem is still 0. It becomes one more than the
            // highest Ordem among the visit's other items, so items at 0 and 4 give 5. With no
            // other items it stays 0.
            set
            {
                if (SetPropertyValue(nameof(Visita), ref visita, value)
                    && !IsLoading
                    && !IsSaving
                    && value != null
                    && Ordem == 0)
                {
                    Ordem = value.Pautas.Where(i => i != this).Select(i => i.Ordem + 1).DefaultIfEmpty().Max();
                }
            }
        }

        /// <summary>
        /// This value is persisted but hidden from views and editors, and nothing in this class
        /// assigns it.
        /// </summary>
        System.Guid idFormulario;
        [Browsable(false)]
        public System.Guid IdFormulario
        {
            get => idFormulario;
            set => SetPropertyValue(nameof(IdFormulario), ref idFormulario, value);
        }

        /// <summary>
        /// Ordem is hidden in list, detail and lookup views, so users do not edit it there, and its
        /// value comes from the Visita setter or from code.
        /// </summary>
        int ordem;
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        public int Ordem
        {
            get => ordem;
            set => SetPropertyValue(nameof(Ordem), ref ordem, value);
        }

        [Size(SizeAttribute.Unlimited)]
        public string Assunto
        {
            get => assunto;
            set => SetPropertyValue(nameof(Assunto), ref assunto, value);
        }
        string assunto;

        [Size(500)]
        [XafDisplayName("Fonte da matéria")]
        [ToolTip("Onde está a matéria do assunto (publicação, carta, artigo...)")]
        public string Fonte
        {
            get => fonte;
            set => SetPropertyValue(nameof(Fonte), ref fonte, value);
        }
        string fonte;

        [Size(100)]
        [XafDisplayName("Quem sugeriu?")]
        public string QuemSugeriu
        {
            get => quemSugeriu;
            set => SetPropertyValue(nameof(QuemSugeriu), ref quemSugeriu, value);
        }
        string quemSugeriu;
    }
}
