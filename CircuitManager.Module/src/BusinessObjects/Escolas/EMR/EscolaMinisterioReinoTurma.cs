/*
 * Models a school session (EscolaMinisterioReinoTurma) with its students and program assignments
 * as three XPO persistent classes. Saving a session fills an empty Alunos list with one blank
 * student row per seat in Vagas. It also fills an empty Designacoes list with one assignment for
 * each Programa of its Escola. Each assignment reports Turno by comparing its program's start with
 * the session's InicioTarde, and its lookups limit Designado and Substituto to the school's
 * instructors. Every class carries a CircuitoScope path ending at the circuit's Ativo flag.
 */
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.Models.Emails;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace CircuitManager.Module.BusinessObjects.Escolas.EMR
{
    /// <summary>
    /// List captions use the assigned program's start.
    /// </summary>
    [DefaultProperty("Programa.Inicio")]
    [ImageName("GroupFooter"), NavigationItem("Escolas/Escola do Ministério do Reino")]
    [XafDisplayName("Designação da Escola do Ministério do Reino")]
    [VisibleInDashboards(true), VisibleInReports(true)]
    [Persistent("EscolaMinisterioReinoDesignacoes"), RuleCombinationOfPropertiesIsUnique("EscolaMinisterioReinoDesiganacao", DefaultContexts.Save, "Turma, Programa", CustomMessageTemplate = "Essa designação do programa já foi lançada!")]
    [CircuitoScope("Turma.Escola.Circuito.Ativo")]
    public class EscolaMinisterioReinoProgramaDesignacao : BaseObject, IEditorInLoco, INoSort, IMeetingTimerDesignacao, IMail
    {
        bool serie;
        MeetingTimerStyle estilo;
        Irmao substituto;
        string designadoNome;
        EscolaMinisterioReinoPrograma programa;
        Irmao designado;
        bool aceito;
        bool notificado;
        /// <summary>
        /// Backs the Turma property, despite its field name.
        /// </summary>
        EscolaMinisterioReinoTurma parte;
        string proximoOrador;

        public EscolaMinisterioReinoProgramaDesignacao(Session session) : base(session) 
        {
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        protected override void OnSaving()
        {
            base.OnSaving();            
        }

        /// <summary>
        /// Returns null when Programa or its Escola is not set.
        /// </summary>
        public Circuito Circuito => Programa?.Escola?.Circuito;

        


        [Association("EscolaMinisterioReinoTurma-Designacoes")]
        public EscolaMinisterioReinoTurma Turma
        {
            get => parte;
            set => SetPropertyValue(nameof(Turma), ref parte, value);
        }

        /// <summary>
        /// Requires Programa and Turma to be set. A program starting at or after the session's
        /// InicioTarde counts as afternoon: with the default 13:00, a start of 13:00 or 14:30 gives
        /// Tarde and 12:45 gives Manha. The check compares raw Ticks, which for TimeOnly count from
        /// midnight.
        /// </summary>
        public EventoTurno Turno
        {
            get
            {
                if (Programa.Inicio.Ticks >= Turma.InicioTarde.Ticks)
                    return EventoTurno.Tarde;

                return EventoTurno.Manha;
            }
        }

        [XafDisplayName("Designação")]
        public EscolaMinisterioReinoPrograma Programa
        {
            get => programa;
            set => SetPropertyValue(nameof(Programa), ref programa, value);
        }

        /// <summary>
        /// The lookup follows Turma.Escola.Instrutores, so it lists only this session's school
        /// instructors, and Substituto draws from the same list.
        /// </summary>
        [DataSourceProperty(nameof(Turma) + "." + nameof(EscolaMinisterioReinoTurma.Escola) + "." + nameof(EscolaMinisterioReino.Instrutores))]
        public Irmao Designado
        {
            get => designado;
            set =>SetPropertyValue(nameof(Designado), ref designado, value);
        }



        [DataSourceProperty(nameof(Turma) + "." + nameof(EscolaMinisterioReinoTurma.Escola) + "." + nameof(EscolaMinisterioReino.Instrutores))]
        public Irmao Substituto
        {
            get => substituto;
            set => SetPropertyValue(nameof(Substituto), ref substituto, value);
        }


        /// <summary>
        /// A free-text speaker name, kept apart from Designado and capped at 100 characters.
        /// </summary>
        [Size(100), XafDisplayName("Orador de Fora")]
        public string DesignadoNome
        {
            get => designadoNome;
            set => SetPropertyValue(nameof(DesignadoNome), ref designadoNome, value);            
        }


        public bool Notificado
        {
            get => notificado;
            set => SetPropertyValue(nameof(Notificado), ref notificado, value);
        }

        /// <summary>
        /// Hidden everywhere except as a list view column, with unlimited length.
        /// </summary>
        [HideInUI(HideInUI.All & ~HideInUI.ListViewColumn)]
        [Size(SizeAttribute.Unlimited)]
        public string ProximoOrador
        {
            get => proximoOrador;
            set => SetPropertyValue(nameof(ProximoOrador), ref proximoOrador, value);
        }

        [XafDisplayName("Série")]
        public bool Serie 
        {
            get => serie;
            set => SetPropertyValue(nameof(Serie), ref serie, value);
        }
    
     public bool Aceito 
        { 
            get => aceito; 
            set => SetPropertyValue(nameof(Aceito), ref aceito, value);
        }

        [HideInUI(HideInUI.All)]
        public MeetingTimerStyle Estilo 
        { 
            get => estilo;
            set => SetPropertyValue(nameof(Estilo), ref estilo, value);
        }

        /// <summary>
        /// Exposes Programa through IMeetingTimerDesignacao, and is null whenever Programa is.
        /// </summary>
        public IMeetingTimerPrograma MeetingTimerPrograma => Programa;
    }

    [DefaultProperty(nameof(Numero))]
    [ImageName("BO_Position"), NavigationItem("Escolas/Escola do Ministério do Reino")]
    [XafDisplayName("Turmas")]
    [VisibleInDashboards(true), VisibleInReports(true)]
    [Persistent("EscolaMinisterioReinoTurmas")]
    [CircuitoScope("Escola.Circuito.Ativo")]
    public class EscolaMinisterioReinoTurma : BaseObject
    {
        string local;
        int vagas;
        int numero;
        DateTime data;
        TimeOnly inicioTarde;
        EscolaMinisterioReino escola;

        public EscolaMinisterioReinoTurma(Session session) : base(session) 
        {
        }

        /// <summary>
        /// Builds the child rows before the base save, so they are created in the same Session as
        /// this Turma.
        /// </summary>
        protected override void OnSaving()
        {
            CreateEstrutura();
            base.OnSaving();
        }

        protected override void OnSaved()
        {
            base.OnSaved();            
        }

        private void CreateEstrutura()
        {
            // Deletion also goes through a save, so a deleted Turma must not receive new children.
            if (IsDeleted)
                return;

            // Fills only an empty list, so later saves never duplicate rows and a later change to
            // Vagas does not resize it. With Vagas 3 it adds three rows with no Aluno yet, with 0
            // it adds none, and a negative value makes Enumerable.Range throw.
            if (Alunos.Count == 0)
                Alunos.AddRange(Enumerable.Range(1, Vagas).Select(s => new EscolaMinisterioReinoTurmaAluno(Session)));

            // Without an Escola, the assignments wait for a later save that finds one set and
            // Designacoes still empty. Each Programa p then gets exactly one assignment, and
            // adding it to Designacoes sets its Turma through the association.
            if (Escola is not null && Designacoes.Count == 0)
            {
                foreach (var p in Escola.Programas)
                {
                    Designacoes.Add(new EscolaMinisterioReinoProgramaDesignacao(Session) { Programa = p});
                }
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Sets the default afternoon start for new records only, since loaded records keep
            // their stored value.
            InicioTarde = new TimeOnly(13, 0);
        }

        [Association("EscolaMinisterioReino-Turmas")]
        public EscolaMinisterioReino Escola
        {
            get => escola;
            set => SetPropertyValue(nameof(Escola), ref escola, value);
        }

        /// <summary>
        /// Null when no Escola is set; shown only as a list view column.
        /// </summary>
        [HideInUI(HideInUI.All & ~HideInUI.ListViewColumn)]
        public Circuito Circuito => Escola?.Circuito;

        public int Numero { get => numero; set => SetPropertyValue(nameof(Numero), ref numero, value); }

        [XafDisplayName("Início da tarde"), ToolTip("Informe o horário de início do programa da tarde")]
        public TimeOnly InicioTarde 
        {
            get => inicioTarde;
            set => SetPropertyValue(nameof(InicioTarde), ref inicioTarde, value);
        }

        public int Vagas { get => vagas; set => SetPropertyValue(nameof(Vagas), ref vagas, value); }
        public DateTime Data 
        { 
            get => data;
            set => SetPropertyValue(nameof(Data), ref data, value);
        }

        /// <summary>
        /// Quoted parts are literal, dd pads the day to two digits, and MMMM gives the full month
        /// name in the current culture. So day 5 of March under pt-BR reads "05 de março de"
        /// followed by the year.
        /// </summary>
        public string DataCompleta => $"{Data:dd' de 'MMMM' de 'yyyy}";

        /// <summary>
        /// Saving with Local empty fails validation.
        /// </summary>
        [RuleRequiredField(), Size(100)]
        public string Local
        {
            get => local;
            set => SetPropertyValue(nameof(Local), ref local, value);
        }

        /// <summary>
        /// CreateEstrutura fills this with blank rows, and each row's Aluno is picked later.
        /// </summary>
        [Association("EscolaMinisterioReinoTurma-Alunos")]
        public XPCollection<EscolaMinisterioReinoTurmaAluno> Alunos
        {
            get => GetCollection<EscolaMinisterioReinoTurmaAluno>(nameof(Alunos));
        }

        [XafDisplayName("Designações")]
        [Association("EscolaMinisterioReinoTurma-Designacoes")]
        public XPCollection<EscolaMinisterioReinoProgramaDesignacao> Designacoes
        {
            get => GetCollection<EscolaMinisterioReinoProgramaDesignacao>(nameof(Designacoes));
        }
    }


    [DefaultProperty("Nome")]
    [ImageName("NewCustomer"), NavigationItem("Escolas/Escola do Ministério do Reino")]
    [XafDisplayName("Alunos da EMR")]
    [VisibleInDashboards(true), VisibleInReports(true)]
    [Persistent("EscolaMinisterioReinoTurmaAlunos")]
    [CircuitoScope("Turma.Escola.Circuito.Ativo")]
    public class EscolaMinisterioReinoTurmaAluno : BaseObject
    {
        bool casado;
        EscolaMinisterioReinoTurma turma;
        Irmao aluno;

        public EscolaMinisterioReinoTurmaAluno(Session session) : base(session) 
        {
        }

        [Association("EscolaMinisterioReinoTurma-Alunos")]
        public EscolaMinisterioReinoTurma Turma
        {
            get => turma;
            set => SetPropertyValue(nameof(Turma), ref turma, value);
        }

        [DataSourceCriteria("Irma = False And Congregacao.Circuito.Ativo = True And Iif('@This." + nameof(Turma) + "." + nameof(EscolaMinisterioReinoTurma.Escola) + "." + nameof(EscolaMinisterioReino.Para) + "' = " +
            "False, Servo = True, Anciao = True)")]
        public Irmao Aluno
        {
            get => aluno;
            set => SetPropertyValue(nameof(Aluno), ref aluno, value);
        }

        

        public bool Casado
        {
            get => casado;
            set => SetPropertyValue(nameof(Casado), ref casado, value);
        }
    }
}
