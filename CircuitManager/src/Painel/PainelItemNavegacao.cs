using DevExpress.Utils.Svg;
namespace CircuitManager.Painel;
/// <summary>
/// Item de navegação que o painel mostra: título e imagem.
/// </summary>
public sealed record PainelItemNavegacao(string Caption,SvgImage Imagem);
