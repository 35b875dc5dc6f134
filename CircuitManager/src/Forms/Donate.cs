/*
 * Shows a modal form whose body is a DevExpress HtmlContentControl filled with HTML built in code
 * and styled by a shared stylesheet, with a native footer panel below it. The constructor creates
 * the control, wires its click and size events, adds the footer and renders once, and OnLoad then
 * sizes and centres the window on a monitor. Each render picks one of three width bands from the
 * control's DPI-independent width, and later renders happen only when that band changes or when
 * the copied-message flag is set or cleared. A click walks up from the clicked element to the
 * nearest element whose id is known, then either opens a link or copies a message and starts a
 * timer that clears the flag. A static property stores the "don't show again" choice as whether a
 * file exists in the app data folder.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Painel;
using DevExpress.Utils;
using DevExpress.Utils.Html;
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
namespace CircuitManager.Forms;

public partial class Donate : XtraForm {
  #region Conteúdo

  /// <summary>
  /// Addresses that Links maps from element ids. Two of them are also joined into
  /// MensagemDivulgacao.
  /// </summary>
  private const string KwizziSite = "https://kwizzi.example";
  private const string KwizziPlay = "https://play.google.com/store/apps/details?id=com.brateria.kwizzi";
  private const string VideoVisaoGeral = "https://youtu.be/elGH_YqM7_I?si=GE0bhPwtKClf-pU4";
  private const string VideoComandarShow = "https://youtu.be/WV9EZcZXlGA?si=5_ifWZ7mzs5ALgEX";

  private const string MeetingTimerSite = "https://meetingtimer.example/";
  private const string MeetingTimerPlay = "https://play.google.com/store/apps/details?id=com.brateria.meetingtimer";
  private const string SpeakerTimerPlay = "https://play.google.com/store/apps/details?id=com.brateria.speakertimer";

  /// <summary>
  /// The text CopiarMensagem puts on the clipboard. CRLF separators keep it as separate lines when
  /// pasted into Windows editors.
  /// </summary>
  private const string MensagemDivulgacao = "Conheça o Kwizzi: o seu quiz vira um show na TV! A Kappi apresenta, cada um responde pelo celular e funciona na rede local, sem internet.\r\nVeja como funciona: " + VideoVisaoGeral + "\r\nBaixe na Google Play: " + KwizziPlay;

  #endregion

  #region Layout responsivo

  /// <summary>
  /// Created in the constructor after InitializeComponent, because MontarImagens reads
  /// svgImageCollection1, which InitializeComponent fills.
  /// </summary>
  private readonly DevExpress.XtraEditors.HtmlContentControl pagina;
  /// <summary>
  /// Set after a successful copy and cleared by the timer. Modelo reads it to swap the copy
  /// button's class and label.
  /// </summary>
  private bool copiado;
  /// <summary>
  /// Fires once per start, because its Tick handler stops it. CopiarMensagem restarts it, so the
  /// 2.5 s always counts from the latest copy.
  /// </summary>
  private System.Windows.Forms.Timer temporizadorCopiado = new System.Windows.Forms.Timer { Interval = 2500 };
  /// <summary>
  /// Starts at -1, which matches no band, until the first Renderizar stores a real band.
  /// </summary>
  private int modo = -1;
  private DevExpress.Utils.SvgImageCollection svgImageCollection1;

  // Faixas da largura útil da página, em unidades de 96 dpi: estreita, média e larga.
  private const int Estreita = 0;
  private const int Media = 1;
  private const int Larga = 2;

  /// <summary>
  /// Both sizes are in 96-dpi units. AjustarAoMonitor scales them by DeviceDpi/96, so at 144 dpi
  /// the ideal size becomes 1470x1200 pixels.
  /// </summary>
  private static readonly Size TamanhoIdeal = new(980, 800);
  private static readonly Size TamanhoMinimo = new(560, 420);

  /// <summary>
  /// Resolved again by PainelEstilos.Resolver on every render, so the @ and $ tokens go to it
  /// unchanged. item-h gives side-by-side items the same 100px basis and equal growth, so they end
  /// up about equally wide. fim removes the trailing margin of a group's last item.
  /// </summary>
  private const string Estilos =
    """

    .pagina{padding:20px 24px 26px 24px; font-family:'Segoe UI'; font-size:13px; color:@ControlText; background-color:@Window}
    .coluna{display:flex; flex-direction:column}
    .cresce{flex-grow:1}
    .clique{cursor:pointer}
    .grupo-h{display:flex; flex-direction:row; align-items:stretch}
    .grupo-v{display:flex; flex-direction:column}
    .item-h{flex-grow:1; width:100px; margin-right:12px}
    .item-v{margin-bottom:12px}
    .fim{margin-right:0px; margin-bottom:0px}
    .cabecalho{display:flex; flex-direction:row; align-items:center; margin-bottom:16px}
    .avatar{width:64px; height:64px; border-radius:32px; margin-right:14px}
    .titulo{font-size:22px; font-weight:bold}
    .sub{font-size:13px; color:$TextoSecundario; margin-top:2px}

    .kwizzi{padding:22px 24px; border-radius:16px; background-color:#0E0838; border:1px solid #3B2A8C; color:#FFFFFF}
    .kw-topo{display:flex; flex-direction:row; align-items:center}
    .kw-logo{width:210px; height:70px}
    .kw-slogan{font-size:20px; font-weight:bold; color:#FFD54A; margin-top:6px}
    .kw-texto{font-size:14px; color:#D7E2FF; margin-top:6px}
    .kw-kappi{width:116px; height:173px; margin-left:16px}
    .kw-chamada{font-size:16px; font-weight:bold; margin-top:16px; margin-bottom:10px}
    .passo{display:flex; flex-direction:row; padding:12px 14px; border-radius:12px; background-color:#1A1250; border:1px solid #33277A}
    .num{width:30px; height:30px; border-radius:15px; margin-right:10px; display:flex; align-items:center; justify-content:center; background-color:#FFD54A; color:#1B0B4A; font-size:15px; font-weight:bold}
    .passo-titulo{font-size:14px; font-weight:bold}
    .passo-texto{margin-top:3px; color:#C9D4F5}
    .videos{margin-top:14px}
    .video{display:flex; flex-direction:column; align-items:center; padding:10px; border-radius:12px; background-color:#1A1250; border:1px solid #33277A}
    .video:hover{border-color:#34F5C5; background-color:#221863}
    .miniatura{width:288px; height:162px; border-radius:8px}
    .video-titulo{margin-top:8px; font-size:14px; font-weight:bold}
    .video-texto{margin-top:2px; color:#C9D4F5}
    .botoes{margin-top:16px}
    .botao-ouro{padding:9px 18px; border-radius:10px; background-color:#FFD54A; color:#1B0B4A; font-weight:bold; text-align:center}
    .botao-ouro:hover{background-color:#FFE48A}
    .botao-contorno{padding:8px 16px; border-radius:10px; border:1px solid #34F5C5; color:#34F5C5; font-weight:bold; text-align:center}
    .botao-contorno:hover{background-color:#123B4A}
    .copiado{border-color:#FFD54A; color:#FFD54A}

    .secao{font-size:16px; font-weight:bold; margin-top:22px; margin-bottom:10px}
    .app{display:flex; flex-direction:row; padding:14px; border-radius:12px; border:1px solid @Gray/0.3; background-color:@Gray/0.06}
    .app-icone{width:56px; height:56px; border-radius:12px; margin-right:14px}
    .app-nome{font-size:15px; font-weight:bold}
    .app-texto{margin-top:3px; color:$TextoSecundario}
    .app-botoes{display:flex; flex-direction:row; margin-top:10px}
    .botao{padding:6px 14px; margin-right:8px; border-radius:8px; border:1px solid @Primary; color:@Primary; font-weight:bold}
    .botao:hover{background-color:@Primary/0.1}
    .pix{display:flex; flex-direction:row; align-items:center; margin-top:14px; padding:14px; border-radius:12px; border:1px solid @Gray/0.3}
    .qr{width:96px; height:96px; margin-right:16px; padding:4px; border-radius:6px; background-color:#FFFFFF}

    """;

  #endregion

  /// <summary>
  /// InitializeComponent must run first: it creates components and svgImageCollection1, and
  /// MontarImagens uses both.
  /// </summary>
  public Donate() {
    InitializeComponent();
    pagina = new DevExpress.XtraEditors.HtmlContentControl {
      Dock = DockStyle.Fill,
      AutoScroll = true,
      HtmlImages = MontarImagens()
    };
    // The colour is set on both the control and its Appearance so the area around the HTML matches
    // the panel background.
    pagina.BackColor = PainelCores.Fundo;
    pagina.Appearance.BackColor = PainelCores.Fundo;
    pagina.ElementMouseClick += Pagina_ElementMouseClick;
    pagina.SizeChanged += Pagina_SizeChanged;
    Controls.Add(pagina);
    CriarRodape();
    // When the timer expires, the copy button returns to its normal label through a full
    // re-render.
    temporizadorCopiado.Tick += (_, _) => {
      temporizadorCopiado.Stop();
      copiado = false;
      Renderizar();
    };
    // This first render uses the designer size. When OnLoad changes Bounds, SizeChanged renders
    // again if the band differs.
    Renderizar();
  }

  /// <summary>
  /// Sizing runs after base.OnLoad. Setting Bounds can move the page into another width band.
  /// </summary>
  protected override void OnLoad(EventArgs e) {
    base.OnLoad(e);
    AjustarAoMonitor();
  }

  /// <summary>Dimensiona e centra a janela na área de trabalho do monitor da janela principal (ou do ponteiro).</summary>
  private void AjustarAoMonitor() {
    // Uses the owner, or else the active form, for its monitor. If there is neither, or it is this
    // form, the monitor under the mouse pointer is used.
    var principal = Owner ?? ActiveForm;
    var area = (principal is not null && !ReferenceEquals(principal, this)
        ? Screen.FromControl(principal)
        : Screen.FromPoint(Cursor.Position))
      .WorkingArea;

    // Scale from logical to device pixels. At 120 dpi, 1.25 gives an ideal size of 1225x1000.
    var escala = DeviceDpi / 96f;
    var larguraIdeal = (int)(TamanhoIdeal.Width * escala);
    var alturaIdeal = (int)(TamanhoIdeal.Height * escala);

    // Folga de 3% em cada lado: em monitor pequeno a janela não encosta nas bordas de trabalho do monitor.
    var largura = Math.Min(larguraIdeal, (int)(area.Width * 0.94));
    var altura = Math.Min(alturaIdeal, (int)(area.Height * 0.94));

    // The minimum is capped at the chosen size. Otherwise a small monitor would force a
    // MinimumSize larger than the window.
    MinimumSize = new Size(
      Math.Min((int)(TamanhoMinimo.Width * escala), largura),
      Math.Min((int)(TamanhoMinimo.Height * escala), altura));

    // Centres the window in the work area. With a 1366x728 area at 96 dpi, the size is 980x684
    // (684 = 728*0.94) and Left = area.Left + 193.
    Bounds = new Rectangle(area.Left + (area.Width - largura) / 2, area.Top + (area.Height - altura) / 2, largura, altura);
  }

  /// <summary>A faixa da largura útil da página, em unidades de 96 dpi.</summary>
  private int ModoPelaLargura() {
    // Converts client pixels back to 96-dpi units. Math.Max keeps the divisor at least 96, so a
    // DPI below 96 never enlarges the width. For example, 1200 px at 144 dpi gives 800.
    var largura = pagina.ClientSize.Width * 96f / Math.Max(DeviceDpi, 96);
    // 820 and above is Larga, 660 to 819 is Media, and anything narrower is Estreita. The 800 in
    // the example above is Media.
    return largura >= 820 ? Larga : largura >= 660 ? Media : Estreita;
  }

  private void Pagina_SizeChanged(object sender, EventArgs e) {
    // Rebuilds only when the band changes, not on every pixel of a resize.
    if (ModoPelaLargura() != modo) Renderizar();
  }

  /// <summary>Reescolhe a faixa de largura e recalcula os estilos e o modelo da página.</summary>
  private void Renderizar() {
    // modo is stored before Modelo runs, because Modelo reads it to choose the layout.
    modo = ModoPelaLargura();
    pagina.HtmlTemplate.Styles = PainelEstilos.Resolver(Estilos);
    pagina.HtmlTemplate.Template = Modelo();
  }

  /// <summary>Envolve os itens de um cartão, umas vezes lado a lado e outras empilhados, com GAP por margem.</summary>
  private static string Grupo(bool ladoALado, string classe, params string[] itens) {
    // classe is appended to the group's class list. An empty classe only leaves a trailing space.
    var html = new StringBuilder($"<div class='{(ladoALado ? "grupo-h" : "grupo-v")} {classe}'>");
    // Every item also gets coluna, and only the last gets fim. Three items side by side become
    // item-h, item-h and item-h fim.
    for (var indice = 0; indice < itens.Length; indice++)
      html.Append($"<div class='{(ladoALado ? "item-h" : "item-v")}{(indice == itens.Length - 1 ? " fim" : string.Empty)} coluna'>{itens[indice]}</div>");
    return html.Append("</div>").ToString();
  }

  /// <summary>Um passo numerado, com o texto ao lado do círculo.</summary>
  private static string Passo(int numero, string titulo, string texto) =>
    $"""

      <div class='passo cresce'>
        <div class='num'>{numero}</div>
        <div class='coluna cresce'>
          <div class='passo-titulo'>{titulo}</div>
          <div class='passo-texto'>{texto}</div>
        </div>
      </div>
      """;

  /// <summary>Um cartão de vídeo clicável, com miniatura, título e texto.</summary>
  private static string Video(string id, string imagem, string titulo, string texto) =>
    $"""

      <div id='{id}' class='video clique cresce'>
        <img class='miniatura' src='{imagem}'/>
        <div class='video-titulo'>▶ {titulo}</div>
        <div class='video-texto'>{texto}</div>
      </div>
      """;

  /// <summary>Uma faixa de outro aplicativo do desenvolvedor, com os seus botões.</summary>
  private static string Aplicativo(string icone, string nome, string texto, params (string id, string rotulo)[] botoes) =>
    $"""

      <div class='app cresce'>
        <img class='app-icone' src='{icone}'/>
        <div class='coluna cresce'>
          <div class='app-nome'>{nome}</div>
          <div class='app-texto'>{texto}</div>
          <div class='app-botoes'>{string.Concat(botoes.Select(b => $"<div id='{b.id}' class='botao clique'>{b.rotulo}</div>"))}</div>
        </div>
      </div>
      """;

  /// <summary>
  /// Builds the full HTML from modo and copiado. Texts are interpolated without escaping, so they
  /// are read as markup.
  /// </summary>
  private string Modelo() {
    // Steps and app cards sit side by side only in the wide band. Videos and buttons do so in the
    // medium and wide bands.
    var ampla = modo == Larga;
    var estreita = modo == Estreita;

    // The steps have no links: their elements carry no id, so clicks on them are ignored.
    var passos = Grupo(ampla, string.Empty,
      Passo(1, "Conheça o Kwizzi", "Tire um tempo para entender o que ele proporciona. Comece pelos vídeos abaixo."),
      Passo(2, "Use com os irmãos", "Comande um show e brinque com os irmãos: a TV vira o palco e cada um joga pelo celular."),
      Passo(3, "Divulgue o Kwizzi", "Conte para outros irmãos e envie o link. O botão abaixo copia uma mensagem pronta."));

    // Each card's id is a key in Links, and its image name is a key added by MontarImagens.
    var videos = Grupo(!estreita, "videos",
      Video("kwizzi-video-geral", "video-visao-geral", "Visão geral do Kwizzi", "O que é e o que ele proporciona"),
      Video("kwizzi-video-show", "video-comandar-show", "Como comandar um show", "Passo a passo para conduzir o jogo na TV"));

    // Only the copy button depends on copiado. Its extra class and text change while the flag is
    // set.
    var botoes = Grupo(!estreita, "botoes",
      "<div id='kwizzi-play' class='botao-ouro clique'>Baixar na Google Play</div>",
      "<div id='kwizzi-site' class='botao-contorno clique'>Conhecer o site</div>",
      $"<div id='kwizzi-copiar' class='botao-contorno clique{(copiado ? " copiado" : string.Empty)}'>{(copiado ? "✓ Mensagem copiada" : "Copiar mensagem para divulgar")}</div>");

    var aplicativos = Grupo(ampla, string.Empty,
      Aplicativo("meetingtimer", "Meeting Timer", "Controla o tempo de cada parte das reuniões; você cria e personaliza as reuniões. Integrado ao Circuit Manager: os programas de assembleias, congressos e escolas vão direto para ele.",
        ("mt-site", "Conhecer"), ("mt-play", "Google Play")),
      Aplicativo("speakertimer", "SpeakerTimer", "Ajuda oradores a controlar o tempo de discursos e apresentações, com esboços divididos em partes e o tempo de cada parte.",
        ("st-play", "Google Play")));

    // Every img src names a key in HtmlImages. In the narrow band the Kappi image is left out
    // entirely.
    return $"""

      <div class='pagina'>
        <div class='cabecalho'>
          <img class='avatar' src='perfil'/>
          <div class='coluna cresce'>
            <div class='titulo'>Apoie o desenvolvedor</div>
            <div class='sub'>Carlos Mendes · Pioneiro, ancião e voluntário à distância. Tenho provado e visto que Jeová é bom! (Salmo 34:8)</div>
          </div>
        </div>

        <div class='kwizzi'>
          <div class='kw-topo'>
            <div class='coluna cresce'>
              <img class='kw-logo' src='kwizzi-logo'/>
              <div class='kw-slogan'>O seu quiz vira um show na TV</div>
              <div class='kw-texto'>O quiz aparece na TV, a Kappi apresenta e cada pessoa responde pelo próprio celular. Funciona na rede local, sem internet.</div>
            </div>
            {(estreita ? string.Empty : "<img class='kw-kappi' src='kappi'/>")}
          </div>
          <div class='kw-chamada'>Você pode apoiar o desenvolvedor assim:</div>
          {passos}
          {videos}
          {botoes}
        </div>

        <div class='secao'>Outros aplicativos do desenvolvedor</div>
        {aplicativos}

        <div class='pix'>
          <img class='qr' src='pix'/>
          <div class='coluna cresce'>
            <div class='app-nome'>Quer ajudar também com uma doação?</div>
            <div class='app-texto'>Abra o aplicativo do seu banco, escaneie o QR Code do Pix e informe o valor e a periodicidade.</div>
          </div>
        </div>
      </div>
      """;
  }

  #region Imagens

  /// <summary>Monta as imagens que o HTML cita pelo nome ("perfil", "pix", "kwizzi-logo"…).</summary>
  private DevExpress.Utils.SvgImageCollection MontarImagens() {
    // Registered with components, which Dispose releases along with the form.
    var colecao = new DevExpress.Utils.SvgImageCollection(components);
    // Reuses the designer's SVGs under the short names that Modelo's HTML uses.
    colecao.Add("perfil", svgImageCollection1["profile-photo"]);
    colecao.Add("pix", svgImageCollection1["qrcode"]);
    // Bitmap resources are wrapped into SvgImage, the only type this collection holds.
    foreach (var (chave, arquivo) in new[] {
               ("kwizzi-logo", "kwizzi-logo.png"),
               ("kappi", "kappi.png"),
               ("speakertimer", "speakertimer.png"),
               ("video-visao-geral", "video-visao-geral.jpg"),
               ("video-comandar-show", "video-comandar-show.jpg")
             })
      colecao.Add(chave, ImagemDoArquivo(typeof(Donate).Assembly.GetManifestResourceStream("CircuitManager.Forms.Apoio." + arquivo), arquivo));

    // Read from the assembly that holds Visita. If the resource is absent, the "meetingtimer" key
    // is simply not added.
    using var meetingTimer = typeof(Visita).Assembly.GetManifestResourceStream("CircuitManager.Module.Images.meetingtimercolor.svg");
    if (meetingTimer is not null) {
      // Turned into a 144-pixel square PNG so it sits in the HTML like the other bitmap icons.
      colecao.Add("meetingtimer", Rasterizar(SvgImage.FromStream(meetingTimer), 144));
    }
    return colecao;
  }

  /// <summary>O conteúdo de um arquivo de imagem, pelo tipo do arquivo (o recurso incorporado conhece pouco de si).</summary>
  private static SvgImage ImagemDoArquivo(Stream recurso, string arquivo) {
    // Takes ownership of the stream and disposes it after copying.
    using (recurso) {
      using var memoria = new MemoryStream();
      recurso.CopyTo(memoria);
      // A .png extension, in any case, selects image/png. Every other name is declared image/jpeg.
      return ImagemDoSvg(memoria.ToArray(), arquivo.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg");
    }
  }

  /// <summary>Um SVG que apenas incorpora uma imagem: na largura e na altura da imagem, dos mesmos bytes, sem re-codificar.</summary>
  private static SvgImage ImagemDoSvg(byte[] bytes, string tipo) {
    // The bytes are decoded only to read the pixel size. The data URI below embeds the original
    // bytes unchanged.
    Size tamanho;
    using (var imagem = Image.FromStream(new MemoryStream(bytes)))
      tamanho = imagem.Size;
    // Width, height and viewBox all equal the pixel size, so one SVG unit maps to one image pixel.
    var svg = $"""<svg width="{tamanho.Width}px" height="{tamanho.Height}px" viewBox="0 0 {tamanho.Width} {tamanho.Height}" """ +
      $"""xmlns="http://www.w3.org/2000/svg" xmlns:xlink="http://www.w3.org/1999/xlink">""" +
      $"""<image x="0" y="0" width="{tamanho.Width}px" height="{tamanho.Height}px" href="data:{tipo};base64,{Convert.ToBase64String(bytes)}" /></svg>""";
    return SvgImage.FromStream(new MemoryStream(Encoding.UTF8.GetBytes(svg)));
  }

  /// <summary>Rasteriza um SVG centrado num quadrado do lado dado e o devolve como PNG incorporado num SVG.</summary>
  private static SvgImage Rasterizar(SvgImage svg, int lado) {
    // Fits the longer side to lado. A 48x32 SVG with lado 144 gives a scale of 3, renders 144x96,
    // and is drawn at (0, 24).
    var escala = lado / (double)Math.Max(svg.Width, svg.Height);
    using var bitmap = SvgBitmap.Create(svg).Render(null, escala);
    // A new Bitmap starts fully transparent, so the area outside the centred render stays
    // transparent in the PNG.
    using var quadrado = new Bitmap(lado, lado);
    using (var grafo = Graphics.FromImage(quadrado))
      grafo.DrawImage(bitmap, (lado - bitmap.Width) / 2, (lado - bitmap.Height) / 2, bitmap.Width, bitmap.Height);
    using var png = new MemoryStream();
    quadrado.Save(png, System.Drawing.Imaging.ImageFormat.Png);
    return ImagemDoSvg(png.ToArray(), "image/png");
  }

  #endregion

  #region Rodapé e ações

  /// <summary>A faixa de baixo com a opção de não exibir e o botão Fechar (também acionado pelo Esc).</summary>
  private void CriarRodape() {
    // Margin, height and widths are given in 96-dpi units and converted with LogicalToDeviceUnits.
    var margem = LogicalToDeviceUnits(24);
    var rodape = new PanelControl { Dock = DockStyle.Bottom, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder, Height = LogicalToDeviceUnits(52) };

    // The initial state comes from whether the file exists.
    var naoExibir = new CheckEdit { Text = "Não exibir essa página novamente", Checked = NaoExibirNaAbertura };
    naoExibir.Properties.AutoWidth = true;
    // Each toggle writes or deletes the file at once, not when the form closes.
    naoExibir.CheckedChanged += (_, _) => NaoExibirNaAbertura = naoExibir.Checked;

    var fechar = new SimpleButton { Text = "Fechar", Width = LogicalToDeviceUnits(96) };
    fechar.Click += (_, _) => Close();

    rodape.Controls.AddRange(new Control[] { naoExibir, fechar });
    // Positions are set by hand on each layout pass: the checkbox on the left, the button on the
    // right, and both centred vertically.
    rodape.Layout += (_, _) => {
      naoExibir.Location = new Point(margem, (rodape.Height - naoExibir.Height) / 2);
      fechar.Location = new Point(rodape.Width - margem - fechar.Width, (rodape.Height - fechar.Height) / 2);
    };

    // Added after the Fill page. WinForms docks later-added controls first, so the footer takes
    // the bottom strip and the page fills the rest.
    Controls.Add(rodape);
    // Makes Esc click Fechar.
    CancelButton = fechar;
  }

  private static string ArquivoNaoExibir => Path.Combine(Util.AppData(), "Apoio.NaoExibir");

  /// <summary>Não abrir esta página de divulgação de forma automática na abertura do programa.</summary>
  public static bool NaoExibirNaAbertura {
    // Only the file's existence counts. Its timestamp content is never read.
    get => File.Exists(ArquivoNaoExibir);
    set {
      try {
        // Writes a sortable local timestamp. Deleting a file that does not exist is not an error,
        // so unchecking twice is harmless.
        if (value)
          File.WriteAllText(ArquivoNaoExibir, DateTime.Now.ToString("s"));
        else
          File.Delete(ArquivoNaoExibir);
      } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) {
        // Sem pasta de dados gravável, a escolha simplesmente não é guardada.
      }
    }
  }

  /// <summary>Abre a página de divulgação na abertura do programa, salvo quando o usuário marcou para não exibir.</summary>
  public static void ExibirNaAbertura(IWin32Window? dono) {
    // Returns without creating the form when the flag file exists.
    if (NaoExibirNaAbertura) return;
    // using disposes the form after the modal dialog closes.
    using var pagina = new Donate();
    pagina.ShowDialog(dono);
  }

  /// <summary>
  /// Maps clickable element ids to addresses. Ids that are neither here nor kwizzi-copiar do
  /// nothing.
  /// </summary>
  private static readonly Dictionary<string, string> Links = new() {
    ["kwizzi-video-geral"] = VideoVisaoGeral,
    ["kwizzi-video-show"] = VideoComandarShow,
    ["kwizzi-play"] = KwizziPlay,
    ["kwizzi-site"] = KwizziSite,
    ["mt-site"] = MeetingTimerSite,
    ["mt-play"] = MeetingTimerPlay,
    ["st-play"] = SpeakerTimerPlay,
  };

  /// <summary>Abre no navegador o link do bloco clicado, ou copia a mensagem de divulgação.</summary>
  private void Pagina_ElementMouseClick(object sender, DxHtmlElementMouseEventArgs e) {
    // Only left clicks act.
    if (e.MouseArgs.Button != MouseButtons.Left) return;
    // Walks from the clicked element up through its parents, so a click on a thumbnail or title
    // inside a card reaches the card's id. An element with an unknown id is skipped, and the walk
    // continues upward.
    for (DxHtmlElement? bloco = e.Element; bloco is not null; bloco = bloco.ParentElement) {
      if (string.IsNullOrEmpty(bloco.Id)) continue;
      if (bloco.Id == "kwizzi-copiar") {
        CopiarMensagem();
        return;
      }
      if (Links.TryGetValue(bloco.Id, out var endereco)) {
        Abrir(endereco);
        return;
      }
    }
  }

  /// <summary>
  /// If the clipboard fails, a warning is shown and copiado is left unchanged.
  /// </summary>
  private void CopiarMensagem() {
    try {
      Clipboard.SetText(MensagemDivulgacao);
    } catch (ExternalException) {
      // A área de transferência pode estar ocupada por outro programa naquele instante.
      XtraMessageBox.Show(this, "Não foi possível copiar agora. Tente de novo em alguns segundos.",
        Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
      return;
    }
    // The label switches at once, and the restarted timer clears it 2.5 s after the latest copy.
    copiado = true;
    Renderizar();
    temporizadorCopiado.Stop();
    temporizadorCopiado.Start();
  }

  private void Abrir(string endereco) {
    try {
      // UseShellExecute lets the shell open the address with the default browser. On .NET Core,
      // Process.Start does not do this unless it is set.
      Process.Start(new ProcessStartInfo { FileName = endereco, UseShellExecute = true });
    } catch (Exception ex) {
      // The address is included in the warning, so it remains visible even when opening fails.
      XtraMessageBox.Show(this, "Não foi possível abrir o navegador: " + ex.Message + "\r\n\r\n" + endereco,
        Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }
  }

  protected override void OnFormClosed(FormClosedEventArgs e) {
    // Disposing the timer on close stops any pending tick from re-rendering a closed form.
    temporizadorCopiado.Dispose();
    base.OnFormClosed(e);
  }

  #endregion
}
