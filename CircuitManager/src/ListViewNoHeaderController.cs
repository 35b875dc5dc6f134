/*
 * For list views of objects implementing INoHeader, restyles the grid as a plain list with no
 * column headers, vertical lines, preview lines or row indicator, and turns on row-based
 * multi-selection plus highlighting of hot-tracked rows and the focused cell. These settings are
 * applied when controls are created and again after each view model change.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CircuitManager.Module.Models;
using DevExpress.Office.Utils;
using DevExpress.Utils;

public class ListViewNoHeaderController : ViewController<DevExpress.ExpressApp.ListView>
{
    public ListViewNoHeaderController()
    {
        TargetObjectType = typeof(INoHeader);
    }

    private void ListView_ModelChanged(object sender, EventArgs e)
    {
        UpdateListViewColumnOptions();
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        View.ModelChanged += ListView_ModelChanged;
    }

    protected override void OnDeactivated()
    {
        View.ModelChanged -= ListView_ModelChanged;
        base.OnDeactivated();
    }

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        UpdateListViewColumnOptions();
    }

    /// <summary>
    /// Virtual so a derived controller can replace or extend these grid settings.
    /// </summary>
    protected virtual void UpdateListViewColumnOptions()
    {
        // The null check lets the ModelChanged handler run before controls exist without any
        // effect.
        if (View.Editor is GridListEditor gridListEditor && gridListEditor.GridView != null)
        {
            GridView gridView = gridListEditor.GridView;

            gridView.OptionsView.ShowColumnHeaders = false;
            gridView.OptionsView.ShowPreviewRowLines = DefaultBoolean.False;
            gridView.OptionsView.ShowVerticalLines = DefaultBoolean.False;
            gridView.OptionsView.ShowIndicator = false;
            gridView.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            gridView.OptionsSelection.EnableAppearanceHotTrackedRow = DefaultBoolean.True;
            gridView.OptionsSelection.EnableAppearanceFocusedCell = true;
        }
    }
}
