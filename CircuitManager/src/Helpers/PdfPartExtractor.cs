/*
 * Copies every page of a PDF whose text contains a part's title into a new PDF in an "Esboços"
 * folder next to the source file.
 */
using DevExpress.Pdf;
using System.Collections.Generic;
using System.IO;

namespace CircuitManager.Helpers
{
	public static class PdfPartExtractor
	{
		/// <summary>
		/// Extrai as páginas correspondentes à parte informada, grava-as num PDF na pasta
		/// "Esboços" ao lado do arquivo e retorna o caminho desse PDF.
		/// </summary>
		public static string ExportPartPages(string file, int partNumber)
		{
			// For C:\x\a.pdf and part 3 the result is C:\x\Esboços\3 - a.pdf; despite its name,
			// outputDir holds this file path.
			string outputFileName = $"{partNumber} - {Path.GetFileName(file)}";
			string outputDir = Path.Combine(Path.GetDirectoryName(file), "Esboços", outputFileName);

			// An existing output is returned at once, without reading the source PDF again.
			if (File.Exists(outputDir))
				return outputDir;

			if (!Directory.Exists(Path.GetDirectoryName(outputDir)))
				Directory.CreateDirectory(Path.GetDirectoryName(outputDir));

			// The trailing space keeps part 1 from matching titles such as "N.º 12 ".
			string expectedTitle = $"N.º {partNumber} ";

			var pagesToExtract = new List<int>();

			using (PdfDocumentProcessor processor = new PdfDocumentProcessor())
			{
				processor.LoadDocument(file);
				int totalPages = processor.Document.Pages.Count;
				bool startedCollecting = false;

				// Every matching page is collected, even if the matches are not next to each
				// other.
				for (int i = 1; i <= totalPages; i++)
				{
					string pageText = processor.GetPageText(i);

					if (pageText.Contains(expectedTitle))
					{
						if (!startedCollecting)
							startedCollecting = true;
						// GetPageText counts pages from 1, but Document.Pages is indexed from 0.
						pagesToExtract.Add(i - 1);
					}
				}

				// Null means no page matched, but the Esboços folder may already have been
				// created.
				if (pagesToExtract.Count == 0)
					return null;

				using (PdfDocumentProcessor newDocProcessor = new PdfDocumentProcessor())
				{
					newDocProcessor.CreateEmptyDocument();

					foreach (int p in pagesToExtract)
					{
						var page = processor.Document.Pages[p];
						newDocProcessor.Document.Pages.Add(page);
					}

					newDocProcessor.SaveDocument(outputDir);
				}

				return outputDir;
			}
		}
	}
}
