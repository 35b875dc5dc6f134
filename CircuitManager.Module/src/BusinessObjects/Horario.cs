using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CircuitManager.Module.BusinessObjects
{
    /// <summary>
    /// Helpers para os campos de horário <c>HH:mm</c> (máscara) com nota de
    /// texto livre. O texto livre fica em campo separado; a hora é
    /// <see cref="TimeSpan"/> ou nula quando não foi informada.
    /// </summary>
    public static class Horario
    {
        /// <summary>Máscara digitável no editor XAF (.NET). Tem de corresponder ao formato exibido.</summary>
        public const string Mascara = "HH:mm";

        /// <summary>Formato de exibição; <c>\:</c> é o separador literal em <see cref="string.Format(string,object)"/>.</summary>
        public const string Formato = "{0:hh\\:mm}";

        /// <summary>
        /// A null hour gives null. The invariant culture keeps ":" as the separator, so 8h05
        /// becomes "08:05".
        /// </summary>
        public static string Texto(TimeSpan? hora) =>
            hora?.ToString("hh\\:mm", CultureInfo.InvariantCulture);

        // Aceita "8", "8:30", "8h30", "8:30min", "8:30 noite"…
        private static readonly Regex Padrao =
            new Regex(@"^\s*(\d{1,2})\s*(?:[hH:]\s*(\d{2})?\s*(?:min)?)?\s*(.*)$");

        /// <summary>
        /// Interpreta o texto digitado. Aceita "8", "8:30", "8h30", "8:30min".
        /// Os minutos ausentes são zero. O resto do texto, depois da hora, vai
        /// para a nota. Devolve null se a hora for inválida — nesse caso o
        /// texto inteiro vai para a nota.
        /// </summary>
        public static (TimeSpan? hora, string nota) Ler(string texto)
        {
            // Blank input means there is no hour and no note.
            if (string.IsNullOrWhiteSpace(texto))
            {
                return (null, null);
            }
            Match m = Padrao.Match(texto);
            if (!m.Success)
            {
                return (null, texto.Trim());
            }
            // The regex allows at most two digits, so Parse cannot overflow. "8h" gives 08:00
            // because the minutes are optional.
            int h = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            int min = m.Groups[2].Success ? int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) : 0;
            // Values such as "25:00" or "8:75" are rejected here, and the whole text becomes the
            // note.
            if (h > 23 || min > 59)
            {
                return (null, texto.Trim());
            }
            // For "8:30 noite" the result is (08:30, "noite"). Empty leftover text becomes a null
            // note.
            var resto = m.Groups[3].Value.Trim();
            return (new TimeSpan(h, min, 0), resto.Length == 0 ? null : resto);
        }
    }
}
