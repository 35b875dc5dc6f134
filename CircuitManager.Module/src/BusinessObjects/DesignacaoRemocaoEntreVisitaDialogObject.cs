/*
 * A non-persistent domain component that backs a dialog for recording appointments and removals
 * between visits. The user picks a congregation and types names one per line into three free-text
 * fields. The circuit is derived from the chosen congregation rather than entered.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;

namespace CircuitManager.Module.BusinessObjects
{
	[DomainComponent()]
	[ImageName("BO_Task")]
	[XafDisplayName("Designação e/ou remoção entre visitas")]
	[VisibleInReports()]
	public class DesignacaoRemocaoEntreVisitaDialogObject
	{
		/// <summary>
		/// The lookup offers only active congregations whose circuit is also active.
		/// </summary>
		[XafDisplayName("Congregação")]
		[ToolTip("Escolha a congregação que onde estão sendo feitas as recomendações")]
		[DataSourceCriteria("[Ativa] = True And [Circuito.Ativo] = True")]
		public Congregacao Congregacao { get; set; }

		/// <summary>
		/// Multi-line text holds one full name per line.
		/// </summary>
		[XafDisplayName("Desig. Anciãos")]
		[ToolTip("Informe o nome completo, em cada linha, do(s) ancião(s) designado(s).")]
		public string DesignacaoAnciaos { get; set; }

		[XafDisplayName("Desig. Servos")]
		[ToolTip("Informe o nome completo, em cada linha, do(s) servo(s) designado(s).")]
		public string DesignacaoServos { get; set; }

		[XafDisplayName("Remoção anciãos e Servos")]
		[ToolTip("Informe o nome completo, em cada linha, do(s) ancião(s) e/ou servo(s) removido(s).")]
		public string RemocaoAnciaosServos { get; set; }

		/// <summary>
		/// Derived, read-only value that is null until a congregation is chosen, since the
		/// null-conditional stops at a missing Congregacao.
		/// </summary>
		[HideInUI((HideInUI)112)]
		public Circuito Circuito { get => Congregacao?.Circuito; }
	}
}
