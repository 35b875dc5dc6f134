/*
 * Fills the scheduler's appointment labels and statuses from the first Configuracao object. On
 * detail views this goes through the label and status property editors; on list views it goes
 * through the scheduler list editor's storage once the controls exist. Both helper pairs clear the
 * storage list before adding the configured items in collection order, so the final set matches
 * the configuration exactly.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.Xpo;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.UI;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Win.Controllers;
public class WinSchedulerController : ViewController {

    protected override void OnActivated() {
        base.OnActivated();

        if (View is DetailView detailView) {

            // The callback runs on the editor's control when it is created; the settings are read
            // anew each time.
            detailView.CustomizeViewItemControl<SchedulerLabelPropertyEditor>(this,
                labelPropertyEditor => {
                    Configuracao configuracao = View.ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

                    var sss = labelPropertyEditor.Control;
                    // The cast gives access to the edit control's Storage, whose lists are
                    // replaced.
                    var control = (AppointmentLabelEdit)sss;
                    SetupLabels(control.Storage, configuracao.Labels);
                    // RefreshData makes the dropdown show the replaced list.
                    control.RefreshData();
                });

            detailView.CustomizeViewItemControl<SchedulerStatusPropertyEditor>(this,
                statusPropertyEditor => {
                    Configuracao configuracao = View.ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                    var sss = statusPropertyEditor.Control;
                    var control = (AppointmentStatusEdit)sss;
                    SetupStatuses(control.Storage, configuracao.Status);
                    control.RefreshData();
                });
        }
    }
    protected override void OnViewControlsCreated() {
        base.OnViewControlsCreated();

        // The list view branch applies only when the scheduler list editor is in use.
        if (this.View is DevExpress.ExpressApp.ListView listView) {
            if (listView.Editor is SchedulerListEditor schedulerListEditor) {
                Configuracao configuracao = View.ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                SetupLabels(schedulerListEditor.SchedulerControl.Storage, configuracao.Labels);
                SetupStatuses(schedulerListEditor.SchedulerControl.Storage, configuracao.Status);
            }

        }
    }

    private static void SetupLabels(ISchedulerStorageBase storage, XPCollection<SchedulerLabel> labels) {
        // Clearing first means repeated calls never duplicate entries, and an empty collection
        // leaves no labels.
        storage.Appointments.Labels.Clear();
        foreach (SchedulerLabel labelItem in labels) {
            AddLabel(storage, labelItem);
        }
    }
    private static void AddLabel(ISchedulerStorageBase storage, SchedulerLabel labelItem) {
        // Each label takes its text from Descricao and its colour from Cor.
        var label = storage.Appointments.Labels.CreateNewLabel(labelItem.Descricao);
        label.SetColor(labelItem.Cor);
        storage.Appointments.Labels.Add(label);
    }
    private static void SetupStatuses(ISchedulerStorageBase storage, XPCollection<SchedulerStatus> status) {
        storage.Appointments.Statuses.Clear();
        foreach (SchedulerStatus statusItem in status) {
            AddStatus(storage, statusItem);
        }
    }
    private static void AddStatus(ISchedulerStorageBase storage, SchedulerStatus statusItem) {
        var status = storage.Appointments.Statuses.CreateNewStatus(statusItem.Descricao);
        // Statuses are painted with a solid brush of the configured colour.
        status.SetBrush(new System.Drawing.SolidBrush(statusItem.Cor));
        storage.Appointments.Statuses.Add(status);
    }
}
