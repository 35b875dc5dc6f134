/*
 * Persists one person's recommendation record and attaches it to a Visita through the
 * Visita-Recomendacoes association. Each record holds a full name of up to 100 characters,
 * optional birth and baptism dates, nullable enum choices for Para and Tipo, yes/no answers about
 * family and past status, a free-text description and the NaoAprovada flag. Attaching a record to
 * a visit in memory gives it the next position in that visit's Recomendacoes list through the
 * Visita setter, and that position is kept in the hidden Ordem column.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects
{
    [XafDisplayName("Recomendações de anciãos e servos")]
    [DefaultProperty("Nome")]
    [ImageName("BO_Employee")]
    [Persistent("VisitaRecomendacoes")]
    public class VisitaRecomendacao : DevExpress.Persistent.BaseImpl.BaseObject
    {
        public VisitaRecomendacao(Session session)
            : base(session)
        {

        }

        Visita visita;
        [Association("Visita-Recomendacoes"), Browsable(false)]
        public Visita Visita
        {
            get => visita;
            // Numbering runs only when SetPropertyValue reports an actual change, the object is
            // not being loaded or saved by XPO, a visit is given and Ordem is still 0. This way
            // records read from the database, or given an order beforehand, keep their position.
            set
            {
                if (SetPropertyValue(nameof(Visita), ref visita, value)
                    && !IsLoading
                    && !IsSaving
                    && value != null
                    && Ordem == 0)
                {
                    // The record itself is excluded so it does not count its own Ordem if the
                    // collection already contains it. For example, siblings at 0 and 1 become 1
                    // and 2, so this record gets 2. With no siblings, DefaultIfEmpty makes Max
                    // return 0.
                    Ordem = value.Recomendacoes.Where(i => i != this).Select(i => i.Ordem + 1).DefaultIfEmpty().Max();
                }
            }
        }

        /// <summary>
        /// This identifier is stored but hidden from the UI, and this class never assigns it.
        /// </summary>
        System.Guid idFormulario;
        [Browsable(false)]
        public System.Guid IdFormulario
        {
            get => idFormulario;
            set => SetPropertyValue(nameof(IdFormulario), ref idFormulario, value);
        }

        /// <summary>
        /// The Visita setter treats zero as unassigned. A record that got 0 as the first of its
        /// visit is therefore renumbered if it is later moved to another visit while still at 0.
        /// </summary>
        int ordem;
        [VisibleInListView(false), VisibleInDetailView(false), VisibleInLookupListView(false)]
        public int Ordem
        {
            get => ordem;
            set => SetPropertyValue(nameof(Ordem), ref ordem, value);
        }

        [Size(100)]
        [XafDisplayName("Nome completo")]
        public string Nome
        {
            get => nome;
            set => SetPropertyValue(nameof(Nome), ref nome, value);
        }
        string nome;

        /// <summary>
        /// Both dates are nullable, so a record can be saved without them, and null means no date
        /// was entered.
        /// </summary>
        [XafDisplayName("Dt. nasc.")]
        public System.DateTime? DataNascimento
        {
            get => dataNascimento;
            set => SetPropertyValue(nameof(DataNascimento), ref dataNascimento, value);
        }
        System.DateTime? dataNascimento;

        [XafDisplayName("Dt. batismo")]
        public System.DateTime? DataBatismo
        {
            get => dataBatismo;
            set => SetPropertyValue(nameof(DataBatismo), ref dataBatismo, value);
        }
        System.DateTime? dataBatismo;

        /// <summary>
        /// Para and Tipo are nullable enums, so null means nothing was chosen instead of silently
        /// defaulting to the enum's first member.
        /// </summary>
        [XafDisplayName("Ancião ou servo")]
        public RecomendacaoPara? Para
        {
            get => para;
            set => SetPropertyValue(nameof(Para), ref para, value);
        }
        RecomendacaoPara? para;

        [XafDisplayName("Tipo")]
        public RecomendacaoTipo? Tipo
        {
            get => tipo;
            set => SetPropertyValue(nameof(Tipo), ref tipo, value);
        }
        RecomendacaoTipo? tipo;

        /// <summary>
        /// These yes/no answers cannot be left blank, unlike the nullable fields above, and a new
        /// record starts with all of them false.
        /// </summary>
        [XafDisplayName("Casado?")]
        public bool Casado
        {
            get => casado;
            set => SetPropertyValue(nameof(Casado), ref casado, value);
        }
        bool casado;

        [XafDisplayName("Possui filhos?")]
        public bool PossuiFilhos
        {
            get => possuiFilhos;
            set => SetPropertyValue(nameof(PossuiFilhos), ref possuiFilhos, value);
        }
        bool possuiFilhos;

        [XafDisplayName("Faz adoração em família?")]
        public bool AdoracaoFamilia
        {
            get => adoracaoFamilia;
            set => SetPropertyValue(nameof(AdoracaoFamilia), ref adoracaoFamilia, value);
        }
        bool adoracaoFamilia;

        [XafDisplayName("Já foi recomendado antes?")]
        public bool RecomendadoAntes
        {
            get => recomendadoAntes;
            set => SetPropertyValue(nameof(RecomendadoAntes), ref recomendadoAntes, value);
        }
        bool recomendadoAntes;

        [XafDisplayName("Já foi removido?")]
        public bool Removido
        {
            get => removido;
            set => SetPropertyValue(nameof(Removido), ref removido, value);
        }
        bool removido;

        [XafDisplayName("Descrição")]
        [Size(SizeAttribute.Unlimited)]
        public string Descricao
        {
            get => descricao;
            set => SetPropertyValue(nameof(Descricao), ref descricao, value);
        }
        string descricao;

        /// <summary>
        /// This flag defaults to false, so a new recommendation is treated as approved until
        /// someone marks it.
        /// </summary>
        [XafDisplayName("Não aprovada")]
        [ToolTip("Marque quando a recomendação não for aprovada: ela não entra na Carta de Designação e Remoção.")]
        public bool NaoAprovada
        {
            get => naoAprovada;
            set => SetPropertyValue(nameof(NaoAprovada), ref naoAprovada, value);
        }
        bool naoAprovada;
    }
}
