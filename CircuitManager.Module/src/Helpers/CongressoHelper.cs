/*
 * Builds the spoken introduction of the next speaker in a convention programme from the assignee's
 * name, congregation and roles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;

namespace CircuitManager.Module.Helpers
{
    public static class CongressoHelper
    {
        public static string GerarTextoProximoOrador(CongressoPrograma proximaParte)
        {
            var designado = proximaParte.Designado;

            // Remove o sufixo de Unidade Federativa (ex: " - SP", " (SP)")
            string congName = designado.Congregacao ?? "";
            if (!string.IsNullOrEmpty(congName))
            {
                // Strips a trailing two-letter code after a dash, an opening parenthesis or
                // whitespace, so "Centro - SP" and "Centro (SP)" both become "Centro". With
                // IgnoreCase, any final two-letter word after a space is removed too.
                congName = Regex.Replace(
                    congName,
                    @"(?:\s*[-–—\(]\s*|\s+)[A-Z]{2}\s*\)?$",
                    "",
                    RegexOptions.IgnoreCase
                ).Trim();
            }

            var qualificadores = new List<string>();
            if (designado.Anciao)
            {
                qualificadores.Add("Ancião");
            }

            if (designado.Pioneiro)
            {
                qualificadores.Add("Pioneiro Regular");
            }

            var sb = new StringBuilder();
            sb.Append($"...O irmão {designado.Nome}");

            // With roles, the text reads "...O irmão X, que serve como Ancião e Pioneiro Regular
            // na Congregação Y..."; without roles it reads "...O irmão X da Congregação Y...".
            if (qualificadores.Any())
            {
                sb.Append(", que serve como ");
                sb.Append(string.Join(" e ", qualificadores));
                sb.Append(" na ");
            }
            else
            {
                sb.Append(" da ");
            }

            // When the congregation name is empty, the preposition is still appended, directly
            // followed by "...".
            if (!string.IsNullOrEmpty(congName))
            {
                sb.Append($"Congregação {congName}");
            }

            sb.Append("...");
            return sb.ToString();
        }
    }
}
