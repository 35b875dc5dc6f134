/*
 * A persisted record with feedback on the substitute who accompanies a visit. It holds the
 * substitute's name, four free-text answers whose questions appear as tooltips, and notes on the
 * substitute's wife. The substitute name is required only when the linked visit is marked as
 * accompanied. Every setter uses SetPropertyValue for change tracking.
 */
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;

namespace CircuitManager.Module.BusinessObjects
{
	[CircuitoScope("Visita.Serie.Circuito.Ativo")]
	public class VisitaSubstituto : BaseObject
    {
		public VisitaSubstituto(Session session) : base(session) { }

		public override void AfterConstruction()
		{
			base.AfterConstruction();
		}

		private string dadosEsposa;

		private Visita visita;

		private string pergunta4;

		private string pergunta3;

		private string pergunta2;

		private string pergunta1;

		private string esposa;

		private string substituto;

		/// <summary>
		/// A plain reference to the visit; the Visita.Acompanhado flag decides whether Substituto
		/// is mandatory.
		/// </summary>
		public Visita Visita
		{
			get
			{
				return visita;
			}
			set
			{
				SetPropertyValue(nameof(Visita), ref visita, value);
			}
		}

		[Size(100)]
		[RuleRequiredField(TargetCriteria = "Visita.Acompanhado", CustomMessageTemplate = "Se a visita for acompanhada, informe o nome do substituto")]
		public string Substituto
		{
			get
			{
				return substituto;
			}
			set
			{
				SetPropertyValue(nameof(Substituto), ref substituto, value);
			}
		}
		
		/// <summary>
		/// Unlimited size maps to an unbounded text column. The tooltip carries the question being
		/// answered, and the same applies to Pergunta2 through Pergunta4.
		/// </summary>
		[Size(SizeAttribute.Unlimited)]
		[ToolTip("1. Como foi a semana de treinamento?")]
		public string Pergunta1
		{
			get
			{
				return pergunta1;
			}
			set
			{
				SetPropertyValue(nameof(Pergunta1), ref pergunta1, value);
			}
		}

		[Size(SizeAttribute.Unlimited)]
		[ToolTip("2. Quais os pontos fortes do irmão?")]
		public string Pergunta2
		{
			get
			{
				return pergunta2;
			}
			set
			{
				SetPropertyValue(nameof(Pergunta2), ref pergunta2, value);
			}
		}

		[Size(SizeAttribute.Unlimited)]
		[ToolTip("3. Conselhos e ajudas que precisou receber?")]
		public string Pergunta3
		{
			get
			{
				return pergunta3;
			}
			set
			{
				SetPropertyValue(nameof(Pergunta3), ref pergunta3, value);
			}
		}

		[Size(SizeAttribute.Unlimited)]
		[ToolTip("4. Qual o potencial dele para maiores privilégios?")]
		public string Pergunta4
		{
			get
			{
				return pergunta4;
			}
			set
			{
				SetPropertyValue(nameof(Pergunta4), ref pergunta4, value);
			}
		}

		/// <summary>
		/// Free text about the substitute's wife, with no length cap.
		/// </summary>
		[Size(SizeAttribute.Unlimited)]
		[ToolTip("Informações sobre a esposa do substituto")]
		public string DadosEsposa
		{
			get
			{
				return dadosEsposa;
			}
			set
			{
				SetPropertyValue(nameof(DadosEsposa), ref dadosEsposa, value);
			}
		}
	}
}
