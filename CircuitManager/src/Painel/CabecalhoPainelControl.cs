/*
 * Builds the panel's header HTML and picks one of three layouts from the available width.
 * ModoPelaLargura measures each text the header can show and adds the paddings and margins
 * declared in Estilos. The base class stores the result in Modo before calling Renderizar, and
 * Renderizar and RenderizarSerie read Modo to decide whether the badge, the series legends and the
 * series block appear.
 */
using System;
using System.Linq;
using CircuitManager.Module.Painel;
namespace CircuitManager.Painel;
/// <summary>
/// Cabeçalho do painel: saudação, a semana exibida e a série do circuito ativo,
/// com os botões de navegação entre semanas. O clique na série a abre.
/// Estreito demais para tudo, ele tira o selo e as legendas da série e encurta a
/// trilha; estreito mais ainda, larga a série inteira (<c>SemSerie</c>).
/// </summary>
public class CabecalhoPainelControl : PainelHtmlControl {
	// Modos do cabeçalho, do mais folgado ao mais estreito.
	const int Completo = 0;
	const int SemLegendas = 1;
	const int SemSerie = 2;
	const int LarguraTrilha = 180;
	const int LarguraTrilhaCompacta = 110;
	const string SemSerieCadastrada = "Nenhuma série cadastrada para esta semana";

	/// <summary>
	/// Measured in ModoPelaLargura, so these must stay in step with the button labels written in
	/// Renderizar.
	/// </summary>
	readonly static string[] Botoes = ["◀", "Hoje", "▶", "⟳"];

	/// <summary>
	/// The header changes mode instead of scrolling, so the area's default scrolling is turned off.
	/// </summary>
	public CabecalhoPainelControl() {
		Area.AutoScroll = false;
	}

	/// <summary>
	/// The numbers in ModoPelaLargura repeat this CSS, so change both together. The 40 is the
	/// header's 14+14 padding plus the left column's 12 margin. Each button's 28 is 10+10 padding,
	/// 6 margin and a 1px border on each side. The badge's 24 is 8+8 padding plus 8 margin. The
	/// series' 38 is 10+10 padding plus 18 margin.
	/// </summary>
	protected override string Estilos => "\r\n.cabecalho{display:flex; flex-direction:row; align-items:center; height:100%; padding:0px 14px; font-family:'Segoe UI'; font-size:13px; color:@ControlText}\r\n.esquerda{display:flex; flex-direction:column; flex-grow:1; flex-shrink:1; min-width:0; overflow:hidden; margin-right:12px}\r\n.saudacao{font-size:19px; font-weight:bold}\r\n.semana{margin-top:1px}\r\n.prefixo{flex-shrink:1; min-width:0; color:$TextoSecundario}\r\n.periodo{flex-shrink:0; margin-left:4px; font-weight:bold}\r\n.selo{flex-shrink:0; margin-left:8px; padding:1px 8px; border-radius:10px; font-size:11px; background-color:@Primary/0.16}\r\n.selo-outra{background-color:@Warning/0.22}\r\n.serie{flex-shrink:0; margin-right:18px; padding:2px 10px; border-radius:6px}\r\n.trilha{height:6px; border-radius:3px; background-color:@Primary/0.18; margin-top:3px; margin-bottom:2px}\r\n.progresso{height:6px; border-radius:3px; background-color:@Primary}\r\n.nav{flex-shrink:0; display:flex; flex-direction:row; align-items:center}\r\n";

	protected override int ModoPelaLargura(PainelSemana dados,PainelContexto contexto,int largura) {
		var botoes = 40+Botoes.Sum(b => Medir(b,13)+28);
		var saudacao = Medir(Saudacao(dados),19,true);
		var semana = Medir(Prefixo(dados),13)+4+Medir(Periodo(dados),13,true);
		// esquerda counts the badge, which only Completo shows; texto leaves it out for the
		// narrower modes.
		var esquerda = Math.Max(saudacao,semana+LarguraSelo(dados));
		var texto = Math.Max(saudacao,semana);
		if(dados.Serie is not {} serie)
			// Sem série, o aviso só entra quando cabe inteiro ao lado dos botões.
			return largura<botoes+esquerda+Medir(SemSerieCadastrada,12)+38? SemSerie: Completo;

		var seriePorInteiro=Math.Max(LarguraTrilha,Math.Max(Medir(LegendaSerie(serie),12,true),Medir(LegendaVisitas(serie),12)))+38;
		if(largura>=botoes+esquerda+seriePorInteiro)
			return Completo;
		// For example, take buttons at 220, texto at 260, esquerda at 300 and a series at 218. A
		// width of 738 or more gives Completo, 628 to 737 gives SemLegendas with the 110 px track,
		// and under 628 drops the series.
		return largura<botoes+texto+LarguraTrilhaCompacta+38? SemSerie: SemLegendas;
	}

	protected override void Renderizar(PainelHtml html,PainelSemana dados,PainelContexto contexto) {
		html.Add("<div class='cabecalho'>");
		html
			.Add("<div class='esquerda'"+PainelHtml.Titulo($"{Saudacao(dados)} · {Prefixo(dados)} {Periodo(dados)}")+">")
			.Add($"<div class='saudacao cortar'>{PainelHtml.E(Saudacao(dados))}</div>")
			.Add("<div class='linha semana'>")
			.Add($"<div class='prefixo cortar'>{PainelHtml.E(Prefixo(dados))}</div><div class='periodo cortar'>{PainelHtml.E(Periodo(dados))}</div>");
		if(Modo==Completo)
			html.Add(dados.SemanaAtual
				? "<div class='selo'>semana atual</div>"
				: $"<div class='selo selo-outra'>{PainelHtml.E(PainelFormato.DistanciaSemanas(dados.InicioSemana,dados.Agora))}</div>");
		html.Add("</div></div>");
		// Without a series the warning appears only in Completo, and ModoPelaLargura never returns
		// SemLegendas in that case.
		if(Modo!=SemSerie)
			RenderizarSerie(html,dados);

		html.Add("<div class='nav'>");
		html
			.Add($"<div{html.Clique(new(PainelComandoTipo.SemanaAnterior),"botao")}{PainelHtml.Titulo("Semana anterior")}>◀</div>")
			.Add($"<div{html.Clique(new(PainelComandoTipo.SemanaAtual),"botao")}{PainelHtml.Titulo("Voltar para a semana atual")}>Hoje</div>")
			.Add($"<div{html.Clique(new(PainelComandoTipo.SemanaSeguinte),"botao")}{PainelHtml.Titulo("Próxima semana")}>▶</div>")
			.Add($"<div{html.Clique(new(PainelComandoTipo.Atualizar),"botao")}{PainelHtml.Titulo("Atualizar")}>⟳</div>")
			.Add("</div></div>");
	}

	void RenderizarSerie(PainelHtml html,PainelSemana dados) {
		if(dados.Serie is not {} serie) {
			if(Modo==Completo)
				html.Add($"<div class='serie sub'>{SemSerieCadastrada}</div>");
			return;
		}

		var trilha=Modo==Completo? LarguraTrilha: LarguraTrilhaCompacta;
		// For example, week 3 of 8 on the 180 px track gives 67.5, which Math.Round takes to the
		// even 68. On the 110 px track, 41.25 becomes 41.
		var preenchido=(int)Math.Round((double)trilha*serie.SemanaAtual/serie.TotalSemanas);
		// Abrir returns null when there is no target, and Clique then writes only the classes, so
		// the block is not clickable.
		html.Add($"<div{html.Clique(PainelComando.Abrir(serie.Alvo),"serie coluna")}{PainelHtml.Titulo($"Série {serie.Periodo} · {LegendaSerie(serie)} · {LegendaVisitas(serie)}")}>");
		if(Modo==Completo) {
			html.Add($"<div class='sub'>Série · semana <b>{serie.SemanaAtual}</b> de {serie.TotalSemanas}</div>");
		}

		html.Add($"<div class='trilha' style='width:{trilha}px'><div class='progresso' style='width:{preenchido}px'></div></div>");
		if(Modo==Completo)
			html.Add($"<div class='sub'>{PainelHtml.E(LegendaVisitas(serie))}</div>");
		html.Add("</div>");
	}

	static string Saudacao(PainelSemana dados) => string.IsNullOrWhiteSpace(dados.NomeSupervisor)
		? dados.Saudacao
		: $"{dados.Saudacao}, {dados.NomeSupervisor}";

	static string Prefixo(PainelSemana dados) => (dados.PossuiCircuitoAtivo
		? $"Circuito {dados.Circuito} · "
		: "Nenhum circuito ativo · ")+"Semana de";

	static string Periodo(PainelSemana dados) => PainelRegras.Periodo(dados.InicioSemana,dados.FimSemana);

	/// <summary>
	/// Measures the same text Renderizar puts in the badge, at the badge's 11px font.
	/// </summary>
	static int LarguraSelo(PainelSemana dados) => Medir(
		dados.SemanaAtual? "semana atual": PainelFormato.DistanciaSemanas(dados.InicioSemana,dados.Agora),
		11)+24;

	/// <summary>
	/// Both legends are measured for the mode and shown in the tooltip, so changing their text
	/// moves the mode thresholds.
	/// </summary>
	static string LegendaSerie(SerieProgresso serie) => $"Série · semana {serie.SemanaAtual} de {serie.TotalSemanas}";

	static string LegendaVisitas(SerieProgresso serie) => $"{serie.VisitasConcluidas} de {serie.TotalVisitas} visitas concluídas";
}
