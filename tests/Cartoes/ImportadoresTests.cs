/*
 * Checks the three importers by giving each a small hand-built export and comparing the publisher
 * cards, monthly totals, attendance, first and last closed month and warnings it produces.
 * Hourglass gets inline JSON, and TSWin gets a zip of Windows-1252 XML and CSV files written by
 * Zip. Service Secretary data comes either from a SQLite file built by Banco and read by LerBanco,
 * or from an in-memory .xlsx built by Xlsx and read by LerPlanilha. The last test checks that
 * input lacking each format's essential part is refused with ImportacaoFormatoException.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using CircuitManager.Module.Cartoes;
using Microsoft.Data.Sqlite;
using Xunit;
using static CircuitManager.Module.Cartoes.TipoPioneiro;
namespace CircuitManager.Tests.Cartoes;
public class ImportadoresTests : IDisposable
{
    /// <summary>
    /// Each instance makes its own GUID-named folder under the temp path, and xUnit creates one
    /// instance per test, so tests never share files; Dispose deletes the folder and all it holds.
    /// </summary>
    readonly string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    public void Dispose() => Directory.Delete(pasta, true);

    static readonly DateTime Set = new(2024, 9, 1), Out = new(2024, 10, 1);
    static RegistroMes M(DateTime mes, bool participou, int estudos, TipoPioneiro tipo, int horas, string obs = "") =>
        new(mes, participou, estudos, tipo, horas, obs);
    static RegistroPublicador P(string id, string nome, DateTime? nasc, DateTime? bat, bool masc, bool ungido, bool anciao, bool servo,
        TipoPioneiro situacao, DateTime? primeiro = null) => new(id, nome, nasc, bat, masc, ungido, anciao, servo, situacao, primeiro, null);
    /// <summary>
    /// Record equality would compare the month collection with its own Equals, which for lists and
    /// arrays is by reference, so Meses is nulled on the read card before the other fields are
    /// compared, and the months are then compared item by item.
    /// </summary>
    static void Cartao(RegistroPublicador lido, RegistroPublicador esperado, params RegistroMes[] meses)
    {
        Assert.Equal(esperado, lido with { Meses = null });
        Assert.Equal(meses, lido.Meses);
    }

    [Fact]
    public void Hourglass()
    {
        // Ana's hours show how minutes are read: 3100 minutes is 51.67 h and is expected as 51,
        // with the 5 credit hours kept out and put in the note; October's minutes arrive as the
        // string "3600" and still give 60.
        var r = HourglassImportador.Ler("""
        {"congregation": {"name": "Central", "number": 1234},
         "publishers": [
          {"id": 2, "firstname": "Bruno", "middlename": " ", "lastname": "Lima", "sex": "Male", "appt": "Elder", "status": "Publisher"},
          {"id": 1, "firstname": "Ana", "lastname": "Souza", "sex": "Female", "birth": "1980-05-10", "baptism": "2000-02-01T00:00:00Z",
           "status": "Regular Pioneer", "anointed": true, "firstmonth": "2010-03"}],
         "reports": [
          {"user": {"id": 1}, "year": 2024, "month": 9, "minutes": 3100, "pioneer": "Regular", "studies": 2, "credithours": 5},
          {"user": {"id": 1}, "year": 2024, "month": 10, "minutes": "3600", "pioneer": "Regular", "studies": 1},
          {"user": {"id": 1}, "year": 2024, "month": 11, "minutes": 1200, "pioneer": "Regular"},
          {"user": {"id": 2}, "year": 2024, "month": 9, "minutes": 0, "studies": 1},
          {"user": {"id": 2}, "year": 2024, "month": 10, "minutes": 0, "pioneer": ""},
          {"user": {"id": 99}, "year": 2024, "month": 9, "minutes": 600}],
         "monthlyTotals": [{"month": "2024-10", "pub": {"count": 7, "hours": 9, "studies": 3, "createdAt": "2024-11-20"},
                            "reg": {"count": 2, "hours": 100, "studies": 4}}],
         "attendance": {"attendance": [{"month": "2024-09", "mwAvg": 80.6, "mwCount": 4, "weAvg": 95.4, "weCount": 0}]}}
        """);

        Assert.Equal(("Central", (int?)1234), (r.Congregacao, r.NumeroCongregacao));
        Assert.Equal(2, r.Publicadores.Count);
        // Ana is listed second in the JSON but expected first; "firstmonth" 2010-03 gives 1 March
        // 2010, and a baptism written with a time and Z suffix still reads as 1 February 2000.
        Cartao(r.Publicadores[0], P("1", "Ana Souza", new(1980, 5, 10), new(2000, 2, 1), false, true, false, false, Regular, new(2010, 3, 1)),
            M(Set, true, 2, Regular, 51, "Crédito: 5 h"), M(Out, true, 1, Regular, 60), M(new(2024, 11, 1), true, 0, Regular, 20));
        // Bruno's blank middle name leaves no gap in the full name. His September (0 minutes, one
        // study) counts as taking part, and his October (0 minutes, no study) does not.
        Cartao(r.Publicadores[1], P("2", "Bruno Lima", null, null, true, false, true, false, Nenhum),
            M(Set, true, 1, Nenhum, 0), M(Out, false, 0, Nenhum, 0));
        // Outubro vem fechado na exportação; setembro é recontado pelos relatórios; novembro, em andamento, fica de fora.
        Assert.Equal(new[]
        {
            new TotalMensal(Set, new TotalGrupo(1, 0, 1), TotalGrupo.Vazio, new TotalGrupo(1, 51, 2), false),
            new TotalMensal(Out, new TotalGrupo(7, 0, 3), TotalGrupo.Vazio, new TotalGrupo(2, 100, 4), true),
        }, r.Totais);
        // mwAvg 80.6 is expected rounded to 81, and weAvg 95.4 with weCount 0 gives null.
        Assert.Equal(new[] { new AssistenciaMensal(Set, 81, null) }, r.Assistencia);
        Assert.Equal((Set, Out), (r.PrimeiroMes, r.UltimoMesFechado));
        // The report for user 99, who is not among the publishers, stays out of the cards and the
        // September totals and is named in a warning.
        Assert.Contains(r.Avisos, a => a.StartsWith("1 relatório(s)"));
    }

    [Fact]
    public void Tswin()
    {
        // Only the first XML declares windows-1252, but every file is encoded that way; each is
        // placed under TSWin/ by Zip.
        var arquivo = Zip(
            ("ativos.xml", Cp1252("""
                <?xml version="1.0" encoding="windows-1252"?>
                <PUBLIST><Active><Pub><id>10</id><longname>João Dias</longname><gender>Male</gender><svt>MinSvt</svt>
                  <birdate>1975-03-04</birdate><bapdate>1990-07-08</bapdate>
                  <Sep Year="2024"><Hours>52.5</Hours><BiSt.>3</BiSt.><Pio>Reg</Pio><PioCredit>4</PioCredit></Sep>
                  <Oct Year="2024"><Hours>20</Hours><Pio>Aux</Pio><Remark>Campanha</Remark></Oct>
                  <Nov Year="2024"><Hours>5</Hours></Nov></Pub></Active></PUBLIST>
                """)),
            ("inativos.xml", Cp1252("""
                <PUBLIST><Inactive><Pub><id>11</id><fname>Dora</fname><lname>Reis</lname><gender>Female</gender>
                  <Sep Year="2024"><Hours>0</Hours></Sep></Pub></Inactive></PUBLIST>
                """)),
            ("resumo.csv", Cp1252("Group,Month,Reports,Placements,Videos,Hours,ReturnVisits,Studies,Remarks\r\n"
                + "Publishers,2024-09,8,0,0,0,0,5,\r\nAux Pioneers,2024-09,1,0,0,30,0,1,\r\nReg Pioneers,2024-09,1,0,0,52,0,3,\r\n"
                + "Publishers,2024-10,10,0,0,0,0,6,\r\nReg Pioneers,2024-10,2,0,0,120,0,4,\r\n"
                + "Publishers,2024-11,1,0,0,0,0,0,\r\n")),
            ("assistencia.csv", Cp1252("Meeting,Month,Meetings,Total,Average,Remarks\r\n"
                + "Midweek,2024-09,4,302,75.4,\r\n\"Weekend, public\",2024-09,4,362,90.6,\r\nMidweek,2024-11,4,300,75,\r\n")));

        var r = TswinImportador.Ler(arquivo);

        // Novembro tem poucos relatórios no resumo: a importação para em outubro.
        Assert.Equal((Set, Out), (r.PrimeiroMes, r.UltimoMesFechado));
        Assert.Contains(r.Avisos, a => a.StartsWith("Os lançamentos parecem ter parado"));
        Assert.Equal(2, r.Publicadores.Count);
        // Dora comes from the inactive file and is expected first; her name joins fname and lname,
        // and 0 hours in September count as not taking part.
        Cartao(r.Publicadores[0], P("11", "Dora Reis", null, null, false, false, false, false, Nenhum), M(Set, false, 0, Nenhum, 0));
        // João's 52.5 hours give 52, and PioCredit 4 goes to the note; his switch from Reg to Aux
        // in October puts a note about leaving regular pioneering ahead of the remark, joined by
        // "; ".
        Cartao(r.Publicadores[1], P("10", "João Dias", new(1975, 3, 4), new(1990, 7, 8), true, false, false, true, Nenhum),
            M(Set, true, 3, Regular, 52, "Crédito: 4 h"), M(Out, true, 0, Auxiliar, 20, "Deixou de ser pioneiro regular; Campanha"));
        // October has no Aux Pioneers row, so its auxiliary group is expected null rather than
        // TotalGrupo.Vazio.
        Assert.Equal(new[]
        {
            new TotalMensal(Set, new TotalGrupo(8, 0, 5), new TotalGrupo(1, 30, 1), new TotalGrupo(1, 52, 3), true),
            new TotalMensal(Out, new TotalGrupo(10, 0, 6), null, new TotalGrupo(2, 120, 4), true),
        }, r.Totais);
        // Averages 75.4 and 90.6 round to 75 and 91; the quoted "Weekend, public" must stay one
        // field despite its comma.
        Assert.Equal(new[] { new AssistenciaMensal(Set, 75, 91) }, r.Assistencia);
    }

    [Fact]
    public void ServiceSecretaryBanco()
    {
        // Month columns here count from 0: rows for month 8 are expected under September,
        // MonthBirth 0 gives January, and MonthBapt 5 with DayBapt 31 is expected as 1 June 2005.
        using var conexao = Banco(
            "CREATE TABLE publishers(_id TEXT, FirstName TEXT, MiddleName TEXT, LastName TEXT, Pioneer INT, Elder INT, SexMF INT,"
                + " YearBirth INT, MonthBirth INT, DayBirth INT, YearBapt INT, MonthBapt INT, DayBapt INT, Disabled INT)",
            "INSERT INTO publishers VALUES ('a1','Elisa',NULL,'Melo',2,0,2,1990,0,15,2005,5,31,0),"
                + " ('b2','Fabio','José','Nunes',0,1,1,NULL,NULL,NULL,NULL,NULL,NULL,0), ('c3','Gil',NULL,'Reis',0,0,1,NULL,NULL,NULL,NULL,NULL,NULL,1)",
            "CREATE TABLE reports(idPublisher TEXT, Year INT, Month INT, PioneerReport INT, Hours INT, Minutes INT, BibleStudies INT,"
                + " HoursLDC INT, TSHours INT, OtherCongregation INT, Notes TEXT)",
            "INSERT INTO reports VALUES ('a1',2024,8,2,50,90,2,3,2,0,' ok '), ('a1',2024,9,2,60,0,0,0,0,0,NULL),"
                + " ('b2',2024,8,0,0,0,1,0,0,1,NULL), ('b2',2024,9,-1,0,0,0,0,0,0,NULL), ('x9',2024,7,0,5,0,0,0,0,0,NULL)",
            "CREATE TABLE attendance(Year INT, Month INT, Day INT, Meeting INT, Attendance INT)",
            "INSERT INTO attendance VALUES (2024,8,3,0,40), (2024,8,3,0,30), (2024,8,10,0,0), (2024,8,7,1,90), (2024,8,14,1,100)",
            "CREATE TABLE months_locked(Year INT, Month INT)", "INSERT INTO months_locked VALUES (2024,8)",
            "CREATE TABLE adjustments(Year INT, Month INT, HasData INT, ReportCount INT, BibleStudies INT)",
            "INSERT INTO adjustments VALUES (2024,8,1,3,1), (2024,9,0,50,50)");

        var r = ServiceSecretaryImportador.Converter(ServiceSecretaryDados.LerBanco(conexao));

        // Gil, desativado e sem relatórios, fica de fora; o relatório de x9 é ignorado.
        Assert.Equal(2, r.Publicadores.Count);
        // 50 hours plus 90 minutes is expected as 51 hours, and HoursLDC 3 plus TSHours 2 as the 5
        // credit hours in the note, ahead of the trimmed ' ok '.
        Cartao(r.Publicadores[0], P("a1", "Elisa Melo", new(1990, 1, 15), new(2005, 6, 1), false, false, false, false, Regular),
            M(Set, true, 2, Regular, 51, "Crédito: 5 h; ok"), M(Out, true, 0, Regular, 60));
        // Fabio's OtherCongregation flag adds a note but still counts as taking part;
        // PioneerReport -1 in October is expected as not taking part.
        Cartao(r.Publicadores[1], P("b2", "Fabio José Nunes", null, null, true, false, true, false, Nenhum),
            M(Set, true, 1, Nenhum, 0, "Relatou em outra congregação"), M(Out, false, 0, Nenhum, 0));
        // O relatório de Fabio em outra congregação não entra; o ajuste de setembro soma 3 relatórios e 1 estudo.
        Assert.Equal(new[]
        {
            new TotalMensal(Set, new TotalGrupo(3, 0, 1), TotalGrupo.Vazio, new TotalGrupo(1, 51, 2), true),
            new TotalMensal(Out, TotalGrupo.Vazio, TotalGrupo.Vazio, new TotalGrupo(1, 60, 0), false),
        }, r.Totais);
        // Meeting 0 rows on the same day (40 and 30) are summed to 70 and the day with 0 is left
        // out, so the first average is 70; Meeting 1 gives (90 + 100) / 2 = 95.
        Assert.Equal(new[] { new AssistenciaMensal(Set, 70, 95) }, r.Assistencia);
        Assert.Equal((Set, Out), (r.PrimeiroMes, r.UltimoMesFechado));
        // October is not in months_locked, so its totals are expected open and warned about; its
        // adjustment has HasData 0, so its 50 reports and 50 studies are not added.
        Assert.Equal(3, r.Avisos.Count(a => a.StartsWith("1 relatório(s)") || a.StartsWith("1 pessoa(s) desativada(s)")
            || a.StartsWith("Os totais dos meses que o secretário ainda não fechou")));
    }

    [Fact]
    public void ServiceSecretaryPlanilha()
    {
        // A null leaves no cell, and later values keep their column letters. "03/04/1970" is
        // expected as 3 April 1970 and the Excel serial 36526 as 1 January 2000.
        using var xlsx = Xlsx(
            ("IMPORT_PUBLISHERS_CS", new[]
            {
                new object[] { "Id", "First", "Middle", "Last" },
                new object[] { null, "Hugo", null, "Prado", null, 2, 0, 1, 0, 0, 0, "03/04/1970", 36526, 1 },
                new object[] { null, "Iara", null, "Costa", null, 0, 0, 0, 0, 1, 0, "1999-12-31", null, 2 },
            }),
            ("IMPORT_REPORTS_24_CS", new[]
            {
                new object[] { "Name", "Year", "Month" },
                new object[] { "Hugo Prado", 2024, 9, 1, 3, null, 2, 55.4, 2, 1, "nota", 0 },
                new object[] { "Iara Costa", 2024, 9, 1, 1, null, 0, 0 },
                new object[] { "Iara Costa", 2024, 10, 0 },
                new object[] { "Iara Costa", 2024, 13, 1 },
            }));

        var d = ServiceSecretaryDados.LerPlanilha(xlsx);

        // With no Id cell, both the first and second fields are expected to hold the full name.
        Assert.Equal(new[]
        {
            new ServiceSecretaryPessoa("Hugo Prado", "Hugo Prado", 2, false, true, false, true, new(1970, 4, 3), new(2000, 1, 1), false),
            new ServiceSecretaryPessoa("Iara Costa", "Iara Costa", 0, false, false, false, false, new(1999, 12, 31), null, true),
        }, d.Pessoas);
        // Months in the sheet count from 1, unlike the database. 55.4 hours give 55, the month 13
        // row is dropped, and Iara's short October row is expected with -1.
        Assert.Equal(new[]
        {
            new ServiceSecretaryRelatorio("Hugo Prado", Set, 2, 55, 0, 3, 3, false, "nota"),
            new ServiceSecretaryRelatorio("Iara Costa", Set, 0, 0, 0, 1, 0, false, null),
            new ServiceSecretaryRelatorio("Iara Costa", Out, -1, 0, 0, 0, 0, false, null),
        }, d.Relatorios);
    }

    [Fact]
    public void EntradasQueNaoSaoDoFormatoSaoRecusadas()
    {
        // Valid JSON that holds only a congregation is refused.
        Assert.Throws<ImportacaoFormatoException>(() => HourglassImportador.Ler("""{"congregation": {"name": "Central"}}"""));
        var soResumo = Zip(("resumo.csv", Cp1252("Group,Month,Reports,Placements,Videos,Hours,ReturnVisits,Studies,Remarks\r\n"
            + "Publishers,2024-09,8,0,0,0,0,5,\r\n")));
        // A summary CSV without any publisher XML is refused.
        Assert.Throws<ImportacaoFormatoException>(() => TswinImportador.Ler(soResumo));
        using (var outroBanco = Banco("CREATE TABLE people(_id TEXT)"))
            Assert.Throws<ImportacaoFormatoException>(() => ServiceSecretaryDados.LerBanco(outroBanco));
        using (var semRelatorios = Xlsx(("IMPORT_PUBLISHERS_CS", new[] { new object[] { "Id" } })))
            Assert.Throws<ImportacaoFormatoException>(() => ServiceSecretaryDados.LerPlanilha(semRelatorios));
        // Empty data is refused at conversion too, not only at reading.
        Assert.Throws<ImportacaoFormatoException>(() => ServiceSecretaryImportador.Converter(new ServiceSecretaryDados()));
    }

    static byte[] Cp1252(string texto) => Encoding.GetEncoding(1252).GetBytes(texto);

    /// <summary>
    /// The using declaration disposes the ZipArchive, writing its central directory, before the
    /// caller gets the path, so the file on disk is complete.
    /// </summary>
    string Zip(params (string Nome, byte[] Dados)[] entradas)
    {
        var arquivo = Path.Combine(pasta, Guid.NewGuid().ToString("N") + ".zip");
        using var zip = ZipFile.Open(arquivo, ZipArchiveMode.Create);
        foreach (var (nome, dados) in entradas)
        {
            using var fluxo = zip.CreateEntry("TSWin/" + nome).Open();
            fluxo.Write(dados, 0, dados.Length);
        }
        return arquivo;
    }

    /// <summary>
    /// Runs each statement in order on a new SQLite file in the test folder. The caller owns the
    /// open connection, and the tests dispose it with using before Dispose deletes the folder.
    /// </summary>
    SqliteConnection Banco(params string[] comandos)
    {
        SQLitePCL.Batteries.Init();
        var conexao = new SqliteConnection("Data Source=" + Path.Combine(pasta, Guid.NewGuid().ToString("N") + ".db"));
        conexao.Open();
        foreach (var sql in comandos)
        {
            using var cmd = conexao.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
        return conexao;
    }

    /// <summary>Um .xlsx mínimo: textos na tabela de strings compartilhadas, números em &lt;v&gt;, null sem célula.</summary>
    static MemoryStream Xlsx(params (string Nome, object[][] Linhas)[] abas)
    {
        const string Ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"";
        var sst = new List<string>();
        int Indice(string s) { sst.Add(s); return sst.Count - 1; }
        // Indice appends every string, duplicates included, and its position is written as the
        // cell's value. Column letters are 'A' plus the position, which allows up to 26 cells per
        // row (the widest here has 14).
        string Celula(object v, int x, int y) => v switch
        {
            null => "",
            string s => $"<c r=\"{(char)('A' + x)}{y}\" t=\"s\"><v>{Indice(s)}</v></c>",
            _ => $"<c r=\"{(char)('A' + x)}{y}\"><v>{Convert.ToString(v, CultureInfo.InvariantCulture)}</v></c>",
        };
        var memoria = new MemoryStream();
        // leaveOpen keeps memoria usable after the archive is disposed, which is the step that
        // writes the zip's directory.
        using (var zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
        {
            void Parte(string caminho, string xml)
            {
                using var w = new StreamWriter(zip.CreateEntry(caminho).Open());
                w.Write(xml);
            }
            // Sheet number i ties the workbook's sheet entry, relationship id rId{i} and file
            // sheet{i}.xml together.
            var indices = Enumerable.Range(1, abas.Length).ToList();
            foreach (var i in indices)
                Parte($"xl/worksheets/sheet{i}.xml", $"<worksheet {Ns}><sheetData>" + string.Concat(abas[i - 1].Linhas.Select((l, y) =>
                    $"<row r=\"{y + 1}\">" + string.Concat(l.Select((v, x) => Celula(v, x, y + 1))) + "</row>")) + "</sheetData></worksheet>");
            Parte("xl/workbook.xml", $"<workbook {Ns} xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets>"
                + string.Concat(indices.Select(i => $"<sheet name=\"{abas[i - 1].Nome}\" sheetId=\"{i}\" r:id=\"rId{i}\"/>")) + "</sheets></workbook>");
            Parte("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                + string.Concat(indices.Select(i => $"<Relationship Id=\"rId{i}\" Target=\"worksheets/sheet{i}.xml\"/>")) + "</Relationships>");
            // This must follow the sheets, because their Celula calls fill sst; XText escapes
            // characters such as & and <.
            Parte("xl/sharedStrings.xml", $"<sst {Ns}>" + string.Concat(sst.Select(s => $"<si><t>{new XText(s)}</t></si>")) + "</sst>");
        }
        // Rewinds so LerPlanilha reads from the start.
        memoria.Position = 0;
        return memoria;
    }
}
