using System;
using System.Collections.Generic;
using DevExpress.LookAndFeel;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors;

namespace CircuitManager.Forms;

/// <summary>
/// Barra vertical de módulos do layout Outlook: um botão por módulo, de cima para baixo, e o botão do tema no pé.
/// Desenhada com as legendas (os ícones SVG ficam guardados no módulo); as cores vêm do tema ativo a cada pintura.
/// </summary>
public class BarraModulos : Control
{
    public sealed record Modulo(string Caption, SvgImage Icone);

    private const int AlturaModulo = 60;
    private const int AlturaTema = 44;
    private const int Faixa = 3;

    private List<Modulo> modulos = [];
    private int selecionado = -1;
    private int sobre = -1;
    private Font negrito;

    public BarraModulos()
    {
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        Dock = DockStyle.Left;
        Width = 84;
        Font = new Font(Font.FontFamily, 8.25f);
    }

    /// <summary>Índice do módulo clicado; quem ouve decide se ele passa a ser o selecionado.</summary>
    public event EventHandler<int> ModuloEscolhido;

    public event EventHandler TemaClicado;

    /// <summary>O ícone atual do botão do tema (muda com o tema).</summary>
    public Func<SvgImage> IconeTema { get; set; }

    /// <summary>O módulo realçado; -1 para nenhum.</summary>
    public int Selecionado
    {
        get => selecionado;
        set
        {
            if (selecionado == value) return;
            selecionado = value;
            Invalidate();
        }
    }

    public void Definir(List<Modulo> modulos, int selecionado)
    {
        this.modulos = modulos ?? [];
        this.selecionado = selecionado;
        sobre = -1;
        Invalidate();
    }

    private Rectangle AreaModulo(int indice) => new(0, indice * AlturaModulo, ClientSize.Width, AlturaModulo);

    private Rectangle AreaTema => new(0, ClientSize.Height - AlturaTema, ClientSize.Width, AlturaTema);

    /// <summary>-2 no botão do tema, o índice do módulo sob o ponto ou -1.</summary>
    private int Indice(Point ponto)
    {
        if (AreaTema.Contains(ponto)) return -2;
        int indice = ponto.Y / AlturaModulo;
        return indice >= 0 && indice < modulos.Count && AreaModulo(indice).Bottom <= AreaTema.Top ? indice : -1;
    }

    private static Color Cor(Color sistema) => LookAndFeelHelper.GetSystemColor(UserLookAndFeel.Default, sistema);

    protected override void OnPaint(PaintEventArgs e)
    {
        Color fundo = Cor(SystemColors.Control), texto = Cor(SystemColors.ControlText), realce = Cor(SystemColors.Highlight);
        e.Graphics.Clear(fundo);
        const TextFormatFlags formato = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis;
        for (int i = 0; i < modulos.Count; i++)
        {
            Rectangle area = AreaModulo(i);
            if (area.Bottom > AreaTema.Top) break;
            if (i == selecionado)
            {
                using SolidBrush pincel = new(Color.FromArgb(40, realce));
                e.Graphics.FillRectangle(pincel, area);
                using SolidBrush faixa = new(realce);
                e.Graphics.FillRectangle(faixa, area.X, area.Y, Faixa, area.Height);
            }
            else if (i == sobre)
            {
                using SolidBrush pincel = new(Color.FromArgb(20, texto));
                e.Graphics.FillRectangle(pincel, area);
            }
            Rectangle legenda = Rectangle.Inflate(area, -4, -2);
            TextRenderer.DrawText(e.Graphics, modulos[i].Caption, i == selecionado ? negrito ??= new Font(Font, FontStyle.Bold) : Font, legenda, texto, formato);
        }

        if (sobre == -2)
        {
            using SolidBrush pincel = new(Color.FromArgb(20, texto));
            e.Graphics.FillRectangle(pincel, AreaTema);
        }
        using (Pen linha = new(Color.FromArgb(60, texto)))
        {
            e.Graphics.DrawLine(linha, 6, AreaTema.Top, ClientSize.Width - 6, AreaTema.Top);
            e.Graphics.DrawLine(linha, ClientSize.Width - 1, 0, ClientSize.Width - 1, ClientSize.Height);
        }
        TextRenderer.DrawText(e.Graphics, "Tema", Font, AreaTema, texto, formato);
    }

    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        negrito?.Dispose();
        negrito = null;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) negrito?.Dispose();
        base.Dispose(disposing);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        int indice = Indice(e.Location);
        if (indice == sobre) return;
        sobre = indice;
        Cursor = indice == -1 ? Cursors.Default : Cursors.Hand;
        Invalidate();
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        sobre = -1;
        Invalidate();
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        if (e.Button != MouseButtons.Left) return;
        int indice = Indice(e.Location);
        if (indice == -2)
        {
            TemaClicado?.Invoke(this, EventArgs.Empty);
        }
        else if (indice >= 0)
        {
            ModuloEscolhido?.Invoke(this, indice);
        }
    }
}
