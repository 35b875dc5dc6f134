using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.Utils;
using DevExpress.XtraVerticalGrid;
using DevExpress.ExpressApp.Win.Editors;

namespace CircuitManager.Helpers;

public static class ControlFactory
{
    /// <summary>
    /// Cria o controle TreeList para exibição de dados hierárquicos.
    /// Aqui você pode customizar eventos e aparência.
    /// </summary>
    public static TreeList CreateTreeList(SvgImageCollection treeImages)
    {
        // Id, ParentId and ImageIndex must match property names on the bound data, or the
        // hierarchy and icons are not picked up.
        var treeList = new TreeList
        {
            Dock = DockStyle.Left,
            ParentFieldName = "ParentId",
            KeyFieldName = "Id",
            ImageIndexFieldName = "ImageIndex",
            ViewStyle = TreeListViewStyle.TreeView,
            OptionsView = { ShowCheckBoxes = true },
            OptionsBehavior = { Editable = false },
            StateImageList = treeImages
        };
        // Check boxes stay strictly checked or unchecked, with no partial state.
        treeList.OptionsBehavior.AllowIndeterminateCheckState = false;

        // Configuração básica de colunas
        treeList.Columns.Add(new TreeListColumn { Caption = "Nome", Visible = true, FieldName = "Name" });
        // Data is bound but hidden, so nodes keep it without showing it.
        treeList.Columns.Add(new TreeListColumn { Caption = "Dados", Visible = false, FieldName = "Data" });

        return treeList;
    }

    /// <summary>
    /// Cria o PropertyGridControl para exibir os detalhes do nó selecionado.
    /// </summary>
    public static PropertyGridControl CreatePropertyGrid(TreeList tree)
    {
        // The node focused at creation is shown; later focus changes need SelectedObject
        // reassigned.
        return new PropertyGridControl
        {
            SelectedObject = tree.FocusedNode,
            Dock = DockStyle.Fill,
            OptionsView = { AllowReadOnlyRowAppearance = DevExpress.Utils.DefaultBoolean.True },
            OptionsBehavior = { Editable = false }
        };
    }
}
