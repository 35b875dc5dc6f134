/*
 * On list views of VisitaAtividade shown in the WinForms grid, it waits until the controls exist
 * and then reads the first Configuracao object. Its GerenciarSurdos value sets whether the
 * AnteriorSurdo, ValorSurdo and CrescimentoSurdo columns are visible. Those columns are also moved
 * to absolute positions 5, 6 and 7.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Win.Controllers;

public class VisitaAtividadeObjectViewController : ObjectViewController<DevExpress.ExpressApp.ListView, VisitaAtividade> {
    private GridView gridView;
    protected override void OnViewControlsCreated() {
        base.OnViewControlsCreated();
        // Any other list editor, or a grid editor without a GridView, leaves the columns
        // untouched.
        GridListEditor gridListEditor = View.Editor as GridListEditor;
        if (gridListEditor != null && gridListEditor.GridView != null) {
            gridView = gridListEditor.GridView;
            // FirstOrDefault takes the first settings object found in the object space.
            Configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            GridColumnsSurdos();
        }
    }
    private void GridColumnsSurdos() {
        // It loops over a copy of the column list, so moving columns by AbsoluteIndex does not
        // change the sequence being enumerated.
        List<GridColumn> columns = new List<GridColumn>(gridView.Columns);
        foreach (GridColumn column in columns) {
            if (column.FieldName == "AnteriorSurdo" || column.FieldName == "ValorSurdo" || column.FieldName == "CrescimentoSurdo") {
                column.Visible = Configuracao.GerenciarSurdos;
            }
            // The columns are placed in the order they are met, each at its fixed index.
            switch (column.FieldName) {
                case "AnteriorSurdo":
                    column.Visible = Configuracao.GerenciarSurdos;
                    column.AbsoluteIndex = 5;
                    break;
                case "ValorSurdo":
                    column.Visible = Configuracao.GerenciarSurdos;
                    column.AbsoluteIndex = 6;
                    break;
                case "CrescimentoSurdo":
                    column.Visible = Configuracao.GerenciarSurdos;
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
    Configuracao Configuracao { get; set; }
}
