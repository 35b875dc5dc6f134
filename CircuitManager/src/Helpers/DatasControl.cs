/*
 * Provides a month-and-year range picker. Two date editors, start and end, sit with captions in a
 * 100-pixel panel docked to the top of its parent. Each shows the full month name and year and
 * starts at the date passed in. Callers read the chosen values through Inicio and Fim.
 */
using DevExpress.XtraEditors;

namespace CircuitManager.Helpers
{
    public class DatasControl : XtraUserControl
    {
        DateEdit inicio = new DateEdit();
        DateEdit fim = new DateEdit();

        public DatasControl(DateTime dtInicio, DateTime dtFim)
        {
            var layout = new DevExpress.XtraLayout.LayoutControl() { Dock = System.Windows.Forms.DockStyle.Fill };

            inicio = new DateEdit();
            inicio.Properties.CalendarView = DevExpress.XtraEditors.Repository.CalendarView.Vista;
            inicio.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            inicio.Properties.DisplayFormat.FormatString = $"MMMM/yyyy";
            inicio.Properties.Mask.EditMask = $"MMMM/yyyy";
            inicio.EditValue = dtInicio;

            fim = new DateEdit();
            fim.Properties.CalendarView = DevExpress.XtraEditors.Repository.CalendarView.Vista;
            fim.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            fim.Properties.DisplayFormat.FormatString = $"MMMM/yyyy";
            fim.Properties.Mask.EditMask = $"MMMM/yyyy";
            fim.EditValue = dtFim;

            layout.AddItem("Início:", inicio).TextVisible = true;
            layout.AddItem("Fim:", fim).TextVisible = true;
            this.Controls.Add(layout);
            this.Height = 100;
            this.Dock = System.Windows.Forms.DockStyle.Top;
        }

        /// <summary>
        /// The cast throws if the user has cleared the editor and EditValue is null.
        /// </summary>
        public DateTime Inicio => (DateTime)inicio.EditValue;
        public DateTime Fim => (DateTime)fim.EditValue;
    }
}
