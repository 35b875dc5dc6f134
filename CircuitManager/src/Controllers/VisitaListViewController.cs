/*
 * Colours the rows of Visita list views shown in a grid according to each visit's state and dates.
 * The RowStyle handler paints the focused row with the skin's Primary colour and white text. Every
 * other row goes through SetAppearanceRule, whose ordered checks either apply one style or leave
 * the default. The handler is attached when the view controls are created and detached on
 * deactivation, which also clears the stored grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace CircuitManager.Controllers;

public class VisitaListViewController : ObjectViewController<DevExpress.ExpressApp.ListView, Visita>
{
    GridView gridView;
    private IContainer components;
    /// <summary>
    /// Captured once when the controller is constructed, so Primary reflects the skin active at
    /// that moment.
    /// </summary>
    Skin currentSkin = CommonSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default);

    public VisitaListViewController()
    {
        InitializeComponent();
    }

    void GridView_RowStyle(object sender, RowStyleEventArgs e)
    {
        var grid = sender as GridView;
        if (grid.GetRow(e.RowHandle) is Visita visita)
        {
            if (grid.FocusedRowHandle == e.RowHandle)
            {
                // Rewrites the grid's focused-row colours each time the focused row is styled.
                grid.Appearance.FocusedRow.BackColor = currentSkin.Colors["Primary"];
                grid.Appearance.FocusedRow.ForeColor = Color.White;

                // Temos que usar uma condição aqui pq o HighPriority é true e estamos sobreescrevendo o style.
                GridViewInfo info = gridView.GetViewInfo() as GridViewInfo;
                e.Appearance.Assign(info.PaintAppearance.FocusedRow);
            }
            else
            {
                // Rows that are not focused get at most one style from the ordered rules.
                SetAppearanceRule(visita, e.Appearance);
            }
        }
        e.HighPriority = true;
    }

    /// <summary>
    /// Rules run in priority order, and the first match returns. A visit fitting several rules gets
    /// only the earliest style: for example, one with Pastoreio set and Paralelo true is green, not
    /// pink. A visit matching no rule keeps the grid's default look.
    /// </summary>
    void SetAppearanceRule(Visita visita, AppearanceObject appearance)
    {
        // The time of day is dropped so the range test compares whole days.
        DateTime today = DateTime.Now.Date;
        if (VisitaEmAndamento(visita, today))
        {
            appearance.BackColor = Color.FromArgb(136, 78, 186);
            appearance.ForeColor = Color.White;
            appearance.FontStyleDelta = FontStyle.Underline | FontStyle.Bold | FontStyle.Italic;
            return;
        }
        // A concluded visit is greyed only when it is not in progress, because that test ran
        // first.
        if (visita.Concluida)
        {
            appearance.BackColor = Color.WhiteSmoke;
            appearance.ForeColor = Color.DarkGray;
            return;
        }
        // A visit whose type is marked as a visit but has no congregation is shown in pale pink.
        if (visita.Tipo.Visita && visita.Congregacao == null)
        {
            appearance.BackColor = Color.FromArgb(255, 192, 192);
            appearance.ForeColor = Color.Maroon;
            return;
        }
        // A plain visit with a congregation and none of the parallel, pastoral or accompanied
        // markers. Visits without a congregation were already handled by the previous rule.
        if (visita.Tipo.Visita && visita.Congregacao != null
            && !visita.Paralelo
            && string.IsNullOrEmpty(visita.Pastoreio)
            && !visita.Acompanhado)
        {
            appearance.BackColor = Color.FromArgb(243, 238, 249);
            appearance.ForeColor = currentSkin.Colors["Primary"];
            appearance.FontStyleDelta = FontStyle.Bold;
            return;
        }
        if (!string.IsNullOrEmpty(visita.Pastoreio))
        {
            appearance.BackColor = Color.FromArgb(229, 255, 214);
            appearance.ForeColor = Color.DarkGreen;
            appearance.FontStyleDelta = FontStyle.Bold;
            return;
        }
        if (visita.Paralelo)
        {
            appearance.BackColor = Color.FromArgb(255, 225, 225); // Rosinha quase branco
            appearance.ForeColor = Color.Black;
            appearance.FontStyleDelta = FontStyle.Bold;
            return;
        }
        if (visita.Acompanhado)
        {
            appearance.BackColor = Color.FromArgb(255, 255, 177); // Amarelinho quase branco
            appearance.ForeColor = Color.Black;
            appearance.FontStyleDelta = FontStyle.Bold;
            return;
        }
    }

    /// <summary>
    /// A visit counts as in progress from the day before Data through DataFinal. With date-only
    /// values, Data on the 10th and DataFinal on the 12th match dates from the 9th to the 12th.
    /// </summary>
    static bool VisitaEmAndamento(Visita visita, DateTime date)
    {
        return visita.Data.AddDays(-1) <= date && visita.DataFinal >= date;
    }

    protected override void OnActivated()
    {
        base.OnActivated();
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
        // Cleared so that reactivation rebinds to whichever grid the new controls create.
        gridView = null;
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        // Disposes the designer container only on an explicit dispose, before the base cleanup
        // runs.
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
    }

    #endregion
}
