using System;
namespace CircuitManager.Painel;
/// <summary>
/// O que o módulo consumidor conhece e o controle não: os itens de navegação,
/// consultados pelo id.
/// </summary>
public sealed class PainelContexto(Func<string,PainelItemNavegacao> itemNavegacao) {
	/// <summary>
	/// Context for when the host has none; every id resolves to null.
	/// </summary>
	public static readonly PainelContexto Vazio = new(_ => null);

	public PainelItemNavegacao ItemNavegacao(string id) => itemNavegacao(id);
}
