/*
 * A persisted assignment linking one part of the annual event to one program item. It records who
 * is designated or substitutes, an outside speaker name, and notification and acceptance flags.
 * The circuit and the morning/afternoon shift are computed from the linked part and program rather
 * than stored. A save-time rule rejects a second assignment with the same Parte and Programa pair.
 * Instances are normally created in bulk by ReuniaoAnualParte.OnSaving, one per program item of
 * the event.
 */
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.RAP;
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
using System.Linq;

namespace CircuitManager.Module.BusinessObjects.RAP
{
	[ImageName("GroupFooter")]
	[XafDisplayName("Designação da Reunião Especial com os Pioneiros")]
	[DefaultProperty("Programa.Inicio")]
	[Persistent("ReuniaoAnualDesignacoes")]
	[CircuitoScope("Parte.Evento.Circuito.Ativo")]
	[RuleCombinationOfPropertiesIsUnique("ParteReuniaoAnualDesiganacao", DefaultContexts.Save, "Parte, Programa", CustomMessageTemplate = "Essa designação do programa já foi lançada!")]
	[VisibleInReports(true)]
	[VisibleInDashboards(true)]
	public class ReuniaoAnualParteProgramaDesignacao : BaseObject, IEditorInLoco, INoSort, IMeetingTimerDesignacao, IMail
	{
		public ReuniaoAnualParteProgramaDesignacao(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		protected override void OnSaving()
		{
			base.OnSaving();
		}

		public Circuito Circuito
		{
			// Walks Parte, then Evento, then Circuito, and returns null if any link is missing.
			get { return Parte?.Evento?.Circuito; }
		}

		private ReuniaoAnualParte parte;
		/// <summary>
		/// The other side of ReuniaoAnualParte.Designacoes; setting it adds the object to that
		/// collection.
		/// </summary>
		[Association("ReuniaoAnualParte-ProgramaDesignacoes")]
		public ReuniaoAnualParte Parte
		{
			get { return parte; }
			set { SetPropertyValue(nameof(Parte), ref parte, value); }
		}

		[XafDisplayName("Designação")]
		public ReuniaoAnualPrograma Programa
		{
			get
			{
				return programa;
			}
			set
			{
				SetPropertyValue(nameof(Programa), ref programa, value);
			}
		}

		public EventoTurno Turno
		{
			get
			{
				// Compares times of day in ticks: TimeSpan.Ticks for Inicio against
				// TimeOnly.Ticks, which counts from midnight, for InicioTarde. With the default
				// 13:00 threshold, a start of 13:00 is Tarde and 12:59 is Manha. Both Programa and
				// Parte must be set, because both are dereferenced here.
				if (Programa.Inicio.Ticks >= Parte.InicioTarde.Ticks)
				{
					return EventoTurno.Tarde;
				}
				else
				{
					return EventoTurno.Manha;
				}
			}
		}

		private Irmao designado;
		/// <summary>
		/// The lookup offers only brothers who are elders in congregations of an active circuit.
		/// The same filter is applied to Substituto.
		/// </summary>
		[DataSourceCriteria("Irma = False And Anciao = True And Congregacao.Circuito.Ativo = True")]
		public Irmao Designado
		{
			get { return designado; }
			set { SetPropertyValue(nameof(Designado), ref designado, value); }
		}

		private Irmao substituto;
		[DataSourceCriteria("Irma = False And Anciao = True And Congregacao.Circuito.Ativo = True")]
		public Irmao Substituto
		{
			get { return substituto; }
			set { SetPropertyValue(nameof(Substituto), ref substituto, value); }
		}

		private string designadoNome;
		[Size(100)]
		[XafDisplayName("Orador de Fora")]
		public string DesignadoNome
		{
			get { return designadoNome; }
			set { SetPropertyValue(nameof(DesignadoNome), ref designadoNome, value); }
		}

		private bool notificado;
		public bool Notificado
		{
			get { return notificado; }
			set { SetPropertyValue(nameof(Notificado), ref notificado, value); }
		}

		private bool aceito;
		public bool Aceito
		{
			get { return aceito; }
			set { SetPropertyValue(nameof(Aceito), ref aceito, value); }
		}

		private DateTime dataEnsaio;
		[ModelDefault("EditMask", "dd/MM/yyyy HH:mm")]
		[ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
		public DateTime DataEnsaio
		{
			get { return dataEnsaio; }
			set { SetPropertyValue(nameof(DataEnsaio), ref dataEnsaio, value); }
		}

		private string proximoOrador;
		[HideInUI((HideInUI)126)]
		[Size(SizeAttribute.Unlimited)]
		public string ProximoOrador
		{
			get { return proximoOrador; }
			set { SetPropertyValue(nameof(ProximoOrador), ref proximoOrador, value); }
		}

		/// <summary>
		/// Backing field for Programa.
		/// </summary>
		private ReuniaoAnualPrograma programa;
		/// <summary>
		/// Exposes the same program item through IMeetingTimerPrograma for timer code that works
		/// against the interface.
		/// </summary>
		public IMeetingTimerPrograma MeetingTimerPrograma => Programa;

		private MeetingTimerStyle estilo;
		[HideInUI(HideInUI.All)]
		public MeetingTimerStyle Estilo
		{
			get { return estilo; }
			set { SetPropertyValue(nameof(Estilo), ref estilo, value); }
		}

		private bool serie;
		[XafDisplayName("Série")]
		public bool Serie
		{
			get { return serie; }
			set { SetPropertyValue(nameof(Serie), ref serie, value); }
		}
	}
}
