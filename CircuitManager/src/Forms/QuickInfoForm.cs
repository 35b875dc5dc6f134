/*
 * Shows text in a memo box and copies each newly assigned non-empty value to the clipboard.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms
{
    public partial class QuickInfoForm : XtraForm
    {
        public QuickInfoForm()
        {
            InitializeComponent();
        }

        public string Value
        {
            get { return InfoText.Text; }
            set
            {
                // Assigning the same text again returns early, so the clipboard is not written
                // again.
                if (InfoText.Text == value)
                    return;

                InfoText.Text = value;
                if (!string.IsNullOrEmpty(value))
                    Clipboard.SetText(value);
            }
        }
    }
}
