/*
 * Places the Mes column first in CartaoLancamento list grids and gives it an ascending sort, on
 * top of the base controller's per-reporter averaging summaries.
 */
using CircuitManager.Module.BusinessObjects;
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Xpo;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

public class CartaoLancamentoGridViewController : BaseGridViewController<CartaoLancamento>
{
    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();

        if (View.Editor is GridListEditor editor)
        {
            var gridView = editor.GridView;
            if (gridView != null)
            {
                var column = gridView.Columns["Mes"];
                if (column != null)
                {
                    column.VisibleIndex = 0;
                    // Existing sorting is not cleared first here, unlike the Assistencia
                    // controller.
                    column.SortOrder = ColumnSortOrder.Ascending;
                }
            }
        }
    }
}
