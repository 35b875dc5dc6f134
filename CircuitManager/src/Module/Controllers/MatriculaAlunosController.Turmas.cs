using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;

namespace CircuitManager.Module.Controllers
{
    /// <summary>
    /// "Matricular" na lista de alunos de uma turma da Escola de Pioneiros: as pessoas que o campo
    /// Aluno aceita e que ainda não estão nesta turma nem em outra da mesma escola.
    /// </summary>
    public class MatriculaTurmaPioneiroController : MatriculaAlunosController
    {
        public MatriculaTurmaPioneiroController() : base(typeof(TurmaPioneiro), "MatricularTurmaPioneiro") { }

        private Turma Turma => Mestre as Turma;

        protected override CriteriaOperator Elegiveis() => CriteriaOperator.And(
            CriteriaOperator.Parse(typeof(TurmaPioneiro).GetProperty(nameof(TurmaPioneiro.Aluno)).GetCustomAttribute<DataSourceCriteriaAttribute>().DataSourceCriteria),
            ForaDe(Turma.Alunos.Select(a => a.Aluno)),
            ForaDeOutraTurma<TurmaPioneiro>(Turma.Escola?.Oid));

        protected override int Matricular(IReadOnlyList<Irmao> pessoas)
        {
            foreach (Irmao pessoa in pessoas)
            {
                var aluno = ObjectSpace.CreateObject<TurmaPioneiro>();
                aluno.Turma = Turma;
                aluno.Aluno = pessoa;
            }
            return pessoas.Count;
        }
    }

    /// <summary>
    /// "Matricular" na lista de alunos de uma turma da Escola do Ministério do Reino: irmãos de
    /// circuito ativo, servos ou anciãos conforme a escola, que ainda não estão nesta turma nem em
    /// outra da mesma escola.
    /// </summary>
    public class MatriculaEscolaMinisterioReinoController : MatriculaAlunosController
    {
        public MatriculaEscolaMinisterioReinoController() : base(typeof(EscolaMinisterioReinoTurmaAluno), "MatricularEscolaMinisterioReino") { }

        private EscolaMinisterioReinoTurma Turma => Mestre as EscolaMinisterioReinoTurma;

        protected override CriteriaOperator Elegiveis()
        {
            // The field's own rule, with its reference to the school's Para read from this class.
            string criterio = typeof(EscolaMinisterioReinoTurmaAluno).GetProperty(nameof(EscolaMinisterioReinoTurmaAluno.Aluno))
                .GetCustomAttribute<DataSourceCriteriaAttribute>().DataSourceCriteria
                .Replace($"'@This.{nameof(EscolaMinisterioReinoTurmaAluno.Turma)}.{nameof(EscolaMinisterioReinoTurma.Escola)}.{nameof(EscolaMinisterioReino.Para)}'",
                    Turma.Escola?.Para == true ? "True" : "False");
            return CriteriaOperator.And(
                CriteriaOperator.Parse(criterio),
                ForaDe(Turma.Alunos.Select(a => a.Aluno)),
                ForaDeOutraTurma<EscolaMinisterioReinoTurmaAluno>(Turma.Escola?.Oid));
        }

        protected override int Matricular(IReadOnlyList<Irmao> pessoas)
        {
            foreach (Irmao pessoa in pessoas)
            {
                var aluno = ObjectSpace.CreateObject<EscolaMinisterioReinoTurmaAluno>();
                aluno.Turma = Turma;
                aluno.Aluno = pessoa;
            }
            return pessoas.Count;
        }
    }
}
