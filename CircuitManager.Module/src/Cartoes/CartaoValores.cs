using System.Globalization;
using System.Text.RegularExpressions;

namespace CircuitManager.Module.Cartoes;

/// <summary>Leitura dos valores do relatório, que os diferentes exportadores trazem em formatos diferentes.</summary>
public static partial class CartaoValores
{
    /// <summary>
    /// Um número inteiro do relatório. Um valor com separador de milhar ("2.221") perde o separador;
    /// os demais são lidos como decimais e truncados. Um valor vazio ou ilegível vira zero.
    /// </summary>
    public static int Inteiro(string? texto)
    {
        var t = texto?.Trim();
        if (string.IsNullOrEmpty(t))
        {
            return 0;
        }
        // Only values grouped as thousands, like "2.221" or "1,234,567", lose their separators;
        // "2.5" is a decimal.
        if (ComMilhar().IsMatch(t))
        {
            t = t.Replace(".", "").Replace(",", "");
        }
        // A lone comma is a decimal mark: "3,7" reads as 3.7 and truncates to 3; negatives
        // truncate toward zero.
        return double.TryParse(t.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? (int)Math.Truncate(v)
            : 0;
    }

    [GeneratedRegex(@"^\d{1,3}([.,]\d{3})+$")]
    private static partial Regex ComMilhar();
}
