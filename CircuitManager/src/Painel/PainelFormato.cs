using System;
using System.Globalization;
using CircuitManager.Module.Painel;

namespace CircuitManager.Painel {
    /// <summary>Texto e formatação de número, data e distância, no padrão do Brasil.</summary>
    internal static class PainelFormato {
        /// <summary>
        /// Every format and name below uses this culture, so the comma is the decimal separator and
        /// the period the thousands separator.
        /// </summary>
        private static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

        /// <summary>Número com separador de milhar e até uma casa decimal.</summary>
        public static string Numero(double? valor)
            => valor is null ? "—" : valor.Value.ToString("#,##0.#", PtBr);

        /// <summary>
        /// The pattern is passed through unchanged; only the culture is fixed.
        /// </summary>
        public static string Data(DateTime data, string formato) => data.ToString(formato, PtBr);

        /// <summary>O dia da semana por extenso, com a inicial maiúscula.</summary>
        public static string DiaSemana(DateTime data) {
            // An empty result here would make the indexing on the next line throw.
            string texto = data.ToString("dddd", PtBr);  // no pt-BR vem em minúsculas
            // Only the first letter is upper-cased, e.g. "segunda-feira" becomes "Segunda-feira".
            return char.ToUpper(texto[0], PtBr) + texto[1..];
        }

        /// <summary>A variação de um indicador. <c>▲ +12 (15,4%)</c>.</summary>
        public static string Delta(double? delta, double? percentual) {
            // With no change value, no text is shown, even when a percentage is given.
            if (delta is null)
                return null;
            // Changes under 0.05 in size would round to 0 with one decimal place, so they count as
            // no change. ClasseDelta uses the same threshold.
            if (Math.Abs(delta.Value) < 0.05)
                return "= sem variação";

            // The sign is written explicitly and the absolute value formatted, so a negative
            // change shows "▼ −3" with the minus sign in place of a hyphen.
            string texto = $"{(delta > 0 ? "▲" : "▼")} {(delta > 0 ? "+" : "−")}{Math.Abs(delta.Value).ToString("#,##0.#", PtBr)}";
            // The percentage is expected as a fraction: 0.154 becomes "15,4%", because the "%"
            // format multiplies by 100.
            return percentual is null ? texto : $"{texto} ({Math.Abs(percentual.Value).ToString("0.#%", PtBr)})";
        }

        /// <summary>A classe CSS da variação. Subir é bom.</summary>
        public static string ClasseDelta(double? delta)
            => delta is null ? "muted" : delta > 0.05 ? "ok" : delta < -0.05 ? "crit" : "muted";

        /// <summary>A distância de uma semana em relação à atual, em palavra.</summary>
        public static string DistanciaSemanas(DateTime inicioSemana, DateTime hoje) {
            // Integer division truncates toward zero, so a start 10 days ahead counts as 1 week;
            // times of day also count toward the whole days.
            int semanas = (inicioSemana - PainelRegras.InicioSemana(hoje)).Days / 7;
            return semanas switch {
                0 => "semana atual",
                1 => "próxima semana",
                -1 => "semana passada",
                > 0 => $"daqui a {semanas} semanas",
                _ => $"há {-semanas} semanas",
            };
        }

        /// <summary>A distância de um dia em relação a hoje, em palavra.</summary>
        public static string Distancia(DateTime data, DateTime hoje) {
            // Times of day are dropped, so 23:00 yesterday compared with 01:00 today counts as
            // "ontem".
            int dias = (data.Date - hoje.Date).Days;
            return dias switch {
                0 => "hoje",
                1 => "amanhã",
                -1 => "ontem",
                > 0 => $"em {dias} dias",
                _ => $"há {-dias} dias",
            };
        }
    }
}
