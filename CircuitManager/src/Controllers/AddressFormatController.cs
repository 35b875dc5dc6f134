/*
 * Applies input masks taken from the stored Configuracao record to text editors in detail views.
 * One controller handles the two phone fields of IContato objects and the other handles the CEP
 * field of IEndereco objects. Each controller loads the configuration when it activates. It then
 * asks the view for a callback per property editor once that editor's control exists, and the
 * callback copies the matching mask string into the TextEdit.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraEditors;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Models;

namespace CircuitManager.Controllers;

public class ContatoChangeMaskController : ObjectViewController<DetailView, IContato>
{
    /// <summary>
    /// Left unchanged if it is assigned before activation, so a caller can supply the configuration
    /// and skip the lookup.
    /// </summary>
    public Configuracao Config { get; set; }
    protected override void OnActivated()
    {
        base.OnActivated();
        if (Config == null)
            Config = ObjectSpace.FindObject<Configuracao>(null);
    }
    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        // The callback runs for each PropertyEditor only after its control is created, so the
        // TextEdit already exists when the mask is written.
        View.CustomizeViewItemControl<PropertyEditor>(this, PropertyEditorCreated);
    }
    public void PropertyEditorCreated(PropertyEditor propertyEditor)
    {
        SetControlMaskSettings(propertyEditor);
    }
    protected void SetControlMaskSettings(PropertyEditor propertyEditor)
    {
        // With no current object, every editor keeps its default mask.
        if (ViewCurrentObject != null && propertyEditor is StringPropertyEditor)
        {
            TextEdit control = ((StringPropertyEditor)propertyEditor).Control as TextEdit;
            string propertyName = propertyEditor.PropertyName;
            // The names are member paths, so only phones reached through the Contato member match,
            // and both fields share one mask.
            if (propertyName == "Contato.Telefone1" || propertyName == "Contato.Telefone2")
            {
                control.Properties.Mask.EditMask = Config.Telefone;
            }
        }
    }
}

public class EnderecoChangeMaskController : ObjectViewController<DetailView, IEndereco>
{
    public Configuracao Config { get; set; }
    protected override void OnActivated()
    {
        base.OnActivated();
        if (Config == null)
            Config = ObjectSpace.FindObject<Configuracao>(null);
    }
    protected override void OnViewControlsCreated()
    {
        base.OnViewControlsCreated();
        View.CustomizeViewItemControl<PropertyEditor>(this, PropertyEditorCreated);
    }
    public void PropertyEditorCreated(PropertyEditor propertyEditor)
    {
        SetControlMaskSettings(propertyEditor);
    }
    protected void SetControlMaskSettings(PropertyEditor propertyEditor)
    {
        if (ViewCurrentObject != null && propertyEditor is StringPropertyEditor)
        {
            TextEdit control = ((StringPropertyEditor)propertyEditor).Control as TextEdit;
            if (propertyEditor.PropertyName == "Endereco.CEP")
            {
                control.Properties.Mask.EditMask = Config.CEP;
            }
        }
    }
}
