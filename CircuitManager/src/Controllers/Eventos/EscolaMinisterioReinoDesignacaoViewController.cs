/*
 * Detail-view controller for a single EscolaMinisterioReinoProgramaDesignacao that adds four
 * toolbar actions, each working from the current object's Turma. Two actions build PDFs from
 * report layouts stored on the first Configuracao object. One writes a single programme file over
 * all of the class's assignments, and the other writes one file per selected assignment into a
 * per-class folder. Both go through ShowReportStorage, which loads the layout, binds the data and
 * exports it. The other two actions add missing assignments from the school's programme list, or
 * pass the class to MeetingTimerManager.
 */
using System.Linq;
using DevExpress.ExpressApp;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Editors;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module;
using System.IO;
using DevExpress.ExpressApp.ReportsV2;
using CircuitManager.Helpers;
using CircuitManager.Module.Helpers;
using DevExpress.Persistent.BaseImpl;
using CircuitManager.Module.BusinessObjects;
using DevExpress.Xpo;

namespace CircuitManager.Controllers.Eventos
{
    public class EscolaMinisterioReinoDesignacaoViewController : ViewController
    {
        private SimpleAction designacoesAction;
        private SimpleAction programaAction;
        private SimpleAction atualizarProgramaAction;
        private SimpleAction meetingTimerAction;

        public EscolaMinisterioReinoDesignacaoViewController()
        {
            // Actions appear only in detail views of assignments, so CurrentObject is always the
            // assignment being edited.
            TargetObjectType = typeof(EscolaMinisterioReinoProgramaDesignacao);
            TargetViewType = ViewType.DetailView;

            // RequireMultipleObjects together with the IsNewObject criterion keeps the action off
            // unsaved objects, whose class and programme may not exist in storage yet.
            designacoesAction = new SimpleAction(this, "designacoesEscolaMinisterioReinoAction", DevExpress.Persistent.Base.PredefinedCategory.ObjectsCreation)
            {
                Caption = "Designações",
                ImageName = "SnapFooter",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage
            };
            designacoesAction.Execute += DesignacoesAction_Execute;

            programaAction = new SimpleAction(this, "programaEscolaMinisterioReinoAction", DevExpress.Persistent.Base.PredefinedCategory.ObjectsCreation)
            {
                Caption = "Programa",
                ImageName = "InsertTableOfContents",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage
            };
            programaAction.Execute += ProgramaAction_Execute;

            // Single-object action: it adds rows to the current assignment's class rather than to
            // each selected item.
            atualizarProgramaAction = new SimpleAction(this, "atualizarProgramaEscolaMinisterioReinoAction", DevExpress.Persistent.Base.PredefinedCategory.ObjectsCreation)
            {
                Caption = "Atualizar Partes",
                ImageName = "CustomizeMergeField",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage
            };
            atualizarProgramaAction.Execute += AtualizarProgramaAction_Execute;

            meetingTimerAction = new SimpleAction(this, "meetingTimerEscolaMinisterioReinoAction", DevExpress.Persistent.Base.PredefinedCategory.ObjectsCreation)
            {
                Caption = "Meeting Timer",
                ImageName = "meetingtimercolor",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage
            };
            meetingTimerAction.Execute += MeetingTimerAction_Execute;
        }

        private void MeetingTimerAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Unlike the class-level Meeting Timer action, this one saves nothing, checks nothing
            // and shows no message; any exception from ProgramaToMeet is left to the caller.
            if (e.CurrentObject is EscolaMinisterioReinoProgramaDesignacao designacao)
            {
                MeetingTimerManager.ProgramaToMeet(designacao.Turma);
            }
        }

        private void AtualizarProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is EscolaMinisterioReinoProgramaDesignacao designacao)
            {
                var turma = designacao.Turma;
                // Adds one assignment for each school programme that no assignment in this class
                // references yet, matched by Oid. For example, with programmes A, B and C and
                // existing assignments for A and C, only a B assignment is added. Assignments with
                // a null Programa match nothing. New objects go into the current assignment's
                // Session and are not committed here.
                foreach (EscolaMinisterioReinoPrograma programa in turma.Escola.Programas)
                {
                    if (!turma.Designacoes.Any(a => a.Programa?.Oid == programa.Oid))
                    {
                        turma.Designacoes.Add(new EscolaMinisterioReinoProgramaDesignacao(designacao.Session)
                        {
                            Programa = programa
                        });
                    }
                }
            }
        }


        private void ProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is EscolaMinisterioReinoProgramaDesignacao designacao)
            {
                var turma = designacao.Turma;

                // The report layout comes from the first Configuracao found; when no layout is
                // set, a warning stays for 10000 ms and no file is written.
                var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var reportData = config.ProgramaEscolaMinisterioReino;
                if (reportData == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório do Programa da Escola do Ministério do Reino não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                // The file goes in the school's folder, not the per-class subfolder, and is named
                // after the class number.
                string filename = Path.Combine(turma.Escola.DiretorioEscolaMinisterioReino(null), $"Programa da Escola do Ministério do Reino - Turma {turma.Numero}.pdf".NormalizeFilename());
                
                ShowReportStorage(
                    reportData, 
                    filename, 
                    turma.Designacoes.OrderBy(o => o.Programa?.Inicio).ToArray());

            }
        }

        /// <summary>
        /// The current object only selects the class folder; every selected assignment gets its own
        /// PDF in that folder.
        /// </summary>
        private void DesignacoesAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is EscolaMinisterioReinoProgramaDesignacao item)
            {
                var items = e.SelectedObjects.Cast<EscolaMinisterioReinoProgramaDesignacao>();
                var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var reportData = config.DesignacaoEscolaMinisterioReino;
                if (reportData == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório de Designações da Escola do Ministério do Reino não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                // The subfolder name is built from the current object's class, so all files land
                // in that one folder even if selected items belong to other classes.
                var diretorio = item.Turma.Escola.DiretorioEscolaMinisterioReino($"Turma {item.Turma.Numero}");
                foreach (var designacao in items)
                {
                    // A programme numbered 0 uses only its theme as the name. Otherwise the number
                    // is prefixed, so Numero 3 with Tema "Leitura" becomes "3 - Leitura.pdf"
                    // before NormalizeFilename.
                    string filename = (designacao.Programa.Numero == 0) ?
                        Path.Combine(diretorio, (designacao.Programa.Tema + ".pdf").NormalizeFilename()) :
                        Path.Combine(diretorio, $"{designacao.Programa.Numero} - {designacao.Programa.Tema}.pdf".NormalizeFilename());
                    // abrirArquivo is false, so individual files are not opened and the per-file
                    // success message is skipped; the folder is passed to ProcessStart once after
                    // the loop.
                    ShowReportStorage(reportData, filename, new object[] { designacao }, false);
                }

                UtilWin.ProcessStart(diretorio, "");
            }
        }


        /// <summary>
        /// Loads the stored layout through the application's report storage service and uses the
        /// given objects as its data source. It exports to PDF with editable fields kept as
        /// AcroForm fields. When abrirArquivo is true it also hands the file to ProcessStart and
        /// shows a 10-second success message.
        /// </summary>
        private void ShowReportStorage(ReportDataV2 reportData, string filename, object[] objects, bool abrirArquivo = true)
        {
            DevExpress.XtraReports.UI.XtraReport xtraReport = ReportDataProvider.GetReportStorage(Application.ServiceProvider).LoadReport(reportData);
            xtraReport.DataSource = objects;

            ReportHelper.ExportIOToPdf(xtraReport, filename, new DevExpress.XtraPrinting.PdfExportOptions
            {
                ExportEditingFieldsToAcroForms = true
            }, Application);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(filename, "");
                Application.ShowViewStrategy.ShowMessage("Documento(s) gerado(s) com sucesso!", InformationType.Success, 10000, InformationPosition.Bottom);
            }
        }
    }
}
