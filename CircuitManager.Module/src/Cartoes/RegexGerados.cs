using System.Text.RegularExpressions;

namespace CircuitManager.Module.Cartoes;

// net48 has no [GeneratedRegex] source generator: these are the bodies it would write, each built from its method's own attribute.
public static partial class CartaoValores
{
    private static partial Regex ComMilhar() => GeneratedRegexAttribute.Compile(typeof(CartaoValores), nameof(ComMilhar));
}

public static partial class TotalizacaoPdf
{
    private static partial Regex Numero() => GeneratedRegexAttribute.Compile(typeof(TotalizacaoPdf), nameof(Numero));
    private static partial Regex Ano() => GeneratedRegexAttribute.Compile(typeof(TotalizacaoPdf), nameof(Ano));
}
