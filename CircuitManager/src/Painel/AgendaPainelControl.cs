/*
 * Renders the panel's agenda card as HTML: a header with the appointment count and a button that
 * navigates to the appointment list, followed by either an empty state or two week sections.
 * Renderizar opens the outer card div and closes it on both paths, the early return included. For
 * each week, RenderizarSemana lists multi-day appointments first with their date span, then
 * single-day ones grouped under day headings. RenderizarItem writes each row and dims those that
 * ended before dados.Agora.
 */
using CircuitManager.Module.Painel;

namespace CircuitManager.Painel;

/// <summary>Os compromissos da semana do painel e da semana seguinte.</summary>
public class AgendaPainelControl : PainelHtmlControl {
    /// <summary>
    /// CSS for this card's own classes; colours are written as @ and $ tokens rather than literal
    /// values.
    /// </summary>
    protected override string Estilos => """
        .secao{margin-top:6px; margin-bottom:2px; padding:3px 6px; border-radius:4px; background-color:@Gray/0.12; font-weight:bold}
        .dia{margin-top:6px; margin-bottom:2px; font-size:12px; font-weight:bold; color:$TextoSecundario}
        .hoje{color:@Primary}
        .compromisso{padding:4px 6px; border-radius:6px}
        .hora{width:96px; min-width:96px; font-size:12px; color:$TextoSecundario}
        .hora-passada{color:$TextoFraco}
        .assunto{flex-grow:1; min-width:0}
        """;

    protected override void Renderizar(PainelHtml html, PainelSemana dados, PainelContexto contexto) {
        html.Add($"<div class='painel'>"
            + $"<div class='cab'><div class='titulo'>Agenda</div><div class='contador'>{dados.Compromissos.Count}</div>"
            + $"<div class='espaco'></div>"
            + $"<div{html.Clique(PainelComando.Navegar("Compromisso_ListView"), "botao")}>Abrir agenda</div></div>");

        // The count covers all of dados.Compromissos, so the empty state appears only when neither
        // week has anything; its markup carries the extra closing div for the card because the
        // return skips the closing div at the end.
        if (dados.Compromissos.Count == 0) {
            // Sem compromissos, oferece gerar os eventos a partir das visitas.
            html.Add("<div class='vazio'>Nenhum compromisso nestas duas semanas."
                + $"<div class='linha' style='justify-content:center; margin-top:8px'>"
                + $"<div{html.Clique(new PainelComando(PainelComandoTipo.GerarEventos), "botao")}>"
                + "Gerar eventos a partir das visitas</div></div></div></div>");
            return;
        }

        // A semana do painel e a seguinte.
        RenderizarSemana(html, dados, dados.InicioSemana,
            dados.SemanaAtual ? "Esta semana" : "Semana selecionada");
        // The second section starts seven days after InicioSemana, e.g. a Monday the 3rd gives
        // 3rd–9th and then 10th–16th; an appointment spanning the boundary can appear in both.
        RenderizarSemana(html, dados, dados.InicioSemana.AddDays(7),
            "Semana seguinte");

        // Closes the card div opened at the start of Renderizar.
        html.Add("</div>");
    }

    private static void RenderizarSemana(PainelHtml html, PainelSemana dados,
            System.DateTime inicio, string titulo) {
        // fim is exclusive: it keeps items with Inicio < fim and Fim >= inicio, so one ending
        // exactly at inicio still counts, and the header shows fim minus one day so the range
        // reads as seven inclusive days.
        System.DateTime fim = inicio.AddDays(7);

        // O que cai na janela da semana, inteiro ou em parte.
        var desta = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(dados.Compromissos,
            c => c.Inicio < fim && c.Fim >= inicio));

        html.Add($"<div class='secao'>{PainelHtml.E(titulo)} "
            + $"<span class='sub' style='font-weight:normal'>· {PainelHtml.E(PainelRegras.Periodo(inicio, fim.AddDays(-1)))}</span></div>");
        // A week with no overlapping items still shows its heading, followed by a placeholder
        // line.
        if (desta.Count == 0) { html.Add("<div class='sub' style='padding:4px 6px'>Nenhum compromisso.</div>"); return; }

        // O que passa de vários dias vem primeiro, com as datas que atravessa, sem repetir sob cada dia.
        var atravessando = System.Linq.Enumerable.Where(desta, VariosDias);
        // Multi-day means a later end date and more than 24 hours: 09:00 Mon to 10:00 Tue (25 h)
        // is listed here as dd/MM – dd/MM, while 20:00 Mon to 08:00 Tue (12 h) goes under Monday
        // below.
        foreach (var c in atravessando) RenderizarItem(html, c, $"{c.Inicio:dd/MM} – {c.Fim:dd/MM}", dados.Agora);

        // Single-day items are grouped only if they start inside the window, so an overlapping one
        // that began the day before is not listed; groups are sorted by date, and items keep their
        // source order within a group.
        var porDia = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(
            System.Linq.Enumerable.GroupBy(System.Linq.Enumerable.Where(desta,
                c => !VariosDias(c) && c.Inicio >= inicio), c => c.Inicio.Date), g => g.Key));

        foreach (var g in porDia) {
            // Today's heading gets the extra hoje class and a " · hoje" suffix.
            bool hoje = g.Key == dados.Agora.Date;
            html.Add($"<div class='dia{(hoje ? " hoje" : string.Empty)}'>"
                + $"{PainelHtml.E(PainelFormato.DiaSemana(g.Key))}, {PainelFormato.Data(g.Key, "dd/MM")}"
                + $"{(hoje ? " · hoje" : string.Empty)}</div>");

            // Escaping the colons makes them literal in the time format, giving e.g. 09:00–10:30;
            // all-day items show a fixed label instead.
            foreach (var c in g) RenderizarItem(html, c,
                c.DiaInteiro ? "dia inteiro" : $"{c.Inicio:HH\\:mm}–{c.Fim:HH\\:mm}", dados.Agora);
        }
    }

    // Termina em outro dia e dura mais de 24 horas.
    private static bool VariosDias(CircuitManager.Module.Painel.CompromissoItem c)  => c.Fim.Date > c.Inicio.Date && (c.Fim - c.Inicio).TotalHours > 24;

    private static void RenderizarItem(PainelHtml html, CircuitManager.Module.Painel.CompromissoItem c, string quando, System.DateTime agora) {
        // No colour, or a fully transparent one, falls back to a half-opacity gray token for the
        // marker.
        string cor = c.Cor == null || c.Cor.Value.A == 0 ? "@Gray/0.5" : PainelEstilos.Hex(c.Cor.Value);
        // An ended item gets fraco on its subject and hora-passada on its time.
        string fraco = c.Fim < agora ? " fraco" : string.Empty;

        // A dica junta assunto, local e legenda.
        string dica = string.Join(" · ", new[] { c.Assunto, c.Local, c.Legenda }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        // Um marcador com a cor do compromisso antes da hora.
        html.Add($"<div{html.Clique(PainelComando.Abrir(c.Alvo), "compromisso linha")}{PainelHtml.Titulo(dica)}>"
               + $"<div class='marcador' style='background-color:{cor}'></div>");
        // The subject column opened here is closed, together with the row, by the final Add.
        html.Add($"<div class='hora{(fraco.Length > 0 ? " hora-passada" : string.Empty)}'>{PainelHtml.E(quando)}</div>"
            + $"<div class='assunto coluna'><div class='cortar{fraco}'>{PainelHtml.E(c.Assunto)}</div>");

        // The location line is added only when it is not blank.
        if (!string.IsNullOrWhiteSpace(c.Local))
            html.Add($"<div class='sub cortar'>{PainelHtml.E(c.Local)}</div>");

        html.Add("</div></div>");
    }
}
