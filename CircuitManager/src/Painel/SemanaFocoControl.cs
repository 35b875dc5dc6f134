/*
 * Shows the visit in focus for a week in four tabs: an HTML summary of the visit, an HTML list of
 * people by group, two charts, and a comparison grid. Exibir is the single entry point. It
 * retitles the tabs and hides the ones that need a focus, then re-renders both HTML areas and
 * refills the charts and the grid from the same VisitaFoco. Each HTML area gets a photo callback
 * that empties and refills that area's image collection. Commands raised inside the HTML areas are
 * re-raised as this control's ComandoSolicitado. Series colours come from PainelCores and are
 * reapplied whenever the global look-and-feel style changes; Dispose removes that subscription.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.Painel;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTab;

namespace CircuitManager.Painel;

public partial class SemanaFocoControl : XtraUserControl, IPainelControl
{
    /// <summary>
    /// These titles are compared with IndicadorKpi.Titulo in Kpi to find each group's report total,
    /// so they must match those titles exactly.
    /// </summary>
    const string TituloAnciaos = "Anciãos";
    const string TituloServos = "Servos ministeriais";
    const string TituloPioneiros = "Pioneiros regulares";

    /// <summary>
    /// Each HTML area owns an ImageCollection. Fotos empties it and refills it on every render, and
    /// the HTML refers to its images by key.
    /// </summary>
    readonly PainelHtmlArea areaVisita;
    readonly PainelHtmlArea areaPessoas;
    readonly XtraTabControl abas;
    /// <summary>
    /// The page fields are kept so that Exibir can rename the pages and hide them on each call.
    /// </summary>
    readonly XtraTabPage paginaVisita, paginaPessoas, paginaEstatisticas, paginaComparativo;
    readonly ChartControl graficoAssistencia;
    readonly ChartControl graficoEvolucao;
    readonly GridControl gridComparativo;
    readonly GridView viewComparativo;

    /// <summary>
    /// These pixel sizes must agree with the .foto width and height in EstilosPessoas (32) and
    /// EstilosVisita (24), or the image and its box would differ.
    /// </summary>
    const int TamanhoFoto = 32;
    const int TamanhoFotoContato = 24;

    public event EventHandler<PainelComandoEventArgs> ComandoSolicitado;

    public SemanaFocoControl()
    {
        // A coleção de imagens serve de índice: cada foto usada em um lançamento recebe a próxima posição
        areaVisita = new PainelHtmlArea { HtmlImages = new ImageCollection { ImageSize = new System.Drawing.Size(TamanhoFotoContato, TamanhoFotoContato) } };
        // The handler relays the area's command with this control as the sender, so listeners see
        // one source for both areas.
        areaVisita.ComandoSolicitado += (_, e) => ComandoSolicitado?.Invoke(this, e);
        areaPessoas = new PainelHtmlArea { HtmlImages = new ImageCollection { ImageSize = new System.Drawing.Size(TamanhoFoto, TamanhoFoto) } };
        areaPessoas.ComandoSolicitado += (_, e) => ComandoSolicitado?.Invoke(this, e);
        graficoAssistencia = CriarGrafico("Assistência nos 6 meses");
        graficoEvolucao = CriarGrafico("Evolução nas últimas visitas");

        // The two charts sit side by side in a single row, each taking 50% of the width.
        var paineGraficos = new System.Windows.Forms.TableLayoutPanel { ColumnCount = 2, RowCount = 1 };
        paineGraficos.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50));
        paineGraficos.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50));
        paineGraficos.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100));
        paineGraficos.Controls.Add(graficoAssistencia, 0, 0);
        paineGraficos.Controls.Add(graficoEvolucao, 1, 0);

        gridComparativo = new GridControl();
        // The view is bound to the grid and configured once here; later calls only swap the
        // DataSource.
        viewComparativo = new GridView(gridComparativo);
        gridComparativo.MainView = viewComparativo;
        ConfigurarComparativo();

        abas = new XtraTabControl { Dock = System.Windows.Forms.DockStyle.Fill };
        paginaVisita = Pagina("Visita da semana", areaVisita);
        paginaPessoas = Pagina("Pessoas", areaPessoas);
        paginaEstatisticas = Pagina("Estatísticas", paineGraficos);
        paginaComparativo = Pagina("Comparativo", gridComparativo);
        // The tab order here is the order shown; Exibir later hides every page except the visit
        // page when there is no focus.
        abas.TabPages.AddRange(
            [paginaVisita, paginaPessoas, paginaEstatisticas, paginaComparativo]);
        Controls.Add(abas);

        // This subscribes to a static, process-wide event, which keeps a reference to this
        // control; Dispose removes the handler so the control can be collected.
        DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged += LookAndFeel_StyleChanged;
    }

    protected override void Dispose(bool disposing)
    {
        // The handler is detached only on an explicit dispose (disposing true); the finalizer path
        // leaves the event alone.
        if (disposing)
            DevExpress.LookAndFeel.UserLookAndFeel.Default.StyleChanged -= LookAndFeel_StyleChanged;
        base.Dispose(disposing);
    }

    /// <summary>
    /// The content is docked to fill the page, so it resizes with the tab control.
    /// </summary>
    static XtraTabPage Pagina(string texto, System.Windows.Forms.Control conteudo)
    {
        var pagina = new XtraTabPage { Text = texto };
        conteudo.Dock = System.Windows.Forms.DockStyle.Fill;
        pagina.Controls.Add(conteudo);
        return pagina;
    }

    /// <summary>
    /// dados must not be null because it is read directly; dados.Foco may be null, and every fill
    /// method below handles that case.
    /// </summary>
    public void Exibir(PainelSemana dados, PainelContexto contexto)
    {
        var foco = dados.Foco;
        // Three cases: with no focus the tab reads "Semana"; a focus in the current week gives
        // "Visita da semana"; a later focus gives "Próxima visita".
        paginaVisita.Text = foco == null ? "Semana" : dados.FocoEhDaSemana ? "Visita da semana" : "Próxima visita";
        // People are counted by distinct Oid across the three groups, so someone listed both as an
        // elder and as a pioneer counts once. For example, 3 elders, 2 servants and 4 pioneers,
        // two of whom are elders, give "Pessoas (7)".
        int pessoas = foco == null ? 0 : foco.Anciaos.Concat(foco.Servos).Concat(foco.Pioneiros)
            .Select(p => p.Alvo.Oid)
            .Distinct()
            .Count();
        paginaPessoas.Text = $"Pessoas ({pessoas})";
        // Without a focus, only the visit tab stays visible.
        foreach (var pagina in new[] { paginaPessoas, paginaEstatisticas, paginaComparativo })
            pagina.PageVisible = foco != null;

        // Fotos is called inside the render lambda, so each area's image collection is cleared at
        // the start of that render and the image keys restart at f0.
        areaVisita.Renderizar(EstilosVisita, html => RenderizarVisita(html, dados, Fotos(areaVisita, TamanhoFotoContato)));
        areaPessoas.Renderizar(EstilosPessoas, html => RenderizarPessoas(html, foco, Fotos(areaPessoas, TamanhoFoto)));
        PreencherAssistencia(foco);
        PreencherEvolucao(foco);
        PreencherComparativo(foco);
    }

    /// <summary>
    /// Returns a callback that appends one image per call, keyed "f0", "f1" and so on by the
    /// current count. A person who appears twice therefore gets two entries, and the keys are valid
    /// only for the HTML produced since the last clear.
    /// </summary>
    static Func<string, string, string> Fotos(PainelHtmlArea area, int tamanho)
    {
        var imagens = (ImageCollection)area.HtmlImages;
        // Clearing here stops repeated Exibir calls from piling up images and makes the key
        // sequence start at zero again.
        imagens.Images.Clear();
        return (nome, arquivo) =>
        {
            string chave = "f" + imagens.Images.Count;
            // A path to a missing file is passed on as null, the same as no path at all.
            arquivo = arquivo != null && System.IO.File.Exists(arquivo) ? arquivo : null;
            // A clone is added rather than the instance FotoPessoa.Obter returns, so the
            // collection holds its own image.
            imagens.AddImage((System.Drawing.Image)FotoPessoa.Obter(nome, arquivo, tamanho).Clone(), chave);
            return $"<img class='foto' src='{chave}'/>";
        };
    }

    // ==================== Visita em foco ====================
    static void RenderizarVisita(PainelHtml html, PainelSemana dados, Func<string, string, string> foto)
    {
        var foco = dados.Foco;
        html.Add("<div class='painel'>");

        // The week notice is drawn whenever the focus is not in the current week, including when
        // there is no focus at all.
        if (!dados.FocoEhDaSemana)
            RenderizarAvisoSemana(html, dados);

        if (foco == null)
        {
            // The third Add closes both the "vazio" div and the outer "painel" div; the return
            // then skips all visit details.
            html.Add("<div class='vazio'>Nenhuma visita a congregação programada a partir desta semana.")
                .Add("<div class='linha' style='justify-content:center; margin-top:8px'><div" + html.Clique(PainelComando.Navegar("@CircuitoAtivo"), "botao") + ">Abrir circuito e séries</div></div>")
                .Add("</div></div>");
            return;
        }

        // The distance text is built only for a future focus, because only that branch of the
        // header shows it.
        string quando = dados.FocoEhDaSemana ? string.Empty : "· " + PainelFormato.Distancia(foco.Data, dados.Agora);
        // When the focus is in the current week, an empty "linha" div is opened; otherwise the
        // period and distance are shown inside it. Either way it is closed by the "</div>" after
        // the "Abrir visita" button, and the next Add closes the header row.
        html.Add("<div class='linha'>")
            .Add($"<div class='chip chip-info' style='margin-bottom:0px'>{PainelHtml.E(foco.Tipo)}</div>")
            .Add($"<div{html.Clique(PainelComando.Abrir(foco.Congregacao), "nome")}{PainelHtml.Titulo("Abrir congregação")}>{PainelHtml.E(foco.CongregacaoNome)}</div>")
            .Add(foco.CongregacaoNumero > 0 ? $"<div class='muted' style='margin-left:4px'>nº {foco.CongregacaoNumero}</div>" : string.Empty)
            .Add("<div class='espaco'></div>")
            .Add(dados.FocoEhDaSemana
                ? "<div class='linha'>"
                : $"<div class='linha'><div class='forte'>{PainelHtml.E(foco.Periodo)}</div><div class='muted' style='margin-left:4px'>{PainelHtml.E(quando)}</div>")
            .Add($"<div{html.Clique(PainelComando.Abrir(foco.Visita), "botao")}>Abrir visita ›</div></div>")
            .Add("</div>");

        // Joins the scheme and the address with " · " and skips blank values; if both are blank,
        // no location line is written.
        var local = new[] { foco.Esquema, foco.Endereco }.Where(s => !string.IsNullOrWhiteSpace(s));
        if (local.Any())
            html.Add("<div class='sub cortar' style='margin-top:4px'>" + PainelHtml.E(string.Join(" · ", local)) + "</div>");

        html.Add("<div class='linha info'>");
        // Both contacts are written in one wrapping row; RenderizarContato adds a right margin
        // after each so they stay apart.
        RenderizarContato(html, "Coordenador", foco.Coordenador, foto);
        RenderizarContato(html, "Secretário", foco.Secretario, foto);
        html.Add("</div>");

        // The four talks are laid out in two rows of two. Each item uses flex-basis 0, so the two
        // columns share the width equally.
        html.Add("<div class='discursos'>");
        RenderizarDiscurso(html, "Serviço", foco.DiscursoServico);
        RenderizarDiscurso(html, "Público", foco.DiscursoPublico);
        html.Add("</div><div class='discursos'>");
        RenderizarDiscurso(html, "Final", foco.DiscursoFinal);
        RenderizarDiscurso(html, "Anciãos e servos", foco.TemaAnciaosServos);
        html.Add("</div>");

        html.Add("<div class='chips'>")
            .Add(ChipEnvio("Betel informado", foco.AvisoBetel))
            .Add(ChipEnvio("Aviso à congregação", foco.AvisoCongregacao))
            .Add(ChipEnvio("Formulários", foco.Formularios));
        if (foco.DesignacaoAnciaos != null || foco.DesignacaoServos != null)
        {
            // The tooltip lists only the assignment lines that are not null, one per line. When
            // only the elders' assignment exists, the tooltip is just "Anciãos: …".
            string titulo = string.Join("\n", new[]
            {
                foco.DesignacaoAnciaos == null ? null : "Anciãos: " + foco.DesignacaoAnciaos,
                foco.DesignacaoServos == null ? null : "Servos: " + foco.DesignacaoServos
            }.Where(s => s != null));
            html.Add($"<div class='chip chip-info'{PainelHtml.Titulo(titulo)}>Designações</div>");
        }
        if (foco.Remocoes != null)
            html.Add($"<div class='chip chip-pend'{PainelHtml.Titulo(foco.Remocoes)}>Remoções</div>");
        // The expense chip is green only when Despesas is exactly "Recebido"; any other value,
        // including null, shows as pending.
        if (foco.PossuiDespesas)
            html.Add($"<div class='chip {(foco.Despesas == "Recebido" ? "chip-ok" : "chip-pend")}'>Despesas: {PainelHtml.E(foco.Despesas)}</div>");
        if (foco.Concluida)
            html.Add("<div class='chip chip-ok'>✓ Concluída</div>");
        html.Add("</div>");

        // The tooltip keeps the full text with its line breaks, while the visible, cut-off line
        // replaces the breaks with spaces.
        if (foco.Observacoes != null)
            html.Add($"<div class='obs cortar'{PainelHtml.Titulo(foco.Observacoes)}>Observações: {PainelHtml.E(foco.Observacoes.ReplaceLineEndings(" "))}</div>");

        // Each parallel visit gets its own clickable line that opens that visit's target.
        foreach (var paralela in foco.Paralelas)
            html.Add($"<div{html.Clique(PainelComando.Abrir(paralela.Alvo), "sub")} style='margin-top:4px'>Visita paralela: <b>{PainelHtml.E(paralela.Congregacao)}</b> com {PainelHtml.E(paralela.Substituto)}</div>");

        // Without an earlier visit date the header says this is the first recorded visit, and the
        // KPI cards show no previous value to compare against.
        string comparacao = foco.DataAnterior.HasValue
            ? $"comparados com a visita de {foco.DataAnterior:dd/MM/yyyy}"
            : "primeira visita registrada para esta congregação";
        string atualidade = foco.AtualLancado ? "valores atuais lançados" : "valores atuais ainda não lançados";
        html.Add("<div class='separador'></div>")
            .Add($"<div class='cab'><div class='titulo'>Indicadores</div><div class='espaco'></div><div class='sub'>{PainelHtml.E(comparacao)} · {PainelHtml.E(atualidade)}</div></div>")
            .Add("<div class='kpis'>");
        foreach (var kpi in foco.Kpis)
            RenderizarKpi(html, kpi, foco.AtualLancado);
        // Closes the "kpis" container and the outer "painel" opened at the start of this method.
        html.Add("</div></div>");
    }

    /// <summary>
    /// Lists every itinerary item of the week as a clickable chip labelled "type · congregation
    /// (dd/MM–dd/MM)"; the congregation is left out when it is null. An empty itinerary gets a
    /// single text notice instead.
    /// </summary>
    static void RenderizarAvisoSemana(PainelHtml html, PainelSemana dados)
    {
        html.Add("<div class='linha aviso'><span class='forte' style='margin-right:6px'>Nesta semana:</span>");
        if (dados.ItinerarioSemana.Count == 0)
            html.Add("<span>nada programado no itinerário.</span>");
        foreach (var item in dados.ItinerarioSemana)
        {
            string etiqueta = item.Congregacao == null ? item.Tipo : item.Tipo + " · " + item.Congregacao;
            html.Add($"<div{html.Clique(PainelComando.Abrir(item.Alvo), "chip")} style='margin-bottom:0px'>{PainelHtml.E(etiqueta)} ({item.Data:dd/MM}–{item.DataFinal:dd/MM})</div>");
        }
        // The note about showing the next visit appears only when a later focus exists; otherwise
        // the empty-state message below explains the situation.
        if (dados.Foco != null)
            html.Add("<span class='muted'>Mostrando a próxima visita a congregação.</span>");
        html.Add("</div>");
    }

    /// <summary>
    /// Writes label, photo, clickable name and phone, in that order. A null contact writes only the
    /// label and "não informado", and the photo callback is not called, so no image key is used up.
    /// </summary>
    static void RenderizarContato(PainelHtml html, string rotulo, PessoaContato contato, Func<string, string, string> foto)
    {
        html.Add("<span class='rotulo'>" + rotulo + ":</span>");
        if (contato == null)
        {
            html.Add("<span class='muted' style='margin-right:14px'>não informado</span>");
            return;
        }
        html.Add(foto(contato.Nome, contato.ArquivoFoto))
            .Add($"<span{html.Clique(PainelComando.Abrir(contato.Alvo), "pessoa-link forte")}>{PainelHtml.E(contato.Nome)}</span>");
        // When there is no phone, an empty span still adds the 14px margin, so the gap before the
        // next contact stays the same.
        if (!string.IsNullOrWhiteSpace(contato.Telefone))
            html.Add("<span class='muted' style='margin-right:14px'>" + PainelHtml.E(contato.Telefone) + (contato.WhatsApp ? " · WhatsApp" : string.Empty) + "</span>");
        else
            html.Add("<span style='margin-right:14px'></span>");
    }

    static void RenderizarDiscurso(PainelHtml html, string rotulo, string tema)
    {
        string texto = string.IsNullOrWhiteSpace(tema) ? "—" : tema;
        // The tooltip receives the raw theme, which may be null or blank, while the visible text
        // falls back to a dash.
        html.Add($"<div class='disc cortar'{PainelHtml.Titulo(tema)}><span class='rotulo'>{rotulo}:</span>{PainelHtml.E(texto)}</div>");
    }

    /// <summary>
    /// A sent item shows a green chip with a check mark; an item not sent shows a pending chip with
    /// a cross and ": pendente" added.
    /// </summary>
    static string ChipEnvio(string texto, bool enviado)
        => enviado
            ? "<div class='chip chip-ok'>✓ " + PainelHtml.E(texto) + "</div>"
            : "<div class='chip chip-pend'>✗ " + PainelHtml.E(texto) + ": pendente</div>";

    static void RenderizarKpi(PainelHtml html, IndicadorKpi kpi, bool atualLancado)
    {
        // Antes dos valores serem lançados, o cartão mostra o total da última visita (valor único, neutro),
        // sem comparação com zero
        html.Add($"<div class='kpi'><div class='sub cortar'{PainelHtml.Titulo(kpi.Titulo)}>{PainelHtml.E(kpi.Titulo)}</div>");
        // Before launch, the card shows the previous value and says whether that value exists;
        // there is no delta, so missing current data is never shown as a drop to zero.
        if (!atualLancado)
            html.Add("<div class='valor valor-anterior'>" + PainelFormato.Numero(kpi.Anterior) + "</div>").Add(kpi.Anterior.HasValue ? "<div class='sub'>da última visita</div>" : "<div class='sub'>sem dados lançados</div>");
        else
        {
            html.Add("<div class='valor'>" + PainelFormato.Numero(kpi.Atual) + "</div>");
            // A null result from PainelFormato.Delta is taken to mean there was no previous visit,
            // and the card shows that text instead of a delta.
            string delta = PainelFormato.Delta(kpi.Delta, kpi.Percentual);
            html.Add(delta == null ? "<div class='sub'>sem visita anterior</div>" : $"<div class='delta {PainelFormato.ClasseDelta(kpi.Delta)}'>{PainelHtml.E(delta)}</div><div class='sub'>última: {PainelFormato.Numero(kpi.Anterior)}</div>");
        }
        html.Add("</div>");
    }

    // ==================== Pessoas ====================
    static void RenderizarPessoas(PainelHtml html, VisitaFoco foco, Func<string, string, string> foto)
    {
        html.Add("<div class='painel'>");
        if (foco == null)
        {
            html.Add("<div class='vazio'>Sem congregação em foco.</div></div>");
            return;
        }
        html.Add("<div class='colunas'>");
        RenderizarGrupo(html, TituloAnciaos, foco.Anciaos, Kpi(foco, TituloAnciaos), foto);
        RenderizarGrupo(html, TituloServos, foco.Servos, Kpi(foco, TituloServos), foto);
        // The column is titled "Pioneiros", but the report total is looked up with the full
        // TituloPioneiros title.
        RenderizarGrupo(html, "Pioneiros", foco.Pioneiros, Kpi(foco, TituloPioneiros), foto);
        html.Add("</div></div>");
    }

    /// <summary>
    /// Uses the current value once values are launched, otherwise the previous visit's value. It
    /// returns null when no KPI has this exact title, and RenderizarGrupo then hides the report
    /// total.
    /// </summary>
    static double? Kpi(VisitaFoco foco, string titulo)
    {
        var kpi = foco.Kpis.FirstOrDefault(k => k.Titulo == titulo);
        return foco.AtualLancado ? kpi?.Atual : kpi?.Anterior;
    }

    static void RenderizarGrupo(PainelHtml html, string titulo, IReadOnlyList<PessoaResumo> pessoas, double? totalRelatorio, Func<string, string, string> foto)
    {
        html.Add("<div class='grupo'>").Add($"<div class='cab'><div class='titulo'>{titulo}</div><div class='contador'>{pessoas.Count}</div>");
        // The report total is shown only when it differs from the number of people by more than
        // 0.05. A report of 12 against 11 people shows "relatório: 12"; a report of 12.0 against
        // 12 people hides it.
        if (totalRelatorio.HasValue && Math.Abs(totalRelatorio.Value - pessoas.Count) > 0.05)
            html.Add($"<div class='sub relatorio'{PainelHtml.Titulo("Total informado no relatório da visita; difere do cadastro de Pessoas do Circuito.")}>relatório: {PainelFormato.Numero(totalRelatorio)}</div>");
        html.Add("</div>");
        if (pessoas.Count == 0) html.Add("<div class='vazio'>Ninguém cadastrado.</div>");
        foreach (var pessoa in pessoas)
        {
            // The whole card is clickable. The nesting is pessoa > linha (photo plus text) >
            // pessoa-texto > linha (name and chips), and the three closing divs at the end of the
            // loop close the outer three.
            html.Add("<div" + html.Clique(PainelComando.Abrir(pessoa.Alvo), "pessoa") + ">")
                .Add("<div class='linha' style='align-items:flex-start'>" + foto(pessoa.Nome, pessoa.ArquivoFoto) + "<div class='pessoa-texto'>")
                .Add("<div class='linha'>")
                .Add($"<div class='nome-pessoa cortar'{PainelHtml.Titulo(pessoa.Nome)}>{PainelHtml.E(pessoa.Nome)}</div>");
            if (pessoa.Funcao != null) html.Add("<div class='chip chip-info' style='margin-left:6px; margin-bottom:0px'>" + PainelHtml.E(pessoa.Funcao) + "</div>");
            if (!string.IsNullOrWhiteSpace(pessoa.Avaliacao))
                html.Add($"<div class='chip' style='margin-left:6px; margin-bottom:0px'{PainelHtml.Titulo("Avaliação")}>{PainelHtml.E(pessoa.Avaliacao)}</div>");
            html.Add("</div>");
            if (!string.IsNullOrWhiteSpace(pessoa.Privilegios))
                html.Add($"<div class='sub cortar'{PainelHtml.Titulo(pessoa.Privilegios)}>{PainelHtml.E(pessoa.Privilegios)}</div>");
            if (!string.IsNullOrWhiteSpace(pessoa.Telefone))
                html.Add("<div class='sub'>" + PainelHtml.E(pessoa.Telefone) + (pessoa.WhatsApp ? " · WhatsApp" : string.Empty) + "</div>");
            if (!string.IsNullOrWhiteSpace(pessoa.Potencial))
                html.Add($"<div class='sub cortar'{PainelHtml.Titulo(pessoa.Potencial)}>Potencial: {PainelHtml.E(pessoa.Potencial.ReplaceLineEndings(" "))}</div>");
            if (!string.IsNullOrWhiteSpace(pessoa.Comentarios))
                html.Add($"<div class='sub cortar'{PainelHtml.Titulo(pessoa.Comentarios)}>Comentários: {PainelHtml.E(pessoa.Comentarios.ReplaceLineEndings(" "))}</div>");
            // The chip shows only the number of complex subjects; the tooltip lists them one per
            // line.
            if (pessoa.Assuntos.Count > 0)
                html.Add($"<div class='linha' style='margin-top:3px'><div class='chip chip-pend'{PainelHtml.Titulo(string.Join("\n", pessoa.Assuntos))}>⚠ {pessoa.Assuntos.Count} assunto(s) complexo(s)</div></div>");
            html.Add("</div></div></div>");
        }
        html.Add("</div>");
    }

    // ==================== Estatísticas (gráficos) ====================
    static ChartControl CriarGrafico(string titulo)
    {
        // Builds a chart with a bold title at index 0 and a hidden subtitle at index 1.
        // DefinirSubtitulo depends on this order.
        var grafico = new ChartControl
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            AutoLayout = false
        };
        grafico.BorderOptions.Visibility = DefaultBoolean.False;
        grafico.CrosshairEnabled = DefaultBoolean.True;
        // A legenda fica acima da área do gráfico, para não cobrir os rótulos
        grafico.Legend.Visibility = DefaultBoolean.True;
        grafico.Legend.AlignmentHorizontal = LegendAlignmentHorizontal.Right;
        grafico.Legend.AlignmentVertical = LegendAlignmentVertical.TopOutside;
        grafico.Legend.Direction = LegendDirection.LeftToRight;
        grafico.Legend.Border.Visibility = DefaultBoolean.False;
        grafico.Legend.BackColor = System.Drawing.Color.Transparent;
        grafico.EmptyChartText.Text = "Sem dados lançados";
        grafico.Titles.Add(new ChartTitle
        {
            Text = titulo,
            Alignment = System.Drawing.StringAlignment.Near,
            Font = new System.Drawing.Font("Segoe UI", 10, System.Drawing.FontStyle.Bold),
            Indent = 2
        });
        // Subtítulo: começa oculto e só aparece quando preenchido
        grafico.Titles.Add(new ChartTitle
        {
            Alignment = System.Drawing.StringAlignment.Near,
            Font = new System.Drawing.Font("Segoe UI", 8.25f),
            Indent = 0,
            Visibility = DefaultBoolean.False
        });
        return grafico;
    }

    static void DefinirSubtitulo(ChartControl grafico, string texto)
    {
        // Titles[1] is the subtitle CriarGrafico adds second. A null or blank text hides it
        // instead of leaving an empty line.
        var subtitulo = grafico.Titles[1];
        subtitulo.Text = texto ?? string.Empty;
        subtitulo.Visibility = string.IsNullOrWhiteSpace(texto) ? DefaultBoolean.False : DefaultBoolean.True;
    }

    void PreencherEvolucao(VisitaFoco foco)
    {
        // The series are cleared first, so stale lines disappear even when the method returns
        // early for lack of data.
        graficoEvolucao.Series.Clear();
        if (foco == null || foco.Evolucao.Count == 0) return;
        var publicadores = new Series("Publicadores ativos", ViewType.Line);
        var assistencia = new Series("Assistência média (FS)", ViewType.Line);
        foreach (var ponto in foco.Evolucao)
        {
            // Both series use the same month/year label for each point and are placed on a
            // qualitative axis, so a month missing in one series does not shift the other.
            string rotulo = PainelFormato.Data(ponto.Data, "MM/yyyy");
            // A point is skipped when its value is missing, so the two series can end up with
            // different numbers of points.
            if (ponto.Publicadores.HasValue) publicadores.Points.Add(new SeriesPoint(rotulo, ponto.Publicadores.Value));
            if (ponto.AssistenciaFimSemana.HasValue) assistencia.Points.Add(new SeriesPoint(rotulo, ponto.AssistenciaFimSemana.Value));
        }
        // If neither series got a point, nothing is added and the chart shows its "Sem dados
        // lançados" text.
        if (publicadores.Points.Count == 0 && assistencia.Points.Count == 0) return;
        foreach (var serie in new[] { publicadores, assistencia })
        {
            serie.ArgumentScaleType = ScaleType.Qualitative;
            // The cast holds because both series were created with ViewType.Line.
            var linha = (LineSeriesView)serie.View;
            linha.LineStyle.Thickness = 2;
            linha.MarkerVisibility = DefaultBoolean.True;
            linha.LineMarkerOptions.Size = 8;
        }
        graficoEvolucao.Series.AddRange([publicadores, assistencia]);
        // The Y axis is not forced to start at zero, so small changes in counts in the hundreds
        // stay visible.
        if (graficoEvolucao.Diagram is XYDiagram diagrama)
            diagrama.AxisY.WholeRange.AlwaysShowZeroLevel = false;
        // Colours are applied after the series are added, because AplicarCores only walks the
        // series already in each chart.
        AplicarCores();
    }

    /// <summary>
    /// For both charts, the first series gets Serie1 and every later series gets Serie2. Line
    /// markers take the same colour without a border. PainelCores is read again on every call, so a
    /// style change picks up the current values.
    /// </summary>
    void AplicarCores()
    {
        foreach (var grafico in new[] { graficoAssistencia, graficoEvolucao })
        {
            for (int idx = 0; idx < grafico.Series.Count; idx++)
            {
                var cor = idx == 0 ? PainelCores.Serie1 : PainelCores.Serie2;
                grafico.Series[idx].View.Color = cor;
                if (grafico.Series[idx].View is LineSeriesView linha)
                {
                    linha.LineMarkerOptions.Color = cor;
                    linha.LineMarkerOptions.BorderVisible = false;
                }
            }
        }
    }

    void LookAndFeel_StyleChanged(object sender, EventArgs e) => AplicarCores();

    // ==================== Comparativo ====================
    void ConfigurarComparativo()
    {
        // The grid is read-only, without group panel, row indicator, grouping by the user or
        // embedded navigator; only the fixed grouping by type remains.
        var view = viewComparativo;
        view.OptionsBehavior.Editable = false;
        view.OptionsView.ShowGroupPanel = false;
        view.OptionsView.ShowIndicator = false;
        view.OptionsView.ShowGroupedColumns = false;
        view.OptionsView.ColumnAutoWidth = true;
        view.OptionsSelection.EnableAppearanceFocusedCell = false;
        view.OptionsCustomization.AllowGroup = false;
        view.OptionsMenu.EnableGroupPanelMenu = false;
        gridComparativo.UseEmbeddedNavigator = false;

        var colunaGrupo = view.Columns.AddField("Grupo");
        colunaGrupo.Caption = "Tipo";
        // Rows are grouped by the Grupo key. The column itself is hidden because
        // ShowGroupedColumns is false.
        colunaGrupo.GroupIndex = 0;
        // O grupo agrupa por uma chave (ordem|tipo) para manter a ordem dos tipos,
        // mas escreve só o tipo
        view.GroupFormat = "{1}";
        var colunaOrdem = view.Columns.AddField("Ordem");
        // The hidden Ordem column sorts rows within each group. The groups themselves sort by the
        // key string, whose zero-padded prefix gives numeric order.
        colunaOrdem.SortIndex = 0;
        colunaOrdem.Visible = false;

        AdicionarColuna("Atividade", "Atividade", 260);
        AdicionarColuna("Anterior", "Última visita", 90).AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
        AdicionarColuna("Atual", "Atual", 90).AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
        AdicionarColuna("Variacao", "Variação", 120).AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;

        view.CustomColumnDisplayText += (_, e) =>
        {
            if (e.Column == colunaGrupo && e.Value is string chave && nomesGrupos.TryGetValue(chave, out var nome))
                e.DisplayText = nome;
        };
        view.RowCellStyle += (_, e) =>
        {
            if (e.Column.FieldName != "Variacao" || view.GetRow(e.RowHandle) is not LinhaComparativo linha) return;
            // Variations above 0.05 are coloured as success and below -0.05 as critical; smaller
            // or null deltas keep the default colour.
            if (linha.Delta > 0.05) e.Appearance.ForeColor = DevExpress.LookAndFeel.DXSkinColors.FillColors.Success;
            else if (linha.Delta < -0.05) e.Appearance.ForeColor = DevExpress.LookAndFeel.DXSkinColors.ForeColors.Critical;
        };
    }

    /// <summary>
    /// Adds a visible column bound to a LinhaComparativo property. Every header except the one for
    /// Atividade is right-aligned to match the numbers in its cells.
    /// </summary>
    GridColumn AdicionarColuna(string campo, string titulo, int largura)
    {
        var coluna = viewComparativo.Columns.AddVisible(campo, titulo);
        coluna.Width = largura;
        if (campo != "Atividade")
            coluna.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Far;
        return coluna;
    }

    // Chave do grupo (ordem|tipo) e nome legível (tipo)
    readonly Dictionary<string, string> nomesGrupos = [];

    void PreencherComparativo(VisitaFoco foco)
    {
        // Cleared before rebuilding, so keys from the previous focus do not linger.
        nomesGrupos.Clear();
        var linhas = (foco?.Comparativo ?? Array.Empty<IndicadorComparativo>())
            .Select(c =>
            {
                // With OrdemTipo 3 and Tipo "Reuniões", the key is "000003|Reuniões", which sorts
                // before "000010|…". Without the padding, "10" would sort before "3".
                string chave = $"{c.OrdemTipo:D6}|{c.Tipo}";
                nomesGrupos[chave] = c.Tipo;
                return new LinhaComparativo
            {
                Grupo = chave,
                Tipo = c.Tipo,
                Ordem = c.Ordem,
                Atividade = c.Atividade,
                Anterior = PainelFormato.Numero(c.Anterior),
                Atual = PainelFormato.Numero(c.Atual),
                Variacao = PainelFormato.Delta(c.Delta, c.Percentual) ?? string.Empty,
                Delta = c.Delta
                };
            })
            .ToList();
        // A null focus binds an empty list. Groups exist only after binding, so ExpandAllGroups
        // must run after the DataSource is set.
        gridComparativo.DataSource = linhas;
        viewComparativo.ExpandAllGroups();
    }

    /// <summary>
    /// The property names must match the field names given to AddField and AddVisible, or those
    /// columns stay empty.
    /// </summary>
    sealed class LinhaComparativo
    {
        public string Grupo { get; init; }
        public string Tipo { get; init; }
        public int Ordem { get; init; }
        public string Atividade { get; init; }
        public string Anterior { get; init; }
        public string Atual { get; init; }
        public string Variacao { get; init; }
        /// <summary>
        /// Delta has no column; RowCellStyle reads it through GetRow to colour the Variacao cell.
        /// </summary>
        public double? Delta { get; init; }
    }

    // ==================== Estilos (usam as cores configuradas) ====================
    const string EstilosVisita = @"
.aviso{padding:6px 10px; border-radius:6px; background-color:@Warning/0.16; margin-bottom:10px; flex-wrap:wrap}
.nome{font-size:18px; font-weight:bold; margin-left:6px; padding:0px 4px; border-radius:4px}
.info{margin-top:6px; flex-wrap:wrap}
.rotulo{color:$TextoSecundario; margin-right:4px}
.pessoa-link{padding:0px 3px; border-radius:4px; margin-right:4px}
.foto{width:24px; height:24px; margin-right:4px}
.discursos{display:flex; flex-direction:row; margin-top:6px}
.disc{flex-grow:1; flex-basis:0; min-width:0; margin-right:10px}
.chips{display:flex; flex-direction:row; flex-wrap:wrap; margin-top:8px}
.obs{margin-top:4px; color:$TextoSecundario}
.separador{margin-top:12px; margin-bottom:8px; border-top:1px solid @Gray/0.25}
.kpis{display:flex; flex-direction:row; gap:8px}
.kpi{flex-grow:1; flex-basis:0; min-width:96px; background-color:@Window; border:1px solid @Gray/0.3; border-radius:8px; padding:6px 10px}
.valor{font-size:22px; font-weight:bold}
.valor-anterior{color:$TextoSecundario}
.delta{font-size:12px; font-weight:bold}
";

    /// <summary>
    /// The .foto size here matches TamanhoFoto. pessoa-texto can shrink to zero width so that long
    /// names and notes are cut off instead of widening the column.
    /// </summary>
    const string EstilosPessoas = @"
.colunas{display:flex; flex-direction:row; gap:10px}
.grupo{flex-grow:1; flex-basis:0; min-width:0}
.pessoa{padding:6px 8px; border-radius:6px; border-bottom:1px solid @Gray/0.15}
.nome-pessoa{font-weight:bold}
.foto{width:32px; height:32px; margin-right:8px; flex-shrink:0}
.pessoa-texto{flex-grow:1; flex-shrink:1; min-width:0}
.relatorio{margin-left:6px}
";
}
