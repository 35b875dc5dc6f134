/*
 * Applies to list views whose objects implement INoFilter, turning off filtering on every grid
 * column and hiding the column headers. The settings are applied when controls are created and
 * again whenever the view model changes.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CircuitManager.Module.Models;

public class ListViewNoFilterController : ViewController<DevExpress.ExpressApp.ListView>
{
    public ListViewNoFilterController()
    {
        TargetObjectType = typeof(INoFilter);
    }

    private void ListView_ModelChanged(object sender, EventArgs e)
    {
        UpdateListViewColumnOptions();
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        // Subscribed on activation and removed on deactivation, so the handler runs only while the
        // controller is active.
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

    protected virtual void UpdateListViewColumnOptions()
    {
        // Does nothing until a grid editor exists, which covers model changes raised before
        // controls are created.
        if (View.Editor is GridListEditor gridListEditor && gridListEditor.GridView != null)
        {
            GridView gridView = gridListEditor.GridView;
            foreach (GridColumn column in gridView.Columns)
            {
                column.OptionsFilter.AllowFilter = false;
            }
            gridView.OptionsView.ShowColumnHeaders = false;
        }
    }
}
