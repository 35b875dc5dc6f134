/*
 * Checks the card analysis of a visit end to end against a throwaway SQLite database and a small
 * Hourglass JSON export, both created per test in temporary files and deleted in Dispose. The
 * first test imports the export into AnaliseCartoes, applies its labels, monthly lines and
 * attendance to the visit, and checks the stored card lines and catalog values. The second
 * imports, then reloads the cards the import wrote to disk and expects the same labels and summed
 * months.
 */
using CircuitManager.Forms;
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Cartoes;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>The card analysis of a visit: an Hourglass export read by AnaliseCartoes, applied as VisitaAtividadeViewController does.</summary>
public sealed class CartoesAnaliseTests : IDisposable
{
    /// <summary>
    /// Unique temp names keep runs and tests from sharing a database or export file.
    /// </summary>
    private readonly string banco = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly string exportacao = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
    private readonly IDataLayer camada;

    public CartoesAnaliseTests()
    {
        // Pooling=False keeps no pooled connection holding the file, so Dispose can delete it.
        camada = XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={banco};Password=k;Pooling=False", AutoCreateOption.DatabaseAndSchema);
        // Brings the new database up to the module's schema before any test opens an object space
        // on it.
        new DatabaseUpdater(() => new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada)), [new CircuitManagerModule()]).Update();
        // Ana is a regular pioneer with reports for September to November; Bruno is an elder with
        // one September report; monthly totals cover only October and attendance only September.
        File.WriteAllText(exportacao, """
        {"congregation": {"name": "Central", "number": 1234},
         "publishers": [
          {"id": 1, "firstname": "Ana", "lastname": "Souza", "sex": "Female", "birth": "1980-05-10", "baptism": "2000-02-01", "status": "Regular Pioneer"},
          {"id": 2, "firstname": "Bruno", "lastname": "Lima", "sex": "Male", "appt": "Elder", "status": "Publisher"}],
         "reports": [
          {"user": {"id": 1}, "year": 2024, "month": 9, "minutes": 3100, "pioneer": "Regular", "studies": 2},
          {"user": {"id": 1}, "year": 2024, "month": 10, "minutes": 3600, "pioneer": "Regular", "studies": 1},
          {"user": {"id": 1}, "year": 2024, "month": 11, "minutes": 1200, "pioneer": "Regular"},
          {"user": {"id": 2}, "year": 2024, "month": 9, "minutes": 0, "studies": 1}],
         "monthlyTotals": [{"month": "2024-10", "pub": {"count": 7, "hours": 0, "studies": 3, "createdAt": "2024-11-20"},
                            "reg": {"count": 2, "hours": 100, "studies": 4}}],
         "attendance": {"attendance": [{"month": "2024-09", "mwAvg": 80.6, "mwCount": 4, "weAvg": 95.4, "weCount": 4}]}}
        """);
    }

    public void Dispose()
    {
        camada.Dispose();
        File.Delete(banco);
        File.Delete(exportacao);
    }

    [Fact]
    public void An_hourglass_export_gives_the_visit_its_monthly_totals_labels_and_averages()
    {
        // @out is escaped because out is a C# keyword.
        DateTime set = new(2024, 9, 1), @out = new(2024, 10, 1), nov = new(2024, 11, 1);
        using var os = new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada));
        var visita = os.CreateObject<Visita>();
        // A visit on 11 March 2025 covers September 2024 to February 2025.
        visita.Data = new DateTime(2025, 3, 11);

        using var form = new AnaliseCartoes(visita);
        form.Importar(exportacao);

        // The period is the visit's six months, September to February.
        var lancamentos = Assert.IsType<LancamentosImportados>(form.Lancamentos);
        Assert.Equal(LancamentosVisita.MesesDaVisita(visita.Data), lancamentos.Meses);
        // Totals come only for September and October; the card sums also reach November, Ana's
        // last report.
        Assert.Equal(new[] { set, @out }, lancamentos.Totais.Select(t => t.Mes));
        Assert.Equal(new[] { set, @out, nov }, lancamentos.SomaCartoes.Select(t => t.Mes));
        var etiquetas = form.Etiquetas.ToDictionary(e => e.Descricao);
        // Bruno is the only publisher whose appt is Elder.
        Assert.Equal(1, etiquetas["Total de anciãos"].Total);
        Assert.Equal(new[] { "Ana Souza" }, etiquetas["Total de pioneiros regulares"].Publicadores.Select(p => p.Nome));

        // What the controller does on OK.
        TransposicaoVisita.AplicarEtiquetas(os, visita, form.Etiquetas, false);
        // Labels are applied before the monthly lines, and Calcular runs last so its warnings see
        // both.
        var resultado = LancamentosVisita.Aplicar(os, visita, lancamentos);
        var avisos = TransposicaoVisita.Calcular(os, visita);

        // September and October come from cards, September has attendance, and November is filled
        // from the card sum.
        Assert.Equal((2, 1, 1), (resultado.MesesCartoes, resultado.MesesAssistencia, resultado.MesesPelaSoma));
        // The export ends in November, so the visit's last three months get no totals.
        Assert.Equal(new[] { new DateTime(2024, 12, 1), new DateTime(2025, 1, 1), new DateTime(2025, 2, 1) }, resultado.SemTotais);
        (double, double, double) Linha(string grupo, DateTime mes) =>
            visita.Cartoes.Single(c => c.Tipo.Descricao == grupo).Lancamentos.Single(l => l.Mes == mes) is var l ? (l.Relataram, l.Horas, l.Estudos) : default;
        // Ana's 3100 minutes are 51 h 40 min, stored as 51 hours, with her 2 studies.
        Assert.Equal((1d, 51d, 2d), Linha("Totais dos P.Regulares", set));
        // October takes the reg monthly totals (2, 100, 4) rather than Ana's own 3600 minutes.
        Assert.Equal((2d, 100d, 4d), Linha("Totais dos P.Regulares", @out));
        // November's 1200 minutes give 20 hours; her report there lists no studies.
        Assert.Equal((1d, 20d, 0d), Linha("Totais dos P.Regulares", nov));
        Assert.Equal((7d, 0d, 3d), Linha("Totais dos Publicadores", @out));
        // The midweek average 80.6 is stored as 81.
        Assert.Equal(81, visita.Assistencias.Single(a => a.Mes == set).MeioSemana);

        Assert.Equal(1, CatalogoAtividades.Valor(visita, "Geral", "Total de anciãos"));
        Assert.Equal(1, CatalogoAtividades.Valor(visita, "Geral", "Total de pioneiros regulares"));
        // 171 is the hours of the three rows above, 51 + 100 + 20.
        Assert.Equal(171d / 4, CatalogoAtividades.Valor(visita, "Totais dos P.Regulares", "Horas"));
        // 6 is the studies of those rows, 2 + 4 + 0.
        Assert.Equal(6, CatalogoAtividades.Valor(visita, "Totais dos P.Regulares", "Total de estudos bíblicos"));
        Assert.Equal(81, CatalogoAtividades.Valor(visita, "Assistência", "Média reunião no meio da semana"));
        Assert.DoesNotContain(avisos, a => a.Contains("P.Regulares"));
        os.CommitChanges();
    }

    /// <summary>
    /// Each case is a visit date, and so a different six-month window over the same export.
    /// </summary>
    [Theory]
    // March 2025: September to February, one card per publisher.
    [InlineData(2025, 3, 11)]
    // December 2024: June to November, a 2024 card, where Ana is not yet a pioneer, and a 2025 card for each.
    [InlineData(2024, 12, 10)]
    public void The_cards_an_import_writes_read_back_from_their_folder_with_the_same_months_and_totals(int ano, int mes, int dia)
    {
        using var os = new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada));
        var visita = os.CreateObject<Visita>();
        visita.Data = new DateTime(ano, mes, dia);
        using var importado = new AnaliseCartoes(visita);
        importado.Importar(exportacao);

        // "Cartões S-21 (PDF)..." on the folder where the import wrote the publishers' cards.
        using var lido = new AnaliseCartoes(visita);
        // The folder is under the temp path, named by the visit's Oid in "N" format, where the
        // import wrote the cards.
        lido.CarregarPastaCartoes(Path.Combine(Path.GetTempPath(), "CircuitManager", visita.Oid.ToString("N"), "Cartões"));

        Assert.Equal(new[] { "Bruno Lima" }, lido.Etiquetas.Single(e => e.Descricao == "Total de anciãos").Publicadores.Select(p => p.Nome));
        Assert.Equal(new[] { "Ana Souza" }, lido.Etiquetas.Single(e => e.Descricao == "Total de pioneiros regulares").Publicadores.Select(p => p.Nome));
        // Equal card sums show the written cards read back with the same months and totals.
        Assert.Equal(importado.Lancamentos!.SomaCartoes, lido.Lancamentos!.SomaCartoes);
    }
}
