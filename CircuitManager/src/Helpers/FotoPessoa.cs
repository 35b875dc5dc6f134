using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;

namespace CircuitManager.Helpers;

/// <summary>
/// A foto de uma pessoa: o arquivo (em <see cref="Irmao.DiretorioFotos"/>, com o nome do ImportId
/// que o Hub deu à pessoa), a imagem quadrada no tamanho pedido — a foto recortada ao centro, ou um
/// círculo com as iniciais quando não há foto — e o data URI para embutir a foto num HTML.
/// </summary>
public static class FotoPessoa
{
    // Cores do círculo das iniciais; o nome escolhe sempre a mesma.
    private static readonly Color[] Cores =
    [
        Color.FromArgb(0x4A, 0x6F, 0xA5), Color.FromArgb(0x5B, 0x8C, 0x5A), Color.FromArgb(0xA5, 0x6A, 0x4A),
        Color.FromArgb(0x7A, 0x5A, 0x9C), Color.FromArgb(0x3F, 0x8E, 0x8E), Color.FromArgb(0x9C, 0x5A, 0x6E)
    ];

    public static string Arquivo(Irmao irmao) => irmao?.ArquivoFoto;

    /// <summary>A pessoa do congresso vem do Hub com o mesmo ImportId do irmão, e a foto fica no mesmo arquivo.</summary>
    public static string Arquivo(CongressoPessoa pessoa)
        => pessoa == null || pessoa.ImportId == Guid.Empty ? null : Path.Combine(Irmao.DiretorioFotos, $"{pessoa.ImportId:N}.jpg");

    /// <summary>
    /// Imagem de tamanho x tamanho: a foto do arquivo recortada ao centro; sem arquivo (ou com um
    /// arquivo ilegível), as iniciais do nome num círculo.
    /// </summary>
    public static Image Obter(string nome, string arquivo, int tamanho)
    {
        if (!string.IsNullOrEmpty(arquivo) && File.Exists(arquivo))
        {
            try
            {
                // Read into memory so the file is not kept locked by GDI+.
                using var original = Image.FromStream(new MemoryStream(File.ReadAllBytes(arquivo)));
                return Recortar(original, tamanho);
            }
            catch (Exception e) when (e is ArgumentException or OutOfMemoryException or IOException)
            {
                // A damaged file falls back to the initials.
            }
        }
        return Iniciais(nome, tamanho);
    }

    /// <summary>A foto como data URI JPEG de tamanho x tamanho, ou null quando a pessoa não tem foto.</summary>
    public static string DataUri(Irmao irmao, int tamanho)
    {
        var arquivo = Arquivo(irmao);
        if (string.IsNullOrEmpty(arquivo) || !File.Exists(arquivo))
        {
            return null;
        }
        using var imagem = Obter(irmao.Nome, arquivo, tamanho);
        using var ms = new MemoryStream();
        imagem.Save(ms, ImageFormat.Jpeg);
        return "data:image/jpeg;base64," + Convert.ToBase64String(ms.ToArray());
    }

    private static Image Recortar(Image original, int tamanho)
    {
        int lado = Math.Min(original.Width, original.Height);
        var origem = new Rectangle((original.Width - lado) / 2, (original.Height - lado) / 2, lado, lado);
        var imagem = new Bitmap(tamanho, tamanho);
        using var g = Graphics.FromImage(imagem);
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.DrawImage(original, new Rectangle(0, 0, tamanho, tamanho), origem, GraphicsUnit.Pixel);
        return imagem;
    }

    private static Image Iniciais(string nome, int tamanho)
    {
        var partes = (nome ?? string.Empty).Split([' '], StringSplitOptions.RemoveEmptyEntries);
        // First and last name, e.g. "João da Silva" gives "JS"; one name gives its first letter.
        string iniciais = partes.Length == 0 ? "?"
            : (partes.Length == 1 ? partes[0].Substring(0, 1) : partes[0].Substring(0, 1) + partes[partes.Length - 1].Substring(0, 1)).ToUpperInvariant();
        var cor = Cores[(int)((uint)(nome ?? string.Empty).Aggregate(17, (h, c) => h * 31 + c) % Cores.Length)];

        var imagem = new Bitmap(tamanho, tamanho);
        using var g = Graphics.FromImage(imagem);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.Clear(Color.Transparent);
        using (var fundo = new SolidBrush(cor))
        {
            g.FillEllipse(fundo, 0, 0, tamanho - 1, tamanho - 1);
        }
        using var fonte = new Font(FontFamily.GenericSansSerif, Math.Max(1f, tamanho * 0.36f), FontStyle.Bold, GraphicsUnit.Pixel);
        using var formato = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        g.DrawString(iniciais, fonte, Brushes.White, new RectangleF(0, 0, tamanho, tamanho), formato);
        return imagem;
    }
}
