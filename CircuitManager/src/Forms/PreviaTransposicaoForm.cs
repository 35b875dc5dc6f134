/*
 * Builds a confirmation dialog that lists the planned changes in a read-only grid, with a summary
 * label above it and Transpor/Cancelar buttons below. The caller reads the choice from
 * DialogResult; the form itself changes no data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CircuitManager.Module.Cartoes;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;

namespace CircuitManager.Forms;

/// <summary>Prévia do que a transposição vai alterar — confirmar ou cancelar.</summary>
public sealed class PreviaTransposicaoForm : XtraForm
{
    public PreviaTransposicaoForm(IReadOnlyList<AlteracaoPrevista> alteracoes)
    {
        Text = "Transpor dados para a visita";
        
        StartPosition = FormStartPosition.CenterParent;
        Size = new System.Drawing.Size(720, 520);
        // An empty list gets its own message, and the dialog can still be confirmed in that case.
        LabelControl lbl = new LabelControl {
            Dock = DockStyle.Top, 
            AutoSizeMode = LabelAutoSizeMode.Vertical, 
            Padding = new Padding(8),
            Text = (alteracoes.Count == 0 ? "Nenhum lançamento muda." : $"{alteracoes.Count} valor(es) mudam na visita.") + " As médias e o sumário de estudos das atividades serão recalculados em seguida. Esta tela será fechada."
        };
        // ToList copies the entries into a List, which the grid uses as its data source.
        GridControl grid = new GridControl { Dock = DockStyle.Fill, DataSource = alteracoes.ToList() };
        DevExpress.XtraGrid.Views.Grid.GridView view = new DevExpress.XtraGrid.Views.Grid.GridView(grid);
        grid.MainView = view;
        view.OptionsBehavior.Editable = false; view.OptionsView.ShowGroupPanel = false;
        SimpleButton btnOk = new SimpleButton { Text = "Transpor", DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 110 };
        SimpleButton btnCancel = new SimpleButton { Text = "Cancelar", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 110 };
        PanelControl bar = new PanelControl { Dock = DockStyle.Bottom, Height = 36, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
        // For the same reason, Cancelar is docked first and takes the far right, with Transpor to
        // its left.
        bar.Controls.Add(btnOk); bar.Controls.Add(btnCancel);
        // WinForms docks controls in reverse order of addition, so adding the Fill grid first
        // makes it take only the space the top label and bottom bar leave over.
        Controls.Add(grid); 
        Controls.Add(lbl); 
        Controls.Add(bar);
        // Enter confirms and Esc cancels, and each button's DialogResult closes a modally shown
        // dialog with that result.
        AcceptButton = btnOk; 
        CancelButton = btnCancel;
    }
}
