/*
 * Sets up the scheduler editor of appointment list views to show every day of the week in a
 * work-week layout. The visible hours come from the first Configuracao record's HoraInicial and
 * HoraFinal.
 */
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.XtraScheduler;

namespace CircuitManager.Module.Win.Controllers {
    public class SchedulerController : ObjectViewController<DevExpress.ExpressApp.ListView, Compromisso> {
        private SchedulerControl scheduler;

        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            if (View.Editor is SchedulerListEditor editor) {
                scheduler = editor.SchedulerControl;
                if (scheduler != null) {
                    var gerais = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                    // The work-day changes and the view settings are enclosed between BeginUpdate
                    // and EndUpdate, so the control applies them together.
                    scheduler.WorkDays.BeginUpdate();
                    scheduler.WorkDays.Clear();
                    scheduler.WorkDays.Add(
                        WeekDays.Monday | WeekDays.Tuesday | WeekDays.Wednesday |
                        WeekDays.Thursday | WeekDays.Friday | WeekDays.Saturday | WeekDays.Sunday);
                    // Because all seven days are marked as work days, the WorkWeek view with
                    // ShowFullWeek shows Monday through Sunday.
                    scheduler.ActiveViewType = SchedulerViewType.WorkWeek;
                    scheduler.WorkWeekView.ShowFullWeek = true;
                    scheduler.WorkWeekView.VisibleTime = new TimeOfDayInterval(gerais.HoraInicial, gerais.HoraFinal);
                    scheduler.WorkDays.EndUpdate();
                }
            }
        }
    }
}
