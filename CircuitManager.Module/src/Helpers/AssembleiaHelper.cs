/*
 * Builds the spoken introduction for the brother assigned to the next program part, naming him,
 * his special service if any, and his congregation with its city.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;


namespace CircuitManager.Module.Helpers
{
    public static class AssembleiaHelper
    {
        /// <summary>
        /// Requires Designado, its Congregacao and its Endereco to be non-null. An elder who is
        /// also a regular pioneer gives "...O irmão X, que serve como Ancião e Pioneiro Regular na
        /// Congregação Y de Z...", and with neither role "...O irmão X da Congregação Y de Z...".
        /// </summary>
        public static string GerarTextoProximoOrador(ParteProgramaDesignacao proximaParte)
        {
            Irmao irmao = proximaParte.Designado;

            string congregacaoCidade = irmao.Congregacao.Nome + " de " + irmao.Congregacao.Endereco.Cidade;
            List<string> servicoEspecial = new List<string>();
            if (irmao.Anciao)
            {
                servicoEspecial.Add("Ancião");
            }
            if (irmao.Pioneiro)
            {
                servicoEspecial.Add("Pioneiro Regular");
            }
            System.Text.StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append($"...O irmão {irmao.Nome}");
            // The roles decide the preposition: "na" after the service phrase, "da" directly after
            // the name.
            if (servicoEspecial.Any())
            {
                stringBuilder.Append(", que serve como ");
                stringBuilder.Append(string.Join(" e ", servicoEspecial));
                stringBuilder.Append(" na ");
            }
            else
            {
                stringBuilder.Append(" da ");
            }
            if (!string.IsNullOrEmpty(congregacaoCidade))
            {
                stringBuilder.Append($"Congregação {congregacaoCidade}");
            }
            stringBuilder.Append("...");

            return stringBuilder.ToString();
        }

    }
}
