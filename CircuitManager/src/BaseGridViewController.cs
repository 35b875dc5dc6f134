/*
 * Turns grid footer custom summaries in list views into averages. The controller subscribes to the
 * grid's CustomSummaryCalculate event and keeps a running sum and count in fields that Start
 * resets, Calculate adds to and Finalize divides. For CartaoLancamento lists, every column except
 * Relataram is divided by the total Relataram of the rows in the grid's data source. Other columns
 * are divided by the number of positive values.
 */
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Xpo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using CircuitManager.Module.BusinessObjects;

public class BaseGridViewController<TObjectType> : ObjectViewController<DevExpress.ExpressApp.ListView, TObjectType> where TObjectType : DevExpress.Persistent.BaseImpl.BaseObject
{
    /// <summary>
    /// Kept so GetLancamentos can reach the grid's data source while summaries are finalized.
    /// </summary>
    private GridView gridView;
    private double totalSum = 0;  // Soma acumulada
    private double count = 0;     // Contador de registros com valores diferentes de zero

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();

        if (View.Editor is GridListEditor editor && editor.GridView != null)
        {
            gridView = editor.GridView;
            gridView.CustomSummaryCalculate += GridView_CustomSummaryCalculate;
        }
    }

    private void GridView_CustomSummaryCalculate(object sender, CustomSummaryEventArgs e)
    {
        // Inicializa as variáveis de soma e contador
        if (e.SummaryProcess == CustomSummaryProcess.Start)
        {
            totalSum = 0;
            count = 0;
        }

        // Processa os valores
        if (e.SummaryProcess == CustomSummaryProcess.Calculate)
        {
            if (typeof(TObjectType) == typeof(CartaoLancamento) && ((GridSummaryItem)e.Item).FieldName != "Relataram")
            {
                // Rows with no reporters are skipped: with Relataram 2 and 0 and field values 10
                // and 5, only 10 is added.
                if (((CartaoLancamento)e.Row).Relataram > 0)
                {
                    double value = Convert.ToDouble(e.FieldValue);
                    totalSum += value;
                    count++;
                }
            }
            else
            {
                if (e.FieldValue != null && !e.FieldValue.Equals(DBNull.Value))
                {
                    double value = Convert.ToDouble(e.FieldValue);
                    totalSum += value;
                    // Zero values add to the sum but not to the count, so 4, 0 and 8 average to 12
                    // / 2 = 6.
                    if (value > 0)
                    {
                        count++;
                    }
                }
            }


            ((GridSummaryItem)e.Item).DisplayFormat = "{0:#,#,##0.#}";
        }

        // Quando todos os valores forem processados, calcula a média
        if (e.SummaryProcess == CustomSummaryProcess.Finalize)
        {
            if (typeof(TObjectType) == typeof(CartaoLancamento) && ((GridSummaryItem)e.Item).FieldName != "Relataram")
            {
                // With Relataram 2 and 3 and a field sum of 10, the total becomes 10 / 5 = 2; when
                // nobody reported, no total is assigned.
                double relatouNoMes = GetLancamentos().Where(w => w.Relataram > 0).Sum(s => s.Relataram);
                if (relatouNoMes > 0)
                {
                    e.TotalValue = (object)(totalSum / relatouNoMes);  // Calcula a média
                }
            }
            else
            {

                // Evita divisão por zero
                if (count > 0)
                {
                    e.TotalValue = (object)(totalSum / count);  // Calcula a média
                }
            }
        }
    }

    private double RelatouNoMes()
    {

        return GetLancamentos().Where(w => w.Relataram > 0).Sum(s => s.Relataram);
    }
    private List<CartaoLancamento> GetLancamentos()
    {
        var gridDataSource = gridView.GridControl.DataSource;
        List<CartaoLancamento> result = new List<CartaoLancamento>();
        // Rows are read only from an XAF ProxyCollection; any other source gives an empty list, so
        // no CartaoLancamento total is set.
        if (gridDataSource is DevExpress.ExpressApp.ProxyCollection collection)
        {
            result = collection.OfType<CartaoLancamento>().ToList();
        }

        return result;
    }
}
