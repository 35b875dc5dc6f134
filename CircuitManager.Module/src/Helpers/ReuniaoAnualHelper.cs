/*
 * Builds the Portuguese introduction line for the next speaker of an annual meeting program from
 * the assigned brother's name, roles and congregation.
 */
using CircuitManager.Module.BusinessObjects.RAP;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CircuitManager.Module.Helpers;

public static class ReuniaoAnualHelper
{
    /// <summary>
    /// Designado, its Congregacao and that congregation's Endereco must all be set, or a
    /// NullReferenceException follows. An elder who is also a pioneer gives "...O irmão N, que
    /// serve como Ancião e Pioneiro Regular na Congregação C de X...". With no role the text reads
    /// "...O irmão N da Congregação C de X...".
    /// </summary>
    public static string GerarTextoProximoOrador(ReuniaoAnualParteProgramaDesignacao proximaParte)
    {
        var irmao = proximaParte.Designado;

        var congregacaoCidade = irmao.Congregacao.Nome + " de " + irmao.Congregacao.Endereco.Cidade;
        var cargos = new List<string>();

        if (irmao.Anciao)
            cargos.Add("Ancião");
        if (irmao.Pioneiro)
            cargos.Add("Pioneiro Regular");

        var sb = new StringBuilder();
        sb.Append($"...O irmão {irmao.Nome}");

        if (cargos.Any())
        {
            sb.Append(", que serve como ");
            sb.Append(string.Join(" e ", cargos));
            sb.Append(" na ");
        }
        else
        {
            sb.Append(" da ");
        }

        if (!string.IsNullOrEmpty(congregacaoCidade))
            sb.Append($"Congregação {congregacaoCidade}");

        sb.Append("...");

        return sb.ToString();
    }
}
