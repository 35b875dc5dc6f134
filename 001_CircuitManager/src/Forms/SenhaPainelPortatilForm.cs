using System;

namespace CircuitManager.Forms;

/// <summary>Pede a senha do painel portátil, ou uma senha nova. Ainda por fazer.</summary>
public class SenhaPainelPortatilForm : Form
{
    public SenhaPainelPortatilForm(bool novaSenha) => throw new NotImplementedException();

    public string Senha => throw new NotImplementedException();
}
