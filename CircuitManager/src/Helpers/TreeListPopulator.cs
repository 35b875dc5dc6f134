using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CircuitManager.Helpers
{
	/// <summary>
	/// Fills a tree list from a scanned folder. Each node's Tag holds the full path of its folder
	/// or PDF file.
	/// </summary>
	public class TreeListPopulator
	{
		public static void PopulateTreeList(TreeList treeList, PdfDirectoryScanner.PdfFolder rootFolder)
		{
			// Nodes and columns are rebuilt inside one unbound-load batch, so the tree is not
			// redrawn until EndUnboundLoad.
			treeList.BeginUnboundLoad();
			treeList.Nodes.Clear();
			treeList.Columns.Clear();

			// Cria uma coluna "virtual" para exibição apenas, já que PdfFolder não é a fonte de dados principal do binding tradicional
			var col = treeList.Columns.Add();
			col.Caption = "Nome";
			col.Visible = true;
			col.FieldName = "Nome"; // Campo simbólico para display

			treeList.Appearance.Row.ForeColor = Color.Black;
			treeList.Appearance.Row.Font = new Font("Segoe UI", 9);
			treeList.Appearance.SelectedRow.Font = new Font("Segoe UI", 9, FontStyle.Bold);
			treeList.RowHeight = 20;

			// Adiciona o nó raiz
			AddFolderToTree(treeList, null, rootFolder);

			treeList.EndUnboundLoad();
		}

		private static void AddFolderToTree(TreeList treeList, TreeListNode parentNode, PdfDirectoryScanner.PdfFolder folder)
		{
			// Cria o nó para a pasta
			// Usamos AppendNode com VALORES de colunas e depois setamos o Tag para manter a rastreabilidade do caminho
			var folderNode = treeList.AppendNode(new object[] { folder.Name }, parentNode);
			folderNode.Tag = folder.FullPath; // Guarda o caminho na memória, invisível na coluna

			folderNode.ImageIndex = folderNode.SelectImageIndex = 0; // Ícone de pasta

			// The root node is shown as "Circuit Manager" with icon 3 rather than its folder name.
			if (parentNode == null)
			{
				// Mantém a regra de ouro: a raiz é "Circuit Manager"
				folderNode.SetValue("Nome", "Circuit Manager");
				folderNode.ImageIndex = folderNode.SelectImageIndex = 3;
			}

			// Adiciona os arquivos PDF como nós filhos
			foreach (var file in folder.PdfFiles)
			{
				var fileName = Path.GetFileName(file);
				var fileNode = treeList.AppendNode(new object[] { fileName }, folderNode);
				fileNode.Tag = file; // O Tag guarda o path completo do arquivo
				fileNode.ImageIndex = 1; // Ícone de PDF
				fileNode.SelectImageIndex = 2;
			}

			// Adiciona as subpastas
			foreach (var subFolder in folder.SubFolders)
			{
				AddFolderToTree(treeList, folderNode, subFolder);
			}
		}

		/// <summary>
		/// The argument is matched against the full path stored in Tag, ignoring case, and not
		/// against the displayed name.
		/// </summary>
		public static void FindFile(TreeList treeList, string nomeArquivoOuPasta)
		{
			// Busca recursiva pelo nó que tenha o Tag igual ao caminho do arquivo
			var node = FindNodeByName(treeList.Nodes, nomeArquivoOuPasta);
			if (node != null)
			{
				ExpandParents(node);
				node.Expanded = true;

				// For a folder, focus moves to its first child. If the folder has none,
				// FirstOrDefault gives null and focus is cleared.
				if (Path.GetExtension(nomeArquivoOuPasta).ToLower() != ".pdf")
					node = node.Nodes.FirstOrDefault();

				treeList.FocusedNode = node;
				treeList.SelectNode(node);
			}
			else
				DevExpress.XtraEditors.XtraMessageBox.Show("Arquivo ou pasta não encontrado.", "Busca", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Depth-first search that returns the first match in tree order.
		/// </summary>
		private static TreeListNode FindNodeByName(TreeListNodes nodes, string filename)
		{
			foreach (TreeListNode node in nodes)
			{
				// Verifica no Tag, onde guardamos o caminho real
				if ((node.Tag as string) is string checkPath && checkPath.Equals(filename, StringComparison.OrdinalIgnoreCase))
					return node;

				var found = FindNodeByName(node.Nodes, filename);
				if (found != null)
					return found;
			}
			return null;
		}

		private static void ExpandParents(TreeListNode node)
		{
			var parent = node.ParentNode;
			while (parent != null)
			{
				parent.Expanded = true;
				parent = parent.ParentNode;
			}
		}
	}
}
