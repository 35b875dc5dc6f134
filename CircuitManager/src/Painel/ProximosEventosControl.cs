/*
 * Renders the upcoming circuit events panel as an HTML fragment: a header with the event count and
 * a 60-day label, then either an empty-state message or one clickable row per event in the order
 * of dados.ProximosEventos. The CSS classes the rows use are defined in Estilos.
 */
using System.Linq;

namespace CircuitManager.Painel {

    /// <summary>
    /// Os próximos eventos do circuito (lista de rolagem).
    /// </summary>
    public class ProximosEventosControl : PainelHtmlControl {

        /// <summary>
        /// Os estilos da lista.
        /// </summary>
        protected override string Estilos => @"
.evento{padding:5px 6px; border-radius:6px}
.data{width:42px; min-width:42px; border-radius:6px; background-color:@Primary/0.12; text-align:center; padding:3px 0px; margin-right:10px}
.dia-num{font-size:17px; font-weight:bold}
.mes{font-size:10px; color:$TextoSecundario}
.quando{margin-left:8px; font-size:11px; white-space:nowrap}
";

        /// <summary>
        /// Monta a lista dos próximos eventos.
        /// </summary>
        protected override void Renderizar(PainelHtml html, CircuitManager.Module.Painel.PainelSemana dados, PainelContexto contexto) {
            // This opens the outer painel div, which is closed either in the empty branch or after
            // the loop.
            html.Add("<div class='painel'>")
                .Add($"<div class='cab'><div class='titulo'>Próximos eventos</div><div class='contador'>{dados.ProximosEventos.Count}</div><div class='sub' style='margin-left:8px'>60 dias</div></div>");

            if (dados.ProximosEventos.Count == 0) {
                // The empty branch closes the outer div itself, because returning skips the final
                // close.
                html.Add("<div class='vazio'>Nenhum evento do circuito nos próximos 60 dias.</div></div>");
                return;
            }
            foreach (var item in dados.ProximosEventos) {
                // The date-only check marks an event as ongoing when today falls within the start
                // and end dates, inclusive. For example, start 10/03, end 12/03 and today 11/03
                // gives "em andamento". An event with no end date always gets a relative distance
                // instead.
                string quando = item.Fim.HasValue && item.Inicio.Date <= dados.Agora.Date && item.Fim.Value.Date >= dados.Agora.Date
                    ? "em andamento"
                    : PainelFormato.Distancia(item.Inicio, dados.Agora);
                // Multi-day events show a range; single-day events, or events with no end, show
                // the weekday and dd/MM.
                string periodo = item.Fim.HasValue && item.Fim.Value.Date != item.Inicio.Date
                    ? CircuitManager.Module.Painel.PainelRegras.Periodo(item.Inicio, item.Fim.Value)
                    : $"{PainelFormato.DiaSemana(item.Inicio)}, {item.Inicio:dd/MM}";
                // A blank location is dropped, so no dangling separator appears.
                string detalhe = string.Join(" · ", new[] { periodo, item.Local }.Where(s => !string.IsNullOrWhiteSpace(s)));

                var linha = html.Add("<div" + html.Clique(PainelComando.Abrir(item.Alvo), "evento linha") + ">")
                    .Add($"<div class='data'><div class='dia-num'>{item.Inicio:dd}</div><div class='mes'>{PainelHtml.E(PainelFormato.Data(item.Inicio, "MMM"))}</div></div>")
                    .Add("<div class='coluna' style='flex-grow:1; min-width:0'>")
                    .Add("<div class='sub cortar'>" + PainelHtml.E(item.Tipo) + "</div>");
                // When Titulo is blank, the row shows Tipo instead.
                linha.Add($"<div class='forte cortar'{PainelHtml.Titulo(item.Titulo)}>{PainelHtml.E(string.IsNullOrWhiteSpace(item.Titulo) ? item.Tipo : item.Titulo)}</div>")
                    .Add($"<div class='sub cortar'{PainelHtml.Titulo(detalhe)}>{PainelHtml.E(detalhe)}</div>")
                    .Add("</div>")
                    .Add("<div class='chip chip-info quando'>" + PainelHtml.E(quando) + "</div>")
                    .Add("</div>");
            }
            // This closes the outer painel div opened in the header.
            html.Add("</div>");
        }
    }
}
