/*
 * Renders the week's pendencies as HTML: a header with their count, then one clickable row per
 * item coloured by its severity, or a single all-clear line when there are none.
 */
using CircuitManager.Module.Painel;

namespace CircuitManager.Painel
{
    // Pendências e alertas da semana.
    public class PendenciasPainelControl : PainelHtmlControl
    {
        /// <summary>
        /// CSS for the classes that only this panel's rows and all-clear line use.
        /// </summary>
        protected override string Estilos => @"
.pendencia{padding:5px 6px; border-radius:6px; align-items:flex-start}
.icone{width:18px; height:18px; min-width:18px; border-radius:9px; color:#ffffff; font-weight:bold; font-size:11px; text-align:center; margin-right:8px; margin-top:1px}
.severidade{font-size:11px; font-weight:bold; margin-right:6px}
.tudo-certo{padding:14px 8px; text-align:center}
";

        protected override void Renderizar(PainelHtml html, PainelSemana dados, PainelContexto contexto)
        {
            html.Add("<div class='painel'>")
                .Add($"<div class='cab'><div class='titulo'>Pendências e alertas</div><div class='contador'>{dados.Pendencias.Count}</div></div>");
            // The early return carries its own closing tag for the panel div, because the one at
            // the end is skipped.
            if (dados.Pendencias.Count == 0)
            {
                html.Add("<div class='tudo-certo'><span class='ok forte'>✓</span> Nenhuma pendência. Tudo em dia!</div></div>");
                return;
            }
            // Rows follow the order the list already has.
            foreach (PendenciaItem item in dados.Pendencias)
            {
                // Icon background and severity label share this colour.
                string cor = PainelEstilos.CorSeveridade(item.Severidade);
                // Grave and anything above it get "!"; lower severities get "i".
                string marca = item.Severidade >= PainelSeveridade.Grave ? "!" : "i";
                // The deadline is omitted only for severity Grave; for the other severities it is
                // shown when present, e.g. " · prazo 14/03".
                string prazo = item.Prazo.HasValue && item.Severidade != PainelSeveridade.Grave
                    ? $" · prazo {item.Prazo:dd/MM}" : string.Empty;
                // Clicking a row sends the command that PainelComando.De builds from the item.
                html.Add("<div" + html.Clique(PainelComando.De(item), "pendencia linha") + ">")
                    .Add($"<div class='icone' style='background-color:{cor}'>{marca}</div>")
                    .Add("<div class='coluna' style='flex-grow:1; min-width:0'>")
                    .Add($"<div class='linha'><span class='severidade' style='color:{cor}'>{PainelHtml.E(PainelEstilos.RotuloSeveridade(item.Severidade))}</span><span class='forte cortar'>{PainelHtml.E(item.Titulo)}</span></div>")
                    .Add($"<div class='sub cortar'{PainelHtml.Titulo(item.Detalhe)}>{PainelHtml.E(item.Detalhe)}{PainelHtml.E(prazo)}</div>")
                    .Add("</div></div>");
            }
            html.Add("</div>");
        }
    }
}
