using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace CircuitManager.Helpers
{
	public class PdfDirectoryScanner
	{
		public class PdfFolder
		{
			public string Name { get; set; }
			public string FullPath { get; set; }
			public List<string> PdfFiles { get; set; } = new List<string>();
			public List<PdfFolder> SubFolders { get; set; } = new List<PdfFolder>();
		}

		public static PdfFolder Scan(string rootPath)
		{
			return ScanFolder(rootPath);
		}

		/// <summary>
		/// Returns null when the path does not exist or when no PDF is found anywhere beneath it,
		/// so empty branches never reach the tree.
		/// </summary>
		private static PdfFolder ScanFolder(string path)
		{
			// Only the leading and trailing spaces of the path are trimmed. The trimmed value is
			// also stored as FullPath.
			path = path.Trim();
			if (!Directory.Exists(path))
				return null;
			var folder = new PdfFolder
			{
				Name = Path.GetFileName(path),
				FullPath = path
			};

			// Adiciona os arquivos PDF
			try
			{
				folder.PdfFiles.AddRange(Directory.GetFiles(path, "*.pdf"));
			}
			catch (Exception)
			{
				// Apenas ignora permissões negadas e continue o scan
			}

			// Processa subpastas
			string[] dirs;
			try
			{
				dirs = Directory.GetDirectories(path);
			}
			catch (Exception)
			{
				// Apenas ignora permissões negadas e continue o scan
				dirs = new string[0];
			}
			foreach (var dir in dirs)
			{
				var subFolder = ScanFolder(dir);
				if (subFolder != null && (subFolder.PdfFiles.Any() || subFolder.SubFolders.Any()))
					folder.SubFolders.Add(subFolder);
			}

			// Se a pasta e suas subpastas estiverem vazias de PDFs, retorna null (não adiciona na TreeList)
			if (!folder.PdfFiles.Any() && !folder.SubFolders.Any())
				return null;

			return folder;
		}
	}
}
