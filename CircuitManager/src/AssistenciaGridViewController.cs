/*
 * Shows the Mes column first in Assistencia list grids and makes it the only sort, ascending,
 * after the base controller has hooked its averaging summaries.
 */
using CircuitManager.Module.BusinessObjects;
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Xpo;

public class AssistenciaGridViewController : BaseGridViewController<Assistencia>
{
    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();

        if (View.Editor is GridListEditor editor && editor.GridView != null)
        {
            var gridView = editor.GridView;
            var column = gridView.Columns["Mes"];
            // Clearing first drops any earlier sort; if Mes is absent the grid is left unsorted.
            gridView.ClearSorting();
            if (column != null)
            {
                column.VisibleIndex = 0;
                column.SortOrder = ColumnSortOrder.Ascending;
            }
        }
    }
}
