// Stand-in for DevExpress.XtraRichEdit.UI: the Rich Text ribbon items the project looks for (built on the XtraBars
// ribbon stand-in).
namespace DevExpress.XtraRichEdit.UI
{
    // The Rich Text ribbon's Mailings page, its Mail Merge group and that group's Insert Merge Field item.
    public class MailingsRibbonPage : DevExpress.XtraBars.Ribbon.RibbonPage { }
    public class MailMergeRibbonPageGroup : DevExpress.XtraBars.Ribbon.RibbonPageGroup { }
    public class InsertMergeFieldItem : DevExpress.XtraBars.BarButtonItem { }
}
