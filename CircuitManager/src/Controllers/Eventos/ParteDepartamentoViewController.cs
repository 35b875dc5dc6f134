/*
 * Adds two toolbar actions to list views of ParteDepartamento records, each needing exactly one
 * saved record selected. One copies department setups (coordinator and helpers) from
 * DepartamentoParte records of the current circuit into the matching parts of the selected
 * record's assembly. It adds missing departments and helpers and overwrites coordinators. The
 * other fills a configured report with every department entry of the selected record's part,
 * exports it to PDF in the assembly folder and opens it. New objects go into the selected record's
 * Session, and nothing here commits them.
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
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using System.IO;
using System.Linq;
    
namespace CircuitManager.Controllers.Eventos {
    public partial class ParteDepartamentoViewController : ViewController {
        private SimpleAction designacoesAction;
        private SimpleAction atualizarDepartamentosAction;

        public ParteDepartamentoViewController() {
            TargetObjectType = typeof(ParteDepartamento);
            TargetViewType = ViewType.ListView;
            InitializeComponent();

            // RequireSingleObject with the "not IsNewObject(This)" criteria enables the action
            // only when exactly one persisted record is selected, so the handler can cast
            // e.CurrentObject directly.
            designacoesAction = new SimpleAction(this, "designacoesDepartamentoAction", PredefinedCategory.Export) {
                Caption = "Designações dos Departamentos",
                ImageName = "BO_Category",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            designacoesAction.Execute += DesignacoesAction_Execute;
            atualizarDepartamentosAction = new SimpleAction(this, "atualizarDepartamentosAction", PredefinedCategory.Export) {
                Caption = "Atualizar Departamentos e Equipes",
                ImageName = "CustomizeMergeField",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = ActionItemPaintStyle.CaptionAndImage,
            };
            atualizarDepartamentosAction.Execute += AtualizarDepartamentosAction_Execute;
        }

        /// <summary>
        /// The selected record only chooses the assembly; every part of that assembly is
        /// synchronised, not just the selected record's part.
        /// </summary>
        private void AtualizarDepartamentosAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var parteDepto = (ParteDepartamento)e.CurrentObject;
            var partes = parteDepto.Parte.Assembleia.Partes;
            // All DepartamentoParte objects are loaded and then filtered in memory, keeping those
            // whose department has the Assembleia flag and whose part belongs to the circuit in
            // AppInformation.CircuitoId.
            foreach (var deptoParte in View.ObjectSpace.GetObjects<DepartamentoParte>().Where(w =>
                w.Departamento.Assembleia
                && w.Parte.Circuito.Oid == AppInformation.CircuitoId)) {
                // Template and assembly part are linked by the Oid of the underlying Parte;
                // templates with no matching part in this assembly are skipped.
                var parte = partes.FirstOrDefault(f => f.Parte.Oid == deptoParte.Parte.Oid);
                if (parte != null) {
                    if (!parte.Departamentos.Any(a => a.Departamento?.Oid == deptoParte.Departamento.Oid)) {
                        // Creating the object in the selected record's Session keeps it in the
                        // same unit of work as the parts it is added to.
                        var newDepto = new ParteDepartamento(parteDepto.Session) {
                            Departamento = deptoParte.Departamento,
                            Parte = parte,
                            Coordenador = deptoParte.Coordenador,
                        };
                        foreach (var deptoAjudante in deptoParte.Ajudantes) {
                            newDepto.Ajudantes.Add(new AjudanteDepartamento(parteDepto.Session) {
                                Ajudante = deptoAjudante.Ajudante,
                            });
                        }
                        parte.Departamentos.Add(newDepto);
                    } else {
                        // An existing department keeps its helpers and only gains missing ones;
                        // its coordinator is replaced by the template's. Example: existing helpers
                        // A and B, template B and C, result A, B and C.
                        var newDepto = parte.Departamentos.FirstOrDefault(f => f.Departamento?.Oid == deptoParte.Departamento.Oid);
                        newDepto.Coordenador = deptoParte.Coordenador;
                        foreach (var deptoAjudante in deptoParte.Ajudantes) {
                            if (!newDepto.Ajudantes.Any(a => a.Ajudante.Oid == deptoAjudante.Ajudante.Oid)) {
                                newDepto.Ajudantes.Add(new AjudanteDepartamento(parteDepto.Session) {
                                    Ajudante = deptoAjudante.Ajudante,
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The report gets every department entry of the selected record's part, not only the
        /// selected rows, and the first Configuracao record supplies the report.
        /// </summary>
        private void DesignacoesAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            var parte = (ParteDepartamento)e.CurrentObject;
            var objects = parte.Parte.Departamentos.ToArray();
            var reportData = View.ObjectSpace.GetObjects<Configuracao>().FirstOrDefault().DesignacaoDepartamento;
            if (reportData == null) {
                Application.ShowViewStrategy.ShowMessage(
                    "O relatório de Designações de Departamentos não foi configurado! Abra a tela de configurações e informe o relatório!",
                    InformationType.Warning, 10000, InformationPosition.Right);
                return;
            }
            // The file name depends only on the report's display name and the assembly, so it is
            // the same whichever part is selected.
            var filename = Path.Combine(Util.DiretorioAssembleia(parte.Parte.Assembleia), Util.NormalizeFilename(reportData.DisplayName) + ".pdf");
            ShowReportStorage(reportData, filename, objects, true);
        }

        /// <summary>
        /// Loads the layout from the application's report storage, binds the given objects as its
        /// data source, and exports to PDF with editing fields written as AcroForm fields before
        /// optionally opening the file.
        /// </summary>
        private void ShowReportStorage(ReportDataV2 reportData, string filename, BaseObject[] objects, bool abrirArquivo = true) {
            var report = DevExpress.ExpressApp.ReportsV2.ReportDataProvider.GetReportStorage(Application.ServiceProvider).LoadReport(reportData);
            report.DataSource = objects;
            ReportHelper.ExportIOToPdf(report, filename, new PdfExportOptions { ExportEditingFieldsToAcroForms = true }, Application);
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
