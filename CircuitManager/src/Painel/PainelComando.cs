using System;
using System.Diagnostics.CodeAnalysis;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Painel;
namespace CircuitManager.Painel;
/// <summary>
/// Destino de um link do painel. O controle não navega: ele comunica a ordem e o
/// módulo consumidor decide o que fazer com ela.
/// </summary>
/// <param name="ItemNavegacao">
/// Id do item de navegação que o comando identifica, no caso de
/// <see cref="PainelComandoTipo.Navegar"/>.
/// </param>
public sealed record PainelComando(
	PainelComandoTipo Tipo,
	PainelAlvo Alvo=null,
	string ItemNavegacao=null) {
	/// <summary>
	/// Null target gives a null command, which Clique renders as a non-clickable element.
	/// </summary>
	public static PainelComando Abrir(PainelAlvo alvo)
		=> alvo is not null? new(PainelComandoTipo.Abrir,alvo): null;

	public static PainelComando Navegar(string itemNavegacao) => new(PainelComandoTipo.Navegar,ItemNavegacao: itemNavegacao);

	/// <summary>
	/// O comando da própria pendência. A ação decide o destino (abrir o alvo,
	/// gerar os eventos, navegar).
	/// </summary>
	public static PainelComando De(PendenciaItem pendencia) => pendencia.Acao switch {
		PainelAcao.GerarEventos => new(PainelComandoTipo.GerarEventos),
		PainelAcao.Navegar => Navegar(pendencia.ItemNavegacao),
		_ => Abrir(pendencia.Alvo),
	};
}
/// <summary>Um comando solicitado por um link do painel, para o módulo consumidor.</summary>
public sealed class PainelComandoEventArgs(PainelComando comando): EventArgs {
	public PainelComando Comando { get; } = comando;
}
