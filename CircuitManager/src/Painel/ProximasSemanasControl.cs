/*
 * Renders the weeks after the selected one as side-by-side columns, each listing its visits
 * coloured by the situation Situacao picks, or a "nothing scheduled" line. Each visit carries an
 * Abrir command for its target and a tooltip joining type, congregation and scheme; congregation
 * visits that are not parallel also show three sent/pending chips.
 */
using System;
using System.Linq;
using CircuitManager.Module.Painel;

namespace CircuitManager.Painel
{
    // Itinerário das próximas semanas, um bloco por semana, com a situação de cada visita
    // e, nas visitas regulares de congregação, o estado dos envios.
    public class ProximasSemanasControl : PainelHtmlControl
    {
        /// <summary>
        /// The v- classes colour a visit box and the t- classes its type line; only Andamento and
        /// Concluida have a t- rule.
        /// </summary>
        protected override string Estilos => @"
.semanas{display:flex; flex-direction:row; gap:8px}
.semana{flex-grow:1; flex-basis:0; min-width:0; background-color:@Window; border:1px solid @Gray/0.25; border-radius:8px; padding:8px}
.datas{font-weight:bold}
.visita{margin-top:6px; padding:3px 4px; border-radius:6px}
.tipo{font-size:11px; color:$TextoSecundario}
.envios{display:flex; flex-direction:row; flex-wrap:wrap; margin-top:3px}
.envio{font-size:10px; padding:0px 5px; border-radius:8px; margin-right:3px; margin-bottom:2px}
.livre{margin-top:6px; color:$TextoSecundario}
.v-Andamento{background-color:$VisitaAndamentoFundo; color:$VisitaAndamentoTexto; font-style:italic}
.t-Andamento{color:$VisitaAndamentoTexto}
.v-Concluida{background-color:$VisitaConcluidaFundo; color:$VisitaConcluidaTexto}
.t-Concluida{color:$VisitaConcluidaTexto}
.v-SemCongregacao{background-color:$VisitaSemCongregacaoFundo; color:$VisitaSemCongregacaoTexto}
.v-Regular{background-color:$VisitaRegularFundo; color:$VisitaRegularTexto}
.v-Pastoreio{background-color:$VisitaPastoreioFundo; color:$VisitaPastoreioTexto}
.v-Paralela{background-color:$VisitaParalelaFundo; color:$VisitaParalelaTexto}
.v-Acompanhada{background-color:$VisitaAcompanhadaFundo; color:$VisitaAcompanhadaTexto}
";

        protected override void Renderizar(PainelHtml html, PainelSemana dados, PainelContexto contexto)
        {
            html.Add("<div class='painel'>")
                .Add("<div class='cab'><div class='titulo'>Próximas semanas</div><div class='sub' style='margin-left:8px'>itinerário após a semana selecionada</div></div>")
                .Add("<div class='semanas'>");
            foreach (SemanaSlot slot in dados.ProximasSemanas)
            {
                PainelHtml coluna = html.Add("<div class='semana'>");
                // A slot spans seven days from Inicio, e.g. Inicio 03/03 shows 03/03 – 09/03,
                // followed by its distance from now.
                coluna.Add($"<div class='datas'>{slot.Inicio:dd/MM} – {slot.Inicio.AddDays(6):dd/MM}</div>")
                    .Add("<div class='sub'>" + PainelHtml.E(PainelFormato.DistanciaSemanas(slot.Inicio, dados.Agora)) + "</div>");
                if (slot.Itens.Count == 0)
                {
                    html.Add("<div class='livre'>Nada programado</div>");
                }
                foreach (SemanaItinerario item in slot.Itens)
                {
                    // Without a congregation the type name takes its place as the heading.
                    string congregacao = item.Congregacao ?? item.Tipo;
                    PainelSituacaoVisita? situacao = Situacao(item, dados.Agora.Date);
                    // With no situation only the base class is set, so the box keeps the plain
                    // visita style.
                    string classe = situacao == null ? "visita" : $"visita v-{situacao}";
                    // Blank parts are dropped, e.g. a type and a scheme without congregation give
                    // "type · scheme".
                    string dica = string.Join(" · ", new[] { item.Tipo, item.Congregacao, item.Esquema }
                        .Where(s => !string.IsNullOrWhiteSpace(s)));
                    PainelHtml visita = html.Add("<div" + html.Clique(PainelComando.Abrir(item.Alvo), classe) + PainelHtml.Titulo(dica) + ">")
                        .Add("<div class='forte cortar'>" + PainelHtml.E(congregacao) + "</div>");
                    // A parallel visit is labelled as such instead of by its type; with no
                    // situation the class becomes a bare "t-".
                    visita.Add($"<div class='tipo cortar t-{situacao}'>{PainelHtml.E(item.Paralela ? "Visita paralela" : item.Tipo)}</div>");
                    if (item.EhVisitaCongregacao && !item.Paralela)
                    {
                        // Chips are rendered in the order Betel, Aviso, Form.
                        html.Add("<div class='envios'>")
                            .Add(Envio("Betel", item.AvisoBetel))
                            .Add(Envio("Aviso", item.AvisoCongregacao))
                            .Add(Envio("Form.", item.Formularios))
                            .Add("</div>");
                    }
                    html.Add("</div>");
                }
                html.Add("</div>");
            }
            html.Add("</div></div>");
        }

        // Em andamento domina sobre as demais situações.
        private static PainelSituacaoVisita? Situacao(SemanaItinerario item, DateTime hoje)
        {
            // A visit counts as in progress from the day before Data through DataFinal: Data 10/03
            // and DataFinal 15/03 give Andamento from 09/03 to 15/03, even for a concluded visit.
            if (item.Data.AddDays(-1) <= hoje && item.DataFinal >= hoje) return PainelSituacaoVisita.Andamento;
            if (item.Concluida) return PainelSituacaoVisita.Concluida;
            // A visit type without a congregation visit is marked SemCongregacao before the
            // regular check.
            if (item.TipoVisita && !item.EhVisitaCongregacao) return PainelSituacaoVisita.SemCongregacao;
            // Regular means a congregation visit with none of the parallel, pastoreio or
            // acompanhada flags; otherwise the flags are tried in the order below, so pastoreio
            // wins over the other two.
            if (item.EhVisitaCongregacao && !item.Paralela && !item.Pastoreio && !item.Acompanhada)
                return PainelSituacaoVisita.Regular;
            if (item.Pastoreio) return PainelSituacaoVisita.Pastoreio;
            if (item.Paralela) return PainelSituacaoVisita.Paralela;
            if (item.Acompanhada) return PainelSituacaoVisita.Acompanhada;
            return null;
        }

        /// <summary>
        /// A sent item gets the ok chip with a check mark, a pending one the pending chip with a
        /// cross, each with a tooltip naming its state.
        /// </summary>
        private static string Envio(string texto, bool enviado)
        {
            return enviado
                ? $"<div class='envio chip-ok'{PainelHtml.Titulo(texto + ": enviado")}>✓ {texto}</div>"
                : $"<div class='envio chip-pend'{PainelHtml.Titulo(texto + ": pendente")}>✗ {texto}</div>";
        }
    }
}
