/*
 * Whenever RichTextServiceController customizes a rich edit control, loads the OpenOffice
 * dictionaries and then attaches the spell checker to that control.
 */
#nullable disable
using CircuitManager.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Office.Win;
using System;

namespace CircuitManager.Controllers;

public class SpellCheckingRichEditController : ViewController
{
    protected override void OnActivated()
    {
        base.OnActivated();

        // Access and customize the target View control.
        var richProp = Frame.GetController<RichTextServiceController>();
        if (richProp != null)
        {
            richProp.CustomizeRichEditControl += Controller_CustomizeRichEditControl;
        }
    }

    async void Controller_CustomizeRichEditControl(object sender, CustomizeRichEditEventArgs e)
    {
        var richEditControl = e.RichEditControl;


        // The control is returned before the dictionaries finish loading, so the spell checker is
        // attached only once this await completes.
        await SpellChekerDictionary.LoadOpenOfficeDictionariesAsync();
        SpellChekerDictionary.SetSpellChecker(richEditControl);
    }
}
