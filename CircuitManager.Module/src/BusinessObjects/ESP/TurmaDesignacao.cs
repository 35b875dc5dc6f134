/*
 * Holds one assignment of a class, with up to two assignees and two helpers; Turma seeds one row
 * per EscolaEstrutura on save. The four person pickers share PessoasDesignaveis, which is rebuilt
 * on every read from the class's confirmed students plus the people whose Origem is Viajante in
 * the school's circuit. The TurmaPioneiro-typed Antigo properties use the plain column names and
 * are hidden from the UI.
 */
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.ESP
{
    [DefaultClassOptions, ImageName("AssignTask")]
    [NavigationItem("Eventos/Escola de Pioneiros")]
    [XafDisplayName("Designações da Escola"), Persistent("EscolaDesignacoes"), DefaultProperty("Estrutura")]
    [CircuitoScope("Turma.Escola.Circuito.Ativo")]
    public class TurmaDesignacao : BaseObject
    {
        public TurmaDesignacao(Session session) : base(session) { }

        #region Props
        private EscolaEstrutura estrutura;
        private Irmao designado1;
        private Irmao ajudante1;
        private Irmao designado2;
        private Irmao ajudante2;
        private TurmaPioneiro designado1Antigo;
        private TurmaPioneiro ajudante1Antigo;
        private TurmaPioneiro designado2Antigo;
        private TurmaPioneiro ajudante2Antigo;
        private Turma turma;

        [HideInUI(HideInUI.All)]
        public Circuito Circuito { get => Turma?.Circuito; }

        [Association("Turma-Designados")]
        public Turma Turma { get => turma; set => SetPropertyValue(nameof(Turma), ref turma, value); }

        public EscolaEstrutura Estrutura { get => estrutura; set => SetPropertyValue(nameof(Estrutura), ref estrutura, value); }

        [Browsable(false)]
        public IList<Irmao> PessoasDesignaveis
        {
            get
            {
                // With no Turma there are no candidates, so the pickers show an empty list.
                if (Turma == null)
                    return new List<Irmao>();

                // Seeded blank TurmaPioneiro rows have no Aluno and are skipped, as are students
                // who are not Confirmado or whose congregation is inactive. A student without a
                // congregation is kept.
                var alunos = Turma.Alunos.Where(a => a.Status == StatusAluno.Confirmado && a.Aluno != null && (a.Aluno.Congregacao == null || a.Aluno.Congregacao.Ativa)).Select(a => a.Aluno);
                // May be null when the class has no Escola; a new XPCollection is queried on every
                // read of this property.
                var circuito = Turma.Escola?.Circuito;
                var visitors = new XPCollection<Irmao>(Session, CriteriaOperator.Parse("Origem = ? And Circuito = ?", OrigemPessoa.Viajante, circuito));

                var designaveis = new List<Irmao>();
                // Distinct drops a person who is both a confirmed student and a Viajante of the
                // circuit, then the list is sorted by Nome.
                designaveis.AddRange(alunos.Concat(visitors).Distinct().OrderBy(p => p.Nome));

                return designaveis;
            }
        }

        /// <summary>
        /// Stored in column Designado1Pessoa, while column Designado1 belongs to Designado1Antigo.
        /// Changing either Persistent name points that property at a different column.
        /// </summary>
        [Persistent("Designado1Pessoa"), DataSourceProperty(nameof(PessoasDesignaveis))]
        public Irmao Designado1 { get => designado1; set => SetPropertyValue(nameof(Designado1), ref designado1, value); }

        [Persistent("Ajudante1Pessoa"), DataSourceProperty(nameof(PessoasDesignaveis))]
        public Irmao Ajudante1 { get => ajudante1; set => SetPropertyValue(nameof(Ajudante1), ref ajudante1, value); }

        [Persistent("Designado2Pessoa"), DataSourceProperty(nameof(PessoasDesignaveis))]
        [Appearance("AssigmentCount1", Criteria = "Estrutura.Mais = False", Visibility = ViewItemVisibility.Show)]
        public Irmao Designado2 { get => designado2; set => SetPropertyValue(nameof(Designado2), ref designado2, value); }

        [Persistent("Ajudante2Pessoa"), DataSourceProperty(nameof(PessoasDesignaveis))]
        [Appearance("AssigmentCount2", Criteria = "Estrutura.Mais = False", Visibility = ViewItemVisibility.Show)]
        public Irmao Ajudante2 { get => ajudante2; set => SetPropertyValue(nameof(Ajudante2), ref ajudante2, value); }

        [Persistent("Designado1"), Browsable(false)]
        public TurmaPioneiro Designado1Antigo { get => designado1Antigo; set => SetPropertyValue(nameof(Designado1Antigo), ref designado1Antigo, value); }

        [Persistent("Ajudante1"), Browsable(false)]
        public TurmaPioneiro Ajudante1Antigo { get => ajudante1Antigo; set => SetPropertyValue(nameof(Ajudante1Antigo), ref ajudante1Antigo, value); }

        [Persistent("Designado2"), Browsable(false)]
        public TurmaPioneiro Designado2Antigo { get => designado2Antigo; set => SetPropertyValue(nameof(Designado2Antigo), ref designado2Antigo, value); }

        [Persistent("Ajudante2"), Browsable(false)]
        public TurmaPioneiro Ajudante2Antigo { get => ajudante2Antigo; set => SetPropertyValue(nameof(Ajudante2Antigo), ref ajudante2Antigo, value); }
        #endregion
    }
}
