using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms;

/// <summary>
/// Pede o usuário e a senha que quem receber do circuito vai entrar no sistema, logo depois de
/// escolher o arquivo a exportar. Os usuários da base nunca vão no arquivo (ver
/// NovaBaseCircuitoArquivo) e as senhas ficam criptografadas na base; aqui a senha é digitada e
/// repetida porque depois ninguém consegue lê-la de volta, só redefini-la.
/// </summary>
public sealed class UsuarioExportacaoForm : XtraForm
{
    private readonly TextEdit usuario = new TextEdit();
    private readonly TextEdit senha = new TextEdit();
    private readonly TextEdit repetir = new TextEdit();

    /// <summary>
    /// The login is trimmed but the password is kept exactly as typed, so spaces around it count as
    /// part of it.
    /// </summary>
    public string Usuario => usuario.Text.Trim();
    public string Senha => senha.Text;

    public UsuarioExportacaoForm(string circuito)
    {
        Text = "Usuário de quem vai receber";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(380, 218);

        LabelControl apresentacao = new()
        {
            Text = $"Quem receber o circuito {circuito} vai entrar no sistema com este usuário e esta " +
                   "senha. Os seus usuários não vão no arquivo.",
            AutoSizeMode = LabelAutoSizeMode.Vertical,
            Location = new Point(16, 14),
            Width = 348
        };
        apresentacao.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
        // Both password fields are masked; the repeated field is how a typo gets caught, since the
        // stored password can't be read back.
        senha.Properties.UseSystemPasswordChar = true;
        repetir.Properties.UseSystemPasswordChar = true;
        Controls.Add(apresentacao);

        Campo("Usuário", usuario, 62);
        Campo("Senha", senha, 98);
        Campo("Repita a senha", repetir, 134);

        // OK has no DialogResult of its own, so clicking it never closes the form; only Confirmar
        // closes it, and only after every check passes.
        SimpleButton ok = new() { Text = "OK", Location = new Point(196, 178), Size = new Size(80, 26) };
        SimpleButton cancelar = new()
        {
            Text = "Cancelar",
            DialogResult = DialogResult.Cancel,
            Location = new Point(284, 178),
            Size = new Size(80, 26)
        };
        ok.Click += (_, _) => Confirmar();
        Controls.Add(ok);
        Controls.Add(cancelar);

        // Enter clicks OK and goes through the same checks; Esc closes with Cancel.
        AcceptButton = ok;
        CancelButton = cancelar;
    }

    private void Campo(string rotulo, TextEdit editor, int y)
    {
        Controls.Add(new LabelControl { Text = rotulo, Location = new Point(16, y + 3) });
        editor.Location = new Point(124, y);
        editor.Width = 240;
        Controls.Add(editor);
    }

    private void Confirmar()
    {
        string? erro = null;
        // Only the first failing check is shown. The repeat field is compared untrimmed, the same
        // as Senha.
        if (Usuario.Length == 0) erro = "Informe o usuário.";
        else if (Senha.Length == 0) erro = "Informe a senha.";
        else if (Senha != repetir.Text) erro = "As senhas não conferem.";

        if (erro is not null)
        {
            XtraMessageBox.Show(this, erro, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        DialogResult = DialogResult.OK;
    }
}
