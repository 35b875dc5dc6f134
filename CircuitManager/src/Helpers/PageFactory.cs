/*
 * Builds the pages of the import wizard: a welcome page, a page for the congregations' JSON, a
 * page for the people's JSON and a review page with a tree list and property grid. Every page sets
 * AllowBack to false, so the wizard cannot return to an earlier step.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraVerticalGrid;
using DevExpress.XtraWizard;
using System.Windows.Forms;

namespace CircuitManager.Helpers
{
	public static class PageFactory
	{
		public static WizardPage CreateWelcomePage()
		{
			var page = new WizardPage()
			{
				Text = "Seja Bem-Vindo ao Assistente de Importação!",
				DescriptionText = "Vamos guiar você durante o processo de importação dos dados.",
				AllowBack = false
			};

			var welcomeLabel = new LabelControl()
			{
				Text = "Para importar os dados, você precisa ter os dados no formato JSON. Você precisa dos dados das congregações e das pessoas do circuito.",
				Dock = DockStyle.Fill
			};

			page.Controls.Add(welcomeLabel);

			return page;
		}

		public static WizardPage CreateCongregationImportPage() =>
			new CongregationImportPage("Dados JSON das Congregações do Circuito")
			{
				DescriptionText = "Cole no campo abaixo os dados das congregações do circuito e depois clique em Próximo.",
				AllowBack = false
			};

		/// <summary>
		/// The caller creates the tree list and grid and keeps its references to them; adding them
		/// here moves both controls into the new page.
		/// </summary>
		public static WizardPage CreateTreeListPage(TreeList importTreeList, PropertyGridControl propertyGridControl)
		{
			var page = new WizardPage()
			{
				Text = "Analisar Dados da Importação",
				DescriptionText = "Analise os dados lidos e verifique as quantidades. Ao clicar em 'Importar', os dados serão salvos no sistema.",
				AllowBack = false,
			};

			importTreeList.Dock = DockStyle.Top;
			propertyGridControl.Dock = DockStyle.Fill;

			page.Controls.Add(importTreeList);
			page.Controls.Add(propertyGridControl);
			// Bringing the grid to the front makes WinForms dock the top tree first, so the grid
			// fills only the space left below it instead of running under the tree.
			propertyGridControl.BringToFront();

			return page;
		}

		public static WizardPage CreatePersonImportPage() =>
			new PersonImportPage("Dados JSON das Pessoas do Circuito")
			{
				DescriptionText = "Cole no campo abaixo os dados das pessoas do circuito e depois clique em Próximo.",
				AllowBack = false
			};
	}
}
