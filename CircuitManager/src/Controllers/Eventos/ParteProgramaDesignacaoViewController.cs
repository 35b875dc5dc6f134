/*
 * Adds four toolbar actions to list views of ParteProgramaDesignacao records. One exports a
 * designation letter per selected record into a subfolder of the assembly directory, choosing each
 * record's report by its participation type from the configuration. Another exports all
 * designations of the current record's part as one program PDF. A third adds designations for
 * assembly program items not yet referenced. The last sends the part to MeetingTimerManager. The
 * two export actions share ShowReportStorage.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CircuitManager.Controllers.Eventos {
    public partial class ParteProgramaDesignacaoViewController : ViewController {
        private SimpleAction designacoesAction;
        private SimpleAction programaAction;
        private SimpleAction atualizarProgramaAction;
        private SimpleAction meetingTimerAction;

        public ParteProgramaDesignacaoViewController() {
            TargetObjectType = typeof(ParteProgramaDesignacao);
            TargetViewType = ViewType.ListView;
            InitializeComponent();

            // RequireMultipleObjects enables the action for one or more selected saved records;
            // the program action below uses the same setting but only reads the current record.
            designacoesAction = new SimpleAction(this, "designacoesAssembleiaAction", PredefinedCategory.Export) {
                Caption = "Designações da Assembleia",
                ImageName = "GroupFooter",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            designacoesAction.Execute += DesignacoesAction_Execute;
            programaAction = new SimpleAction(this, "programaAssembleiaAction", PredefinedCategory.Export) {
                Caption = "Programa da Assembleia",
                ImageName = "InsertTableOfContents",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            programaAction.Execute += ProgramaAction_Execute;
            atualizarProgramaAction = new SimpleAction(this, "atualizarProgramaAction", PredefinedCategory.Export) {
                Caption = "Atualizar Partes que Faltam",
                ImageName = "CustomizeMergeField",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            atualizarProgramaAction.Execute += atualizarProgramaAction_Execute;
            meetingTimerAction = new SimpleAction(this, "meetingTimerParteDesignacaoAction", PredefinedCategory.Export) {
                Caption = "Meeting Timer",
                ImageName = "meetingtimercolor",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            meetingTimerAction.Execute += MeetingTimerAction_Execute;
        }

        /// <summary>
        /// Passes the designation's part, the same AssembleiaParte type that ParteViewController
        /// hands to ProgramaToMeet.
        /// </summary>
        private void MeetingTimerAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var obj = (ParteProgramaDesignacao)e.CurrentObject;
            MeetingTimerManager.ProgramaToMeet(obj.Parte);
        }

        /// <summary>
        /// Adds a designation for every AssembleiaPrograma of the part's assembly that no existing
        /// designation references.
        /// </summary>
        private void atualizarProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var parte = (ParteProgramaDesignacao)e.CurrentObject;
            // A cheap count check of the stored program items against the part's designations
            // skips the scan when nothing seems to be missing. It counts saved items only, so
            // unsaved additions in this view are not included.
            int count = View.ObjectSpace.GetObjectsCount(typeof(AssembleiaPrograma), CriteriaOperator.Parse("[Assembleia].[Oid] = ?", parte.Parte.Assembleia.Oid));
            if (count != parte.Parte.Designacoes.Count) {
                // The assembly filter runs in memory over all loaded program items; items without
                // an assembly are excluded by the null check.
                var partes = View.ObjectSpace.GetObjects<AssembleiaPrograma>().Where(w => w.Assembleia != null && w.Assembleia.Oid == parte.Parte.Assembleia.Oid);
                foreach (var programa in partes) {
                    // Matching is by program Oid. Example: program items 1 to 5, designations
                    // referencing 1, 2 and 4, so designations for 3 and 5 are added.
                    if (!parte.Parte.Designacoes.Any(a =>
                        a.Programa?.Oid == programa.Oid
                    )) {
                        // The new designation is created in the selected record's Session with
                        // only Programa set, and is left uncommitted.
                        parte.Parte.Designacoes.Add(new ParteProgramaDesignacao(parte.Session) {
                            Programa = programa,
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Only the current record's part is used; its whole designation list becomes the report
        /// data, whichever rows are selected.
        /// </summary>
        private void ProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var parte = ((ParteProgramaDesignacao)e.CurrentObject).Parte;
            var reportData = View.ObjectSpace.GetObjects<Configuracao>().FirstOrDefault().ProgramaAssembleia;
            if (reportData == null) {
                Application.ShowViewStrategy.ShowMessage(
                    "O relatório do Programa da Assembleia não foi configurado! Abra a tela de configurações e informe o relatório!",
                    InformationType.Warning, 10000, InformationPosition.Right);
                return;
            }
            var filename = Path.Combine(Util.DiretorioAssembleia(parte.Assembleia), Util.NormalizeFilename("Programa da Assembleia - " + parte.Parte.Descricao + ".pdf"));
            // The collection expression copies the part's designations into the array the report
            // is bound to.
            ShowReportStorage(reportData, filename, [.. parte.Designacoes], true);
        }

        /// <summary>
        /// Every selected record gets its own PDF, but the output folder comes from the current
        /// record's assembly alone.
        /// </summary>
        private void DesignacoesAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var designacao = (ParteProgramaDesignacao)e.CurrentObject;
            IList<ParteProgramaDesignacao> any = new List<ParteProgramaDesignacao>(e.SelectedObjects.Count);
            foreach (var obj in e.SelectedObjects) {
                any.Add(((ParteProgramaDesignacao)obj));
            }

            var config = View.ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            var folder = Util.DiretorioAssembleia(designacao.Parte.Assembleia, "Cartas de Designação da Assembleia");
            foreach (var obj in any) {
                // A configured participation entry is matched by Oid. When one matches, its own
                // report is used even if that report is empty, which leads to the warning below
                // rather than to the default report.
                var participacao = obj.Programa.Participacao == null ? null : config.Participacoes.Where(w => w.Participacao?.Oid == obj.Programa.Participacao.Oid).FirstOrDefault();
                var reportData = participacao == null
                                 ? config.DesignacaoAssembleia
                                 : participacao.Designacao;
                if (reportData == null) {
                    Application.ShowViewStrategy.ShowMessage(
                        $"O relatório de Designações da Assembleia não foi configurado para '{obj.Programa.Tema}'! Abra a tela de configurações e informe o relatório!",
                        InformationType.Warning, 10000, InformationPosition.Right);
                    // A record without a report gets its own warning and is skipped, while the
                    // remaining records are still exported.
                    continue;
                }
                // Example: Numero 3 and Tema "Oração" give "3 - Oração", while Numero 0 gives just
                // "Oração".
                var titulo = obj.Programa.Numero == 0 ? obj.Programa.Tema : $"{obj.Programa.Numero} - {obj.Programa.Tema}";
                var filename = Path.Combine(folder, Util.NormalizeFilename(obj.Parte.Parte.Descricao + " - " + titulo + ".pdf"));
                // Passing false suppresses opening each file and the success message; the folder
                // is opened once after the loop.
                ShowReportStorage(reportData, filename, [obj], false);
            }
            // The folder is opened even when every record was skipped.
            UtilWin.ProcessStart(folder);
        }

        /// <summary>
        /// Does the same as the department controller's ShowReportStorage, but typed to designation
        /// arrays.
        /// </summary>
        private void ShowReportStorage(ReportDataV2 reportData, string filename, ParteProgramaDesignacao[] objects, bool abrirArquivo = true) {
            var report = DevExpress.ExpressApp.ReportsV2.ReportDataProvider.GetReportStorage(Application.ServiceProvider).LoadReport(reportData);
            report.DataSource = objects;
            ReportHelper.ExportIOToPdf(report, filename, new DevExpress.XtraPrinting.PdfExportOptions { ExportEditingFieldsToAcroForms = true }, Application);
            if (abrirArquivo) {
                UtilWin.ProcessStart(filename);
                Application.ShowViewStrategy.ShowMessage(
                    "Documento(s) gerado(s) com sucesso!",
                    InformationType.Success, 10000, InformationPosition.Right);
            }
        }

        /// <summary>
        /// These lifecycle overrides only call the base implementation.
        /// </summary>
        protected override void OnActivated() {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }
    }
}
