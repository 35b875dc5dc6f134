using DevExpress.XtraEditors;
using DevExpress.XtraWizard;

namespace CircuitManager.Helpers;

/// <summary>Página do assistente com um campo onde se cola o JSON a importar.</summary>
public class ImportPage : WizardPage
{
    private readonly MemoEdit memo = new() { Dock = DockStyle.Fill };

    public ImportPage(string text)
    {
        Text = text;
        Controls.Add(memo);
    }

    /// <summary>O texto colado no campo.</summary>
    public string JsonValue => memo.Text;
}
