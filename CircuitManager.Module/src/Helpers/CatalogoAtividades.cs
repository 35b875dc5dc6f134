/*
 * Holds a fixed catalogue of visit activity groups, each with a description, an order, two flags
 * and its activities (order plus optional aliases). Normalizar reduces a label to lowercase
 * letters and digits with accents removed, so that differently written labels compare equal. Linha
 * finds a visit's activity line by exact activity and group description, and Valor and ValorSurdo
 * read that line's numbers.
 */
using System.Linq;
using CircuitManager.Module.BusinessObjects;

namespace CircuitManager.Module.Helpers
{
    /// <summary>
    /// Catálogo canônico das atividades de visita, organizadas em grupos, com a ordem,
    /// a descrição e os apelidos de cada atividade.
    /// </summary>
    public static class CatalogoAtividades
    {
        /// <summary>
        /// Order values need not be unique within a group: three "Geral" activities all carry 6, so
        /// sorting by Ordem alone leaves their relative order open.
        /// </summary>
        public static readonly System.Collections.Generic.IReadOnlyList<GrupoSistema> Grupos =
        [
            new GrupoSistema("Geral", 1, false, false,
            [
                new AtividadeSistema("Ativos", 1), new AtividadeSistema("Novos batizados", 2),
                new AtividadeSistema("Irregulares", 3), new AtividadeSistema("Novos publicadores", 4),
                new AtividadeSistema("Quantos dirigem estudos", 6), new AtividadeSistema("Dirigem estudos (Pub/Aux)", 6),
                new AtividadeSistema("Dirigem estudos (Reg)", 6), new AtividadeSistema("Serviram como pioneiros auxiliares", 7),
                new AtividadeSistema("Média de publicadores", 8), new AtividadeSistema("Readmitidos", 9),
                new AtividadeSistema("Removidos", 10, "Desassociados"), new AtividadeSistema("Reativados", 11),
                new AtividadeSistema("Total de pioneiros especiais", 12), new AtividadeSistema("Total de pioneiros regulares", 13),
                new AtividadeSistema("Total de anciãos", 14), new AtividadeSistema("Total de servos", 15),
                new AtividadeSistema("Inativos", 16), new AtividadeSistema("Com Potencial", 17),
                new AtividadeSistema("Formados na EBCC", 18), new AtividadeSistema("Formados na EER", 19),
                new AtividadeSistema("Quantidade de surdos/nativos no território", 20), new AtividadeSistema("Quantidade de endereços de surdos/nativos cadastrados", 21)
            ]),
            new GrupoSistema("Assistência", 2, false, false, [ new AtividadeSistema("Média reunião no meio da semana", 3), new AtividadeSistema("Média reunião no fim de semana", 4), new AtividadeSistema("Assistência na primeira reunião da visita", 5), new AtividadeSistema("Assistência na segunda reunião da visita", 6) ]),
            new GrupoSistema("Totais dos Publicadores", 3, true, false, [ new AtividadeSistema("Estudos bíblicos", 5), new AtividadeSistema("Total de estudos bíblicos", 6) ]),
            new GrupoSistema("Totais dos P. Auxiliares", 4, true, true, [ new AtividadeSistema("Horas", 3), new AtividadeSistema("Estudos bíblicos", 5), new AtividadeSistema("Total de estudos bíblicos", 6) ]),
            new GrupoSistema("Totais dos P.Regulares", 5, true, true, [ new AtividadeSistema("Horas", 3), new AtividadeSistema("Estudos bíblicos", 5), new AtividadeSistema("Total de estudos bíblicos", 6) ])
        ];

        /// <summary>Remove acentos, espaços e pontuação e converte para minúsculas,
        /// para casar rótulos independentemente da grafia.</summary>
        public static string Normalizar(string texto)
        {
            // Null, empty and whitespace-only input all give an empty string.
            if (string.IsNullOrWhiteSpace(texto))
            {
                return string.Empty;
            }

            var sb = new System.Text.StringBuilder(texto.Length);
            // FormD splits an accented letter into its base letter plus a combining mark, and the
            // mark is dropped, so "Média de publicadores" becomes "mediadepublicadores" and "Total
            // de anciãos" becomes "totaldeancios".
            foreach (var c in texto.Normalize(System.Text.NormalizationForm.FormD))
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c)
                        != System.Globalization.UnicodeCategory.NonSpacingMark
                    && char.IsLetterOrDigit(c))
                {
                    // Invariant lowercasing keeps the result independent of the current culture.
                    sb.Append(char.ToLowerInvariant(c));
                }
            }

            return sb.ToString();
        }

        // Localiza a linha da visita pela descrição exata da atividade e do seu grupo.
        public static VisitaAtividade Linha(Visita visita, string grupo, string atividade)
        {
            if (visita == null) return null;
            // Both descriptions are compared exactly and case-sensitively, without Normalizar.
            // Lines whose Atividade is null are skipped, and if several lines match, the first one
            // wins.
            return visita.Atividades.FirstOrDefault(l =>
                l.Atividade?.Descricao == atividade
                && l.Atividade.Tipo?.Descricao == grupo);
        }

        /// <summary>
        /// A missing visit or line yields 0, so an absent line cannot be told apart from a stored
        /// zero.
        /// </summary>
        public static double Valor(Visita visita, string grupo, string atividade)
            => Linha(visita, grupo, atividade)?.Valor ?? 0;

        /// <summary>
        /// Reads the ValorSurdo column of the same line, with the same fallback to 0 when the line
        /// is missing.
        /// </summary>
        public static double ValorSurdo(Visita visita, string grupo, string atividade)
            => Linha(visita, grupo, atividade)?.ValorSurdo ?? 0;

        /// <summary>
        /// Apelidos is a params array, so it is empty unless aliases are given, as with "Removidos"
        /// and its alias "Desassociados".
        /// </summary>
        public sealed record AtividadeSistema(string Descricao, int Ordem, params string[] Apelidos);
        /// <summary>
        /// Only the two pioneer groups set both Cartao and InformaHora, and "Totais dos
        /// Publicadores" sets only Cartao.
        /// </summary>
        public sealed record GrupoSistema(string Descricao, int Ordem, bool Cartao, bool InformaHora, System.Collections.Generic.IReadOnlyList<AtividadeSistema> Atividades);
    }
}
