using System;
using System.Collections.Generic;
using DevExpress.Utils.Svg;

namespace CircuitManager.Forms;

/// <summary>Barra vertical de módulos do layout Outlook. Ainda por fazer.</summary>
public class BarraModulos : Control
{
    public sealed record Modulo(string Caption, SvgImage Icone);

    public BarraModulos() => throw new NotImplementedException();

    public event EventHandler<int> ModuloEscolhido;

    public event EventHandler TemaClicado;

    public Func<SvgImage> IconeTema
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public int Selecionado
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public void Definir(List<Modulo> modulos, int selecionado) => throw new NotImplementedException();
}
