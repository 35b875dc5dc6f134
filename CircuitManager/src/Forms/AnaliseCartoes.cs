using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using DevExpress.XtraTreeList;
using DevExpress.XtraVerticalGrid;
using Microsoft.Data.Sqlite;

namespace CircuitManager.Forms;

/// <summary>
/// Assistente de análise dos cartões da visita: lê os cartões (exportação do Hourglass, do TSWin ou do
/// Secretário da Congregação, cartões S-21 em PDF e os totais S-21/S-88 em PDF) no <see cref="CartaoManager"/>,
/// mostra a árvore das etiquetas, a visão geral e os alertas, e devolve as etiquetas e os lançamentos do período
/// para a visita.
/// </summary>
public class AnaliseCartoes : XtraForm
{

    private readonly Visita visita;
    private readonly CartaoManager cartoes = new();
    private readonly TreeList arvore = new() { Dock = DockStyle.Left, Width = 380, KeyFieldName = "Id", ParentFieldName = "IdParent", ImageIndexFieldName = "ImageIndex" };
    private readonly PropertyGridControl propriedades = new() { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
    private readonly GridControl relatorios = new() { Dock = DockStyle.Bottom, Height = 220 };
    private readonly VisaoGeralControl visaoGeral = new() { Dock = DockStyle.Fill };
    private readonly AlertasControl alertas = new() { Dock = DockStyle.Fill };
    private readonly MemoEdit avisos = new() { Dock = DockStyle.Fill };
    private readonly LabelControl situacao = new() { Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(6, 0, 0, 0) };
    private readonly XtraTabControl abas = new() { Dock = DockStyle.Fill };
    private readonly XtraTabPage abaCartoes = new() { Text = "Cartões" }, abaAvisos = new() { Text = "Avisos" };
    private List<Etiqueta> etiquetas = [];

    /// <summary>Refaz a última leitura de publicadores quando o período muda (os cartões dependem dele).</summary>
    private Action recarregar;

    public AnaliseCartoes(Visita visita)
    {
        this.visita = visita;
        Text = $"Análise de cartões — {visita.Congregacao?.Nome ?? "visita"}";
        StartPosition = FormStartPosition.CenterParent;
        Size = new Size(1100, 720);

        // The period is the visit's: the six months before the month of the visit. A visit without a date
        // takes the last six months closed, as CartaoManager.ShowDataLastReport does.
        IReadOnlyList<DateTime> meses = LancamentosVisita.MesesDaVisita(visita.Data);
        cartoes.Inicio = meses.Count > 0 ? meses[0] : DateTime.Today.AddMonths(-6);
        cartoes.Fim = meses.Count > 0 ? meses[^1] : DateTime.Today.AddMonths(-1);

        relatorios.MainView = new GridView(relatorios) { OptionsBehavior = { Editable = false }, OptionsView = { ShowGroupPanel = false } };
        avisos.Properties.ReadOnly = true;

        // Docked from the last added: the tree on the left, the splitter beside it, the person on the rest.
        abaCartoes.Controls.Add(propriedades);
        abaCartoes.Controls.Add(relatorios);
        abaCartoes.Controls.Add(new Splitter { Dock = DockStyle.Left });
        abaCartoes.Controls.Add(arvore);
        XtraTabPage abaVisao = new() { Text = "Visão geral" }, abaAlertas = new() { Text = "Alertas" };
        abaVisao.Controls.Add(visaoGeral);
        abaAlertas.Controls.Add(alertas);
        abaAvisos.Controls.Add(avisos);
        abas.TabPages.AddRange([abaCartoes, abaVisao, abaAlertas, abaAvisos]);

        FlowLayoutPanel comandos = new() { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
        comandos.Controls.AddRange(
        [
            Botao("Importar arquivo...", ImportarArquivo, "Exportação do Hourglass (.json), do TSWin (.zip/.xml) ou do Secretário da Congregação (cópia interna ou planilhas .xlsx)"),
            Botao("Cartões S-21 (PDF)...", AbrirPastaCartoes, "Pasta com os cartões S-21 dos publicadores"),
            Botao("Totais S-21/S-88 (PDF)...", AbrirPastaTotais, "Pasta com os cartões de totais (S-21 dos grupos) e de assistência (S-88)"),
            Botao("Período...", EscolherPeriodo, "Meses analisados"),
            Botao("Reclassificar", () => Analisar(manual: false), "Refaz Ativos, Irregulares, Inativos e Dirigem estudos pelos relatórios"),
            Botao("Limpar totais", () => { cartoes.LimparImportacao(); Atualizar(); }, "Descarta os totais mensais e a assistência lidos")
        ]);
        PanelControl barraSituacao = new() { Dock = DockStyle.Top, Height = 28, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
        barraSituacao.Controls.Add(situacao);

        SimpleButton transpor = new() { Text = "Transpor", Dock = DockStyle.Right, Width = 110 };
        SimpleButton cancelar = new() { Text = "Cancelar", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right, Width = 110 };
        transpor.Click += (_, _) => Transpor();
        PanelControl rodape = new() { Dock = DockStyle.Bottom, Height = 36, BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder };
        rodape.Controls.Add(transpor);
        rodape.Controls.Add(cancelar);
        CancelButton = cancelar;

        Controls.Add(abas);
        Controls.Add(barraSituacao);
        Controls.Add(comandos);
        Controls.Add(rodape);

        arvore.FocusedNodeChanged += (_, e) => Mostrar((e.Node?.Tag as TreeCartao)?.DataObject as Publicador);
        alertas.PessoaEscolhida += Focar;
        Atualizar();
    }

    /// <summary>As etiquetas da última análise; nenhuma enquanto não há publicadores lidos.</summary>
    public IEnumerable<Etiqueta> Etiquetas => cartoes.Publicadores.Count == 0 ? [] : etiquetas;

    /// <summary>Os totais, a assistência e a soma dos cartões nos meses do período, ou null se nada foi lido.</summary>
    public LancamentosImportados? Lancamentos => cartoes.LancamentosDoPeriodo();

    public IReadOnlyList<string> Avisos => avisos.Text.Split(["\r\n"], StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Lê uma exportação (o sistema pelo tipo do arquivo) e a carrega como os cartões do período. Várias planilhas do
    /// Secretário da Congregação são juntadas numa só.
    /// </summary>
    public void Importar(params string[] arquivos)
    {
        ImportacaoCartoes importacao = Ler(arquivos);
        List<string> lidos = [.. importacao.Avisos];
        Carregar(() =>
        {
            cartoes.CarregarImportacao(importacao, PastaVisita("Cartões"), arvore);
            cartoes.FonteImportacao = importacao.Sistema;
            cartoes.ArquivoImportacao = string.Join(";", arquivos);
        }, lidos);
        recarregar = () => Importar(arquivos);
    }

    public static ImportacaoCartoes Ler(params string[] arquivos)
    {
        string arquivo = arquivos[0];
        switch (Path.GetExtension(arquivo).ToLowerInvariant())
        {
            case ".json":
                return HourglassImportador.Ler(File.ReadAllText(arquivo));
            case ".zip" or ".xml" or ".csv":
                return TswinImportador.Ler(arquivo);
            case ".xlsx":
                return ServiceSecretaryImportador.Converter(ServiceSecretaryDados.JuntarPlanilhas(arquivos.Select(a =>
                {
                    using FileStream fluxo = File.OpenRead(a);
                    return ServiceSecretaryDados.LerPlanilha(fluxo);
                }).ToList()));
        }

        // Anything else must be the Secretary's internal copy, an SQLite database.
        byte[] cabecalho = new byte[16];
        using (FileStream fluxo = File.OpenRead(arquivo))
        {
            fluxo.Read(cabecalho, 0, cabecalho.Length);
        }
        if (Encoding.ASCII.GetString(cabecalho) != "SQLite format 3\0")
        {
            throw new ImportacaoFormatoException("Formato não reconhecido: escolha a exportação do Hourglass (.json), do TSWin (.zip ou .xml) ou do Secretário da Congregação (cópia interna ou planilhas .xlsx).");
        }
        using SqliteConnection conexao = new($"Data Source={arquivo};Mode=ReadOnly;Pooling=False");
        conexao.Open();
        return ServiceSecretaryImportador.Converter(ServiceSecretaryDados.LerBanco(conexao));
    }

    /// <summary>Lê os cartões S-21 (em PDF) de uma pasta, um publicador por arquivo.</summary>
    public void CarregarPastaCartoes(string pasta)
    {
        Carregar(() =>
        {
            cartoes.LimparImportacao();
            cartoes.Publicadores = Directory.GetFiles(pasta, "*.pdf").OrderBy(a => a)
                .Select(a => new Publicador { Nome = Path.GetFileNameWithoutExtension(a), PrimeiroCartao = new CartaoPublicador { FileName = a } })
                .ToList();
            cartoes.PastaCartoes = pasta;
            cartoes.FonteImportacao = null;
            cartoes.ArquivoImportacao = null;
            cartoes.ReadFiles(arvore);
        }, []);
        recarregar = () => CarregarPastaCartoes(pasta);
    }

    /// <summary>Junta aos totais e à assistência o que os cartões de totais (S-21 dos grupos) e os S-88 de uma pasta dizem.</summary>
    public void CarregarPastaTotais(string pasta)
    {
        LeituraTotalizacao leitura = TotalizacaoPdf.LerPasta(pasta);
        foreach (TotalLido total in leitura.Totais)
        {
            cartoes.TotaisMensais = TotalizacaoCartoes.ComGrupo(cartoes.TotaisMensais, total.Mes, total.Categoria, total.Valores);
        }
        cartoes.Assistencias = TotalizacaoCartoes.ComAssistencia(cartoes.Assistencias, leitura.Assistencia);
        cartoes.Origem ??= "Cartões em PDF";
        avisos.Text = string.Join("\r\n", leitura.Avisos.Prepend($"{leitura.Arquivos} cartão(ões) de totais lido(s) em {pasta}."));
        Atualizar();
    }

    /// <summary>Troca os publicadores mantendo as marcações à mão dos que já estavam (potencial, surdo, EBCC...).</summary>
    private void Carregar(Action ler, List<string> lidos)
    {
        List<Publicador> anteriores = [.. cartoes.Publicadores];
        ler();
        MarcacoesPublicador.Copiar(anteriores, cartoes.Publicadores);
        avisos.Text = string.Join("\r\n", lidos);
        Analisar(manual: false);
    }

    /// <summary>manual: as situações marcadas à mão valem; senão Ativos, Irregulares, Inativos e estudos vêm dos relatórios.</summary>
    public void Analisar(bool manual)
    {
        etiquetas = cartoes.Analisar(arvore, manual);
        MontarArvore();
        Atualizar();
    }

    /// <summary>
    /// Lays CartaoManager.Tree out again node by node, nested by IdParent, each node keeping its TreeCartao in Tag:
    /// the stand-in's bound TreeList only finds browsable key fields, and TreeCartao's Id and IdParent are not.
    /// </summary>
    private void MontarArvore()
    {
        arvore.DataSource = null;
        arvore.BeginUnboundLoad();
        ILookup<string, TreeCartao> filhos = cartoes.Tree.ToLookup(t => t.IdParent ?? string.Empty);
        void Incluir(TreeCartao item, DevExpress.XtraTreeList.Nodes.TreeListNode pai)
        {
            DevExpress.XtraTreeList.Nodes.TreeListNode no = arvore.AppendNode(new object[] { item.Name }, pai);
            no.Tag = item;
            no.ImageIndex = item.ImageIndex;
            foreach (TreeCartao filho in filhos[item.Id])
            {
                Incluir(filho, no);
            }
        }
        foreach (TreeCartao raiz in filhos[string.Empty])
        {
            Incluir(raiz, null);
        }
        arvore.EndUnboundLoad();
    }

    private void Atualizar()
    {
        int publicadores = cartoes.Publicadores.Count(p => !p.Removido);
        situacao.Text = $"{cartoes.Origem ?? cartoes.PastaCartoes ?? "Nenhum cartão lido"} · {publicadores} publicador(es) · "
            + $"{cartoes.TotaisMensais.Count} mês(es) com totais · período de {cartoes.Inicio:MMMM/yyyy} a {cartoes.Fim:MMMM/yyyy}";
        abaAvisos.Text = avisos.Text.Length == 0 ? "Avisos" : $"Avisos ({Avisos.Count})";
        double? ativosAnterior = CatalogoAtividades.Linha(visita.VisitaAnterior, "Geral", "Ativos")?.Valor;
        Panorama panorama = PanoramaCongregacao.Montar(cartoes.Publicadores, cartoes.TotaisMensais, cartoes.Assistencias,
            cartoes.Inicio, cartoes.Fim, ativosAnterior);
        visaoGeral.Atualizar(panorama);
        alertas.Atualizar(panorama);
    }

    private void Mostrar(Publicador publicador)
    {
        propriedades.SelectedObject = publicador;
        relatorios.DataSource = publicador?.Relatorios.OrderBy(r => r.Mes).ToList();
    }

    private void Focar(Publicador publicador)
    {
        abas.SelectedTab = abaCartoes;
        arvore.FocusedNode = arvore.FindNode(n => n.Tag is TreeCartao { IdParent: "Todos" } no && no.DataObject == publicador);
    }

    private void Transpor()
    {
        // The stored situations count, so the marks changed by hand in the grid reach the visit.
        Analisar(manual: true);
        if (Lancamentos is { } lancamentos)
        {
            using PreviaTransposicaoForm previa = new(LancamentosVisita.Prever(visita, lancamentos));
            if (previa.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
        }
        DialogResult = DialogResult.OK;
    }

    private void ImportarArquivo()
    {
        using OpenFileDialog dialogo = new()
        {
            Title = "Importar cartões",
            Multiselect = true,
            Filter = "Exportações de cartões|*.json;*.zip;*.xml;*.xlsx;*.db;*.sqlite;*.bak|Hourglass (*.json)|*.json|TSWin (*.zip;*.xml)|*.zip;*.xml|"
                + "Secretário da Congregação (planilhas *.xlsx)|*.xlsx|Todos os arquivos|*.*"
        };
        if (dialogo.ShowDialog(this) == DialogResult.OK)
        {
            Executar(() => Importar(dialogo.FileNames));
        }
    }

    private void AbrirPastaCartoes()
    {
        if (EscolherPasta(cartoes.PastaCartoes) is { } pasta)
        {
            Executar(() => CarregarPastaCartoes(pasta));
        }
    }

    private void AbrirPastaTotais()
    {
        if (EscolherPasta(null) is { } pasta)
        {
            Executar(() => CarregarPastaTotais(pasta));
        }
    }

    private void EscolherPeriodo()
    {
        DatasControl datas = new(cartoes.Inicio, cartoes.Fim);
        if (XtraDialog.Show(this, datas, "Parâmetro de Datas", MessageBoxButtons.OKCancel) != DialogResult.OK)
        {
            return;
        }
        if (datas.Fim < datas.Inicio)
        {
            XtraMessageBox.Show(this, "O fim do período vem antes do início.", "Período", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        cartoes.Inicio = datas.Inicio;
        cartoes.Fim = datas.Fim;
        Executar(recarregar ?? (() => Analisar(manual: false)));
    }

    private string EscolherPasta(string inicial)
    {
        using FolderBrowserDialog dialogo = new() { SelectedPath = inicial ?? string.Empty };
        return dialogo.ShowDialog(this) == DialogResult.OK ? dialogo.SelectedPath : null;
    }

    private void Executar(Action acao)
    {
        try
        {
            Cursor = Cursors.WaitCursor;
            acao();
            if (avisos.Text.Length > 0)
            {
                abas.SelectedTab = abaAvisos;
            }
        }
        catch (Exception e) when (e is ImportacaoFormatoException or IOException or UnauthorizedAccessException or SqliteException
            or InvalidDataException or NotImplementedException or InvalidOperationException)
        {
            XtraMessageBox.Show(this, e.Message, "Não foi possível ler", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    private SimpleButton Botao(string texto, Action acao, string dica)
    {
        SimpleButton botao = new() { Text = texto, AutoSize = true, ToolTip = dica };
        botao.Click += (_, _) => acao();
        return botao;
    }

    /// <summary>A pasta da visita (só com congregação: as visitas sem ela dividem uma pasta só).</summary>
    private string PastaVisita(string nome) =>
        Path.Combine(visita.Congregacao == null ? Path.Combine(Path.GetTempPath(), "CircuitManager", visita.Oid.ToString("N")) : visita.DiretorioCongregacaoVisita(), nome);
}
