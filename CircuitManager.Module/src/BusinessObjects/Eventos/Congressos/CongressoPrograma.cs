/*
 * Stores one item of a congress program: its position, start time, length, theme, display flags,
 * and the speaker and substitute chosen from the congress's people. Circuito and Turno are read
 * through the owning Congresso, so both depend on it being set, and Turno also depends on
 * Congresso.InicioTarde. The four Parte flags near the end split items by Destacar, Exibir and
 * whether a speaker is assigned into mutually exclusive cases. The last fields record whether the
 * speaker was advised and what was said.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using CircuitManager.Module.Models.Emails;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.Eventos.Congressos
{

    /// <summary>
    /// The Appearance rule shows Designado and Substituto whenever Gravado is true. When Gravado is
    /// false this rule does not apply, and their visibility is left to other settings.
    /// </summary>
    [VisibleInReports]
    [VisibleInDashboards]
    [ImageName("GroupFooter")]
    [XafDisplayName("Programa do Congresso")]
    [DefaultProperty("Programa.Inicio")]
    [Persistent("CongressoPrograma")]
    [Appearance("CongressoProgramaGravado", TargetItems = "Designado, Substituto", Criteria = "Gravado", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show)]

    [CircuitoScope("Congresso.Circuito.Ativo")]

    public class CongressoPrograma : BaseObject, IEditorInLoco, INoSort, IMail
    {
        private string conselho;
        private bool foiAconselhado;
        private string proximoOrador;
        private bool visitante;
        private bool video;
        private bool gravado;
        private bool serie;
        private string temaDestaque;
        private DateTime data;
        private string importId;
        private Ensaio ensaio;
        private Congresso congresso;
        private CongressoPessoa substituto;
        private CongressoPessoa designado;
        private bool aceito;
        private MeetingTimerStyle estilo;
        private bool exibirDetalhes;
        private bool exibirHora;
        private bool destacar;
        private bool exibir;
        private Participacao participacao;
        private string tema;
        private int duracao;
        private TimeSpan inicio;
        private int numero;

        public CongressoPrograma(Session session) : base(session) { }

        /// <summary>
        /// Adds no defaults, so unlike PreAssembleiaPrograma, Exibir and ExibirHora start false on
        /// new items.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        protected override void OnSaving()
        {            
            base.OnSaving();
        }


        [Browsable(false)]
        public string ImportId
        {
            get => importId;
            set => SetPropertyValue(nameof(ImportId), ref importId, value);
        }


        /// <summary>
        /// Read-only and not stored: returns the owning congress's circuit, or null when Congresso
        /// is null.
        /// </summary>
        [HideInUI]
        public Circuito Circuito { get => Congresso?.Circuito; }

        /// <summary>
        /// The lookup offers only congresses whose circuit is active. The association name pairs
        /// this property with Congresso.Programas.
        /// </summary>
        [Association("Congresso-Programas")]
        [HideInUI]
        [DataSourceCriteria("Circuito.Ativo = True")]
        public Congresso Congresso
        {
            get => congresso;
            set => SetPropertyValue(nameof(Congresso), ref congresso, value);
        }



        public DateTime Data
        {
            get => data;
            set => SetPropertyValue(nameof(Data), ref data, value);
        }




        [XafDisplayName("Número")]
        public int Numero
        {
            get => numero;
            set => SetPropertyValue(nameof(Numero), ref numero, value);
        }


        [XafDisplayName("Início")]
        public TimeSpan Inicio
        {
            get => inicio;
            set => SetPropertyValue(nameof(Inicio), ref inicio, value);
        }

        /// <summary>
        /// Not stored. Compares ticks since midnight, so with InicioTarde at 13:00, an Inicio of
        /// 13:30 gives Tarde and 09:00 gives Manha. Requires Congresso to be set, since it is
        /// dereferenced with no null check.
        /// </summary>
        public EventoTurno Turno
        {
            get
            {
                if (Inicio.Ticks >= Congresso.InicioTarde.Ticks)
                    return EventoTurno.Tarde;
                else
                    return EventoTurno.Manha;
            }
        }

        [XafDisplayName("Duração")]
        public int Duracao
        {
            get => duracao;
            set => SetPropertyValue(nameof(Duracao), ref duracao, value);
        }






        [Size(100)]
        public string TemaDestaque
        {
            get => temaDestaque;
            set => SetPropertyValue(nameof(TemaDestaque), ref temaDestaque, value);
        }


        /// <summary>
        /// Validation blocks saving while Tema is empty.
        /// </summary>
        [RuleRequiredField]
        [Size(100)]
        public string Tema
        {
            get => tema;
            set => SetPropertyValue(nameof(Tema), ref tema, value);
        }

        [XafDisplayName("Série")]
        public bool Serie
        {
            get => serie;
            set => SetPropertyValue(nameof(Serie), ref serie, value);
        }

        public bool Video
        {
            get => video;
            set => SetPropertyValue(nameof(Video), ref video, value);
        }
        public bool Visitante
        {
            get => visitante;
            set => SetPropertyValue(nameof(Visitante), ref visitante, value);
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

        public MeetingTimerStyle Estilo
        {
            get => estilo;
            set => SetPropertyValue(nameof(Estilo), ref estilo, value);
        }

        public bool Gravado
        {
            get => gravado;
            set => SetPropertyValue(nameof(Gravado), ref gravado, value);

        }

        /// <summary>
        /// Choices come from the same congress's Pessoas, narrowed to those with Orador true.
        /// Substituto below draws from the same list but filters on Substituicao instead.
        /// </summary>
        [DataSourceProperty("Congresso.Pessoas")]
        [DataSourceCriteria("Orador = True")]
        public CongressoPessoa Designado
        {
            get => designado;
            set => SetPropertyValue(nameof(Designado), ref designado, value);
        }

        [DataSourceProperty("Congresso.Pessoas")]
        [DataSourceCriteria("Substituicao = True")]
        public CongressoPessoa Substituto
        {
            get => substituto;
            set => SetPropertyValue(nameof(Substituto), ref substituto, value);
        }



        public bool Aceito
        {
            get => aceito;
            set => SetPropertyValue(nameof(Aceito), ref aceito, value);
        }
        /// <summary>
        /// Plain reference rather than an association, so Ensaio keeps no list of the program items
        /// that point to it.
        /// </summary>
        public Ensaio Ensaio { get => ensaio; set => SetPropertyValue(nameof(Ensaio), ref ensaio, value); }

        /// <summary>
        /// Ignores Exibir. A highlighted item with no speaker counts here even when Exibir is
        /// false: Destacar true, Exibir false and Designado null make this the only true flag of
        /// the four.
        /// </summary>
        [HideInUI]
        public bool ParteDestacar => Destacar && Designado == null;

        /// <summary>
        /// Highlighted item with an assigned speaker. The same item with Designado null falls under
        /// ParteDestacar instead.
        /// </summary>
        [HideInUI]
        public bool ParteDestacarOrador => Destacar && Designado != null;

        /// <summary>
        /// Visible, unhighlighted item with no speaker. An item with both Exibir and Destacar false
        /// matches none of the four flags.
        /// </summary>
        [HideInUI]
        public bool ParteTema => Exibir && Designado == null && !Destacar;

        /// <summary>
        /// Visible item with a speaker that is not highlighted; highlighted items with a speaker
        /// belong to ParteDestacarOrador instead.
        /// </summary>
        [HideInUI]
        public bool ParteTemaOrador => Exibir && Designado != null && !Destacar;


        /// <summary>
        /// Unlimited size stores the text without a length cap.
        /// </summary>
        [Size(SizeAttribute.Unlimited)]
        public string ProximoOrador { get => proximoOrador; set => SetPropertyValue(nameof(ProximoOrador), ref proximoOrador, value); }

        /// <summary>
        /// FoiAconselhado and Conselho are independent. Nothing here requires Conselho to be filled
        /// when FoiAconselhado is true.
        /// </summary>
        [XafDisplayName("Foi aconselhado?")]
        public bool FoiAconselhado { get => foiAconselhado; set => SetPropertyValue(nameof(FoiAconselhado), ref foiAconselhado, value); }

        [Size(SizeAttribute.Unlimited)]
        [ToolTip("Digam o que acham que o irmão poderia ter feito para que a apresentação fosse mais eficaz. Em seu relatório sobre o congresso, informe o nome do(s) irmão(s) que vocês aconselharam e o que foi dito.")]
        public string Conselho { get => conselho; set => SetPropertyValue(nameof(Conselho), ref conselho, value); }
    }
}
