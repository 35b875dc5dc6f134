/*
 * Enrols one student in a Turma, with a status and, for dropouts, a reason. Save validation
 * rejects a second row with the same Turma and Aluno, and Aluno is required. Turma itself creates
 * blank rows on its first save, and TurmaDesignacao ignores them until an Aluno is set and Status
 * is Confirmado. Circuito is read through Turma and its Escola.
 */
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.ComponentModel;
using System.Linq;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.BusinessObjects.ESP
{
    [DefaultClassOptions]
    [ImageName("Customers")]
    [NavigationItem("Eventos/Escola de Pioneiros")]
    [XafDisplayName("Alunos"), Persistent("EscolaAlunos")]
    [RuleCombinationOfPropertiesIsUnique("PioneiroMatriculado", DefaultContexts.Save, "Turma, Aluno", CustomMessageTemplate = "Esse Pioneiro já foi matriculado!")]
    [DefaultProperty("Aluno")]
    [CircuitoScope("Turma.Escola.Circuito.Ativo")]
    public class TurmaPioneiro : BaseObject
    {
        public TurmaPioneiro(Session session) : base(session) { }

        #region Props
        private string motivoDesistencia;
        private StatusAluno status;
        private Irmao aluno;
        private Pioneiro alunoAntigo;
        private Turma turma;

        [Association("Turma-Alunos")]
        public Turma Turma { get => turma; set => SetPropertyValue(nameof(Turma), ref turma, value); }

        [HideInUI(HideInUI.All)]
        public Circuito Circuito { get => Turma?.Circuito; }

        [RuleRequiredField]
        [Persistent("AlunoPessoa"), DataSourceCriteria("([Congregacao] Is Null Or [Congregacao.Ativa] = True) And ([Pioneiro] = True Or [PioneiroEspecial] = True Or [Origem] = ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,OutroCircuito#)")]
        public Irmao Aluno { get => aluno; set => SetPropertyValue(nameof(Aluno), ref aluno, value); }

        [Persistent("Aluno"), Browsable(false)]
        public Pioneiro AlunoAntigo { get => alunoAntigo; set => SetPropertyValue(nameof(AlunoAntigo), ref alunoAntigo, value); }
        /// <summary>
        /// A new row starts at the default StatusAluno value; only Confirmado makes the student
        /// assignable in TurmaDesignacao.
        /// </summary>
        public StatusAluno Status { get => status; set => SetPropertyValue(nameof(Status), ref status, value); }

        /// <summary>
        /// The reason field shows only for a dropout; for other statuses it leaves an empty space.
        /// </summary>
        [Appearance("MotivoDesistencia", Criteria = "Status <> ##Enum#CircuitManager.Module.BusinessObjects.ESP.StatusAluno,Desistente#", Visibility = ViewItemVisibility.ShowEmptySpace)]
        [Size(100)]
        public string MotivoDesistencia { get => motivoDesistencia; set => SetPropertyValue(nameof(MotivoDesistencia), ref motivoDesistencia, value); }
        #endregion
    }
}
