/*
 * Shows a small photo beside each person-lookup field in any detail view. On activation,
 * OnActivated keeps the matching editors in a list and hooks three of their events, and
 * OnDeactivated unhooks them using that same list. Each event recomputes the photo from the
 * field's current value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CircuitManager.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.XtraEditors;

namespace CircuitManager.Controllers;

/// <summary>
/// Nos campos de escolha de pessoa de qualquer tela de detalhe, mostra a foto
/// da pessoa escolhida ao lado do campo.
/// </summary>
public class PessoasDetailViewController : ViewController<DetailView> {
    private const int TamanhoFoto = 20;

    protected override void OnActivated() {
        base.OnActivated();
        // Only lookup editors whose member type PessoaVisual.EhPessoa accepts are tracked.
        foreach (var editor in View.GetItems<PropertyEditor>().Where(e => e is LookupPropertyEditor && PessoaVisual.EhPessoa(e.MemberInfo.MemberType))) {
            editores.Add(editor);
            // These three events cover control creation, reading the value from the object, and
            // user edits, so the photo follows every change.
            editor.ControlCreated += Editor_Changed;
            editor.ValueRead += Editor_Changed;
            editor.ControlValueChanged += Editor_Changed;
        }
    }

    protected override void OnDeactivated() {
        foreach (var editor in editores) {
            editor.ControlCreated -= Editor_Changed;
            editor.ValueRead -= Editor_Changed;
            editor.ControlValueChanged -= Editor_Changed;
        }
        editores.Clear();
        base.OnDeactivated();
    }

    private void Editor_Changed(object sender, EventArgs e) {
        var editor = (PropertyEditor)sender;
        // Before the control exists, or if it is not a ButtonEdit, there is nowhere to show the
        // image.
        if (editor.Control is not ButtonEdit edit) {
            return;
        }
        // The control's EditValue is used first, and PropertyValue only when the control has no
        // value. A null person sets the image to null, which removes any earlier photo.
        var pessoa = PessoaVisual.De(edit.EditValue ?? editor.PropertyValue, View.ObjectTypeInfo.Type, editor.MemberInfo.Name);
        edit.Properties.ContextImageOptions.Image = pessoa?.Foto(TamanhoFoto);
    }

    private readonly List<PropertyEditor> editores = new();
}
