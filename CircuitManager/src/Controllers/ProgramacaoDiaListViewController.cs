/*
 * Makes the Dia column in list views of IProgramacaoDia sort in the order given by
 * ProgramacaoPadrao.Ordem, not by the column's own values. It does this by switching the grid
 * column to custom sorting and handling the grid's CustomColumnSort event.
 */
using System;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Programacao;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace CircuitManager.Controllers;

/// <summary>
/// Ordena a coluna do dia da semana pela ordem dos dias da programação, e não pelo texto.
/// </summary>
public class ProgramacaoDiaListViewController : ViewController<DevExpress.ExpressApp.ListView>
{
    public ProgramacaoDiaListViewController()
    {
        TargetObjectType = typeof(IProgramacaoDia);
    }

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        // Only WinForms grid list editors are handled; other editors keep their default sorting.
        if (View.Editor is not GridListEditor { GridView: { } grid })
            return;
        GridColumn? coluna = grid.Columns.ColumnByFieldName(nameof(IProgramacaoDia.Dia));
        if (coluna is null)
            return;
        coluna.SortMode = ColumnSortMode.Custom;
        // Removing before adding keeps a repeated OnViewControlsCreated from attaching the handler
        // twice.
        grid.CustomColumnSort -= GridView_CustomColumnSort;
        grid.CustomColumnSort += GridView_CustomColumnSort;
    }

    protected override void OnDeactivated()
    {
        if (View.Editor is GridListEditor { GridView: { } grid })
            grid.CustomColumnSort -= GridView_CustomColumnSort;
        base.OnDeactivated();
    }

    private static void GridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
    {
        // Other columns, or a null on either side, leave the grid's default comparison in place.
        if (e.Column.FieldName != nameof(IProgramacaoDia.Dia) || e.Value1 is null || e.Value2 is null)
            return;
        e.Result = OrdemDia(e.Value1).CompareTo(OrdemDia(e.Value2));
        e.Handled = true;
    }

    /// <summary>
    /// The cell value is converted to an int, cast to DiaSemana, and mapped to its position in the
    /// day order.
    /// </summary>
    private static int OrdemDia(object valor) => ProgramacaoPadrao.Ordem((DiaSemana)Convert.ToInt32(valor));
}
