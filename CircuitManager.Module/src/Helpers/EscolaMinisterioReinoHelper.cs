/*
 * Builds the spoken introduction of the next speaker from a designation's Designado, that person's
 * congregation and the congregation's city.
 */
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CircuitManager.Module.Helpers;
public static class EscolaMinisterioReinoHelper
{
    public static string GerarTextoProximoOrador(EscolaMinisterioReinoProgramaDesignacao proximaParte)
    {
        // Designado, its Congregacao and that congregation's Endereco are dereferenced without
        // checks, so all three must be non-null.
        var orador = proximaParte.Designado;

        var congregacao = $"{orador.Congregacao.Nome} de {orador.Congregacao.Endereco.Cidade}";

        var condicoes = new List<string>();
        if (orador.Anciao)
            condicoes.Add("Ancião");
        if (orador.Pioneiro)
            condicoes.Add("Pioneiro Regular");

        var texto = new StringBuilder();
        // With both flags set, the text reads ...O irmão Nome, que serve como Ancião e Pioneiro
        // Regular na Congregação X de Y...; with neither flag it reads ...O irmão Nome da
        // Congregação X de Y...
        texto.Append($"...O irmão {orador.Nome}");

        // Adiciona condições unidas por "e"
        if (condicoes.Any())
        {
            texto.Append(", que serve como ");
            texto.Append(string.Join(" e ", condicoes));
            texto.Append(" na ");
        }
        else // apenas "da" se não houver condições
            texto.Append(" da ");

        // Adiciona congregação
        if (!string.IsNullOrEmpty(congregacao))
            texto.Append($"Congregação {congregacao}");

        texto.Append("...");

        return texto.ToString();
    }
}
