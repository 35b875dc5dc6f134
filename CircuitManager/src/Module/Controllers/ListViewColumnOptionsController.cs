/*
 * Fixes the sorting and grouping of list views whose objects implement INoSort and stops users
 * from changing them. The rules are applied when the view's controls are created and again on
 * every model change, so a model reload does not bring back other sort settings. The model class
 * name selects the layout. VisitaAtividade and Atividade are grouped by type and sorted by type
 * order, then item order. Visita is sorted by Data and Cantico by Numero. Any other class only has
 * sort changes locked.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Xpo;
using DevExpress.Data;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Models;

namespace CircuitManager.Module.Controllers
{
    public class ListViewColumnOptionsController : ViewController<DevExpress.ExpressApp.ListView>
    {
        public ListViewColumnOptionsController()
        {
            // Because the target type is an interface, every class that implements INoSort gets
            // this controller.
            TargetObjectType = typeof(INoSort);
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
            // Unsubscribing before the base call pairs with the subscription in OnActivated, so a
            // deactivated controller no longer reacts to model changes.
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
            // Only a ColumnsListEditor exposes the columns; views with any other editor are left
            // unchanged.
            if (View.Editor is ColumnsListEditor listEditor)
            {
                IModelClass clase = listEditor.Model.ModelClass;

                // The model class name is compared with the full type name, namespace included.
                if (clase.Name == typeof(VisitaAtividade).FullName)
                {
                    // Each column is first reset to unsorted and ungrouped, with sorting and
                    // grouping changes locked. The switch then gives back a position only to the
                    // listed property paths, and every other column keeps the reset values.
                    foreach (ColumnWrapper columnInfo in listEditor.Columns)
                    {
                        columnInfo.AllowSortingChange = false;
                        columnInfo.AllowGroupingChange = false;
                        columnInfo.GroupIndex = -1;
                        columnInfo.SortOrder = ColumnSortOrder.None;
                        columnInfo.SortIndex = -1;
                        switch (columnInfo.PropertyName)
                        {
                            // With SortIndex 0, 1 and 3, rows sort first by Atividade.Tipo.Ordem,
                            // then by Atividade.Ordem, then by the type description, which is also
                            // the single grouping column.
                            case  "Atividade.Tipo.Descricao":
                                columnInfo.GroupIndex = 0;
                                columnInfo.SortOrder = ColumnSortOrder.Ascending;
                                columnInfo.SortIndex = 3;
                                break;
                            case "Atividade.Tipo.Ordem":
                                columnInfo.SortOrder = ColumnSortOrder.Ascending;
                                columnInfo.SortIndex = 0;
                                break;
                            case "Atividade.Ordem":
                                columnInfo.SortOrder = ColumnSortOrder.Ascending;
                                columnInfo.SortIndex = 1;
                                break;

                        }
                    }
                }
                // Same layout as VisitaAtividade, with the property paths written relative to
                // Atividade itself.
                if (clase.Name == typeof(Atividade).FullName)
                {
                    foreach (ColumnWrapper columnInfo in listEditor.Columns)
                    {
                        columnInfo.AllowSortingChange = false;
                        columnInfo.AllowGroupingChange = false;
                        columnInfo.GroupIndex = -1;
                        columnInfo.SortOrder = ColumnSortOrder.None;
                        columnInfo.SortIndex = -1;
                        switch (columnInfo.PropertyName)
                        {
                            case "Tipo":
                                columnInfo.GroupIndex = 0;
                                columnInfo.SortOrder = ColumnSortOrder.Ascending;
                                columnInfo.SortIndex = 3;
                                break;
                            case "Tipo.Ordem":
                                columnInfo.SortOrder = ColumnSortOrder.Ascending;
                                columnInfo.SortIndex = 0;
                                break;
                            case "Ordem":
                                columnInfo.SortOrder = ColumnSortOrder.Ascending;
                                columnInfo.SortIndex = 1;
                                break;

                        }
                    }
                }
                // Visita rows are never grouped and are sorted only by Data, ascending.
                if (clase.Name == typeof(Visita).FullName)
                {
                    foreach (ColumnWrapper columnInfo in listEditor.Columns)
                    {
                        columnInfo.AllowSortingChange = false;
                        columnInfo.AllowGroupingChange = false;
                        columnInfo.GroupIndex = -1;
                        columnInfo.SortOrder = ColumnSortOrder.None;
                        columnInfo.SortIndex = -1;
                        if (columnInfo.PropertyName == "Data")
                        {
                            columnInfo.SortOrder = ColumnSortOrder.Ascending;
                            columnInfo.SortIndex = 0;
                        }
                    }
                }
                // The following else belongs only to this Cantico check. It therefore also runs
                // for VisitaAtividade, Atividade and Visita, where it only sets AllowSortingChange
                // to false again.
                if (clase.Name == typeof(Cantico).FullName)
                {
                    foreach (ColumnWrapper columnInfo in listEditor.Columns)
                    {
                        columnInfo.AllowSortingChange = false;
                        columnInfo.AllowGroupingChange = false;
                        columnInfo.GroupIndex = -1;
                        columnInfo.SortOrder = ColumnSortOrder.None;
                        columnInfo.SortIndex = -1;
                        if (columnInfo.PropertyName == "Numero")
                        {
                            columnInfo.SortOrder = ColumnSortOrder.Ascending;
                            columnInfo.SortIndex = 0;
                        }
                    }
                }
                else
                {
                    // For a class outside the four above, this locks sorting and leaves the
                    // model's own sort order and grouping in place.
                    foreach (ColumnWrapper columnInfo in listEditor.Columns)
                    {
                        columnInfo.AllowSortingChange = false;
                    }
                }
            }
        }
    }
}
