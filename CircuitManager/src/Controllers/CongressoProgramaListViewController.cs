/*
 * Colors the rows of the CongressoPrograma grid list view by each program part's state. When the
 * view's controls are created, the controller takes the GridView from the GridListEditor and
 * subscribes to RowStyle. On deactivation it unsubscribes and clears the reference, so styling
 * lasts only between those two calls. Selected rows get the skin's primary color with white text,
 * and all other rows go through SetAppearanceRule.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.Xpo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraLayout;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace CircuitManager.Controllers
{
    public class CongressoProgramaListViewController : ObjectViewController<DevExpress.ExpressApp.ListView, CongressoPrograma>
    {
        private GridView gridView;
        private IContainer components;
        /// <summary>
        /// The skin is read once when the controller is created.
        /// </summary>
        private Skin currentSkin = CommonSkins.GetSkin(DevExpress.LookAndFeel.UserLookAndFeel.Default);

        public CongressoProgramaListViewController()
        {
            InitializeComponent();
        }
        private void GridView_RowStyle(object sender, RowStyleEventArgs e)
        {
            GridView view = sender as GridView;
            var row = (CongressoPrograma)view.GetRow(e.RowHandle);
            if (row != null)
            {
                if (view.IsRowSelected(e.RowHandle))
                {
                    // This changes the grid-wide FocusedRow appearance, then copies the painted
                    // focused appearance into this row. That way every selected row, not only the
                    // focused one, looks the same.
                    view.Appearance.FocusedRow.BackColor = currentSkin.Colors["Primary"];
                    view.Appearance.FocusedRow.ForeColor = Color.White;
                    var vi = gridView.GetViewInfo() as GridViewInfo;
                    e.Appearance.Assign(vi.PaintAppearance.FocusedRow);
                }
                else
                    SetAppearanceRule(row, e.Appearance);
            }
            // HighPriority lets these row settings take precedence over cell appearance.
            e.HighPriority = true;
        }

        /// <summary>
        /// The rules run in order and later ones overwrite earlier ones. Text starts dark gray;
        /// accepted parts turn blue, and assigned but not accepted parts turn red. Prayer or
        /// chairmanship parts get a yellow background, plus bold, underlined red text when
        /// unassigned. Recorded parts take the skin's primary foreground. Visitor parts set italic,
        /// which replaces any bold and underline because FontStyleDelta is assigned, not combined.
        /// For example, an unassigned prayer part by a visitor ends up yellow, red and italic only.
        /// </summary>
        void SetAppearanceRule(CongressoPrograma programa, AppearanceObject appearance)
        {
            appearance.ForeColor = Color.DarkGray;

            if (programa.Aceito)
            {
                appearance.ForeColor = Color.Blue;
            }
            else if (programa.Designado != null)
            {
                appearance.ForeColor = Color.Red;
            }

            if (programa.Participacao != null)
            {
                if (programa.Participacao != null &&
                    (programa.Participacao.Descricao.Contains("Oração") ||
                    programa.Participacao.Descricao.Contains("Presidência")))
                {
                    if (programa.Designado == null)
                    {
                        appearance.FontStyleDelta = FontStyle.Bold;
                        // This assignment replaces the bold-only value set just before it.
                        appearance.FontStyleDelta = FontStyle.Bold | FontStyle.Underline;
                        appearance.ForeColor = Color.Red;
                    }
                    appearance.BackColor = Color.Yellow;
                }
            }

            if (programa.Gravado)
            {
                appearance.ForeColor = currentSkin.Colors["Primary"];
            }

            if (programa.Visitante)
            {
                appearance.FontStyleDelta = FontStyle.Italic;
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            // Only a GridListEditor with a GridView gets the handler; other editors are left
            // unstyled.
            GridListEditor listEditor = View.Editor as GridListEditor;
            if (listEditor != null && listEditor.GridView != null)
            {
                gridView = listEditor.GridView;
                gridView.RowStyle += GridView_RowStyle;
            }
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (gridView != null)
                gridView.RowStyle -= GridView_RowStyle;
            gridView = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
