/*
 * Defines the persisted congress record that ties a circuit to its program items, people,
 * rehearsals, responsibilities and presidencies through XPO associations whose other ends are
 * declared on those classes. A new congress is attached to the circuit whose Ativo flag is true,
 * and OnSaving repeats that lookup if Circuito is still empty. InicioTarde is the cut-off that
 * CongressoPrograma.Turno reads to split items into morning and afternoon. AssistentesLivres
 * derives, on each read, the accepted assistants not yet placed in any presidency.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.Models.Emails;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos
{
    [DefaultClassOptions]
    [ImageName("congresso")]
    [NavigationItem("Eventos")]
    [XafDisplayName("Congresso")]
    [DefaultProperty("Tema")]
    [Persistent("Congressos")]
    [CircuitoScope("Circuito.Ativo")]
    public class Congresso : BaseObject, IMail
    {
        private TimeOnly inicioTarde;
        private string local;
        private string distributionList;
        private DateTime eendDate;
        private DateTime startDate;
        private string name;
        private int serviceYear;
        private Circuito circuito;
        private string tema;
        private Color corContraste;
        private Color corFundo;

        public Congresso(Session session) : base(session)
        {
        }

        /// <summary>
        /// Runs only for objects newly created in code or the UI, not for ones loaded from the
        /// database, so existing congresses keep their stored values.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // FindObject returns the first circuit matching Ativo = true, or null when none
            // exists, which leaves Circuito empty until OnSaving tries again.
            Circuito = Session.FindObject<Circuito>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = true"));
            // Default afternoon start: with 13:00, a program item starting at 12:59 counts as
            // morning and one at 13:00 as afternoon in CongressoPrograma.Turno.
            InicioTarde = new TimeOnly(13, 00);
        }


        protected override void OnSaving()
        {

            // Covers congresses built while no circuit was active, or whose Circuito was cleared.
            // An existing value is never overwritten, and the lookup runs before base.OnSaving.
            if (Circuito == null)
                Circuito = Session.FindObject<Circuito>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Ativo = true"));
            base.OnSaving();
        }


        /// <summary>
        /// Child classes filter their Congresso lookups with Circuito.Ativo = True, which is
        /// evaluated through this property.
        /// </summary>
        [HideInUI]
        public Circuito Circuito
        {
            get => circuito;
            set => SetPropertyValue(nameof(Circuito), ref circuito, value);
        }

        [XafDisplayName("Nome")]
        [Size(100)]
        public string Name
        {
            get => name;
            set => SetPropertyValue(nameof(Name), ref name, value);
        }
        [RuleRequiredField]
        [Size(100)]
        public string Tema
        {
            get => tema;
            set => SetPropertyValue(nameof(Tema), ref tema, value);
        }


        [XafDisplayName("Data Inicial")]
        public DateTime StartDate
        {
            get => startDate;
            set => SetPropertyValue(nameof(StartDate), ref startDate, value);
        }

        [XafDisplayName("Data Final")]
        public DateTime EendDate
        {
            get => eendDate;
            set => SetPropertyValue(nameof(EendDate), ref eendDate, value);
        }

        [XafDisplayName("Ano de Serviço")]

        public int ServiceYear
        {
            get => serviceYear;
            set => SetPropertyValue(nameof(ServiceYear), ref serviceYear, value);
        }



        [XafDisplayName("Lista de distribuição")]
        [Size(100)]
        public string DistributionList
        {
            get => distributionList;
            set => SetPropertyValue(nameof(DistributionList), ref distributionList, value);
        }

        /// <summary>
        /// Stored as TimeOnly but compared by ticks with the TimeSpan Inicio of each program item,
        /// so both must count time since midnight.
        /// </summary>
        [XafDisplayName("Início da tarde")]
        [ToolTip("Informe o horário de início do programa da tarde")]
        public TimeOnly InicioTarde
        {
            get => inicioTarde;
            set => SetPropertyValue(nameof(InicioTarde), ref inicioTarde, value);
        }

        [Size(100)]
        public string Local
        {
            get => local;
            set => SetPropertyValue(nameof(Local), ref local, value);
        }


        /// <summary>
        /// Both report colors go through ColorValueConverter for persistence instead of being
        /// stored as a Color directly.
        /// </summary>
        [DevExpress.ExpressApp.Model.Required]
        [ToolTip("Cor do fundo nos relatórios.")]
        [ValueConverter(typeof(ColorValueConverter))]
        public Color CorFundo { get => corFundo; set => SetPropertyValue(nameof(CorFundo), ref corFundo, value); }


        [DevExpress.ExpressApp.Model.Required]
        [ToolTip("Cor de contraste nos relatórios.")]
        [ValueConverter(typeof(ColorValueConverter))]
        public Color CorContraste { get => corContraste; set => SetPropertyValue(nameof(CorContraste), ref corContraste, value); }

        /// <summary>
        /// Each association name must match the one on the child's Congresso property, for example
        /// Congresso-Programas on CongressoPrograma.Congresso, or XPO cannot pair the two ends.
        /// </summary>
        [XafDisplayName("Programa")]
        [Association("Congresso-Programas")]
        public XPCollection<CongressoPrograma> Programas
        {
            get { return GetCollection<CongressoPrograma>("Programas"); }
        }



        [Association("Congresso-Pessoas")]
        public XPCollection<CongressoPessoa> Pessoas
        {
            get { return GetCollection<CongressoPessoa>("Pessoas"); }
        }



        [Association("Congresso-Ensaios")]
        public XPCollection<Ensaio> Ensaios
        {
            get { return GetCollection<Ensaio>("Ensaios"); }
        }

        [Association("Congresso-Responsabilidades")]
        public XPCollection<CongressoResponsabilidade> Responsabilidades
        {
            get { return GetCollection<CongressoResponsabilidade>("Responsabilidades"); }
        }
        [XafDisplayName("Presidências")]
        [Association("Congresso-Presidencias")]
        public XPCollection<Presidencia> Presidencias
        {
            get { return GetCollection<Presidencia>("Presidencias"); }
        }


        /// <summary>
        /// Computed on every read and never stored. A person qualifies when Assistente and
        /// AssistenteAceito are both true and no Presidencia of this congress has a Pessoa with the
        /// same Oid. For example, accepted assistants A and B, with B in a presidency, yield only
        /// A.
        /// </summary>
        [NonPersistent]
        [XafDisplayName("Assistentes livres")]
        public XPCollection<CongressoPessoa> AssistentesLivres
        {
            get
            {
                // The false argument disables loading, so the collection starts empty and holds
                // only the people added below instead of querying the database.
                XPCollection<CongressoPessoa> congressoPessoas = new XPCollection<CongressoPessoa>(Session, false);

                foreach (CongressoPessoa pessoa in Pessoas.Where(w => w.Assistente && w.AssistenteAceito))
                {
                    // Presidencias with no Pessoa are skipped. Each candidate scans every
                    // presidency, so the cost grows with assistants times presidencies.
                    if (!Presidencias.Any(a => a.Pessoa != null && a.Pessoa.Oid == pessoa.Oid))
                    { congressoPessoas.Add(pessoa); 
                    }
                }

                return congressoPessoas; 
            }
        }
    }
}
