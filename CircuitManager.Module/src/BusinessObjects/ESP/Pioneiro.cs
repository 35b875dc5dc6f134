/*
 * Person record for the pioneer school that holds a name, gender and role flags, a required
 * Congregacao and an owned Contato. Its Circuito is not stored; it is read through the
 * congregation. CircuitoGlobal marks the class without the circuit path that the other school
 * classes give to CircuitoScope. Turma and TurmaPioneiro still reference it through their
 * InstrutorAAntigo, InstrutorBAntigo and AlunoAntigo properties, alongside the Irmao-based ones.
 */
using System;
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
    [ImageName("Customers"), DefaultProperty("Nome")]
    [XafDisplayName("Pioneiros (cadastro antigo)"), Persistent("Pioneiros")]
    [CircuitoGlobal]
    public class Pioneiro : BaseObject, IContato, IJWPubMail
    {
        public Pioneiro(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // AfterConstruction runs only for new objects, so every new record gets its own
            // Contato in the same Session and Contato is not null before the first edit; loaded
            // records keep the stored one.
            Contato = new Contato(Session);
        }

        #region Props
        private Irmao pessoa;
        private bool pioneiroEspecial;
        private Guid importId;
        private bool servo;
        private bool anciao;
        private bool irma;
        private Contato contato;
        private Congregacao congregacao;
        private string nome;
        private string nomeReduzido;

        [Browsable(false)]
        public Irmao Pessoa { get { return pessoa; } set { SetPropertyValue(nameof(Pessoa), ref pessoa, value); } }

        [RuleRequiredField, Size(100)]
        public string Nome
        {
            get { return nome; }
            set
            {
                // NomeReduzido is derived only while it is still empty and the new name is
                // non-empty, and this happens before Nome itself is stored. Once it is filled,
                // later name changes leave it untouched, so it must then be edited by hand.
                if (string.IsNullOrEmpty(NomeReduzido) && !string.IsNullOrEmpty(value))
                    NomeReduzido = Util.ObterNomeReduzido(value);

                SetPropertyValue(nameof(Nome), ref nome, value);
            }
        }

        [HideInUI(HideInUI.All)]
        public Circuito Circuito { get => Congregacao?.Circuito; }

        [Browsable(false)]
        public Guid ImportId { get { return importId; } set { SetPropertyValue(nameof(ImportId), ref importId, value); } }

        [XafDisplayName("Gênero"), ToolTip("Marque essa opção quando cadastrar, por exemplo, uma pioneira")]
        public bool Irma { get { return irma; } set { SetPropertyValue(nameof(Irma), ref irma, value); } }

        [XafDisplayName("Ancião")]
        public bool Anciao { get { return anciao; } set { SetPropertyValue(nameof(Anciao), ref anciao, value); } }

        public bool Servo { get { return servo; } set { SetPropertyValue(nameof(Servo), ref servo, value); } }
        public bool PioneiroEspecial { get { return pioneiroEspecial; } set { SetPropertyValue(nameof(PioneiroEspecial), ref pioneiroEspecial, value); } }

        [RuleRequiredField, Size(100), XafDisplayName("Congregação"), DataSourceCriteria("[Ativa] = True And [Circuito.Ativo] = True")]
        public Congregacao Congregacao { get => congregacao; set => SetPropertyValue(nameof(Congregacao), ref congregacao, value); }
        [RuleRequiredField, Size(100)]
        public string NomeReduzido { get => nomeReduzido; set => SetPropertyValue(nameof(NomeReduzido), ref nomeReduzido, value); }

        /// <summary>
        /// Aggregated makes the Contato part of this record, so XAF edits it inline and XPO deletes
        /// it together with the Pioneiro.
        /// </summary>
        [Aggregated]
        public Contato Contato { get => contato; set => SetPropertyValue(nameof(Contato), ref contato, value); }
        #endregion

        /// <summary>
        /// Nome can still be null on an unsaved record, in which case this returns null.
        /// </summary>
        public override string ToString()
        {
            return Nome;
        }
    }
}
