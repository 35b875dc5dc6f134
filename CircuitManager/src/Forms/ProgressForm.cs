/*
 * Shows a non-modal progress window as soon as it is constructed, with the caller's title.
 */
using DevExpress.XtraEditors;

namespace CircuitManager.Forms
{
    public partial class ProgressForm : XtraForm
    {
        public ProgressForm(string title)
        {
            InitializeComponent();
            this.Text = title;
            Show();
        }
    }
}
