using System.Globalization;

namespace CircuitManager.Module.Cartoes
{
    /// <summary>
    /// O texto da nota de uma linha da transferência (Transferencia.Observacao),
    /// montado em um lugar só. O importador anexa o resto dela — o crédito de horas
    /// do conjunto — e a grade de conferência não anexa nada: é o par dos dois que
    /// ela mostra como <em>alteração prevista</em>.
    /// </summary>
    public static class ObservacoesCartao
    {
        /// <summary>
        /// O que o cartão conta sobre a situação do irmão — <c>null</c> quando nada
        /// mudou ou quando não se conhece a situação anterior, de modo que a nota
        /// dele costuma não dizer nada. As duas formas são
        /// "Início como ..." e "Deixou de ser ...".
        /// </summary>
        public static string MudancaDeSituacao(TipoPioneiro? anterior, TipoPioneiro atual)
        {
            // A null previous status means unknown, so no note is written; an unchanged status
            // also gives null.
            if (anterior is not TipoPioneiro situacaoAnterior || situacaoAnterior == atual) return null;

            // Moving into a long-term status wins over what was left, so auxiliary to regular
            // reads as a start.
            if (DeLongoPrazo(atual))
                return "Início como " + Descrever(atual);

            // Going from auxiliary to none, or between short-term kinds, gives no note.
            return DeLongoPrazo(situacaoAnterior)
                ? "Deixou de ser " + Descrever(situacaoAnterior)
                : null;
        }

        /// <summary>O crédito de horas do conjunto, com a vírgula lida como na cultura de origem.</summary>
        public static string Credito(double horas)
        {
            // Fixed pt-BR so 12.5 prints "Crédito: 12,5 h" on any machine; 12.0 prints "12 h".
            var pt = CultureInfo.GetCultureInfo("pt-BR");
            return "Crédito: " + horas.ToString("0.#", pt) + " h";
        }

        private static bool DeLongoPrazo(TipoPioneiro tipo) => tipo is TipoPioneiro.Regular
            or TipoPioneiro.Especial or TipoPioneiro.Missionario;

        /// <summary>
        /// Any non-long-term value falls to the auxiliary wording.
        /// </summary>
        private static string Descrever(TipoPioneiro tipo) => tipo switch
        {
            TipoPioneiro.Regular     => "pioneiro regular",
            TipoPioneiro.Especial    => "pioneiro especial",
            TipoPioneiro.Missionario => "missionário em campo",
            _                        => "pioneiro auxiliar",
        };
    }
}
