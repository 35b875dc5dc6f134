/*
 * Builds the Portuguese cover sentence for a visit report. It starts from a fixed base text and
 * appends, in list order, the phrase for each condition that holds on the Visita, joined as a
 * natural-language list.
 */
using CircuitManager.Module.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

public static class PhraseBuilderHelper
{
    private static readonly List<(string Key, string Phrase)> Phrases = new()
    {
        ("PossuiDesignacao", "a carta de recomendação"),
        ("PossuiRemocao", "a carta de remoção"),
        ("PossuiDesignacaoRemocao", "a carta de recomendação e remoção"),
        ("PossuiDespesas", "conforme solicitado, as despesas da visita")
    };

    public static string BuildPhrase(Visita entity)
    {
        var baseText = "Segue em anexo o relatório da visita";

        // Designation and removal map to three mutually exclusive keys, so at most one letter
        // phrase is chosen, plus optionally the expenses phrase.
        var conditions = new Dictionary<string, bool>
        {
            ["PossuiDesignacao"] = entity.PossuiDesignacao && !entity.PossuiRemocao,
            ["PossuiRemocao"] = entity.PossuiRemocao && !entity.PossuiDesignacao,
            ["PossuiDesignacaoRemocao"] = entity.PossuiRemocao && entity.PossuiDesignacao,
            ["PossuiDespesas"] = entity.PossuiDespesas
        };

        var activePhrases = Phrases
            .Where(p => conditions[p.Key])
            .Select(p => p.Phrase)
            .ToList();

        if (activePhrases.Count == 0)
            return baseText + ".";

        if (activePhrases.Count == 1)
            return baseText + " e " + activePhrases.First() + ".";

        // With designation and expenses set, this yields "Segue em anexo o relatório da visita, a
        // carta de recomendação e conforme solicitado, as despesas da visita."
        var firstPart = ", " + string.Join(", ", activePhrases.Take(activePhrases.Count - 1));
        firstPart += " e " + activePhrases.Last() + ".";

        return baseText + firstPart;
    }
}
