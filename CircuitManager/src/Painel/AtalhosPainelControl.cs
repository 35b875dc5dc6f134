using CircuitManager.Module.Painel;
using DevExpress.Utils.Svg;

namespace CircuitManager.Painel;

/// <summary>
/// A tira de atalhos do painel.
/// </summary>
public class AtalhosPainelControl : PainelHtmlControl {

    /// <summary>
    /// The mode values returned by ModoPelaLargura are also tested by Renderizar as literals 0 and
    /// 2.
    /// </summary>
    private const string GerarEventos = "Gerar eventos";
    private const int Completo = 0;
    private const int SemRotulo = 1;
    private const int SoIcones = 2;

    /// <summary>
    /// The order of this list is the order of the bar; entries the profile cannot reach are
    /// skipped.
    /// </summary>
    private static readonly (string Assunto, string Apelido)[] Atalhos = [
        ("Visita_ListView", "Visitas"),
        ("@CircuitoAtivo", "Circuito"),
        ("Congregacao_ListView", "Congregações"),
        ("MenuIrmaos", "Pessoas"),
        ("Compromisso_ListView", "Agenda"),
        ("Carta_ListView", "Cartas"),
        ("ModeloEmail_ListView", "Modelos de e-mail"),
        ("ReportsV2", "Relatórios")];

    public AtalhosPainelControl() {
        // Scrolling is off because narrow widths switch to fewer labels or icons only instead.
        Area.AutoScroll = false;
    }

    protected override string Estilos => """
        .atalhos{display:flex; flex-direction:row; align-items:center; height:100%; padding:0px 12px; font-family:'Segoe UI'; font-size:12px; color:@ControlText}
        .rotulo-atalhos{flex-shrink:0; font-weight:bold; margin-right:10px; color:$TextoSecundario}
        .atalho{flex-shrink:0; display:flex; flex-direction:row; align-items:center; padding:4px 12px; margin-right:6px; border-radius:6px; border:1px solid @Gray/0.3; background-color:@Window}
        .atalho:hover{border-color:@Primary}
        .so-icone{padding:4px 8px}
        .ico{width:16px; height:16px}
        .ico-texto{margin-right:6px}
        .simbolo{width:16px; text-align:center}
        """;

    /// <summary>
    /// Widths are estimates: each shortcut is its label, 22 for an icon and 32 for padding and
    /// margin, plus the fixed action and 24 for the bar padding.
    /// </summary>
    protected override int ModoPelaLargura(PainelSemana dados, PainelContexto contexto, int largura) {
        // Com rótulo se tudo cabe, sem ele se os atalhos cabem, e só ícones no resto.
        int completos = System.Linq.Enumerable.Sum(Visiveis(contexto),
                a => Medir(a.Apelido, 12, false) + (a.ComIcone ? 22 : 0) + 32)
            + Medir("⟳ Gerar eventos", 12, false) + 32;
        int rotulo = Medir("Atalhos", 12, true) + 10;

        if (largura >= 24 + rotulo + completos) return Completo;
        if (largura >= 24 + completos) return SemRotulo;
        return SoIcones;
    }

    protected override void Renderizar(PainelHtml html, PainelSemana dados, PainelContexto contexto) {
        // Images are re-registered on each render so only the current shortcuts' icons stay
        // loaded.
        Area.Imagens.Clear();

        html.Add($"<div class='atalhos'>"
            + (Modo == 0 ? "<div class='rotulo-atalhos'>Atalhos</div>" : string.Empty));

        string estilo = Modo == 2 ? "atalho so-icone" : "atalho";

        // Só os atalhos que o perfil alcança, na ordem da barra.
        foreach (var (assunto, apelido, comIcone) in Visiveis(contexto)) {
            // Visiveis has already dropped null items, so item is set here, but ItemNavegacao is
            // called a second time.
            var item = contexto.ItemNavegacao(assunto);

            // O ícone fica sempre; o rótulo some quando só cabem ícones, sem tirar a dica.
            string imagem = string.Empty;

            if (item.Imagem != null) {
                Area.Imagens.Add(assunto, item.Imagem);
                // The image source is the key used in Area.Imagens, so key and src must match.
                imagem = $"<img class='ico{(Modo == 2 ? "" : " ico-texto")}' src='{PainelHtml.E(assunto)}'/>";
            } else if (Modo == 2) {
                // Sem ícone, a letra inicial do rótulo identifica o atalho.
                imagem = $"<div class='simbolo'>{PainelHtml.E(apelido[..1])}</div>";
            }

            // In icon-only mode the tooltip shows the short label; otherwise it shows the
            // navigation item's caption.
            string dica = PainelHtml.Titulo(Modo == 2 ? apelido : item.Caption);
            html.Add($"<div{html.Clique(PainelComando.Navegar(assunto), estilo)}{dica}>"
                   + $"{imagem}{(Modo == 2 ? string.Empty : PainelHtml.E(apelido))}</div>");
        }

        // A ação que gera os eventos da agenda a partir das visitas e assembleias.
        html.Add($"<div{html.Clique(new PainelComando(PainelComandoTipo.GerarEventos), estilo)}"
               + PainelHtml.Titulo(Modo == 2 ? "Gerar eventos: Gera os eventos da agenda a partir das visitas e assembleias" : "Gera os eventos da agenda a partir das visitas e assembleias") + ">"
               + (Modo == 2 ? "<div class='simbolo'>⟳</div>" : "⟳ Gerar eventos")
               + "</div></div>");
    }

    /// <summary>Os atalhos da barra na ordem em que aparecem, sem os que o perfil não vê, e se cada um tem ícone.</summary>
    private static System.Collections.Generic.IEnumerable<(string Assunto, string Apelido, bool ComIcone)> Visiveis(PainelContexto contexto) {
        // A null context gives no shortcuts, so width is measured only for the fixed action.
        if (contexto == null) yield break;

        foreach (var (assunto, apelido) in Atalhos) {
            PainelItemNavegacao item = contexto.ItemNavegacao(assunto);
            if (item != null) yield return (assunto, apelido, item.Imagem != null);
        }
    }
}
