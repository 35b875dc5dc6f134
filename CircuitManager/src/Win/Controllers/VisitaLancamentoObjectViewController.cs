/*
 * When a CartaoLancamento list view builds its WinForms grid, the AnteriorSurdo, ValorSurdo and
 * CrescimentoSurdo columns are hidden and moved to absolute positions 5, 6 and 7 without reading
 * any Configuracao record. Nothing happens for list editors other than GridListEditor, or when no
 * grid view exists yet.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Win.Controllers;

/// <summary>
/// Always hides the deaf-group columns in the entry-card grid, whatever the setting, and puts them
/// at positions 5 to 7.
/// </summary>
public class VisitaLancamentoObjectViewController : ObjectViewController<DevExpress.ExpressApp.ListView, CartaoLancamento> {
    /// <summary>
    /// Kept from OnViewControlsCreated so GridColumnsHoras can walk its columns.
    /// </summary>
    private GridView gridView;
    protected override void OnViewControlsCreated() {
        base.OnViewControlsCreated();
        GridListEditor gridListEditor = View.Editor as GridListEditor;
        if (gridListEditor != null && gridListEditor.GridView != null) {
            gridView = gridListEditor.GridView;
            GridColumnsHoras();
        }
    }
    private void GridColumnsHoras() {
        // Copied before the loop because changing AbsoluteIndex reorders gridView.Columns during
        // enumeration.
        List<GridColumn> columns = new List<GridColumn>(gridView.Columns);
        foreach (GridColumn column in columns) {
            // Hiding here and again in the switch gives the same result; the switch also sets the
            // position.
            if (column.FieldName == "AnteriorSurdo" || column.FieldName == "ValorSurdo" || column.FieldName == "CrescimentoSurdo") {
                column.Visible = false;
            }
            switch (column.FieldName) {
                case "AnteriorSurdo":
                    column.Visible = false;
                    // AbsoluteIndex counts every column in the collection, hidden ones included,
                    // so 5 is not necessarily the sixth visible column.
                    column.AbsoluteIndex = 5;
                    break;
                case "ValorSurdo":
                    column.Visible = false;
                    column.AbsoluteIndex = 6;
                    break;
                case "CrescimentoSurdo":
                    column.Visible = false;
                    column.AbsoluteIndex = 7;
                    break;
                default:
                    break;
            }
        }
    }
    protected override void OnDeactivated() {
        base.OnDeactivated();
    }
}
