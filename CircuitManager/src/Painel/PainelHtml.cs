using System.Collections.Generic;
using System.Text;
namespace CircuitManager.Painel;
/// <summary>
/// Produz o corpo HTML de um painel e registra, por onde passa, o comando de cada
/// elemento clicável. Os comandos são lidos no clique pela árvore de elementos que
/// o <see cref="PainelHtmlArea"/> devolve em <see cref="PainelHtmlArea.CalcHitInfo"/>.
/// </summary>
/// <param name="comandos">Registro dos comandos do painel, lido pela área no clique.</param>
public sealed class PainelHtml(Dictionary<string,PainelComando> comandos) {
	readonly StringBuilder sb=new();
	Dictionary<string,PainelComando> comandos=comandos;

	public PainelHtml Add(string html) {
		sb.Append(html);
		return this;
	}

	/// <summary>
	/// Atributos do elemento clicável: cursor de mão e destaque ao passar o mouse
	/// ficam na classe <c>clique</c>, e o comando vai registrado sob um id. Sem
	/// comando, só as classes.
	/// </summary>
	public string Clique(PainelComando comando,string classes=null) {
		if(comando is null)
			return string.IsNullOrEmpty(classes)? string.Empty: $" class='{classes}'";

		// Ids count up from cmd0 within one render; the area clears the dictionary before each
		// render, so they stay unique.
		var id=$"cmd{comandos.Count}";
		comandos[id]=comando;
		// With null classes the attribute is just "clique ", still valid.
		return $" id='{id}' class='clique {classes}'";
	}

	/// <summary>Escapa o texto para uso como conteúdo e valor de atributo no HTML do painel.</summary>
	public static string E(string texto) {
		// Numeric entities cover both quote kinds, so the result also fits inside single-quoted
		// attributes.
		if(string.IsNullOrEmpty(texto))
			return string.Empty;

		var sb=new StringBuilder(texto.Length);
		foreach(var c in texto) {
			switch(c) {
				case '&': sb.Append("&#38;"); break;
				case '<': sb.Append("&#60;"); break;
				case '>': sb.Append("&#62;"); break;
				case '"': sb.Append("&#34;"); break;
				case '\'': sb.Append("&#39;"); break;
				default: sb.Append(c); break;
			}
		}

		return sb.ToString();
	}

	/// <summary>Atributo <c>title</c> (tooltip nativo) escapado; vazio quando não há texto.</summary>
	public static string Titulo(string texto)
		=> string.IsNullOrWhiteSpace(texto)? string.Empty: $" title='{E(texto)}'";

	public override string ToString() => sb.ToString();
}
