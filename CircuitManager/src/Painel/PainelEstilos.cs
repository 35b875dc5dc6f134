/*
 * Defines the panel's card, text and visit-grid style classes as a stylesheet string, plus
 * severity colors and labels, and turns theme colors into hex text. The stylesheet mixes two kinds
 * of tokens: "@" names such as @Window or @Primary/0.18 are left in the text, while "$" markers
 * are swapped by Resolver for hex colors that PainelCores computes from the current theme. Because
 * those colors are read when Resolver runs, its output matches the light or dark theme only as of
 * that call.
 */
using System;
using System.Drawing;
using CircuitManager.Module.Painel;

namespace CircuitManager.Painel {
    /// <summary>O estilo visual dos cartões do painel.</summary>
    /// <remarks>
    /// Os tons marcados com <c>$</c> não saem daqui, saem de <see cref="PainelCores"/>, do tema em uso.
    /// </remarks>
    internal static class PainelEstilos {
        /// <summary>
        /// As classes de cartões, visitas e texto, com as cores do tema.
        /// </summary>
        public const string Base = """

.raiz{min-height:100%; background-color:@Window}
.painel{padding:10px 12px; font-family:'Segoe UI'; font-size:13px; color:@ControlText}
.cab{display:flex; flex-direction:row; align-items:center; margin-bottom:8px}
.titulo{font-size:15px; font-weight:bold; color:@ControlText}
.contador{margin-left:6px; padding:0px 7px; border-radius:9px; font-size:11px; background-color:@Gray/0.18}
.sub{font-size:12px; color:$TextoSecundario}
.espaco{flex-grow:1}
.card{background-color:@Window; border:1px solid @Gray/0.25; border-radius:8px; padding:10px 12px}
.linha{display:flex; flex-direction:row; align-items:center}
.coluna{display:flex; flex-direction:column}
.clique{cursor:pointer}
.clique:hover{background-color:@Primary/0.08}
.chip{padding:1px 8px; border-radius:10px; font-size:11px; margin-right:6px; margin-bottom:4px; background-color:@Gray/0.15}
.chip-ok{background-color:@Success/0.16}
.chip-pend{background-color:@Warning/0.22}
.chip-crit{background-color:@Critical/0.16}
.chip-info{background-color:@Primary/0.14}
.ok{color:@Success}
.crit{color:@Critical}
.muted{color:$TextoSecundario}
.fraco{color:$TextoFraco}
.forte{font-weight:bold}
.vazio{padding:14px 8px; color:$TextoSecundario; text-align:center}
.botao{padding:4px 10px; border-radius:6px; border:1px solid @Gray/0.35; background-color:@Window; margin-left:6px}
.botao:hover{background-color:@Primary/0.1; border-color:@Primary}
.cortar{white-space:nowrap; overflow:hidden; text-overflow:ellipsis}
.marcador{width:4px; border-radius:2px; margin-right:8px; align-self:stretch}

""";

        /// <summary>Laranja fixo, fora das cores do tema.</summary>
        public const string Grave = "#ec835a";

        /// <summary>A cor da severidade.</summary>
        public static string CorSeveridade(PainelSeveridade severidade) => severidade switch {
            PainelSeveridade.Critico => "@Critical",
            PainelSeveridade.Grave => Grave,
            PainelSeveridade.Atencao => "@Warning",
            _ => "@Primary",
        };

        public static string RotuloSeveridade(PainelSeveridade severidade) => severidade switch {
            PainelSeveridade.Critico => "Atrasado",
            PainelSeveridade.Grave => "Importante",
            PainelSeveridade.Atencao => "Atenção",
            _ => "Informação",
        };

        /// <summary>
        /// Writes only red, green and blue as two lower-case hex digits each and drops alpha; for
        /// example, (42, 120, 214) gives "#2a78d6".
        /// </summary>
        public static string Hex(Color cor) => $"#{cor.R:x2}{cor.G:x2}{cor.B:x2}";

        /// <summary>
        /// Troca os marcadores <c>$</c> dos estilos pelas cores resolvidas no tema.
        /// </summary>
        public static string Resolver(string estilos) {
            // Both text tones are blends of the theme's text and background colors, so they are
            // computed again on every call.
            estilos = estilos
                .Replace("$TextoSecundario", Hex(PainelCores.TextoSecundario))
                .Replace("$TextoFraco", Hex(PainelCores.TextoFraco));

            // Marker names are built from each enum name, so Andamento looks for
            // "$VisitaAndamentoFundo" and "$VisitaAndamentoTexto"; renaming an enum member changes
            // the marker it matches.
            foreach (PainelSituacaoVisita situacao in Enum.GetValues<PainelSituacaoVisita>()) {
                (Color fundo, Color texto) = PainelCores.Visita(situacao);
                estilos = estilos
                    .Replace($"$Visita{situacao}Fundo", Hex(fundo))
                    .Replace($"$Visita{situacao}Texto", Hex(texto));
            }
            // Markers with no match, and "@" tokens, are returned untouched.
            return estilos;
        }
    }
}
