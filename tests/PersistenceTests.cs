/*
 * Exercises the XPO persistence layer directly on a temporary encrypted SQLite file: seeding and
 * re-running the module's updater, the activity repairs it makes, date handling across sessions,
 * criteria queries, the agenda purge SQL and opening the file with the wrong password. Each object
 * space is built over a new UnitOfWork on the shared data layer, or on a second layer opened on
 * the same file, and each test makes and disposes its own spaces in sequence. Updater tests first
 * seed through DatabaseUpdater, then call the Updater directly with version 0.0 to make it run
 * again.
 */
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.DatabaseUpdate;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>The business objects kept in the encrypted database through the XPO stand-in, and the module's updater.</summary>
public sealed class PersistenceTests : IDisposable
{
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly IDataLayer camada;

    public PersistenceTests() => camada = Abrir("chave-certa");

    /// <summary>
    /// The password becomes the file's key, so a different password cannot read a file made with
    /// another one; AutoCreateOption makes the database and its tables on first use.
    /// </summary>
    private IDataLayer Abrir(string senha) => XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={arquivo};Password={senha};Pooling=False", AutoCreateOption.DatabaseAndSchema);
    /// <summary>
    /// A null layer falls back to the shared one, so only tests that pass a second layer read
    /// through a separate connection.
    /// </summary>
    private XPObjectSpace Novo(IDataLayer layer = null) => new(XafTypesInfo.Instance, new UnitOfWork(layer ?? camada));

    public void Dispose()
    {
        // The layer is disposed before the file is deleted, so the file is no longer in use when
        // it is removed.
        camada.Dispose();
        File.Delete(arquivo);
    }

    /// <summary>
    /// Counts seven seeded types in a fixed order, so two runs of the updater can be compared as
    /// plain arrays.
    /// </summary>
    private static int[] Contagens(IObjectSpace os) =>
        new[] { typeof(Cantico), typeof(MeetingTimerStyle), typeof(Configuracao), typeof(Carta), typeof(ModeloEmail), typeof(DevExpress.Persistent.BaseImpl.ReportDataV2), typeof(TipoVisita) }
            .Select(t => os.GetObjectsCount(t)).ToArray();

    [Fact]
    public void Updater_seeds_a_new_database_and_a_second_run_adds_nothing()
    {
        new DatabaseUpdater(() => Novo(), [new CircuitManagerModule()]).Update();
        int[] antes;
        using (var os = Novo())
        {
            Assert.Equal(161, os.GetObjectsCount(typeof(Cantico)));
            var estilos = os.GetObjects<MeetingTimerStyle>();
            Assert.Equal(23, estilos.Count);
            // The style with the empty Guid is labelled "NENHUM", and a second style with a fixed
            // Guid is labelled "OCULTAR".
            Assert.Contains(estilos, e => e.Oid == Guid.Empty && e.Label == "NENHUM");
            Assert.Contains(estilos, e => e.Oid == new Guid("e9a2297a-1b6a-48db-862c-9f0576d0e199") && e.Label == "OCULTAR");
            var cfg = Assert.Single(os.GetObjects<Configuracao>());
            Assert.Equal("Carta para os anciãos", cfg.CartaAvisoCongregacao?.Name);
            Assert.Equal("Aviso da Visita", cfg.RelatorioAvisoVisita?.DisplayName);
            Assert.Equal(typeof(Visita), cfg.RelatorioAvisoVisita.DataType);
            Assert.Equal("Aviso da Visita", cfg.EmailVisita?.Name);
            antes = Contagens(os);
        }
        using (var os = Novo())
        {
            // Version 0.0 makes the Updater run its seeding again on a database that is already
            // seeded; the counts taken before must not change.
            new Updater(os, new Version(0, 0)).UpdateDatabaseAfterUpdateSchema();
        }
        using (var os = Novo())
        {
            Assert.Equal(antes, Contagens(os));
        }
    }

    [Fact]
    public void A_duplicate_activity_group_kept_for_a_card_is_joined_once_and_later_starts_leave_no_notice()
    {
        new DatabaseUpdater(() => Novo(), [new CircuitManagerModule()]).Update();
        using (var os = Novo())
        {
            var repetido = os.CreateObject<TipoAtividade>();
            repetido.Descricao = "assistencia";
            // Because a card uses the lower-case duplicate, the duplicate cannot simply be dropped
            // and has to be joined to the seeded group.
            os.CreateObject<Cartao>().Tipo = repetido;
            os.CommitChanges();
        }
        string aviso = Path.Combine(Util.AppData(), AtividadesUpdater.ArquivoAvisoPendente);
        using (var os = Novo())
        {
            new Updater(os, new Version(0, 0)).UpdateDatabaseAfterUpdateSchema();
        }
        // The join is reported in a notice file under AppData; it is deleted so the next run can
        // show whether a new notice appears.
        Assert.Contains("'assistencia' unido a 'Assistência'", File.ReadAllText(aviso));
        File.Delete(aviso);
        using (var os = Novo())
        {
            new Updater(os, new Version(0, 0)).UpdateDatabaseAfterUpdateSchema();
        }
        // A run with nothing left to join must not write the notice again.
        Assert.False(File.Exists(aviso));
    }

    [Fact]
    public void A_catalogue_activity_deleted_while_a_visit_used_it_comes_back_in_use()
    {
        new DatabaseUpdater(() => Novo(), [new CircuitManagerModule()]).Update();
        using (var os = Novo())
        {
            var atividade = os.GetObjects<Atividade>().First(a => a.Bloqueado);
            var linha = os.CreateObject<VisitaAtividade>();
            linha.Visita = os.CreateObject<Visita>();
            linha.Atividade = atividade;
            os.CommitChanges();
            // The delete leaves the row in the table marked with GCRecord, so the visit row still
            // refers to it.
            os.Delete(atividade);
            os.CommitChanges();
        }
        using (var os = Novo())
        {
            new Updater(os, new Version(0, 0)).UpdateDatabaseAfterUpdateSchema();
        }
        // The notice this run writes is removed so it does not stay behind in AppData after the
        // test.
        File.Delete(Path.Combine(Util.AppData(), AtividadesUpdater.ArquivoAvisoPendente));
        using var leitura = Novo();
        Assert.True(Assert.Single(leitura.GetObjects<VisitaAtividade>()).Atividade.Ativo);
    }

    [Fact]
    public void A_visit_saved_on_a_wednesday_reads_back_from_a_new_session_on_the_next_tuesday()
    {
        using (var os = Novo())
        {
            var visita = os.CreateObject<Visita>();
            // 16 Dec 2026 is a Wednesday; read back through a second layer on the same file, the
            // test expects the following Tuesday, 22 Dec 2026.
            visita.Data = new DateTime(2026, 12, 16);
            os.CommitChanges();
        }
        using var outra = Abrir("chave-certa");
        using var leitura = Novo(outra);
        Assert.Equal(new DateTime(2026, 12, 22), Assert.Single(leitura.GetObjects<Visita>()).Data);
    }

    [Fact]
    public void Criteria_with_parameters_and_parent_references_select_the_right_objects()
    {
        using (var os = Novo())
        {
            var ativo = os.CreateObject<Circuito>();
            ativo.Estado = "SP";
            ativo.Ativo = true;
            ativo.NomeReduzido = "Centro";
            var outro = os.CreateObject<Circuito>();
            outro.Estado = "RJ";
            foreach (var (nome, circuito) in new[] { ("Centro", ativo), ("Vila", ativo), ("Centro", outro) })
            {
                var congregacao = os.CreateObject<Congregacao>();
                congregacao.Nome = nome;
                congregacao.Circuito = circuito;
            }
            os.CommitChanges();
        }
        using var leitura = Novo();
        var sp = leitura.FindObject<Circuito>(CriteriaOperator.Parse("Estado = ?", "SP"));
        // The ? is filled with the SP circuit; it owns "Centro" and "Vila", while RJ's "Centro" is
        // excluded.
        Assert.Equal(new[] { "Centro", "Vila" }, leitura.GetObjects<Congregacao>(CriteriaOperator.Parse("Circuito = ? And Circuito.Ativo = True", sp)).Select(c => c.Nome).OrderBy(n => n));
        // ^ refers to the outer circuit: only SP has a congregation named like its NomeReduzido
        // "Centro", since RJ has none.
        var comHomonima = leitura.GetObjects<Circuito>(CriteriaOperator.Parse("[Congregacoes][[Nome] = ^.[NomeReduzido]].Exists()"));
        Assert.Same(sp, Assert.Single(comHomonima));
        // Each circuit has exactly one congregation named "Centro", so both circuits match.
        Assert.Equal(2, leitura.GetObjects<Circuito>(CriteriaOperator.Parse("[Congregacoes][[Nome] = ?].Count() = 1", "Centro")).Count);
    }

    [Fact]
    public void The_agenda_purge_sql_runs_on_the_tables_the_stand_in_made()
    {
        using (var os = Novo())
        {
            var compromisso = os.CreateObject<Compromisso>();
            compromisso.Subject = "Visita";
            // The resource creates a row in the link table between resources and events, which the
            // purge must also clear.
            compromisso.Resources.Add(os.CreateObject<DevExpress.Persistent.BaseImpl.Resource>());
            os.CommitChanges();
            os.Delete(compromisso);
            os.CommitChanges();
        }
        using (var os = Novo())
        {
            // Deleting left the event as a row marked with GCRecord; SQLite returns COUNT(*) as a
            // long, hence 1L.
            Assert.Equal(1L, os.Session.ExecuteScalar("SELECT COUNT(*) FROM [Event] WHERE [GCRecord] IS NOT NULL"));
            AgendaSincronizador.PurgarExcluidos(os);
            // After the purge, the event, its Compromissos row and its link rows are all gone.
            Assert.Equal(0L, os.Session.ExecuteScalar("SELECT COUNT(*) FROM [Event]"));
            Assert.Equal(0L, os.Session.ExecuteScalar("SELECT COUNT(*) FROM [Compromissos]"));
            Assert.Equal(0L, os.Session.ExecuteScalar("SELECT COUNT(*) FROM [ResourceResources_EventEvents]"));
        }
    }

    [Fact]
    public void A_wrong_key_does_not_open_the_file()
    {
        using (var os = Novo())
        {
            os.CreateObject<Cantico>().Descricao = "Cântico";
            os.CommitChanges();
        }
        // With the wrong password, the failure may come either when the layer is created or on the
        // first read, so the layer and the read are inside the lambda and any exception type
        // passes.
        Assert.ThrowsAny<Exception>(() =>
        {
            using var errada = Abrir("chave-errada");
            return Novo(errada).GetObjects<Cantico>();
        });
    }
}
