/*
 * A persisted part of the annual event holding its date, place, rehearsal details and report
 * colours. It owns one assignment per program item of its event. On construction the afternoon
 * start is preset to 13:00. On save, if an event is set and no assignments exist yet, one
 * ReuniaoAnualParteProgramaDesignacao is created per program item. InicioTarde is the threshold
 * each assignment's Turno uses to split morning from afternoon.
 */
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace CircuitManager.Module.BusinessObjects.RAP
{
	[DefaultProperty(nameof(Parte))]
	[DevExpress.ExpressApp.DC.XafDisplayName("Parte da Reunião Especial com os Pioneiros")]
	[ImageName("Action_Chart_Options")]
	[Persistent("ReuniaoAnualPartes")]
	[CircuitoScope("Evento.Circuito.Ativo")]
	[VisibleInReports(true)]
	[VisibleInDashboards(true)]
	public class ReuniaoAnualParte : BaseObject, IEditorInLoco
	{
		public ReuniaoAnualParte(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			// Default afternoon start. Any program item starting at or after this time is classed
			// as afternoon by ReuniaoAnualParteProgramaDesignacao.Turno.
			InicioTarde = new TimeOnly(13, 0);
		}

		protected override void OnSaving()
		{
			base.OnSaving();
			// Seeds assignments only while the collection is empty. For example, an event with 3
			// program items yields 3 assignments on the first save. Later saves add nothing, so
			// program items added afterwards are not copied automatically. With no event, nothing
			// is created.
			if (Evento != null && Designacoes.Count == 0)
			{
				foreach (var item in Evento.Programas)
				{
					// Each new assignment is tied to this part through the Designacoes
					// association. A second one for the same Parte and Programa would fail the
					// uniqueness rule on that class.
					Designacoes.Add(new ReuniaoAnualParteProgramaDesignacao(Session) { Programa = item });
				}
			}
		}

		private ReuniaoAnual evento;
		[Association("ReuniaoAnual-Partes")]
		[DataSourceCriteria("Circuito.Ativo = True")]
		public ReuniaoAnual Evento
		{
			get
			{
				return evento;
			}
			set
			{
				// Skips SetPropertyValue when the same event is assigned again, so no change
				// notification is raised.
				if (evento != value)
				{
					SetPropertyValue(nameof(Evento), ref evento, value);
				}
			}
		}

		private Parte parte;
		public Parte Parte
		{
			get { return parte; }
			set { SetPropertyValue(nameof(Parte), ref parte, value); }
		}

		private TimeOnly inicioTarde;
		[XafDisplayName("Início da tarde")]
		[ToolTip("Informe o horário de início do programa da tarde")]
		public TimeOnly InicioTarde
		{
			get { return inicioTarde; }
			set { SetPropertyValue(nameof(InicioTarde), ref inicioTarde, value); }
		}

		private DateTime data;
		public DateTime Data
		{
			get { return data; }
			set { SetPropertyValue(nameof(Data), ref data, value); }
		}

		private string local;
		[RuleRequiredField]
		[Size(100)]
		public string Local
		{
			get { return local; }
			set { SetPropertyValue(nameof(Local), ref local, value); }
		}

		private DateTime dataEnsaio;
		/// <summary>
		/// Both mask and display show date plus hours and minutes, because the rehearsal has a time
		/// of day.
		/// </summary>
		[ModelDefault("EditMask", "dd/MM/yyyy HH:mm")]
		[ModelDefault("DisplayFormat", "dd/MM/yyyy HH:mm")]
		public DateTime DataEnsaio
		{
			get { return dataEnsaio; }
			set { SetPropertyValue(nameof(DataEnsaio), ref dataEnsaio, value); }
		}

		private string localEnsaio;
		[Size(100)]
		public string LocalEnsaio
		{
			get { return localEnsaio; }
			set { SetPropertyValue(nameof(LocalEnsaio), ref localEnsaio, value); }
		}

		private Color corFundo;
		[ToolTip("Cor do fundo nos relatórios.")]
		[Required]
		[ValueConverter(typeof(ColorValueConverter))]
		public Color CorFundo
		{
			get { return corFundo; }
			set { SetPropertyValue(nameof(CorFundo), ref corFundo, value); }
		}

		private Color corContraste;
		[ToolTip("Cor de contraste nos relatórios.")]
		[Required]
		[ValueConverter(typeof(ColorValueConverter))]
		public Color CorContraste
		{
			get { return corContraste; }
			set { SetPropertyValue(nameof(CorContraste), ref corContraste, value); }
		}

		/// <summary>
		/// Aggregated, so assignments are owned by the part and deleted with it. The name must
		/// match ReuniaoAnualParteProgramaDesignacao.Parte.
		/// </summary>
		[Association("ReuniaoAnualParte-ProgramaDesignacoes")]
		[Aggregated]
		[XafDisplayName("Designações do Programa")]
		public XPCollection<ReuniaoAnualParteProgramaDesignacao> Designacoes
		{
			get
			{
				return GetCollection<ReuniaoAnualParteProgramaDesignacao>(nameof(Designacoes));
			}
		}
	}
}
