using System.Globalization;
using System.Text;

namespace CircuitManager.Module.Painel;

public static partial class PainelPortatil
{
    /// <summary>
    /// Chave para casar nomes de pessoas: sem acentos, em minúsculas e com os espaços reduzidos a
    /// um só, sem espaços nas pontas. Nulo ou em branco dá texto vazio, que não deve casar com nada.
    /// </summary>
    public static string ChaveNome(string? nome)
    {
        if (string.IsNullOrWhiteSpace(nome))
        {
            return string.Empty;
        }

        var sb = new StringBuilder(nome.Length);
        // FormD splits "ã" or "ç" into the base letter plus a non-spacing mark, which is dropped.
        foreach (var c in nome.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
            {
                continue;
            }
            if (char.IsWhiteSpace(c))
            {
                // Any run of whitespace becomes one space; leading whitespace is skipped.
                if (sb.Length > 0 && sb[sb.Length - 1] != ' ')
                {
                    sb.Append(' ');
                }
            }
            else
            {
                sb.Append(char.ToLowerInvariant(c));
            }
        }
        return sb.ToString().TrimEnd();
    }
}
