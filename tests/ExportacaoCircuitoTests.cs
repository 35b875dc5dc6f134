/*
 * Creates a new encrypted SQLite database through the application and commits two circuits, each
 * with one congregation. It then exports one circuit with ExportacaoCircuito into a second file
 * under a new password. A plain XPO data layer reads that file back and checks that only the
 * chosen circuit and its congregation were copied, and that the source password no longer opens
 * it. Each test instance uses its own temporary paths, and Dispose deletes both files.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Microsoft.Data.Sqlite;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>"Exportar um circuito" of Backup e Restauração, through ExportacaoCircuito as BackupRestoreForm calls it.</summary>
public sealed class ExportacaoCircuitoTests : IDisposable
{
    /// <summary>
    /// A new Guid per test instance keeps separate runs from sharing a database or export file.
    /// </summary>
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly string exportado = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exp");
    private readonly XafApplication application;

    public ExportacaoCircuitoTests()
    {
        // Pooling=False leaves no pooled connection holding the file open, so Dispose can delete
        // it.
        application = ApplicationBuilder.BuildApplication($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False");
        // Setup must run before CheckCompatibility, and both must run before the first object
        // space is created.
        application.Setup();
        application.CheckCompatibility();
    }

    public void Dispose()
    {
        File.Delete(arquivo);
        File.Delete(exportado);
    }

    /// <summary>
    /// Nothing is committed here, so the caller decides when to commit, and both circuits of the
    /// test are saved by one CommitChanges.
    /// </summary>
    private static Circuito NovoCircuito(IObjectSpace os, int numero, string congregacao)
    {
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Numero = numero;
        circuito.SupteCircuito = "João da Silva";
        var nova = os.CreateObject<Congregacao>();
        nova.Nome = congregacao;
        nova.Circuito = circuito;
        return circuito;
    }

    [Fact]
    public void A_circuit_export_keeps_only_that_circuit_and_opens_with_its_new_key_only()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Circuito));
        var exportar = NovoCircuito(os, 12, "Central");
        NovoCircuito(os, 13, "Norte");
        os.CommitChanges();

        // The source file and its password, the key of the circuit to keep, two further strings
        // and the target path with its new password are passed, along with the XPO dictionary of
        // the application's types.
        ExportacaoCircuito.Exportar(arquivo, "k", exportar.Oid, "viajante", "senha", exportado, "nova",
            XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary);

        // AutoCreateOption.None opens the exported file as it is, so a missing table is an error
        // rather than a new empty one.
        using (IDataLayer camada = XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={exportado};Password=nova;Pooling=False", AutoCreateOption.None))
        using (var leitura = new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada)))
        {
            // Assert.Single fails if the second circuit was copied too, and the Oid comparison
            // shows that the key was kept.
            Assert.Equal(exportar.Oid, Assert.Single(leitura.GetObjects<Circuito>()).Oid);
            Assert.Equal("Central", Assert.Single(leitura.GetObjects<Congregacao>()).Nome);
        }
        // The export must throw under the old password, so the file is re-keyed rather than copied
        // byte for byte.
        Assert.ThrowsAny<SqliteException>(() => XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={exportado};Password=k;Pooling=False", AutoCreateOption.None));
    }
}
