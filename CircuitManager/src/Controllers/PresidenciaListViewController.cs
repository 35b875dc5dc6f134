/*
 * Restyles rows of Presidencia list views shown in a grid. Entries with Discurso set get a pale
 * pink bold look, unavailable entries get maroon strikeout text, and the focused row keeps the
 * grid's focused painting. The grid's RowStyle handler is attached when the view controls are
 * created and detached on deactivation.
 */
using System.Drawing;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace CircuitManager.Controllers;

public class PresidenciaListViewController : ObjectViewController<DevExpress.ExpressApp.ListView, Presidencia>
{
    /// <summary>
    /// Set only when the list editor is a GridListEditor with a grid; otherwise it stays null and
    /// no rows are restyled.
    /// </summary>
    GridView gridView;
    Skin currentSkin = CommonSkins.GetSkin(UserLookAndFeel.Default);

    public PresidenciaListViewController()
    {
    }
    void GridView_RowStyle(object sender, RowStyleEventArgs e)
    {
        if (sender is GridView grid && grid.GetRow(e.RowHandle) is Presidencia presidencia)
        {
            if (grid.FocusedRowHandle == e.RowHandle)
            {
                var info = gridView.GetViewInfo() as GridViewInfo;
                // Because HighPriority is set below, styles from this event override the grid's
                // focus colours. The focused row therefore copies the painted focused appearance
                // so it still looks selected.
                e.Appearance.Assign(info.PaintAppearance.FocusedRow);
            }
            else
            {
                if (presidencia.Discurso)
                {
                    e.Appearance.BackColor = Color.FromArgb(255, 192, 192); // Rosinha quase branco
                    e.Appearance.ForeColor = Color.Maroon;
                    e.Appearance.FontStyleDelta = FontStyle.Bold;
                }
                // Checked after Discurso. An unavailable row with a speech keeps the pink
                // background, but its font delta becomes strikeout instead of bold.
                if (!presidencia.Disponibilidade)
                {
                    e.Appearance.ForeColor = Color.Maroon;
                    e.Appearance.FontStyleDelta = FontStyle.Strikeout;
                }
            }
        }
        e.HighPriority = true;
    }

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        if (View.Editor is GridListEditor listEditor && listEditor.GridView != null)
        {
            gridView = listEditor.GridView;
            gridView.RowStyle += GridView_RowStyle;
        }
    }
    protected override void OnDeactivated()
    {
        base.OnDeactivated();

        if (gridView != null)
        {
            gridView.RowStyle -= GridView_RowStyle;
        }
        // Cleared so a later activation binds to the grid of the newly created controls.
        gridView = null;
    }
}
