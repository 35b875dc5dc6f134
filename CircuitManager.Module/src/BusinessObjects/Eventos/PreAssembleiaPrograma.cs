/*
 * Stores one item of the program that precedes an assembly. It carries the same number, start,
 * duration, theme and display settings as a congress item, but no speaker, substitute or recording
 * fields. Each item belongs to an Assembleia through the Assembleia-PrePrograma association, and
 * unlike CongressoPrograma the owner is not hidden from the UI. New items start visible with their
 * time shown, so only Destacar and ExibirDetalhes must be switched on by hand.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.Models.Emails;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Drawing;

namespace CircuitManager.Module.BusinessObjects.Eventos
{
    [ImageName("InsertTableOfContents")]
    [XafDisplayName("Programa da Pré-Assembleia")]
    [DefaultProperty("Tema")]
    [Persistent("PreAssembleiaProgramas")]
    [CircuitoScope("Assembleia.Circuito.Ativo")]

    public class PreAssembleiaPrograma : BaseObject, IEditorInLoco, INoSort, IMeetingTimerPrograma
    {
        private MeetingTimerStyle estilo;
        private bool exibirHora;
        private bool destacar;
        private bool exibirDetalhes;
        private Assembleia assembleia;
        private bool exibir;
        private Participacao participacao;
        private string tema;
        private int duracao;
        private TimeSpan inicio;
        private int numero;

        public PreAssembleiaPrograma(Session session) : base(session) { }

        /// <summary>
        /// Exibir and ExibirHora default to true, so a freshly added item appears with its start
        /// time. Inicio zero is midnight, and Duracao zero means no length until edited. Destacar
        /// and ExibirDetalhes keep their false defaults.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            Exibir = true;
            ExibirHora = true;
            Inicio = new TimeSpan(0);
            Duracao = 0;
        }



        /// <summary>
        /// The lookup lists only assemblies whose circuit is active, so the editor cannot attach an
        /// item to an assembly of an inactive circuit.
        /// </summary>
        [Association("Assembleia-PrePrograma")]
        [DataSourceCriteria("Circuito.Ativo = True")]
        public Assembleia Assembleia
        {
            get => assembleia;
            set => SetPropertyValue(nameof(Assembleia), ref assembleia, value);
        }

        [XafDisplayName("Número")]
        public int Numero
        {
            get => numero;
            set => SetPropertyValue(nameof(Numero), ref numero, value);
        }


        /// <summary>
        /// No morning or afternoon split is derived from Inicio in this class, unlike
        /// CongressoPrograma.Turno.
        /// </summary>
        [XafDisplayName("Início")]
        public TimeSpan Inicio
        {
            get => inicio;
            set => SetPropertyValue(nameof(Inicio), ref inicio, value);
        }

        [XafDisplayName("Duração")]
        public int Duracao
        {
            get => duracao;
            set => SetPropertyValue(nameof(Duracao), ref duracao, value);
        }




        /// <summary>
        /// Required by validation, so an item with an empty Tema cannot be saved.
        /// </summary>
        [RuleRequiredField]
        [Size(100)]
        public string Tema
        {
            get => tema;
            set => SetPropertyValue(nameof(Tema), ref tema, value);
        }

        [XafDisplayName("Participação")]
        [ToolTip("Informe se essa parte tem participação, como uma demonstração, entrevista ou monólogo...")]
        public Participacao Participacao
        {
            get => participacao;
            set => SetPropertyValue(nameof(Participacao), ref participacao, value);
        }

        [ToolTip("Marque essa parte se ela deve ser mostrada no programa")]
        public bool Exibir
        {
            get => exibir;
            set => SetPropertyValue(nameof(Exibir), ref exibir, value);
        }

        [ToolTip("Marque essa opção se desajar destacar a parte. Por exemplo, para indicar o início de uma sessão.")]
        public bool Destacar
        {
            get => destacar;
            set => SetPropertyValue(nameof(Destacar), ref destacar, value);
        }

        [XafDisplayName("Exibir detalhes")]
        [ToolTip("Desmarque essa opção se desajar ocultar os detalhes da designação.")]
        public bool ExibirDetalhes
        {
            get => exibirDetalhes;
            set => SetPropertyValue(nameof(ExibirDetalhes), ref exibirDetalhes, value);
        }

        [XafDisplayName("Exibir Hora")]
        [ToolTip("Desmarque essa opção se desajar ocultar o horário de início.")]
        public bool ExibirHora
        {
            get => exibirHora;
            set => SetPropertyValue(nameof(ExibirHora), ref exibirHora, value);
        }



        /// <summary>
        /// Uses the same MeetingTimerStyle as CongressoPrograma.Estilo. AfterConstruction does not
        /// set it, so it starts at the enum's default value.
        /// </summary>
        public MeetingTimerStyle Estilo
        {
            get => estilo;
            set => SetPropertyValue(nameof(Estilo), ref estilo, value);
        }





    }
}
