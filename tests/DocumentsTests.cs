/*
 * Runs the document features against a real password-protected SQLite file filled by the module's
 * database updater, so the seeded letter template and reports can be found by name. Each test
 * instance gets its own database file and temporary folder, and Dispose removes both. The helpers
 * create uncommitted circuit, congregation and visit objects and pull page text out of generated
 * PDFs, so the assertions can look for the merged values.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Pdf;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>Documents from the user's data: letters merged per record, a report with its bound values, PDFs merged, the S-21 card written and read back, the viewer opened on them.</summary>
public sealed class DocumentsTests : IDisposable
{
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly IDataLayer camada;
    private readonly IObjectSpace os;

    public DocumentsTests()
    {
        Directory.CreateDirectory(pasta);
        // Pooling is off so no cached connection keeps the database file open when Dispose deletes
        // it. The database and its schema are created on first connection.
        camada = XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False", AutoCreateOption.DatabaseAndSchema);
        // Runs the module's updaters through their own object space. The letter and reports that
        // the tests look up by name come from this step, so it has to finish before os is created.
        new DatabaseUpdater(() => new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada)), [new CircuitManagerModule()]).Update();
        os = new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada));
    }

    public void Dispose()
    {
        // The object space and the data layer are released before the file is deleted. The folder
        // is removed together with everything the tests wrote into it.
        os.Dispose();
        camada.Dispose();
        File.Delete(arquivo);
        Directory.Delete(pasta, true);
    }

    /// <summary>
    /// Each call also makes a new circuit, so two visits never share a congregation. Nothing is
    /// committed; the letter and report helpers work on these objects in memory.
    /// </summary>
    private Visita Visita(string congregacao, DateTime data)
    {
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Numero = 12;
        var c = os.CreateObject<Congregacao>();
        c.Nome = congregacao;
        c.Circuito = circuito;
        var visita = os.CreateObject<Visita>();
        visita.Congregacao = c;
        visita.Data = data;
        return visita;
    }

    private static string Texto(string pdf)
    {
        using var processador = new PdfDocumentProcessor();
        processador.LoadDocument(pdf);
        return string.Join("\n", Enumerable.Range(1, processador.Document.Pages.Count).Select(processador.GetPageText));
    }

    private string[] Cartas()
    {
        var carta = os.GetObjects<Carta>(new BinaryOperator("Name", "Carta para os anciãos")).Single();
        var helper = new VisitaDocumentHelper();
        // Both letters use the same template, so any difference between the two files comes from
        // the visit data. Each call returns the path of the PDF it wrote, which Texto and the
        // viewer then open.
        return [helper.GerarCartaVisita(Visita("Central", new DateTime(2026, 3, 10)), carta.Template, null),
                helper.GerarCartaVisita(Visita("Jardim Norte", new DateTime(2026, 4, 14)), carta.Template, null)];
    }

    [Fact]
    public void A_letter_merged_for_two_congregations_gives_two_PDFs_each_with_its_own_congregation()
    {
        var cartas = Cartas();
        Assert.NotEqual(cartas[0], cartas[1]);
        Assert.Contains("Congregacao.Nome: Central", Texto(cartas[0]));
        Assert.DoesNotContain("Jardim Norte", Texto(cartas[0]));
        Assert.Contains("Congregacao.Nome: Jardim Norte", Texto(cartas[1]));
        Assert.Contains("Carta para os anciãos", Texto(cartas[1]));
    }

    [Fact]
    public void Complex_merge_fields_with_switches_and_IF_fields_take_the_records_values()
    {
        const string w = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";
        // Builds a complex field in this order: begin, instruction text, optional nested runs,
        // separate, a placeholder result "x", end. The merge has to replace the placeholder with
        // the computed value.
        static string Campo(string codigo, string dentro = "") => "<w:r><w:fldChar w:fldCharType=\"begin\"/></w:r><w:r><w:instrText xml:space=\"preserve\">" + codigo
            + "</w:instrText></w:r>" + dentro + "<w:r><w:fldChar w:fldCharType=\"separate\"/></w:r><w:r><w:t>x</w:t></w:r><w:r><w:fldChar w:fldCharType=\"end\"/></w:r>";
        // Builds three paragraphs: a complex MERGEFIELD with the Upper switch, a simple field with
        // a date picture, and an IF field. The IF's left operand is a nested MERGEFIELD, and the
        // rest of the condition sits in a separate run.
        string corpo = "<w:p><w:r><w:t xml:space=\"preserve\">Nome: </w:t></w:r>" + Campo(" MERGEFIELD Congregacao.Nome \\* Upper ") + "</w:p>"
            + "<w:p><w:r><w:t xml:space=\"preserve\">Data: </w:t></w:r><w:fldSimple w:instr=\" MERGEFIELD Data \\@ &quot;dd/MM/yyyy&quot; \"><w:r><w:t>x</w:t></w:r></w:fldSimple></w:p>"
            + "<w:p>" + Campo(" IF ", Campo(" MERGEFIELD Congregacao.Nome ") + "<w:r><w:instrText xml:space=\"preserve\"> = \"Central\" \"Sim\" \"Outra\" </w:instrText></w:r>") + "</w:p>";
        byte[] modelo = File.ReadAllBytes(Path.Combine("Cartas", "Carta para os anciãos.docx"));
        using (var memoria = new MemoryStream())
        {
            memoria.Write(modelo, 0, modelo.Length);
            // leaveOpen is true so memoria survives the archive being disposed. The inner block
            // has to close the archive, which writes the zip directory, before ToArray copies the
            // bytes.
            using (var zip = new System.IO.Compression.ZipArchive(memoria, System.IO.Compression.ZipArchiveMode.Update, true))
            {
                // Replaces the template's body with the hand-built one and keeps the template's
                // other parts.
                zip.GetEntry("word/document.xml").Delete();
                using var escrita = new StreamWriter(zip.CreateEntry("word/document.xml").Open());
                escrita.Write($"<w:document {w}><w:body>{corpo}</w:body></w:document>");
            }
            modelo = memoria.ToArray();
        }

        string html = DocumentHelper.MailMergeToHtml(modelo, Visita("Central", new DateTime(2026, 3, 10)));

        // Trace: "Central" upper-cased gives CENTRAL, and 10 March 2026 under dd/MM/yyyy gives
        // 10/03/2026. The IF compares Central with "Central" and takes "Sim". None of the "x"
        // placeholders reach the output.
        Assert.Equal("<html><body><p>Nome: CENTRAL</p><p>Data: 10/03/2026</p><p>Sim</p></body></html>", html);
        // Norte fails the comparison, so the IF takes its false text.
        Assert.Contains("<p>Outra</p>", DocumentHelper.MailMergeToHtml(modelo, Visita("Norte", new DateTime(2026, 3, 10))));
    }

    [Fact]
    public void The_visit_notice_report_holds_the_visits_congregation_and_date()
    {
        var visita = Visita("Central", new DateTime(2026, 3, 10));
        var relatorio = os.GetObjects<ReportDataV2>().Single(r => r.DisplayName == "Aviso da Visita");
        // Without the last argument, the bound values come out as PDF form fields, read here
        // through GetFormData. The page text still carries the report title.
        string comCampos = VisitaDocumentHelper.ReportToFile(ReportDataProvider.ReportsStorage, relatorio, Path.Combine(pasta, "aviso.pdf"), [visita], null);
        using (var processador = new PdfDocumentProcessor())
        {
            processador.LoadDocument(comCampos);
            var valores = processador.GetFormData().Select(c => c.Value).ToList();
            Assert.Contains("Central", valores);
            Assert.Contains(visita.DataCompleta, valores);
            Assert.Contains("Aviso da Visita", processador.GetPageText(1));
        }
        // With false, the values are written as page text in the form "Field: value", so Texto can
        // find them.
        string texto = Texto(VisitaDocumentHelper.ReportToFile(ReportDataProvider.ReportsStorage, relatorio, Path.Combine(pasta, "texto.pdf"), [visita], null, false));
        Assert.Contains("Congregacao.Nome: Central", texto);
        Assert.Contains("DataCompleta: " + visita.DataCompleta, texto);
    }

    [Fact]
    public void An_assignment_report_names_the_brother_chosen_or_else_the_speaker_from_outside()
    {
        var relatorio = os.GetObjects<ReportDataV2>().Single(r => r.DisplayName == "Designação da Assembleia");
        var escolhido = os.CreateObject<CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao>();
        escolhido.Designado = os.CreateObject<Irmao>();
        escolhido.Designado.Nome = "Paulo Orador";
        var deFora = os.CreateObject<CircuitManager.Module.BusinessObjects.Eventos.ParteProgramaDesignacao>();
        deFora.DesignadoNome = "Carlos de Fora";

        // One assignment has a linked brother and the other only a typed name; both rows must show
        // a name under Designado.
        string texto = Texto(VisitaDocumentHelper.ReportToFile(ReportDataProvider.ReportsStorage, relatorio, Path.Combine(pasta, "designacao.pdf"), [escolhido, deFora], null, false));

        Assert.Contains("Designado: Paulo Orador", texto);
        Assert.Contains("Designado: Carlos de Fora", texto);
    }

    [Fact]
    public void Two_PDFs_merge_into_one_with_the_pages_of_both()
    {
        var cartas = Cartas();
        string unido = PdfHelper.Marge(Path.Combine(pasta, "unido.pdf"), cartas);
        using var processador = new PdfDocumentProcessor();
        processador.LoadDocument(unido);
        // Each letter is one page, so two pages means nothing was lost or duplicated, and the
        // pages follow the input order.
        Assert.Equal(2, processador.Document.Pages.Count);
        Assert.Contains("Central", processador.GetPageText(1));
        Assert.Contains("Jardim Norte", processador.GetPageText(2));
    }

    [Fact]
    public void The_viewer_opens_on_a_letter_and_on_a_folder_of_letters_with_a_letter_chosen()
    {
        var cartas = Cartas();
        // Opening the file focuses that letter, while opening the folder with an empty second
        // argument focuses cartas[0]. That is why the expected order is cartas reversed.
        UtilWin.ProcessStart(cartas[1]);
        UtilWin.ProcessStart(Path.GetDirectoryName(cartas[0]), "");
        var janelas = System.Windows.Forms.Application.OpenForms.OfType<PDFViewerForm>().ToList();
        try
        {
            Assert.Equal(cartas.Reverse(), janelas.Select(j => j.Controls.OfType<FolderTreeList>().Single().FocusedNode?.Tag));
        }
        finally
        {
            janelas.ForEach(j => j.Close());
        }
    }

    [Fact]
    public void An_S21_written_for_a_publisher_reads_back_with_the_same_totals()
    {
        var meses = AnoServico.Meses(2025).Take(3).ToList();
        // Three records for September to November 2024 whose numbers and observation count differ
        // by month, so a month mix-up on reading back would show.
        var registros = meses.Select((m, i) => new RegistroMes(m, true, 3 + i, TipoPioneiro.Regular, 50 + i, $"{7 + i} relataram (irmãos)")).ToList();
        var publicador = new RegistroPublicador("1", "Pioneiros Regulares — São João", null, null, true, false, false, false, TipoPioneiro.Regular, meses[0], registros);
        S21Preenchedor.Gerar(publicador, 2025, Path.Combine(pasta, "S-21.pdf"));

        var leitura = TotalizacaoPdf.LerPasta(pasta);

        Assert.Empty(leitura.Avisos);
        Assert.Equal(1, leitura.Arquivos);
        // The count read back is the number that leads Observacoes: "7 relataram (irmãos)" becomes
        // 7 regular pioneers for September, next to that month's hours and studies.
        Assert.Equal(registros.Select(r => new TotalLido(r.Mes, CategoriaTotal.Regulares, new TotalGrupo(int.Parse(r.Observacoes!.Split(' ')[0]), r.Horas, r.Estudos))), leitura.Totais);
    }
}
