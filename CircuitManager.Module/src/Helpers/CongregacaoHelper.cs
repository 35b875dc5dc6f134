/*
 * Shortens a congregation name to the text before its first hyphen. "Central" names keep the rest
 * of their suffix with the state removed.
 */
using System;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;

namespace CircuitManager.Module.Helpers
{
    public static class CongregacaoHelper
    {
        public static string NormalizeName(string nome, string estado)
        {
            if (String.IsNullOrEmpty(nome) || String.IsNullOrEmpty(estado))
                return nome?.Trim();

            // For example, with estado "SP", "Vila Nova - SP" gives "Vila Nova", and "Central -
            // Norte SP" gives "Central - Norte".
            var parts = nome.Split('-');
            if (parts.Length > 1)
            {
                var afterHyphen = parts[1].Trim();
                if (afterHyphen == estado)
                    return parts[0].Trim();
                if (parts[0].Trim() == "Central")
                    return (parts[0].Trim() + " - " + afterHyphen.Replace(estado, "").Trim()).TrimEnd('-').Trim();
            }

            return parts[0].Trim();
        }
    }
}
