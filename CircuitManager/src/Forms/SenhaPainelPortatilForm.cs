using System;
using System.Drawing;
using System.Windows.Forms;
using CircuitManager.Module.BusinessObjects;
using DevExpress.Utils;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms;

/// <summary>
/// Pede a senha do painel portátil. Com <c>novaSenha</c>, é a senha que vai proteger os painéis:
/// digitada duas vezes e diferente da senha de login; sem, é a senha de um painel já gerado.
/// </summary>
public class SenhaPainelPortatilForm : XtraForm
{
    private readonly bool novaSenha;
    private readonly TextEdit senha = new TextEdit();
    private readonly TextEdit repetir = new TextEdit();

    /// <summary>The password exactly as typed; spaces count.</summary>
    public string Senha => senha.Text;

    public SenhaPainelPortatilForm(bool novaSenha)
    {
        this.novaSenha = novaSenha;
        Text = novaSenha ? "Senha do painel portátil" : "Abrir painel portátil";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new Size(380, novaSenha ? 182 : 146);

        LabelControl apresentacao = new()
        {
            Text = novaSenha
                ? "Escolha a senha que vai proteger o painel no celular ou tablet. Ela fica gravada na Configuração " +
                  "e deve ser diferente da senha de login."
                : "Informe a senha com que o painel foi gerado.",
            AutoSizeMode = LabelAutoSizeMode.Vertical,
            Location = new Point(16, 14),
            Width = 348
        };
        apresentacao.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
        Controls.Add(apresentacao);

        senha.Properties.UseSystemPasswordChar = true;
        repetir.Properties.UseSystemPasswordChar = true;
        Campo("Senha", senha, 62);
        if (novaSenha)
        {
            Campo("Repita a senha", repetir, 98);
        }

        int y = ClientSize.Height - 40;
        SimpleButton ok = new() { Text = "OK", Location = new Point(196, y), Size = new Size(80, 26) };
        SimpleButton cancelar = new() { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(284, y), Size = new Size(80, 26) };
        ok.Click += (_, _) => Confirmar();
        Controls.Add(ok);
        Controls.Add(cancelar);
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
        if (Senha.Length == 0) erro = "Informe a senha.";
        else if (novaSenha && Senha != repetir.Text) erro = "As senhas não conferem.";
        else if (novaSenha && Configuracao.MesmaSenhaDoLogin(Senha)) erro = Configuracao.AvisoSenhaPainelLogin;

        if (erro is not null)
        {
            XtraMessageBox.Show(this, erro, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        DialogResult = DialogResult.OK;
    }
}
