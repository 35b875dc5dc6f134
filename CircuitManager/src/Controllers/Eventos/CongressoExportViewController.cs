/*
 * Adds export and import actions for a Congresso's program in any view type, both carried out by
 * CongressoExportManager on the view's object space. Export writes the selected congress to a JSON
 * file named after its theme in the congress folder, opens that folder and reports how many
 * programs the congress holds. Import reads a chosen JSON file into the selected congress itself
 * and reports the program count before and after. Each handler catches all exceptions and shows
 * them as an error message.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Controllers.Eventos;

/// <summary>
/// Controller para exportar e importar programas de congressos em formato JSON
/// </summary>
public class CongressoExportViewController : ViewController
{
    private SimpleAction exportarAction;
    private SimpleAction importarAction;

    public CongressoExportViewController()
    {
        TargetObjectType = typeof(Congresso);
        // Because ViewType.Any puts the actions in list and detail views alike, each action's
        // selection rules decide when it is enabled.
        TargetViewType = ViewType.Any;
        #region Action: Exportar programa do congresso para JSON

        exportarAction = new SimpleAction(this, "ExportarCongressoJson", DevExpress.Persistent.Base.PredefinedCategory.Edit)
        {
            Caption = "Exportar Programa",
            ToolTip = "Exporta o programa do congresso atual",
            ImageName = "ExportFile",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            ConfirmationMessage = null,
            TargetObjectsCriteria = "not IsNewObject(This)",
        };
        exportarAction.Execute += ExportarJsonAction_Execute;

        #endregion

        #region Action: Importar programa do congresso de JSON

        // Unlike the Assembleia import, this one writes into the selected congress, so it also
        // requires a single saved object.
        importarAction = new SimpleAction(this, "ImportarCongressoJson", DevExpress.Persistent.Base.PredefinedCategory.Edit)
        {
            Caption = "Importar Programa",
            ToolTip = "Importa o programa para o congresso selecionado (substitui o programa existente)",
            ImageName = "Action_LocalizationImport",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            ConfirmationMessage = "Deseja importar o programa? Isso irá substituir todos os itens do programa atual!",
            TargetObjectsCriteria = "not IsNewObject(This)",
        };
        importarAction.Execute += ImportarJsonAction_Execute;

        #endregion
    }

    private void ExportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        try
        {
            Congresso congresso = View.CurrentObject as Congresso;
            // Guards against a view that has no current object.
            if (congresso == null)
            {
                Application.ShowViewStrategy.ShowMessage("Nenhum congresso selecionado.", InformationType.Warning, 3000);
                return;
            }
            string congressoDirectory = Util.DiretorioCongresso(congresso);
            // For a theme T, the path is the congress folder plus the normalized T and .json, so
            // re-exporting the same theme reuses the same file name.
            string filepath = System.IO.Path.Combine(congressoDirectory, Util.NormalizeFilename(congresso.Tema) + ".json");

            CongressoExportManager exportManager = new CongressoExportManager(ObjectSpace);
            exportManager.ExportarParaArquivo(congresso, filepath);

            #region Abre a pasta onde o arquivo está

            CircuitManager.Helpers.UtilWin.ProcessPathStart(congressoDirectory, "");

            #endregion
            
            Application.ShowViewStrategy.ShowMessage(
                $"Programa do congresso exportado com sucesso!\n\n" +
                $"Arquivo: {filepath}\n" +
                $"Programas exportados: {congresso.Programas.Count}",
                InformationType.Success, 3000);
        }
        catch (Exception ex)
        {
            Application.ShowViewStrategy.ShowMessage(
                $"Erro ao exportar programa do congresso:\n\n{ex.Message}",
                InformationType.Error, 3000);
        }
    }

    private void ImportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        try
        {
            Congresso congresso = View.CurrentObject as Congresso;
            if (congresso == null)
            {
                Application.ShowViewStrategy.ShowMessage("Nenhum congresso selecionado.", InformationType.Warning, 3000);
                return;
            }

            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Arquivos JSON (*.json)|*.json|Todos os arquivos (*.*)|*.*";
                openFileDialog.Title = "Importar Programa do Congresso";

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Captured before the import so the message can show both counts. For example,
                    // with 5 programs before and 8 after, the message reads 5 and then 8.
                    int programasAntes = congresso.Programas.Count;
                    CongressoExportManager importManager = new CongressoExportManager(ObjectSpace);
                    // The manager fills the congress passed in rather than returning a new one, so
                    // the second count is read back from the same object.
                    importManager.ImportarDeArquivo(congresso, openFileDialog.FileName);
                    Application.ShowViewStrategy.ShowMessage(
                        $"Programa importado com sucesso!\n\n" +
                        $"Congresso: {congresso.Tema}\n" +
                        $"Programas anteriores: {programasAntes}\n" +
                        $"Programas importados: {congresso.Programas.Count}",
                        InformationType.Success, 3000);
                    // Reloads the object space and redraws the view once the success message has
                    // been queued.
                    ObjectSpace.Refresh();
                    View.Refresh();
                }
            }
        }
        catch (Exception ex)
        {
            Application.ShowViewStrategy.ShowMessage(
                $"Erro ao importar programa do congresso:\n\n{ex.Message}",
                InformationType.Error, 3000
            );
        }
    }
}
