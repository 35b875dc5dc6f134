/*
 * For Carta views only, removes the Insert Merge Field button from the mail-merge group of the
 * RichText Mailings page, then lets the base class merge the ribbons. If the category is present
 * but the page, group or button is missing, the First calls throw.
 */
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraRichEdit.UI;
using System.Linq;

namespace CircuitManager.Controllers
{
    public class CustomOfficeMenuManagerController : OfficeMenuManagerController
    {
        protected override void MergeRibbons(RibbonControl ribbonControl)
        {
            if (View.ObjectTypeInfo.Type == typeof(Carta))
            {
                var category = ribbonControl.PageCategories.GetCategoryByText("RichText");
                if (category != null)
                {
                    var group = category.Pages
                        .First(page => page is MailingsRibbonPage)
                        .Groups.First(group => group is MailMergeRibbonPageGroup) as MailMergeRibbonPageGroup;

                    var item = group.ItemLinks.First(il => il.Item is InsertMergeFieldItem);

                    group.ItemLinks.Remove(item);
                }
            }

            // Runs after the removal, so the merged ribbon no longer contains the button.
            base.MergeRibbons(ribbonControl);
        }
    }
}
