/*
 * Models one class of a pioneer-school edition: its dates, location, two instructors, number of
 * seats, and the child lists of students and assignments. On save it seeds itself. An empty
 * assignment list gets one TurmaDesignacao per EscolaEstrutura, and an empty student list gets
 * Vagas blank TurmaPioneiro rows that are filled in later. Circuito is read through Escola, and
 * the date range and its text are computed from Data.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects.ESP
{
    [DefaultClassOptions, ImageName("BO_Position"), DefaultProperty("Numero")]
    [NavigationItem("Eventos/Escola de Pioneiros")]
    [XafDisplayName("Turmas"), Persistent("EscolaTurmas")]
    [CircuitoScope("Escola.Circuito.Ativo")]
    public class Turma : BaseObject
    {
        public Turma(Session session) : base(session) { }

        protected override void OnSaving()
        {
            // Seeding runs after the base save logic and only fills empty lists, so repeated saves
            // do not duplicate rows. Changing Vagas after the first save neither adds nor removes
            // students, while emptying a list makes the next save seed it again.
            base.OnSaving();

            CreateEstrutura();
        }

        void CreateEstrutura()
        {
            if (Designados.Count == 0)
                foreach (var est in Session.Query<EscolaEstrutura>().ToList())
                {
                    var td = new TurmaDesignacao(Session);
                    td.Estrutura = est;
                    // Setting Turma joins the new row to Designados through the Turma-Designados
                    // association, so no explicit Add is needed.
                    td.Turma = this;
                }

            if (Alunos.Count == 0)
                Alunos.AddRange(Enumerable.Range(1, Vagas).Select(s => new TurmaPioneiro(Session)));
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        #region Props
        private int vagas;
        private int numero;
        /// <summary>
        /// Default text for new records; a stored value replaces it on load.
        /// </summary>
        private string dataLivro = "Pelo menos 1 mês antes da escola";
        private string localLivro = "Será entregue pelo coordenador";
        private DateTime dataConfirmacao;
        private Irmao instrutorB;
        private Irmao instrutorA;
        private Pioneiro instrutorBAntigo;
        private Pioneiro instrutorAAntigo;
        private Congregacao congregacao;
        private DateTime data;
        private EscolaPioneiro escola;

        [Association("EscolaPioneiro-Turmas")]
        public EscolaPioneiro Escola { get => escola; set => SetPropertyValue(nameof(Escola), ref escola, value); }

        [HideInUI(HideInUI.All)]
        public Circuito Circuito { get => Escola?.Circuito; }
        public int Numero { get => numero; set => SetPropertyValue(nameof(Numero), ref numero, value); }
        public int Vagas { get => vagas; set => SetPropertyValue(nameof(Vagas), ref vagas, value); }
        public DateTime Data { get => data; set => SetPropertyValue(nameof(Data), ref data, value); }
        /// <summary>
        /// Not stored; the class spans Data plus five days, so a class starting on the 10th ends on
        /// the 15th.
        /// </summary>
        public DateTime DataFinal { get => Data.AddDays(5); }
        public string DataCompleta
        {
            get
            {
                // A change of year prints full dates on both sides, and a change of month names
                // both months. Otherwise only the first day number precedes the full end date, as
                // in "10 a 15 de <month> de <year>". Month names follow the current culture.
                if (Data.Year != DataFinal.Year)
                    return $"{Data:dd/MM/yyyy} a {DataFinal:dd/MM/yyyy}";
                else
                {
                    if (Data.Month != DataFinal.Month)
                        return $"{Data:dd' de 'MMMM} a {DataFinal:dd' de 'MMMM' de 'yyyy}";
                    else
                        return $"{Data:dd} a {DataFinal:dd' de 'MMMM' de 'yyyy}";
                }
            }
        }

        [XafDisplayName("Local"), DataSourceCriteria("[Ativa] = True And [Circuito.Ativo] = True")]
        public Congregacao Congregacao { get => congregacao; set => SetPropertyValue(nameof(Congregacao), ref congregacao, value); }

        /// <summary>
        /// Stored in column InstrutorPessoaA, while the column named InstrutorA belongs to
        /// InstrutorAAntigo. The picker lists men whose congregation is empty or active and who are
        /// either elders or have an Origem other than Circuito.
        /// </summary>
        [Persistent("InstrutorPessoaA"), DataSourceCriteria("[Irma] = False And ([Congregacao] Is Null Or [Congregacao.Ativa] = True) And ([Anciao] = True Or [Origem] <> ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Circuito#)")]
        public Irmao InstrutorA { get => instrutorA; set => SetPropertyValue(nameof(InstrutorA), ref instrutorA, value); }

        [Persistent("InstrutorPessoaB"), DataSourceCriteria("[Irma] = False And ([Congregacao] Is Null Or [Congregacao.Ativa] = True) And ([Anciao] = True Or [Origem] <> ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Circuito#)")]
        public Irmao InstrutorB { get => instrutorB; set => SetPropertyValue(nameof(InstrutorB), ref instrutorB, value); }

        [Persistent("InstrutorA"), Browsable(false)]
        public Pioneiro InstrutorAAntigo { get => instrutorAAntigo; set => SetPropertyValue(nameof(InstrutorAAntigo), ref instrutorAAntigo, value); }

        [Persistent("InstrutorB"), Browsable(false)]
        public Pioneiro InstrutorBAntigo { get => instrutorBAntigo; set => SetPropertyValue(nameof(InstrutorBAntigo), ref instrutorBAntigo, value); }

        [XafDisplayName("Confirmação")]
        public DateTime DataConfirmacao { get => dataConfirmacao; set => SetPropertyValue(nameof(DataConfirmacao), ref dataConfirmacao, value); }

        [Size(100)]
        public string LocalLivro { get => localLivro; set => SetPropertyValue(nameof(LocalLivro), ref localLivro, value); }

        [Size(100)]
        public string DataLivro { get => dataLivro; set => SetPropertyValue(nameof(DataLivro), ref dataLivro, value); }

        [Association("Turma-Alunos")]
        public XPCollection<TurmaPioneiro> Alunos { get { return GetCollection<TurmaPioneiro>(nameof(Alunos)); } }

        [Association("Turma-Designados")]
        public XPCollection<TurmaDesignacao> Designados { get { return GetCollection<TurmaDesignacao>(nameof(Designados)); } }
        #endregion
    }
}
