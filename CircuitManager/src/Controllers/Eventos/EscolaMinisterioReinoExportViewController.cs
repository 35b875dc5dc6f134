/*
 * Adds export and import actions for EscolaMinisterioReino, the school whose Programas list holds
 * its programme parts. Both actions delegate the JSON work to an
 * EscolaMinisterioReinoExportManager built on this controller's ObjectSpace. Export writes a file
 * named after the school's Descricao into the school folder, hands that folder to ProcessPathStart
 * and reports the Programas count. Import asks for a file through a WinForms dialog, records the
 * count before and after, then refreshes the ObjectSpace and the view. Each handler catches any
 * exception and shows its message as a 3-second error notice instead of letting it propagate.
 */
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.Helpers;
using CircuitManager.Helpers;

namespace CircuitManager.Controllers.Eventos
{
    public class EscolaMinisterioReinoExportViewController : ViewController
    {
        private SimpleAction exportarAction;
        private SimpleAction importarAction;

        public EscolaMinisterioReinoExportViewController()
        {
            TargetObjectType = typeof(EscolaMinisterioReino);
            // ViewType.Any lets both actions run from list and detail views; the handlers read
            // View.CurrentObject, which in a list view is the focused row.
            TargetViewType = ViewType.Any;

            // Ação para exportar para JSON
            exportarAction = new SimpleAction(this, "ExportarEscolaMinisterioReinoJson", DevExpress.Persistent.Base.PredefinedCategory.Export)
            {
                Caption = "Exportar Programa",
                ToolTip = "Exporta o programa da Escola do Ministério do Reino atual",
                ImageName = "ExportFile",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                ConfirmationMessage = null,
                TargetObjectsCriteria = "not IsNewObject(This)"
            };
            exportarAction.Execute += ExportarJsonAction_Execute;

            // Ação para importar de JSON
            importarAction = new SimpleAction(this, "ImportarEscolaMinisterioReinoJson", DevExpress.Persistent.Base.PredefinedCategory.Export)
            {
                Caption = "Importar Programa",
                ToolTip = "Importa o programa para a escola selecionada (atualiza o programa existente)",
                ImageName = "Action_LocalizationImport",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                ConfirmationMessage = "Deseja importar o programa? Isso irá atualizar os itens do programa atual!",
                TargetObjectsCriteria = "not IsNewObject(This)"
            };
            importarAction.Execute += ImportarJsonAction_Execute;
        }

        /// <summary>
        /// Ação de exportação para JSON
        /// </summary>
        private void ExportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                // The as-cast yields null when the current object is missing or of another type,
                // which leads to the warning instead of an exception.
                var escola = View.CurrentObject as EscolaMinisterioReino;
                if (escola == null)
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "Nenhuma Escola do Ministério do Reino selecionada.",
                        InformationType.Warning,
                        3000);
                    return;
                }

                var diretorio = escola.DiretorioEscolaMinisterioReino(null);
                // The JSON name comes from the school's Descricao after NormalizeFilename, so
                // exporting the same school again targets the same path.
                string filename = Path.Combine(diretorio, escola.Descricao.NormalizeFilename() + ".json");

                var exportManager = new EscolaMinisterioReinoExportManager(ObjectSpace);
                exportManager.ExportarParaArquivo(escola, filename);

                UtilWin.ProcessPathStart(diretorio, "");

                // The count is read after the export manager has run, from the same escola
                // instance that was exported.
                Application.ShowViewStrategy.ShowMessage(
                    $"Programa da escola exportado com sucesso!\n\n" +
                    $"Arquivo: {filename}\n" +
                    $"Programas exportados: {escola.Programas.Count}",
                    InformationType.Success,
                    3000);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(
                    $"Erro ao exportar o programa da escola:\n\n{ex.Message}",
                    InformationType.Error,
                    3000);
            }
        }

        /// <summary>
        /// Ação de importação de JSON
        /// </summary>
        private void ImportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                var escola = View.CurrentObject as EscolaMinisterioReino;
                if (escola == null)
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "Nenhuma Escola do Ministério do Reino selecionada.",
                        InformationType.Warning,
                        3000);
                    return;
                }

                // The using block disposes the dialog once the handler leaves it, whether or not a
                // file was chosen.
                using (var openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = "Arquivos JSON (*.json)|*.json|Todos os arquivos (*.*)|*.*";
                    openFileDialog.Title = "Importar Programa da Escola do Ministério do Reino";

                    // Cancelling the dialog ends the handler silently: no import, no message and
                    // no refresh.
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        // Captured before the import so the message can compare the old count with
                        // the new one, for example 12 before and 15 after.
                        int programasAnteriores = escola.Programas.Count;

                        // Realiza a importação (sobrescreve programas existentes)
                        var exportManager = new EscolaMinisterioReinoExportManager(ObjectSpace);
                        // Runs against this controller's ObjectSpace, so the import's changes are
                        // tracked in the same space that is refreshed below.
                        exportManager.ImportarDeArquivo(escola, openFileDialog.FileName);

                        Application.ShowViewStrategy.ShowMessage(
                            $"Programa importado com sucesso!\n\n" +
                            $"Escola: {escola.Descricao}\n" +
                            $"Programas anteriores: {programasAnteriores}\n" +
                            $"Programas importados: {escola.Programas.Count}",
                            InformationType.Success,
                            3000);

                        // Atualiza a visualização
                        ObjectSpace.Refresh();
                        View.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(
                    $"Erro ao importar o programa da escola:\n\n{ex.Message}",
                    InformationType.Error,
                    3000);
            }
        }
    }
}
