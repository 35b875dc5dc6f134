/*
 * Turns a mail-merge detail view into a template editor. The "Itens" list shows a tree of
 * insertable fields built from the XPO metadata of the object's DataType. Pressing Enter or
 * double-clicking a node inserts a merge field at the caret of the view's rich edit control. That
 * control reaches this controller through RichTextServiceController's customize event and is kept
 * in View.Tag, which every insertion reads. The tree is rebuilt when the Itens list creates its
 * controls and again when DataType changes, and DOCVARIABLE fields named QRCODE and EX are
 * computed while the document's fields are calculated.
 */
#nullable disable
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Win.Controls;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.BarCodes;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraTreeList.Nodes;
using MsgBox = DevExpress.XtraEditors.XtraMessageBox;

namespace CircuitManager.Controllers;

public class RichEditExtensionViewController : ViewController
{
    private IContainer components;

    public RichEditExtensionViewController()
    {
        InitializeComponent();
        // Activates only for detail views whose current object implements IMailMerge, so the casts
        // to DetailView and IMailMerge below rely on this.
        TargetObjectType = typeof(IMailMerge);
        TargetViewType = ViewType.DetailView;
        TypeOfView = typeof(DetailView);
    }

    /// <summary>
    /// Valid only after Controller_CustomizeRichEditControl has stored the control in View.Tag;
    /// before that the cast yields null or fails.
    /// </summary>
    public RichEditControl CurrentRichEditControl => (RichEditControl)View.Tag;

    private Type CurrentDataType = typeof(object);

    /// <summary>
    /// Set when the Itens list view creates its control; the key, double-click and insertion code
    /// all use it.
    /// </summary>
    private ObjectTreeList CurrentTreeListItem;

    protected override void OnActivated()
    {
        base.OnActivated();

        // Access and customize the target View control.
        var richProp = Frame.GetController<RichTextServiceController>();
        if (richProp != null)
        {
            // Subscribing here lets the controller receive the rich edit control that the property
            // editor creates.
            richProp.CustomizeRichEditControl += Controller_CustomizeRichEditControl;
        }

        var item = ((DetailView)View).FindItem("Itens");
        if (item != null)
        {
            item.ControlCreated += DragDropViewController_ControlCreated;
        }

        View.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
    }

    private void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
    {
        if (e.PropertyName == "DataType" && e.NewValue != e.OldValue)
        {
            // Rebuilds the whole field tree for the newly chosen type.
            GetObjectProperties();
        }
    }

    private void GetObjectProperties()
    {
        var os = ((XPObjectSpace)ObjectSpace).Session;
        var obj = View.CurrentObject as IMailMerge;

        // With no DataType the existing tree is left as it is, not cleared.
        if (obj.DataType == null)
        {
            return;
        }

        obj.Itens.Clear();

        // The special-fields group is always added first, so it heads the tree above the type's
        // properties.
        AddEspecialFields(obj.Itens);

        var info = os.Dictionary.GetClassInfo(obj.DataType);

        if (info != null)
        {
            // Starts at the root with an empty path and a fresh processed list shared by the whole
            // recursion.
            GetObjectProperties(obj.Itens, "", info, info, []);
        }

    }

    private void AddEspecialFields(BindingList<FieldItem> itens)
    {
        // A grouping node that cannot be inserted, since Insert is false; only its two children
        // can.
        var ParentNode = new FieldItem("ESPECIAL") { Label = "Campos Especiais", FieldType = typeof(FieldItem), Insert = false, Childrens = [] };

        // Both children carry a field code with a {0} slot, a preset Format and CustomFormat
        // already set.
        var dtniver = new FieldItem("DATE \\@ \"{0}\" ") { Label = "Data Atual", FieldType = typeof(DateTime), Especial = true, CustomFormat = true, Format = "dd/MM/yyyy" };
        var hrniver = new FieldItem("TIME \\@ \"{0}\" ") { Label = "Hora Atual", FieldType = typeof(TimeSpan), Especial = true, CustomFormat = true, Format = "HH:mm:ss" };
        ParentNode.Childrens.Add(dtniver);
        ParentNode.Childrens.Add(hrniver);
        itens.Add(ParentNode);
    }

    /// <summary>
    /// Adds one node per selected member of xpoInfo to itens, naming each by its dotted path from
    /// the root type, and recurses into reference members to fill that node's children.
    /// </summary>
    private void GetObjectProperties(BindingList<FieldItem> itens, string parent, XPClassInfo xpoInfoParent, XPClassInfo xpoInfo, ArrayList processed)
    {
        // Depth limit: a parent of "" splits into 1 part, and one of "A.B.C.D.E.F" into 6, which
        // stops here, so the deepest paths have six segments.
        if (parent.Split('.').Count() > 5)
        {
            return;
        }

        // Because ?? binds looser than &&, a member that carries BrowsableAttribute is decided by
        // its Browsable value alone; otherwise it must lack ObsoleteAttribute, be visible at
        // design time, be public, not be a service field or Oid, have no open generic type and
        // have an owner.
        foreach (var member in xpoInfo.Members
            .Where(w =>
                ((w.FindAttributeInfo(typeof(BrowsableAttribute)) as BrowsableAttribute))?.Browsable ??
                    (w.FindAttributeInfo(typeof(ObsoleteAttribute)) == null && w.IsVisibleInDesignTime)
                    && w.IsPublic
                    && w is not DevExpress.Xpo.Metadata.Helpers.ServiceField
                    && w.Name != nameof(BaseObject.Oid)
                    && !w.MemberType.ContainsGenericParameters
                    && w.Owner != null))
        {
            var PropertyName = string.IsNullOrEmpty(parent) ? member.Name : $"{parent}.{member.Name}";
            // A path already in processed ends the loop for this whole class, not just this
            // member.
            if (processed.Contains(new aux<string>(PropertyName)))
            {
                return;
            }

            processed.Add(new aux<string>(PropertyName));

            if (member is DevExpress.Xpo.Metadata.Helpers.ServiceField)
            {
                continue;
            }

            FieldItem ParentNode = new(PropertyName);

            if (member.HasAttribute(nameof(XafDisplayNameAttribute)))
            {
                ParentNode.Label = (member.GetAttributeInfo(nameof(XafDisplayNameAttribute)) as XafDisplayNameAttribute).DisplayName;
            }
            else
            {
                ParentNode.Label = member.Name;
            }

            // Recurses only into reference types whose full name contains "CircuitManager",
            // passing this node's Childrens so nested properties end up under it.
            if (member.ReferenceType != null && member.ReferenceType.FullName.Contains("CircuitManager"))
            {
                GetObjectProperties(ParentNode.Childrens, PropertyName, xpoInfo, member.ReferenceType, processed);
            }

            // List-typed members are not added, although their path stays recorded in processed.
            if (!typeof(IList).IsAssignableFrom(member.MemberType) || member.MemberType.IsSubclassOf(typeof(IList)))
            {
                var type = member.MemberType;
                ParentNode.FieldType = type;
                // The node is added after its children are filled.
                itens.Add(ParentNode);
            }
        }
    }

    private void DragDropViewController_ControlCreated(object sender, EventArgs e)
    {
        ((sender as ListPropertyEditor).ListView).ControlsCreated += ListView_ControlsCreated;
    }

    private void ListView_ControlsCreated(object sender, EventArgs e)
    {
        // The list view's control is expected to be an ObjectTreeList; for any other control
        // nothing is wired.
        CurrentTreeListItem = ((DevExpress.ExpressApp.View)sender).Control as ObjectTreeList;
        if (CurrentTreeListItem == null)
        {
            return;
        }

        CurrentTreeListItem.DoubleClick += CurrentTreeListItem_DoubleClick;
        CurrentTreeListItem.KeyDown += CurrentTreeListItem_KeyDown;
        // Multi-select lets one double-click insert several fields at once.
        CurrentTreeListItem.OptionsSelection.MultiSelect = true;
        CurrentTreeListItem.AllowDrop = true;
        CurrentTreeListItem.OptionsView.ShowColumns = false;
        // Builds the tree now that the tree list exists to show it.
        GetObjectProperties();
    }

    private void CurrentTreeListItem_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter)
        {
            return;
        }

        // Enter acts only with exactly one node selected, because the format dialog applies to a
        // single field.
        if (CurrentTreeListItem.Selection.Count != 1)
        {
            return;
        }

        var Data = (FieldItem)CurrentTreeListItem.Selection[0].Tag;

        // Group nodes such as the special-fields parent have Insert false and are ignored.
        if (!Data.Insert)
        {
            return;
        }

        var FormatMask = new string[0];

        // Picks the format masks offered for the field's kind; any other kind leaves the array
        // empty and the field is inserted with no dialog.
        switch (Data.GetTypeField())
        {
            case "number":
                FormatMask = ["0",
                              "00",
                              "000",
                              "0000",
                              "00000"];
                break;
            case "float":
                FormatMask = ["0",
                              "0,0",
                              "0,00",
                              "0,000",
                              "0,0000"];
                break;
            case "date":
                FormatMask = ["dd/MM/yyyy",
                              "dd 'de' MMMM 'de' yyyy",
                              "MMMM/yyyy",
                              "MMM/yyyy",
                              "MM/yyyy",
                              "dd/MM/yyyy HH:mm:ss"];
                break;
            case "time":
                FormatMask = ["HH", "HH:mm", "HH:mm:ss"];
                break;
        }

        if (FormatMask.Length > 0)
        {
            var Form = new Forms.FormatForm(Data.FieldType, FormatMask);
            Form.IconOptions.SvgImage = Data.GetSvgImage();
            if (Form.ShowDialog() == DialogResult.OK)
            {
                // The chosen format is written onto the tree's FieldItem itself, so later
                // insertions of the same node, double-clicks included, reuse it.
                Data.CustomFormat = true;
                Data.Format = Form.FormatMask;
                CreateField(Data);
                return;
            }
        }

        // Reached when no masks apply or the dialog is cancelled; the field is then inserted with
        // whatever format the item already had.
        CreateField(Data);
    }

    private void CurrentTreeListItem_DoubleClick(object sender, EventArgs e)
    {
        if (CurrentRichEditControl.Document == null)
        {
            return;
        }

        // Inserts every selected insertable node in selection order, without the format dialog.
        foreach (TreeListNode Node in CurrentTreeListItem.Selection)
        {
            var Data = (FieldItem)Node.Tag;
            if (Data.Insert)
            {
                CreateField(Data);
            }
        }
    }

    private void CreateField(FieldItem data)
    {
        Document doc = CurrentRichEditControl.Document;

        if (doc == null)
        {
            return;
        }

        // Get the preserved selection start position.
        CurrentRichEditControl.Focus();
        var position = doc.CaretPosition;

        // Every edit below happens between BeginUpdateDocument and EndUpdateDocument on the same
        // position.
        SubDocument sub = position.BeginUpdateDocument();

        // Booleans become an IF field whose condition is a nested merge field, so the document
        // shows "Sim" or "Não" instead of the raw value.
        if (data.FieldType == typeof(bool))
        {
            sub.BeginUpdate();
            Field conditionalField = sub.Fields.Create(position, "IF { placeholder } = True \"Sim\" \"Não\" ");
            conditionalField.ShowCodes = true;

            // The placeholder is searched only inside the IF field's code range, then deleted, and
            // the merge field is created at its start, nesting it in the condition.
            DocumentRange target = sub.FindAll("{ placeholder }", SearchOptions.WholeWord, conditionalField.CodeRange).First();
            sub.Delete(target);

            sub.Fields.Create(target.Start, data.GetMergeField());

            conditionalField.ShowCodes = true;
            sub.EndUpdate();
            // Updates the fields and turns on merged-data view so the conditional result can be
            // seen; this branch does not return focus to the tree list.
            sub.Fields.Update();
            CurrentRichEditControl.Options.MailMerge.ViewMergedData = true;
            position.EndUpdateDocument(sub);
            return;
        }

        var field = sub.Fields.Create(position, data.GetMergeField());
        field.ShowCodes = true;

        position.EndUpdateDocument(sub);
        // Returning focus to the tree list lets the user go on picking fields from the keyboard.
        CurrentTreeListItem.Focus();
    }

    private void Controller_CustomizeRichEditControl(object sender, CustomizeRichEditEventArgs e)
    {
        // Reacts only to RichTextPropertyEditor senders while this controller's own Tag is null.
        if (sender.GetType() == typeof(RichTextPropertyEditor) && Tag == null)
        {
            View.Tag = e.RichEditControl;
            CurrentRichEditControl.ActiveViewType = DevExpress.XtraRichEdit.RichEditViewType.Simple;

            ZoomToWholePageWidth();
            // From here on DOCVARIABLE fields in this control are resolved by
            // CurrentRichEditControl_CalculateDocumentVariable.
            CurrentRichEditControl.CalculateDocumentVariable += CurrentRichEditControl_CalculateDocumentVariable;
        }
    }

    private void ZoomToWholePageWidth()
    {
        Task.Delay(500).ContinueWith(a =>
        {
            var formWidth = CurrentRichEditControl.Width;
            var pageWidth = CurrentRichEditControl.Document.Sections[0].Page.Width;
            var pageWidthInPixels = DevExpress.Office.Utils.Units.DocumentsToPixelsF(pageWidth, CurrentRichEditControl.DpiX);
        });
    }

    private void CurrentRichEditControl_CalculateDocumentVariable(object sender, CalculateDocumentVariableEventArgs e)
    {
        // Only the first argument of the DOCVARIABLE field is used.
        var param = e.Arguments.FirstOrDefault();
        switch (e.VariableName)
        {
            case "QRCODE":
                // The QR image is placed in a separate document server, and that server is
                // returned as the field's value.
                var richControl = new RichEditDocumentServer();
                if (param == null)
                {
                    // With no argument the variable is left unhandled.
                    return;
                }

                var image = richControl.Document.Shapes.InsertPicture(richControl.Document.Range.End, GenerateQrCode(param.Value));
                image.TextWrapping = TextWrappingType.Inline;
                e.Value = richControl;
                e.Handled = true;
                break;

            case "EX":
                if (param == null)
                {
                    return;
                }

                // A value that does not parse as decimal still marks the variable handled but sets
                // no value.
                if (decimal.TryParse(param.Value, out decimal ValueData))
                {
                    e.Value = Util.EscreverExtenso(ValueData);
                }

                e.Handled = true;
                break;

            // Any other variable name is left to the control's default handling.
            default:
                break;
        }
    }

    private Bitmap GenerateQrCode(string text)
    {
        var barCode = new BarCode();
        barCode.Symbology = Symbology.QRCode;
        barCode.CodeText = text;
        barCode.BackColor = Color.White;
        barCode.ForeColor = Color.Black;
        barCode.RotationAngle = 0;
        // The text's bytes in Encoding.Default are encoded in Byte compaction mode with the
        // highest error-correction level and no human-readable text.
        barCode.CodeBinaryData = System.Text.Encoding.Default.GetBytes(barCode.CodeText);
        barCode.Options.QRCode.CompactionMode = QRCodeCompactionMode.Byte;
        barCode.Options.QRCode.ErrorLevel = QRCodeErrorLevel.H;
        barCode.Options.QRCode.ShowCodeText = false;
        barCode.DpiX = 72;
        barCode.DpiY = 72;
        barCode.Module = 2;

        return (Bitmap)(Image)barCode.BarCodeImage;
    }

    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
    }

    protected override void OnDeactivated()
    {
        // Clears this controller's Tag, the value that Controller_CustomizeRichEditControl checks.
        if (Tag != null)
        {
            Tag = null;
        }

        // Unsubscribe from previously subscribed events and release other references and resources.
        var richProp = Frame.GetController<RichTextServiceController>();
        if (richProp != null)
        {
            richProp.CustomizeRichEditControl -= Controller_CustomizeRichEditControl;
        }

        var item = ((DetailView)View).FindItem("Itens");
        if (item != null)
        {
            item.ControlCreated -= DragDropViewController_ControlCreated;
        }

        // The cast gives null when "Itens" is missing or is not a ListPropertyEditor, and the
        // unsubscribe below is then skipped.
        if ((item as ListPropertyEditor)?.ListView != null)
        {
            (item as ListPropertyEditor).ListView.ControlsCreated -= ListView_ControlsCreated;
        }

        if (CurrentTreeListItem != null)
        {
            CurrentTreeListItem.DoubleClick -= CurrentTreeListItem_DoubleClick;
            CurrentTreeListItem.KeyDown -= CurrentTreeListItem_KeyDown;
        }

        base.OnDeactivated();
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
    }
}
