using System;
using System.IO;
using CircuitManager.Helpers;
using CircuitManager.Module.Helpers;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraPdfViewer;

namespace CircuitManager.Forms;

/// <summary>
/// Visualizador de PDF do programa, para um arquivo ou uma pasta. À esquerda, a árvore dos PDFs da pasta do programa
/// (<see cref="PdfDirectoryScanner"/>, com a raiz "Circuit Manager"); nela fica escolhido o arquivo pedido, ou o primeiro
/// item da pasta pedida, e o escolhido aparece no visualizador.
/// </summary>
public class PDFViewerForm : XtraForm
{
    private readonly FolderTreeList arvore = new() { Dock = DockStyle.Left, Width = 300 };
    private readonly PdfViewer visualizador = new() { Dock = DockStyle.Fill };
    private readonly FileInfoPDF arquivo = new();
    private readonly BarButtonItem nome = new(), data = new(), tamanho = new(), editar = new() { Caption = "Editar" }, pasta = new() { Hint = "Abrir a pasta" };

    public PDFViewerForm(string fileOrFolder)
    {
        Text = "Documentos - Circuit Manager";
        Size = new Size(1100, 720);
        StartPosition = FormStartPosition.CenterScreen;

        // A árvore parte da pasta do programa; um caminho fora dela traz a árvore da sua própria pasta.
        string raiz = Util.AppData();
        if (!Path.GetFullPath(fileOrFolder).StartsWith(Path.GetFullPath(raiz) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            raiz = Directory.Exists(fileOrFolder) ? fileOrFolder : Path.GetDirectoryName(fileOrFolder);
        var pastas = PdfDirectoryScanner.Scan(raiz) ?? new PdfDirectoryScanner.PdfFolder { Name = Path.GetFileName(raiz), FullPath = raiz };

        RibbonStatusBar barra = new();
        foreach (var item in new[] { nome, data, tamanho, editar })
            barra.ItemLinks.Add(item);
        pasta.Alignment = BarItemLinkAlignment.Right;
        barra.ItemLinks.Add(pasta);
        arquivo.PropertyChanged += (_, _) => Atualizar();
        Atualizar();

        editar.ItemClick += (_, _) => Editar(arquivo.File.FullName);
        pasta.ItemClick += (_, _) => UtilWin.ProcessPathStart(arquivo.Folder.FullName);
        arvore.FocusedNodeChanged += (_, e) => Mostrar(e.Node?.Tag as string);

        Controls.Add(visualizador);
        Controls.Add(new Splitter { Dock = DockStyle.Left });
        Controls.Add(arvore);
        Controls.Add(barra);

        TreeListPopulator.PopulateTreeList(arvore, pastas);
        TreeListPopulator.FindFile(arvore, fileOrFolder);
    }

    /// <summary>Um nó de arquivo mostra o PDF; um nó de pasta deixa o visualizador vazio e só a pasta na barra.</summary>
    private void Mostrar(string caminho)
    {
        if (caminho != null && File.Exists(caminho))
        {
            visualizador.LoadDocument(caminho);
            arquivo.File = new FileInfo(caminho);
            return;
        }
        visualizador.CloseDocument();
        arquivo.File = null;
        arquivo.Folder = caminho == null ? null : new DirectoryInfo(caminho);
    }

    private void Atualizar()
    {
        nome.Caption = arquivo.FileName ?? "";
        data.Caption = arquivo.LastWriteTime ?? "";
        tamanho.Caption = arquivo.FileSize;
        nome.Visibility = data.Visibility = tamanho.Visibility = editar.Visibility = arquivo.Visibility;
        pasta.Caption = arquivo.FolderName ?? "";
        pasta.Enabled = arquivo.FolderEnabled;
    }

    /// <summary>
    /// O PDF que <see cref="PdfDocumentHelper.EditFast"/> aceita abre no editor rápido, e volta recarregado quando
    /// salvo; os demais abrem no programa de PDF do sistema.
    /// </summary>
    private void Editar(string caminho)
    {
        if (new PdfDocumentHelper().EditFast(caminho) == DialogResult.Yes)
        {
            using var editor = new PdfFastEditorForm(caminho);
            if (editor.ShowDialog(this) == DialogResult.OK)
                Mostrar(caminho);
        }
        else
            UtilWin.ProcessPathStart(caminho);
    }
}
