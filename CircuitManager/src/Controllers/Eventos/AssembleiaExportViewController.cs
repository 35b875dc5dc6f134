/*
 * Adds two Assembleia detail-view actions that move an assembly's program to and from JSON files
 * through AssembleiaExportManager. Export writes the current assembly to a file named after its
 * theme inside the assembly's folder and then opens that folder. Import lets the user pick a file,
 * and the manager builds a new assembly from it. Both handlers catch every exception and show it
 * as a three-second error message instead of letting it escape the action.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Controllers.Eventos;

/// <summary>
/// Controller para exportar e importar assembleias em formato JSON
/// </summary>
public class AssembleiaExportViewController : ViewController
{
    private SimpleAction exportarAction;
    private SimpleAction importarAction;
    /// <summary>
    /// Created in InitializeComponent and released in Dispose.
    /// </summary>
    private IContainer components;

    public AssembleiaExportViewController()
    {
        InitializeComponent();
        TargetObjectType = typeof(Assembleia);
        TargetViewType = ViewType.DetailView;

        #region Action: Exportar assembleia para JSON

        // RequireSingleObject enables export only while exactly one object is current. Because
        // ConfirmationMessage is null, the action runs without asking.
        exportarAction = new SimpleAction(this, "ExportarAssembleiaJson", DevExpress.Persistent.Base.PredefinedCategory.Edit)
        {
            Caption = "Exportar Programa",
            ToolTip = "Exporta o programa da assembleia atual",
            ImageName = "ExportFile",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            ConfirmationMessage = null,
        };
        exportarAction.Execute += ExportarJsonAction_Execute;

        #endregion

        #region Action: Importar assembleia de JSON

        // No selection dependency is set, so import is available whatever the current object is.
        // The confirmation text is shown before Execute runs, and declining it skips the handler.
        importarAction = new SimpleAction(this, "ImportarAssembleiaJson", DevExpress.Persistent.Base.PredefinedCategory.Edit)
        {
            Caption = "Importar Programa",
            ToolTip = "Importa o programa da assembleia a partir (cria nova assembleia)",
            ImageName = "Action_LocalizationImport",
            ConfirmationMessage = "Deseja importar o programa da assembleia? Uma nova assembleia será criada.",
        };
        importarAction.Execute += ImportarJsonAction_Execute;

        #endregion
    }

    private void ExportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        try
        {
            Assembleia assembleia = View.CurrentObject as Assembleia;
            // This guard covers a detail view without a current object; the warning stays for 3000
            // ms.
            if (assembleia == null)
            {
                Application.ShowViewStrategy.ShowMessage("Nenhuma assembleia selecionada.", InformationType.Warning, 3000);
                return;
            }
            string directory = Util.DiretorioAssembleia(assembleia);
            // For a theme T, the path is the assembly folder plus the normalized T with a .json
            // extension. Exporting the same theme again therefore targets the same file name.
            string filepath = Path.Combine(directory, Util.NormalizeFilename(assembleia.Tema) + ".json");

            AssembleiaExportManager exportManager = new AssembleiaExportManager(ObjectSpace);
            exportManager.ExportarParaArquivo(assembleia, filepath);

            #region Abre a pasta onde o arquivo está

            // Opens the containing folder rather than the file, so the user can locate the
            // exported JSON.
            CircuitManager.Helpers.UtilWin.ProcessPathStart(directory, "");

            #endregion

            Application.ShowViewStrategy.ShowMessage(
                $"Assembleia exportada com sucesso!\n\nArquivo: {filepath}", InformationType.Success, 3000);
        }
        catch (Exception ex)
        {
            Application.ShowViewStrategy.ShowMessage(
                $"Erro ao exportar assembleia:\n\n{ex.Message}", InformationType.Error, 3000);
        }
    }

    private void ImportarJsonAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        try
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Arquivos JSON (*.json)|*.json|Todos os arquivos (*.*)|*.*";
                openFileDialog.Title = "Importar Assembleia de JSON";

                // Cancelling the dialog ends the handler with no message and no change.
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    AssembleiaExportManager importManager = new AssembleiaExportManager(ObjectSpace);
                    // The returned object is the newly created assembly, and its collections
                    // supply the counts shown in the success message.
                    Assembleia assembleia = importManager.ImportarDeArquivo(openFileDialog.FileName);
                    Application.ShowViewStrategy.ShowMessage(
                        $"Assembleia importada com sucesso!\n\n" +
                        $"Tema: {assembleia.Tema}\n" +
                        $"Ano: {assembleia.AnoInicial}-{assembleia.AnoFinal}\n" +
                        $"Programas: {assembleia.Programas.Count}\n" +
                        $"Partes: {assembleia.Partes.Count}",
                        InformationType.Success, 3000);
                    // Runs after the message is queued, reloading the object space and redrawing
                    // the view so the imported data appears.
                    ObjectSpace.Refresh();
                    View.Refresh();
                }
            }
        }
        catch (Exception ex)
        {
            Application.ShowViewStrategy.ShowMessage(
                $"Erro ao importar assembleia:\n\n{ex.Message}",
                InformationType.Error, 3000
            );
        }
    }

    protected override void Dispose(bool disposing)
    {
        // components is non-null only after InitializeComponent. It is released only on an
        // explicit dispose, following the standard dispose pattern.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
    }

    #endregion
}
