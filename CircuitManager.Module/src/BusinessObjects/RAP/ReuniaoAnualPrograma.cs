/*
 * A persisted program item of the annual event: number, start time, duration, theme and display
 * flags for printed programs and the meeting timer. The start time drives each assignment's
 * morning/afternoon split against the part's afternoon threshold. Every item of an event becomes
 * one assignment per part when that part is first saved with no assignments.
 */
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.RAP
{
	[ImageName("Action_Chart_Options")]
	[XafDisplayName("Programa da Assembleia")]
	[DefaultProperty("Tema")]
	[Persistent("ReuniaoAnuaProgramas")]
	[CircuitoScope("Evento.Circuito.Ativo")]
	public class ReuniaoAnualPrograma : BaseObject, IEditorInLoco, INoSort, IMeetingTimerPrograma
	{
		public ReuniaoAnualPrograma(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			// Defaults: shown in the program, with the start time visible. Inicio is zero
			// (midnight) and Duracao is 0 until edited. Destacar and ExibirDetalhes keep false.
			Exibir = true;
			Inicio = new TimeSpan();
			Duracao = 0;
			ExibirHora = true;
		}

		private ReuniaoAnual evento;
		[Association("ReuniaoAnual-Programas")]
		[DataSourceCriteria("Circuito.Ativo = True")]
		public ReuniaoAnual Evento
		{
			get
			{
				return evento;
			}
			set
			{
				// Calls SetPropertyValue only when the event actually changes, so reassigning the
				// same event raises no notification.
				if (evento != value)
				{
					SetPropertyValue(nameof(Evento), ref evento, value);
				}
			}
		}

		private int numero;
		[XafDisplayName("Número")]
		public int Numero
		{
			get { return numero; }
			set { SetPropertyValue(nameof(Numero), ref numero, value); }
		}

		private TimeSpan inicio;
		/// <summary>
		/// Time of day the item begins. With the zero default it counts as morning in Turno unless
		/// the afternoon threshold is also midnight.
		/// </summary>
		[XafDisplayName("Início")]
		public TimeSpan Inicio
		{
			get { return inicio; }
			set { SetPropertyValue(nameof(Inicio), ref inicio, value); }
		}

		private int duracao;
		[XafDisplayName("Duração")]
		public int Duracao
		{
			get { return duracao; }
			set { SetPropertyValue(nameof(Duracao), ref duracao, value); }
		}

		private string tema;
		/// <summary>
		/// Required before saving and capped at 100 characters.
		/// </summary>
		[RuleRequiredField]
		[Size(100)]
		public string Tema
		{
			get { return tema; }
			set { SetPropertyValue(nameof(Tema), ref tema, value); }
		}

		private Participacao participacao;
		[XafDisplayName("Participação")]
		[ToolTip("Informe se essa parte tem participação, como uma demonstração, entrevista ou monólogo...")]
		public Participacao Participacao
		{
			get { return participacao; }
			set { SetPropertyValue(nameof(Participacao), ref participacao, value); }
		}

		private bool exibir;
		[ToolTip("Marque essa parte se ela deve ser mostrada no programa")]
		public bool Exibir
		{
			get { return exibir; }
			set { SetPropertyValue(nameof(Exibir), ref exibir, value); }
		}

		private bool destacar;
		[ToolTip("Marque essa opção se desajar destacar a parte. Por exemplo, para indicar o início de uma sessão.")]
		public bool Destacar
		{
			get { return destacar; }
			set { SetPropertyValue(nameof(Destacar), ref destacar, value); }
		}

		private bool exibirDetalhes;
		[XafDisplayName("Exibir detalhes")]
		[ToolTip("Desmarque essa opção se desajar ocultar os detalhes da designação.")]
		public bool ExibirDetalhes
		{
			get { return exibirDetalhes; }
			set { SetPropertyValue(nameof(ExibirDetalhes), ref exibirDetalhes, value); }
		}

		private bool exibirHora;
		[XafDisplayName("Exibir Hora")]
		[ToolTip("Desmarque essa opção se desajar ocultar o horário de início.")]
		public bool ExibirHora
		{
			get { return exibirHora; }
			set { SetPropertyValue(nameof(ExibirHora), ref exibirHora, value); }
		}

		/// <summary>
		/// Style exposed to the meeting timer through IMeetingTimerPrograma. The assignment carries
		/// its own separate, hidden Estilo.
		/// </summary>
		private MeetingTimerStyle estilo;
		public MeetingTimerStyle Estilo
		{
			get { return estilo; }
			set { SetPropertyValue(nameof(Estilo), ref estilo, value); }
		}
	}
}
