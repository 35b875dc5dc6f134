/*
 * Once an Assistencia list view has built its WinForms grid, the first Configuracao record's
 * GerenciarSurdos flag decides whether the weekday and weekend deaf columns are shown; views with
 * any other list editor are left unchanged.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Win.Controllers;

/// <summary>
/// Shows the weekday and weekend deaf-group attendance columns only when the circuit manages deaf
/// groups.
/// </summary>
public class VisitaAssistenciaObjectViewController : ObjectViewController<DevExpress.ExpressApp.ListView, Assistencia> {
    /// <summary>
    /// Set in OnViewControlsCreated before GridColumnsSurdos runs, which reads it without a null
    /// check.
    /// </summary>
    private GridView gridView;
    Configuracao Configuracao { get; set; }
    protected override void OnViewControlsCreated() {
        base.OnViewControlsCreated();
        GridListEditor gridListEditor = View.Editor as GridListEditor;
        if (gridListEditor != null && gridListEditor.GridView != null) {
            gridView = gridListEditor.GridView;
            // Reads the first Configuracao record; with none, reading GerenciarSurdos throws.
            Configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            GridColumnsSurdos();
        }
    }
    private void GridColumnsSurdos() {
        foreach (GridColumn column in gridView.Columns) {
            switch (column.FieldName) {
                case "MeioSemanaSurdos":
                case "FinalSemanaSurdos":
                    // Columns with any other field name keep their current visibility.
                    column.Visible = Configuracao.GerenciarSurdos;
                    break;
            }
        }
    }
    /// <summary>
    /// Adds nothing to the base; column visibility is not reset.
    /// </summary>
    protected override void OnDeactivated() {
        base.OnDeactivated();
    }
}
