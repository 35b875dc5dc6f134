/*
 * A persisted event record that owns its program items and its per-part assignments through two
 * aggregated associations. On creation, and again on save if still empty, it attaches itself to an
 * active circuit found in the same session. CircuitoScope points the scoping at Circuito.Ativo.
 */
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models.Emails;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using System.ComponentModel;

namespace CircuitManager.Module.BusinessObjects.RAP
{
	[DefaultClassOptions()]
	[DefaultProperty("Tema")]
	[ImageName("BO_Address")]
	[XafDisplayName("Reunião Especial com os Pioneiros")]
	[NavigationItem("Eventos")]
	[Persistent("ReuniaoAnual")]
	[CircuitoScope("Circuito.Ativo")]
	public class ReuniaoAnual : BaseObject, IMail
	{
		public ReuniaoAnual(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			// FindObject returns the first circuit matching Ativo = true, or null if no circuit is
			// active. With several active circuits, the criteria alone do not pick a specific one.
			Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
		}

		protected override void OnSaving()
		{
			// Re-checks before saving so a record created when no circuit was active, or whose
			// circuit was cleared, gets one if an active circuit now exists. This runs before
			// base.OnSaving so the value is included in the save.
			if(Circuito == null)
			{
				Circuito = Session.FindObject<Circuito>(CriteriaOperator.Parse("Ativo = true"));
			}
			base.OnSaving();
		}

		private Circuito circuito;
		public Circuito Circuito
		{
			get { return circuito; }
			set { SetPropertyValue(nameof(Circuito), ref circuito, value); }
		}

		private string tema;
		/// <summary>
		/// Validation blocks saving while Tema is empty; the column holds at most 100 characters.
		/// </summary>
		[RuleRequiredField]
		[Size(100)]
		public string Tema
		{
			get { return tema; }
			set { SetPropertyValue(nameof(Tema), ref tema, value); }
		}

		private int anoInicial;
		public int AnoInicial
		{
			get { return anoInicial; }
			set { SetPropertyValue(nameof(AnoInicial), ref anoInicial, value); }
		}

		private int anoFinal;
		public int AnoFinal
		{
			get { return anoFinal; }
			set { SetPropertyValue(nameof(AnoFinal), ref anoFinal, value); }
		}

		/// <summary>
		/// Aggregated makes these program items owned by the event, so they are edited and deleted
		/// with it. The association name must match the one on ReuniaoAnualPrograma.Evento.
		/// </summary>
		[Association("ReuniaoAnual-Programas")]
		[Aggregated]
		[XafDisplayName("Programa")]
		public XPCollection<ReuniaoAnualPrograma> Programas
		{
			get
			{
				return GetCollection<ReuniaoAnualPrograma>(nameof(Programas));
			}
		}

		/// <summary>
		/// Owned parts. The name pairs with ReuniaoAnualParte.Evento, whose OnSaving copies this
		/// event's Programas into per-part assignments.
		/// </summary>
		[Association("ReuniaoAnual-Partes")]
		[Aggregated]
		[XafDisplayName("Designações")]
		public XPCollection<ReuniaoAnualParte> Partes
		{
			get
			{
				return GetCollection<ReuniaoAnualParte>(nameof(Partes));
			}
		}
	}
}
