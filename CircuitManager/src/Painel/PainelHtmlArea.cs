/*
 * Shows the panel's HTML in a DevExpress HtmlContentControl and turns clicks into commands.
 * Renderizar empties the command dictionary, lets the caller write content through a PainelHtml
 * that registers commands into that same dictionary, then sets the combined styles and the
 * template. A theme change reapplies the background and resolves the kept styles again. A left
 * click walks from the hit element up through its parents to the first registered id and raises
 * ComandoSolicitado.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors;
using CircuitManager.Painel;
namespace CircuitManager.Painel;
/// <summary>
/// Área HTML do painel, sobre o <see cref="HtmlContentControl"/> do DevExpress.
/// <para>
/// Cada elemento clicável carrega só um <c>id</c>; o comando fica guardado numa
/// coleção refeita a cada montagem e é entregue por <see cref="ComandoSolicitado"/>.
/// </para>
/// </summary>
public class PainelHtmlArea: HtmlContentControl {
	public event EventHandler<PainelComandoEventArgs> ComandoSolicitado;

	/// <summary>
	/// Shared by reference with each PainelHtml. Because Clique builds ids from its Count, clearing
	/// it makes ids restart at cmd0 on every render.
	/// </summary>
	readonly Dictionary<string,PainelComando> comandos=[];
	/// <summary>
	/// The unresolved CSS, kept so a theme change can resolve it again.
	/// </summary>
	string estilos=string.Empty;

	public PainelHtmlArea() {
		AutoScroll=true;
		HtmlImages=new SvgImageCollection();
		AplicarFundo();
		UserLookAndFeel.Default.StyleChanged+=LookAndFeel_StyleChanged;
	}

	protected override void Dispose(bool disposing) {
		// UserLookAndFeel.Default is static, so its event would keep this control alive without
		// this unsubscription.
		if(disposing)
			UserLookAndFeel.Default.StyleChanged-=LookAndFeel_StyleChanged;
		base.Dispose(disposing);
	}

	/// <summary>
	/// The cast relies on the SvgImageCollection assigned in the constructor.
	/// </summary>
	public SvgImageCollection Imagens => (SvgImageCollection)HtmlImages;

	/// <summary>
	/// Refaz o HTML, com os estilos comuns do painel seguidos dos estilos do controle.
	/// </summary>
	public void Renderizar(string estilos,Action<PainelHtml> conteudo) {
		// Must run before the content is written. Otherwise ids from the previous render would
		// stay clickable, and new ids would continue the old count.
		comandos.Clear();
		var html=new PainelHtml(comandos);
		conteudo(html);
		// The control's styles go last, so for equal selectors they override the common ones.
		this.estilos=$@"
.raiz{{min-height:100%; background-color:@Window}}
.painel{{padding:10px 12px; font-family:'Segoe UI'; font-size:13px; color:@ControlText}}
.cab{{display:flex; flex-direction:row; align-items:center; margin-bottom:8px}}
.titulo{{font-size:15px; font-weight:bold; color:@ControlText}}
.contador{{margin-left:6px; padding:0px 7px; border-radius:9px; font-size:11px; background-color:@Gray/0.18}}
.sub{{font-size:12px; color:$TextoSecundario}}
.espaco{{flex-grow:1}}
.card{{background-color:@Window; border:1px solid @Gray/0.25; border-radius:8px; padding:10px 12px}}
.linha{{display:flex; flex-direction:row; align-items:center}}
.coluna{{display:flex; flex-direction:column}}
.clique{{cursor:pointer}}
.clique:hover{{background-color:@Primary/0.08}}
.chip{{padding:1px 8px; border-radius:10px; font-size:11px; margin-right:6px; margin-bottom:4px; background-color:@Gray/0.15}}
.chip-ok{{background-color:@Success/0.16}}
.chip-pend{{background-color:@Warning/0.22}}
.chip-crit{{background-color:@Critical/0.16}}
.chip-info{{background-color:@Primary/0.14}}
.ok{{color:@Success}}
.crit{{color:@Critical}}
.muted{{color:$TextoSecundario}}
.fraco{{color:$TextoFraco}}
.forte{{font-weight:bold}}
.vazio{{padding:14px 8px; color:$TextoSecundario; text-align:center}}
.botao{{padding:4px 10px; border-radius:6px; border:1px solid @Gray/0.35; background-color:@Window; margin-left:6px}}
.botao:hover{{background-color:@Primary/0.1; border-color:@Primary}}
.cortar{{white-space:nowrap; overflow:hidden; text-overflow:ellipsis}}
.marcador{{width:4px; border-radius:2px; margin-right:8px; align-self:stretch}}
{estilos}";
		HtmlTemplate.Styles=PainelEstilos.Resolver(this.estilos);
		HtmlTemplate.Template=$"<div class='raiz'>{html}</div>";
	}

	void LookAndFeel_StyleChanged(object sender,EventArgs e) {
		AplicarFundo();
		HtmlTemplate.Styles=PainelEstilos.Resolver(estilos);
	}

	void AplicarFundo() {
		BackColor=PainelCores.Fundo;
		Appearance.BackColor=PainelCores.Fundo;
	}

	protected override void OnMouseClick(MouseEventArgs e) {
		base.OnMouseClick(e);
		if(e.Button!=MouseButtons.Left)
			return;

		// Sobe do elemento clicado até o primeiro que tem comando.
		for(var elemento=CalcHitInfo(e.Location).Element; elemento is not null; elemento=elemento.ParentElement)
			if(!string.IsNullOrEmpty(elemento.Id) && comandos.TryGetValue(elemento.Id,out var comando)) {
				// The innermost registered element wins, so a clickable element nested inside
				// another fires only its own command.
				ComandoSolicitado?.Invoke(this,new(comando));
				return;
			}
	}
}
