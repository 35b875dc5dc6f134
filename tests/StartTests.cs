/*
 * Each test gets its own SQLite database file in the temp folder, which the constructor builds and
 * brings up to the module's schema and Dispose deletes, so no test sees another's data. Novo opens
 * a new object space on that one data layer, so a test can commit in one space and read the result
 * back in another. Entrar runs a logon from a parameter set and commits it, so anything the logon
 * creates is saved. The layout audit test uses none of this and works only with a temp report
 * file.
 */
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Painel;
using CircuitManager.Module.Security;
using CircuitManager.Painel;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>The program's start pieces: the first access and the logon, the home panel's week, the layout audit.</summary>
public sealed class StartTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance gives each test its own file, since xUnit creates a fresh instance
    /// of the class for every test.
    /// </summary>
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly IDataLayer camada;

    public StartTests()
    {
        // Pooling is off so that no pooled connection outlives the data layer and keeps the file
        // that Dispose deletes in use.
        camada = XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False", AutoCreateOption.DatabaseAndSchema);
        // The tests rely on this update having run, for example for the single Configuracao row
        // that the home panel test reads.
        new DatabaseUpdater(Novo, [new CircuitManagerModule()]).Update();
        // BancoAtual is static, so each construction points it again at the current test's file.
        PreferenciasLogin.BancoAtual = () => arquivo;
    }

    private IObjectSpace Novo() => new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada));

    public void Dispose()
    {
        // The layer is disposed first so the file is no longer in use when it is deleted.
        camada.Dispose();
        File.Delete(arquivo);
    }

    /// <summary>
    /// The commit saves whatever Authenticate created, which on first access is the user and the
    /// circuit; a refused logon throws before the commit is reached.
    /// </summary>
    private static object Entrar(IObjectSpace os, CircuitLogonParameters parametros)
    {
        var autenticacao = new CircuitAuthentication();
        autenticacao.SetLogonParameters(parametros);
        object usuario = autenticacao.Authenticate(os);
        os.CommitChanges();
        return usuario;
    }

    [Fact]
    public void First_access_creates_the_user_and_the_circuit_and_a_wrong_password_is_then_refused()
    {
        using (var os = Novo())
        {
            // The flag is static state read from the database before logon; on the fresh database
            // the test expects it to be true.
            AppInformation.FirstAccess = UpdaterUserHelper.GetFirstAccess(os);
            Assert.True(AppInformation.FirstAccess);
            // First access supplies NovoCircuito and Numero instead of an existing Circuito, and
            // NewPassword repeats Password.
            Entrar(os, new CircuitLogonParameters { NovoCircuito = "SP", Numero = 12, UserName = "ana", Password = "certa", NewPassword = "certa" });
        }
        // A second object space reads back what the first one committed, as a later start of the
        // program would.
        using (var os = Novo())
        {
            AppInformation.FirstAccess = UpdaterUserHelper.GetFirstAccess(os);
            Assert.False(AppInformation.FirstAccess);
            var circuito = Assert.Single(os.GetObjects<Circuito>());
            // The state "SP" and the number 12 are expected back as "SP-012", with the number
            // padded to three digits.
            Assert.Equal("SP-012", circuito.Descricao);
            Assert.True(circuito.Ativo);
            var erro = Assert.Throws<UserFriendlyException>(() => Entrar(os, new CircuitLogonParameters { Circuito = circuito, UserName = "ana", Password = "errada" }));
            Assert.Contains("Senha não conferem", erro.Message);
            Assert.IsType<ApplicationUser>(Entrar(os, new CircuitLogonParameters { Circuito = circuito, UserName = "ana", Password = "certa" }));
        }
    }

    [Fact]
    public void The_home_panel_takes_this_weeks_visit_as_its_focus()
    {
        var hoje = new DateTime(2026, 12, 16);
        using (var os = Novo())
        {
            var circuito = os.CreateObject<Circuito>();
            circuito.Estado = "SP";
            circuito.Ativo = true;
            var serie = os.CreateObject<Serie>();
            serie.Circuito = circuito;
            var congregacao = os.CreateObject<Congregacao>();
            congregacao.Nome = "Central";
            congregacao.Circuito = circuito;
            // The visit is dated one day before hoje, so it falls in hoje's week.
            var visita = os.CreateObject<Visita>();
            visita.Serie = serie;
            visita.Congregacao = congregacao;
            visita.Data = new DateTime(2026, 12, 15);
            // Single throws unless the updater left exactly one Configuracao row.
            visita.Tipo = os.GetObjects<Configuracao>().Single().TipoVisita;
            os.CommitChanges();
        }
        using var leitura = Novo();
        // With hoje passed as both arguments, the test expects this week's visit as Foco, with
        // FocoEhDaSemana set.
        PainelSemana semana = new PainelInicialService(leitura).Carregar(hoje, hoje);
        Assert.True(semana.FocoEhDaSemana);
        Assert.Equal("Central", semana.Foco.CongregacaoNome);
        using var controle = new SemanaFocoControl();
        // The context's lookup returns null for every id; the test only requires that Exibir
        // doesn't throw.
        controle.Exibir(semana, new PainelContexto(id => null));
    }

    [Fact]
    public void The_layout_audit_writes_its_report_and_answers_0_or_1()
    {
        string relatorio = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
        int codigo = AuditoriaLayout.Executar(relatorio, 1100);
        // The test accepts either exit code and checks only that the report file mentions "telas
        // medidas".
        Assert.Contains(codigo, new[] { 0, 1 });
        Assert.Contains("telas medidas", File.ReadAllText(relatorio));
    }
}
