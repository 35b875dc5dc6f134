/*
 * Adds export and import actions for ReuniaoAnual in any view type. Both actions delegate the JSON
 * work to ReuniaoAnualExportManager, which is built over this controller's ObjectSpace. Export
 * writes the current meeting to a JSON file named after its Tema inside that meeting's directory,
 * then opens the directory. Import asks for a file with a standard file dialog and reports what
 * was read. It then refreshes the object space and the view. Every failure is caught and shown for
 * three seconds as an error message that includes the exception text.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using System;
using System.IO;
using System.Windows.Forms;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using CircuitManager.Helpers;

namespace CircuitManager.Controllers.Eventos
{
    public class ReuniaoAnualExportViewController : ViewController
    {
        SimpleAction exportarAction;
        SimpleAction importarAction;

        public ReuniaoAnualExportViewController()
        {
            TargetObjectType = typeof(ReuniaoAnual);
            TargetViewType = ViewType.Any;

            // Export needs exactly one selected object that is already persisted.
            // ConfirmationMessage is null, so it runs without a prompt.
            exportarAction = new SimpleAction(this, "ExportarReuniaoAnualJson", DevExpress.Persistent.Base.PredefinedCategory.Edit)
            {
                Caption = "Exportar Programa",
                ToolTip = "Exporta o programa da Reunião Especial com os Pioneiros atual",
                ImageName = "ExportFile",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                ConfirmationMessage = null,
                TargetObjectsCriteria = "not IsNewObject(This)"
            };
            exportarAction.Execute += ExportarJsonAction_Execute;

            // No selection dependency or criteria are set, so import is offered regardless of what
            // is selected. It asks for confirmation before running.
            importarAction = new SimpleAction(this, "ImportarReuniaoAnualJson", DevExpress.Persistent.Base.PredefinedCategory.Edit)
            {
                Caption = "Importar Programa",
                ToolTip = "Importa o programa da Reunião Especial com os Pioneiros (cria um novo evento)",
                ImageName = "Action_LocalizationImport",
                ConfirmationMessage = "Deseja importar o programa da Reunião Especial com os Pioneiros? Um novo evento será criado."
            };
            importarAction.Execute += ImportarJsonAction_Execute;
        }

        private void ExportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                // Uses the view's current object rather than the action's selected objects. It may
                // be null when nothing is focused or when the object is not a ReuniaoAnual.
                var reuniao = View.CurrentObject as ReuniaoAnual;

                if (reuniao == null)
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "Nenhuma Reunião Especial com os Pioneiros selecionada.",
                        InformationType.Warning,
                        3000);
                    return;
                }

                var dir = Util.DiretorioReuniaoAnual(reuniao);
                // The file name is Tema passed through NormalizeFilename plus ".json", so
                // exporting the same meeting again targets the same path.
                var fullFilename = Path.Combine(dir, Util.NormalizeFilename(reuniao.Tema) + ".json");

                var manager = new ReuniaoAnualExportManager(ObjectSpace);
                manager.ExportarParaArquivo(reuniao, fullFilename);

                // Opens the containing directory rather than the JSON file.
                UtilWin.ProcessPathStart(dir);

                Application.ShowViewStrategy.ShowMessage(
                    $"Reunião Especial com os Pioneiros exportada com sucesso!\n\n" +
                    $"Arquivo: {fullFilename}",
                    InformationType.Success,
                    3000);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(
                    $"Erro ao exportar a Reunião Especial com os Pioneiros:\n\n{ex.Message}",
                    InformationType.Error,
                    3000);
            }
        }

        private void ImportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                using (var openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = "Arquivos JSON (*.json)|*.json|Todos os arquivos (*.*)|*.*";
                    openFileDialog.Title = "Importar Reunião Especial com os Pioneiros de JSON";

                    // A cancelled dialog leaves the method without importing, messaging or
                    // refreshing.
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        var manager = new ReuniaoAnualExportManager(ObjectSpace);
                        // The returned meeting supplies the Tema, year range and Programas count
                        // shown in the success message.
                        var reuniao = manager.ImportarDeArquivo(openFileDialog.FileName);

                        Application.ShowViewStrategy.ShowMessage(
                            $"Reunião Especial com os Pioneiros importada com sucesso!\n\n" +
                            $"Tema: {reuniao.Tema}\n" +
                            $"Ano: {reuniao.AnoInicial}-{reuniao.AnoFinal}\n" +
                            $"Programas: {reuniao.Programas.Count}",
                            InformationType.Success,
                            3000);

                        // The object space is refreshed first and the view second, so the view
                        // redraws from reloaded objects.
                        ObjectSpace.Refresh();
                        View.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(
                    $"Erro ao importar a Reunião Especial com os Pioneiros:\n\n{ex.Message}",
                    InformationType.Error,
                    3000);
            }
        }
    }
}
