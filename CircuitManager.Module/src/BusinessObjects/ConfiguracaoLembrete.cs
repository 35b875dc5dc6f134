/*
 * Persists a reminder entry with an icon, a title of up to 100 characters and free text, and links
 * it to one Configuracao through the Configuracao-Lembretes association. When the entry is first
 * attached to a parent in memory, the Configuracao setter gives it the next position in that
 * parent's Lembretes list and stores it in the hidden Ordem column.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects
{
    [XafDisplayName("Lembretes ao coordenador")]
    [DefaultProperty("Titulo")]
    [ImageName("BO_Note")]
    [Persistent("ConfiguracaoLembretes")]
    public class ConfiguracaoLembrete : DevExpress.Persistent.BaseImpl.BaseObject
    {
        public ConfiguracaoLembrete(Session session)
            : base(session)
        {
        }

        Configuracao configuracao;
        [Association("Configuracao-Lembretes"), Browsable(false)]
        public Configuracao Configuracao
        {
            get => configuracao;
            // Ordem is assigned only when the reference really changed, XPO is neither loading nor
            // saving the object, a parent is set and Ordem is still 0, so stored or explicit
            // positions are kept. For example, siblings at 0, 1 and 2 map to 1, 2 and 3, giving 3.
            // An empty list gives 0 through DefaultIfEmpty.
            set
            {
                if (SetPropertyValue(nameof(Configuracao), ref configuracao, value)
                    && !IsLoading
                    && !IsSaving
                    && value != null
                    && Ordem == 0)
                {
                    // This entry is left out in case the collection already holds it.
                    Ordem = value.Lembretes.Where(i => i != this).Select(i => i.Ordem + 1).DefaultIfEmpty().Max();
                }
            }
        }

        int ordem;
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        public int Ordem
        {
            get => ordem;
            set => SetPropertyValue(nameof(Ordem), ref ordem, value);
        }

        [XafDisplayName("Ícone")]
        public LembreteIcone Icone
        {
            get => icone;
            set => SetPropertyValue(nameof(Icone), ref icone, value);
        }
        LembreteIcone icone;

        [Size(100)]
        [XafDisplayName("Título")]
        public string Titulo
        {
            get => titulo;
            set => SetPropertyValue(nameof(Titulo), ref titulo, value);
        }
        string titulo;

        [Size(SizeAttribute.Unlimited)]
        public string Texto
        {
            get => texto;
            set => SetPropertyValue(nameof(Texto), ref texto, value);
        }
        string texto;
    }
}
