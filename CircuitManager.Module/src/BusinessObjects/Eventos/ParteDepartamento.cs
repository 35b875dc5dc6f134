/*
 * Defines three assembly assignment records, each hanging off an AssembleiaParte.
 * ParteDepartamento assigns a department with a coordinator and helpers. PartePreDesignacao
 * assigns a person to a pre-assembly program item. ParteProgramaDesignacao assigns a speaker to an
 * assembly program item and works out the morning or afternoon session. Each class uses a
 * RuleCombinationOfPropertiesIsUnique on Save, so one Parte cannot list the same department or
 * program item twice. Both designation classes expose their program item through
 * IMeetingTimerDesignacao and track notification, acceptance, rehearsal time and e-mail state.
 */
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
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

namespace CircuitManager.Module.BusinessObjects.Eventos {
    /// <summary>
    /// A second ParteDepartamento with the same Parte and Departamento fails validation on save
    /// with "Esse departamento já foi lançado!".
    /// </summary>
    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("BO_Category")]
    [XafDisplayName("Designação de Departamentos")]
    [DefaultProperty(nameof(Departamento))]
    [Persistent("ParteDepartamentos")]
    [RuleCombinationOfPropertiesIsUnique("ParteAssembleiaDepartamento", DefaultContexts.Save,
        nameof(Parte) + ", " + nameof(Departamento), CustomMessageTemplate = "Esse departamento já foi lançado!")]
    [CircuitoScope("Parte.Assembleia.Circuito." + nameof(Circuito.Ativo))]
    public class ParteDepartamento : BaseObject, IEditorInLoco, INoSort {

        public ParteDepartamento(Session session)
            : base(session) {
        }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        /// <summary>
        /// The lookup offers only AssembleiaParte rows whose assembly belongs to an active circuit.
        /// </summary>
        [Association("Parte-Departamentos")]

        [DataSourceCriteria($"{nameof(Parte.Assembleia)}.{nameof(Parte.Assembleia.Circuito)}.{nameof(Circuito.Ativo)} = True")]
        public AssembleiaParte Parte {
            get => parte;
            set => SetPropertyValue(nameof(Parte), ref parte, value);
        }

        /// <summary>
        /// A plain reference with no association, so a Departamento has no back collection of these
        /// rows.
        /// </summary>
        public Departamento Departamento {
            get => departamento;
            set => SetPropertyValue(nameof(Departamento), ref departamento, value);
        }

        [XafDisplayName("Superintendente do Departamento")]
        [DataSourceCriteria($"{nameof(Irma)} = False And {nameof(Irma.Anciao)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True")]
        public Irmao Coordenador {
            get => coordenador;
            set => SetPropertyValue(nameof(Coordenador), ref coordenador, value);
        }

        /// <summary>
        /// Helpers are aggregated, so they are deleted with the department assignment. Their other
        /// end must use the association name "Departamento-Ajudantes".
        /// </summary>
        [Aggregated, Association("Departamento-Ajudantes")]
        public XPCollection<AjudanteDepartamento> Ajudantes {
            get => GetCollection<AjudanteDepartamento>(nameof(Ajudantes));
        }


        private AssembleiaParte parte;
        private Departamento departamento;
        private Irmao coordenador;
    }

    /// <summary>
    /// The same Parte cannot hold the same PreAssembleiaPrograma twice. The default display text is
    /// the program item's Inicio.
    /// </summary>
    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("SnapFooter")]
    [XafDisplayName("Designações da Pré-assembleia")]
    [DefaultProperty(nameof(Designacao) + "." + nameof(PreAssembleiaPrograma.Inicio))]
    [Persistent("PreAssembleiaPartes")]
    [RuleCombinationOfPropertiesIsUnique("PartePreAssembleiaDesiganacao", DefaultContexts.Save,
        nameof(Parte) + ", " + nameof(Designacao), CustomMessageTemplate = "Essa designação já foi lançada!")]
    [CircuitoScope("Parte.Assembleia.Circuito." + nameof(Circuito.Ativo))]
    public class PartePreDesignacao : BaseObject, IEditorInLoco, INoSort, IMeetingTimerDesignacao, IMail {

        public PartePreDesignacao(Session session) : base(session) {
        }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        /// <summary>
        /// Not persisted, because the property is get-only. Only Assembleia is null-checked, so
        /// Parte must be set before this is read.
        /// </summary>
        public Circuito Circuito => Parte.Assembleia?.Circuito;

        [Association("Parte-PreDesignacoes")]
        public AssembleiaParte Parte {
            get => parte;
            set => SetPropertyValue(nameof(Parte), ref parte, value);
        }

        [XafDisplayName("Designação")]
        public PreAssembleiaPrograma Designacao {
            get => designacao;
            set => SetPropertyValue(nameof(Designacao), ref designacao, value);
        }

        /// <summary>
        /// Only male elders who are also pioneers (Pioneiro = True) from an active circuit are
        /// offered. The same filter applies to Substituto.
        /// </summary>
        [DataSourceCriteria($"{nameof(Irma)} = False And {nameof(Irma.Anciao)} = True And {nameof(Irma.Pioneiro)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True")]
        public Irmao Designado {
            get => designado;
            set => SetPropertyValue(nameof(Designado), ref designado, value);
        }

        [DataSourceCriteria($"{nameof(Irma)} = False And {nameof(Irma.Anciao)} = True And {nameof(Irma.Pioneiro)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True")]
        public Irmao Substituto {
            get => substituto;
            set => SetPropertyValue(nameof(Substituto), ref substituto, value);
        }

        /// <summary>
        /// Free text of up to 100 characters, for a speaker who is not chosen from the Irmao list.
        /// </summary>
        [Size(100)]
        [XafDisplayName("Orador de Fora")]
        public string DesignadoNome {
            get => designadoNome;
            set => SetPropertyValue(nameof(DesignadoNome), ref designadoNome, value);
        }

        public bool Notificado {
            get => notificado;
            set => SetPropertyValue(nameof(Notificado), ref notificado, value);
        }
        public bool Aceito {
            get => aceito;
            set => SetPropertyValue(nameof(Aceito), ref aceito, value);
        }

        /// <summary>
        /// The edit mask and display format both include hours and minutes, so the rehearsal time
        /// is entered, not just the date.
        /// </summary>
        [ModelDefault("EditMask", "dd/MM/yyyy HH:mm")]
        [ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
        public DateTime DataEnsaio {
            get => dataEnsaio;
            set => SetPropertyValue(nameof(DataEnsaio), ref dataEnsaio, value);
        }

        /// <summary>
        /// Satisfies IMeetingTimerDesignacao by returning Designacao. The value is null when no
        /// program item is chosen.
        /// </summary>
        [Browsable(false)]
        public IMeetingTimerPrograma MeetingTimerPrograma => Designacao;

        /// <summary>
        /// Hidden from views. It stores the sent state of the e-mail, which can differ from the
        /// visible Notificado flag.
        /// </summary>
        [Browsable(false)]
        public bool EmailEnviado {
            get => emailEnviado;
            set => SetPropertyValue(nameof(EmailEnviado), ref emailEnviado, value);
        }

        private bool emailEnviado;
        private Irmao substituto;
        private string designadoNome;
        private PreAssembleiaPrograma designacao;
        private Irmao designado;
        private bool aceito;
        private bool notificado;
        private AssembleiaParte parte;
        private DateTime dataEnsaio;
    }

    /// <summary>
    /// Unique on the pair Parte and Programa, so each program item is assigned at most once per
    /// Parte. The default display text is Programa.Inicio.
    /// </summary>
    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("GroupFooter")]
    [XafDisplayName("Designação do Programa")]
    [DefaultProperty(nameof(Programa) + "." + nameof(AssembleiaPrograma.Inicio))]
    [Persistent("ParteProgramaDesignacoes")]
    [RuleCombinationOfPropertiesIsUnique("ParteAssembleiaDesiganacao", DefaultContexts.Save,
        nameof(Parte) + ", " + nameof(Programa), CustomMessageTemplate = "Essa designação do programa já foi lançada!")]
    [CircuitoScope("Parte.Assembleia.Circuito." + nameof(Circuito.Ativo))]
    public class ParteProgramaDesignacao : BaseObject, IEditorInLoco, INoSort, IMeetingTimerDesignacao, IMail {

        public ParteProgramaDesignacao(Session session) : base(session) {
        }

        public override void AfterConstruction() {
            base.AfterConstruction();
        }

        /// <summary>
        /// Only forwards to the base class. No extra work is done on save.
        /// </summary>
        protected override void OnSaving()
        {
            base.OnSaving();
        }

        /// <summary>
        /// Same rule as in PartePreDesignacao: Parte must not be null when this is read.
        /// </summary>
        public Circuito Circuito => Parte.Assembleia?.Circuito;

        [Association("Parte-ProgramaDesignacoes")]
        public AssembleiaParte Parte {
            get => parte;
            set => SetPropertyValue(nameof(Parte), ref parte, value);
        }

        /// <summary>
        /// Computed, not stored. Items starting at or after Parte.InicioTarde are afternoon, so an
        /// item whose Inicio ticks equal InicioTarde counts as Tarde. With no Programa the result
        /// is Manha. Once a Programa is set, Parte must also be set.
        /// </summary>
        public EventoTurno Turno {
            get {
                if (Programa != null)
                    return Programa.Inicio.Ticks >= Parte.InicioTarde.Ticks ? EventoTurno.Tarde : EventoTurno.Manha;

                return EventoTurno.Manha;
            }
        }

        [XafDisplayName("Designação")]
        public AssembleiaPrograma Programa {
            get => programa;
            set => SetPropertyValue(nameof(Programa), ref programa, value);
        }

        /// <summary>
        /// Because And binds tighter than Or inside the parentheses, this offers any man who is
        /// either an active-circuit elder approved as an assembly speaker, or of Origem Viajante
        /// from any circuit. Substituto uses the same filter.
        /// </summary>
        [DataSourceCriteria($"{nameof(Irma)} = False And ({nameof(Irma.OradorAssembleia)} = True And {nameof(Irma.Anciao)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True" +
            $" Or {nameof(Irma.Origem)} = ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Viajante#)")]
        public Irmao Designado {
            get => designado;
            set => SetPropertyValue(nameof(Designado), ref designado, value);
        }

        /// <summary>
        /// Size(-1) maps to an unlimited-length text column.
        /// </summary>
        [Size(-1)]
        public string ProximoOrador {
            get => proximoOrador;
            set => SetPropertyValue(nameof(ProximoOrador), ref proximoOrador, value);
        }

        [DataSourceCriteria($"{nameof(Irma)} = False And ({nameof(Irma.OradorAssembleia)} = True And {nameof(Irma.Anciao)} = True" +
            $" And {nameof(Irma.Congregacao)}.{nameof(Irma.Congregacao.Circuito)}.{nameof(Circuito.Ativo)} = True" +
            $" Or {nameof(Irma.Origem)} = ##Enum#CircuitManager.Module.BusinessObjects.OrigemPessoa,Viajante#)")]
        public Irmao Substituto {
            get => substituto;
            set => SetPropertyValue(nameof(Substituto), ref substituto, value);
        }

        [Size(100)]
        [XafDisplayName("Orador de Fora")]
        public string DesignadoNome {
            get => designadoNome;
            set => SetPropertyValue(nameof(DesignadoNome), ref designadoNome, value);
        }

        public bool Notificado {
            get => notificado;
            set => SetPropertyValue(nameof(Notificado), ref notificado, value);
        }
        public bool Aceito {
            get => aceito;
            set => SetPropertyValue(nameof(Aceito), ref aceito, value);
        }

        [ModelDefault("EditMask", "dd/MM/yyyy HH:mm")]
        [ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
        public DateTime DataEnsaio {
            get => dataEnsaio;
            set => SetPropertyValue(nameof(DataEnsaio), ref dataEnsaio, value);
        }

        /// <summary>
        /// Optional reference to a MeetingTimerStyle row. Unlike PartePreDesignacao, this class has
        /// a style.
        /// </summary>
        public MeetingTimerStyle Estilo {
            get => estilo;
            set => SetPropertyValue(nameof(Estilo), ref estilo, value);
        }

        /// <summary>
        /// Unlike the pre-assembly class, this property is not marked Browsable(false), so it stays
        /// visible to the UI.
        /// </summary>
        public IMeetingTimerPrograma MeetingTimerPrograma => Programa;

        [Browsable(false)]
        public bool EmailEnviado {
            get => emailEnviado;
            set => SetPropertyValue(nameof(EmailEnviado), ref emailEnviado, value);
        }

        private string proximoOrador;
        private bool emailEnviado;
        private MeetingTimerStyle estilo;
        private Irmao substituto;
        private string designadoNome;
        private AssembleiaPrograma programa;
        private Irmao designado;
        private bool aceito;
        private bool notificado;
        private AssembleiaParte parte;
        private DateTime dataEnsaio;
    }
}
