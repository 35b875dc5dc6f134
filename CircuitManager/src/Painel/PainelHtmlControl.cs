using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using CircuitManager.Module.Painel;
namespace CircuitManager.Painel;
/// <summary>
/// Base dos controles do painel: um <see cref="PainelHtmlArea"/> dentro de um
/// <see cref="PanelControl"/>, que escolhe o modo pela largura disponível e repassa
/// os comandos da área.
/// </summary>
public abstract class PainelHtmlControl: XtraUserControl, IPainelControl {
	PainelSemana dados;
	PainelContexto contexto;
	/// <summary>
	/// One font per size and weight, shared by all controls for the process lifetime.
	/// </summary>
	static readonly Dictionary<(float Tamanho,bool Negrito),Font> fontes=[];

	protected PainelHtmlControl() {
		Area=new() { Dock=DockStyle.Fill };
		Area.ComandoSolicitado+=(_,e)=>ComandoSolicitado?.Invoke(this,e);
		Area.SizeChanged+=Area_SizeChanged;

		PanelControl borda=new() {Dock=DockStyle.Fill,BorderStyle=DevExpress.XtraEditors.Controls.BorderStyles.Simple};
		borda.Controls.Add(Area);
		Controls.Add(borda);
	}

	protected PainelHtmlArea Area { get; }

	public event EventHandler<PainelComandoEventArgs> ComandoSolicitado;

	/// <inheritdoc/>
	public void Exibir(PainelSemana dados,PainelContexto contexto) {
		this.dados=dados;
		this.contexto=contexto;
		Redesenhar();
	}

	/// <summary>CSS do template, exceto o que depende do modo ou da largura.</summary>
	protected virtual string Estilos => string.Empty;

	/// <summary>
	/// Modo com que o conteúdo cabe na largura disponível, em pixels a 96 DPI.
	/// </summary>
	protected virtual int ModoPelaLargura(PainelSemana dados,PainelContexto contexto,int largura) => 0;
	protected int Modo { get; private set; }

	/// <summary>
	/// Converted to 96 DPI units, e.g. 600 px at 192 DPI gives 300; below 96 DPI the width is not
	/// scaled up.
	/// </summary>
	protected int Largura => (int)(Area.ClientSize.Width*96f/Math.Max(Area.DeviceDpi,96));

	void Redesenhar() {
		// Nothing is drawn before the first Exibir.
		if(dados is null)
			return;

		// Mode is fixed before rendering, since Renderizar reads Modo.
		Modo=ModoPelaLargura(dados,contexto,Largura);
		Area.Renderizar(Estilos,html => Renderizar(html,dados,contexto));
	}

	void Area_SizeChanged(object sender,EventArgs e) {
		// Redesenha só quando a nova largura troca o modo.
		if(dados is not null && ModoPelaLargura(dados,contexto,Largura)!=Modo)
			Redesenhar();
	}

	protected abstract void Renderizar(PainelHtml html,PainelSemana dados,PainelContexto contexto);

	/// <summary>
	/// Largura estimada do texto em Segoe UI, no tamanho em pixels dado.
	/// </summary>
	protected static int Medir(string texto,float tamanhoPx,bool negrito = false) {
		if(string.IsNullOrEmpty(texto))
			return 0;

		// Uma fonte guardada por tamanho e peso.
		if(!fontes.TryGetValue((tamanhoPx,negrito),out var fonte))
			fontes[(tamanhoPx,negrito)]=fonte=new("Segoe UI",tamanhoPx,negrito? FontStyle.Bold: FontStyle.Regular,GraphicsUnit.Pixel);

		var flags=TextFormatFlags.SingleLine|TextFormatFlags.NoPadding;
		// Default size means no width limit; one pixel is added to each measured text.
		return TextRenderer.MeasureText(texto,fonte,default,flags).Width+1;
	}
}
