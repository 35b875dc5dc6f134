/*
 * Adds an export action to Compromisso list views that writes the appointments held by the view's
 * scheduler control to an iCalendar file. The scheduler control only exists once the view's
 * controls are created. Activation therefore subscribes to ControlsCreated, whose handler takes
 * the control from the SchedulerListEditor, and the action handler later reads that control's
 * Storage. The file goes to an "Arquivos" folder under the application directory, which is then
 * opened in Explorer. Success or failure is reported as a window message.
 */
using System.Diagnostics;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.Persistent.Base;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Exchange;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.Controllers {
    public class SchedulerExportViewController : ViewController {
        private SimpleAction exportCanlendarAction;
        /// <summary>
        /// Set by View_ControlsCreated when the list editor is a SchedulerListEditor;
        /// ExportAction_Execute reads its Storage.
        /// </summary>
        private SchedulerControl scheduler;
        private System.ComponentModel.IContainer components;


        public SchedulerExportViewController() {
            InitializeComponent();
            TargetObjectType = typeof(Compromisso);
            TargetViewType = ViewType.ListView;
            // The Independent selection dependency keeps the action available whatever rows are
            // selected, since the export takes the whole storage rather than the selection.
            exportCanlendarAction = new SimpleAction(this, "exportCanlendarAction", PredefinedCategory.Export) {
                Caption = "Exportar Compromissos",
                ImageName = "iCalendarExport",
                SelectionDependencyType = SelectionDependencyType.Independent,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image,
            };

            exportCanlendarAction.Execute += new SimpleActionExecuteEventHandler(ExportAction_Execute);

        }

        private void ExportAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
            try {

                // The exporter is built on the scheduler's storage, so the file covers the
                // appointments loaded there.
                var exporter = new Utf8ICalendarExporter(scheduler.Storage);
                using (var stream = new MemoryStream()) {
                    // The folder written to is whatever ValidarDiretorioArquivo returns for the
                    // "Arquivos" path beside the application.
                    var dirArquivos = Util.ValidarDiretorioArquivo(Path.Combine(Util.DiretorioAplicacao(), "Arquivos"));

                    // Every export targets this same fixed file name in that folder.
                    var fileName = Path.Combine(dirArquivos, "compromissos.ics");

                    exporter.Export(fileName);
                    // Opens the folder in Explorer so the user can pick up the file; the returned
                    // Process is discarded.
                    _ = System.Diagnostics.Process.Start("explorer.exe", dirArquivos);
                }
                Application.ShowViewStrategy.ShowMessage(
                    "Compromissos exportados! Importe sempre na mesma agenda do Google (sugestão: uma agenda \"CircuitManager\"): importar de novo atualiza os eventos, sem duplicar.",
                    InformationType.Success, 10000, InformationPosition.Window);
            }
            catch (Exception ex) {

                // Any exception from the folder lookup, the export or the Explorer launch ends
                // here and is shown with its message for 5000 ms instead of propagating.
                Application.ShowViewStrategy.ShowMessage("Erro exportar os seus compromissos: " + ex.Message, InformationType.Error, 5000, InformationPosition.Window);
            }

        }

        protected override void OnActivated() {
            base.OnActivated();
            // The scheduler control does not exist yet at activation, so capturing it waits for
            // ControlsCreated.
            View.ControlsCreated += View_ControlsCreated;
        }

        private void View_ControlsCreated(object sender, EventArgs e) {
            // Only a list view shown through a SchedulerListEditor supplies a control; otherwise
            // scheduler keeps its previous value.
            if (View is DevExpress.ExpressApp.ListView listView && listView.Editor is SchedulerListEditor editor) {
                scheduler = editor.SchedulerControl;

            }
        }

        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();

        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }

        /// <summary>
        /// Disposes the container created in InitializeComponent before the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
