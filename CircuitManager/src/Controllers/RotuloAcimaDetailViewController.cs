/*
 * Makes layout items whose caption sits above or below, or is hidden, size their caption area to
 * its own text instead of the group's shared alignment. ItemCreated covers items as the layout is
 * built, and OnViewControlsCreated goes over the finished control once more.
 */
#nullable disable
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Win.Layout;
using DevExpress.Utils;
using DevExpress.XtraLayout;
using System.Linq;

namespace CircuitManager.Controllers;

public class RotuloAcimaDetailViewController : ViewController<DetailView>
{
    protected override void OnActivated()
    {
        base.OnActivated();
        if (View.LayoutManager is WinLayoutManager winLm)
            winLm.ItemCreated += Layout_ItemCreated;
    }

    protected override void OnDeactivated()
    {
        if (View.LayoutManager is WinLayoutManager winLm)
            winLm.ItemCreated -= Layout_ItemCreated;
        base.OnDeactivated();
    }

    static void Layout_ItemCreated(object sender, ItemCreatedEventArgs e)
    {
        // Only items still set to UseParentOptions change, so an alignment set in the model stays.
        if ((e.Item is LayoutControlItem lci) &&
           (lci.TextLocation == Locations.Top || lci.TextLocation == Locations.Bottom) &&
           lci.TextAlignMode == TextAlignModeItem.UseParentOptions)
        {
            lci.TextAlignMode = TextAlignModeItem.AutoSize;
        }
    }

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();

        if (View.Control is not LayoutControl lc)
            return;

        // BeginUpdate and EndUpdate batch the changes into a single relayout.
        lc.BeginUpdate();
        foreach (var lci in lc.Items.OfType<LayoutControlItem>())
            if (!lci.TextVisible && lci.TextAlignMode == TextAlignModeItem.UseParentOptions)
                lci.TextAlignMode = TextAlignModeItem.AutoSize;
        lc.EndUpdate();
    }
}
