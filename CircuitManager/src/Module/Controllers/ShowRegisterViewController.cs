using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using System;

namespace CircuitManager.Module.Controllers;

// For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController.
public class ShowRegisterViewController : ViewController
{
    public ShowRegisterViewController()
    {
        TargetObjectType = typeof(IShowRegister);
        var showDetailViewAction = new PopupWindowShowAction(this, "Abrir registro de origem", DevExpress.Persistent.Base.PredefinedCategory.View)
        {
            ImageName = "ModelEditor_DetailView",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            TargetObjectsCriteria = "ObjectTypeName is not null",
            TargetObjectType = typeof(IShowRegister),
            TargetViewType = ViewType.DetailView,
        };
        showDetailViewAction.CustomizePopupWindowParams += showDetailViewAction_CustomizePopupWindowParams;
    }

    /// <summary>
    /// Opens the source record named by type name and key in its own object space, read-only.
    /// </summary>
    void showDetailViewAction_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
    {
        var currentObj = (IShowRegister)View.CurrentObject;
        // The name is a full name without its assembly, which Type.GetType resolves only in the
        // calling assembly or mscorlib; the types info finds it in the module that declares it.
        var type = XafTypesInfo.Instance.FindTypeInfo(currentObj.ObjectTypeName).Type;
        var os = Application.CreateObjectSpace(type);
        var objectTrip = os.GetObjectByKey(type, currentObj.ObjectOid);

        // No view is set when no record has that key.
        if (objectTrip is not null)
        {
            var detailView = Application.CreateDetailView(os, objectTrip);
            detailView.ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.View;
            e.View = detailView;
        }
    }
}
