/*
 * Runs the program's own controllers, actions, helpers and popups against a real application built
 * on a fresh encrypted SQLite file, then checks the results by reading them back through a new
 * object space so that the database, not the first object space's cache, is what gets checked.
 * xUnit makes a new instance for each test, so each test gets its own temporary file and its own
 * application. The constructor must run Setup and then CheckCompatibility before any object space
 * is made, and several tests rely on rows the seeding creates, such as the single Configuracao,
 * the letter "Carta Livre" and the locked activities.
 */
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Controllers;
using CircuitManager.Module.Helpers;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Validation;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>Jobs run from the program's own controllers and helpers on a database the updater made.</summary>
public sealed class JobsTests : IDisposable
{
    /// <summary>
    /// A new Guid per instance gives every test its own file under the temp folder, so tests never
    /// share data.
    /// </summary>
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly XafApplication application;

    public JobsTests()
    {
        // Pooling is turned off so that no pooled connection is left holding the file when Dispose
        // deletes it.
        application = ApplicationBuilder.BuildApplication($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False");
        application.Setup();
        // CheckCompatibility has to come after Setup; the tests read seeded objects, such as
        // Configuracao.TipoVisita, that must already exist in the file.
        application.CheckCompatibility();
    }

    public void Dispose() => File.Delete(arquivo);

    /// <summary>
    /// Fills in every field the Circuito rules check: a two-letter upper-case state and a named
    /// supervisor. Nothing is committed here; the caller commits.
    /// </summary>
    private Circuito NovoCircuito(IObjectSpace os)
    {
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Numero = 12;
        circuito.SupteCircuito = "João da Silva";
        circuito.Ativo = true;
        return circuito;
    }

    [Fact]
    public void Gerar_itinerario_makes_one_visit_per_week_of_the_series()
    {
        // The series runs from Tuesday 5 Jan 2027 to Tuesday 26 Jan 2027, both days included, so
        // the test expects one visit on each of 5, 12, 19 and 26.
        IObjectSpace os = application.CreateObjectSpace(typeof(Serie));
        var serie = os.CreateObject<Serie>();
        serie.Circuito = NovoCircuito(os);
        serie.Inicio = new DateTime(2027, 1, 5);
        serie.Fim = new DateTime(2027, 1, 26);
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        // The action only fires on a controller that is active for a view, so the series is shown
        // in a frame first; Single() also requires that controller to expose exactly one action.
        frame.SetView(application.CreateDetailView(os, serie, true));
        ((SimpleAction)frame.GetController<ItinerarioViewController>().Actions.Single()).DoExecute();

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(Visita));
        // Dates are sorted so that the comparison does not depend on the order the visits were
        // saved in.
        var datas = leitura.GetObjects<Visita>().Select(v => v.Data).OrderBy(d => d).ToList();
        Assert.Equal(new[] { 5, 12, 19, 26 }.Select(d => new DateTime(2027, 1, d)), datas);
    }

    [Fact]
    public void Gerar_cartas_on_two_assemblies_writes_one_letter_each_named_by_its_theme()
    {
        // Both assemblies get the same circuit, text and year range and differ only in their
        // theme, which is the part of each file name the test checks.
        IObjectSpace os = application.CreateObjectSpace(typeof(Carta));
        var circuito = NovoCircuito(os);
        var assembleias = new[] { "Confie em Jeová", "Seja corajoso" }.Select(tema =>
        {
            var assembleia = os.CreateObject<Assembleia>();
            assembleia.Circuito = circuito;
            assembleia.Tema = tema;
            assembleia.Texto = "Sl 27:14";
            assembleia.AnoInicial = 2026;
            assembleia.AnoFinal = 2027;
            return assembleia;
        }).ToList();
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        // Opens the seeded letter "Carta Livre"; Single throws if the updater did not seed exactly
        // one letter with that name.
        frame.SetView(application.CreateDetailView(os, os.GetObjects<Carta>().Single(c => c.Name == "Carta Livre"), true));
        // The popup's list with both assemblies chosen, accepted.
        var escolha = application.CreateListView(os, typeof(Assembleia), true);
        var janela = new Window(application, TemplateContext.View, false);
        janela.SetView(escolha);
        // The first assembly becomes the current object and both become the selection, as if the
        // user had ticked both rows before accepting.
        escolha.SetSelection(assembleias[0], assembleias);
        ((PopupWindowShowAction)frame.GetController<CircuitManager.Controllers.CartaViewController>().Actions["dadosCartaAction"]).DoExecute(janela);
        // The letters' folder opened in the program's viewer.
        System.Windows.Forms.Application.OpenForms.OfType<CircuitManager.Forms.PDFViewerForm>().ToList().ForEach(j => j.Close());

        // The pattern only matches files of this letter, and ordering by name makes the check
        // independent of the order the files were written in; two assemblies give "Carta Livre -
        // <theme>.pdf" twice.
        Assert.Equal(new[] { "Carta Livre - Confie em Jeová.pdf", "Carta Livre - Seja corajoso.pdf" },
            Directory.GetFiles(Util.DiretorioCarta(), "Carta Livre - *.pdf").Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void An_EMR_school_saved_with_an_instructor_still_has_him_in_a_new_object_space()
    {
        // Instrutores is a collection on the school, and instructor and school are created in the
        // same object space so the association can be saved in one commit.
        IObjectSpace os = application.CreateObjectSpace(typeof(EscolaMinisterioReino));
        var escola = os.CreateObject<EscolaMinisterioReino>();
        escola.Circuito = NovoCircuito(os);
        var instrutor = os.CreateObject<Irmao>();
        instrutor.Nome = "Rui Alves";
        instrutor.Anciao = true;
        escola.Instrutores.Add(instrutor);
        // His side of the association, read before the save as a view of him reads it.
        _ = instrutor.EscolaMinisterioReino.Count;
        // A single commit has to store the school, the new brother and the link between them.
        os.CommitChanges();

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(EscolaMinisterioReino));
        // Reading from a new object space shows the link reached the database and is not just held
        // in memory.
        Assert.Equal("Rui Alves", leitura.GetObjects<EscolaMinisterioReino>().Single().Instrutores.Single().Nome);

        // Deleting the school unlinks him; the brother himself stays.
        leitura.Delete(leitura.GetObjects<EscolaMinisterioReino>().Single());
        // After the school is deleted, the brother has to remain: exactly one Irmao with his name
        // is expected.
        leitura.CommitChanges();
        using IObjectSpace depois = application.CreateObjectSpace(typeof(Irmao));
        Assert.Single(depois.GetObjects<Irmao>(), i => i.Nome == "Rui Alves");
    }

    [Fact]
    public void An_EMR_class_edited_after_its_first_save_keeps_the_new_place()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(EscolaMinisterioReinoTurma));
        var escola = os.CreateObject<EscolaMinisterioReino>();
        escola.Circuito = NovoCircuito(os);
        var turma = os.CreateObject<EscolaMinisterioReinoTurma>();
        turma.Escola = escola;
        turma.Local = "Salão do Reino Central";
        // The first commit inserts the class and the second has to update the same row; the test
        // checks that the second value, not the first, is stored.
        os.CommitChanges();
        turma.Local = "Salão do Reino Norte";
        os.CommitChanges();

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(EscolaMinisterioReinoTurma));
        Assert.Equal("Salão do Reino Norte", leitura.GetObjects<EscolaMinisterioReinoTurma>().Single().Local);
    }

    [Fact]
    public void A_record_that_breaks_a_rule_is_refused_with_the_rules_message()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Circuito));
        var circuito = NovoCircuito(os);
        // Two rules are broken at once, a lower-case state and an empty SupteCircuito, and the
        // single ValidationException has to list both: the first by its custom message, the second
        // by the property name.
        application.CreateDetailView(os, circuito, true);
        circuito.Estado = "sp";
        circuito.SupteCircuito = null;
        var erro = Assert.Throws<ValidationException>(() => os.CommitChanges());
        Assert.Contains("O estado deve ser de duas letras maúsculas.", erro.Message);
        Assert.Contains("SupteCircuito", erro.Message);
    }

    [Fact]
    public void The_agenda_sync_creates_the_visit_appointment_once()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Visita));
        var circuito = NovoCircuito(os);
        var serie = os.CreateObject<Serie>();
        serie.Circuito = circuito;
        var congregacao = os.CreateObject<Congregacao>();
        congregacao.Nome = "Central";
        congregacao.Circuito = circuito;
        var visita = os.CreateObject<Visita>();
        visita.Serie = serie;
        visita.Congregacao = congregacao;
        visita.Data = new DateTime(2027, 1, 5);
        // The visit type comes from the seeded configuration; Single throws if the updater did not
        // create exactly one Configuracao.
        visita.Tipo = os.GetObjects<Configuracao>().Single().TipoVisita;
        os.CommitChanges();

        // Sincronizar returns counts of appointments created, updated and removed; on the first
        // run the visit must produce at least one, keyed "vt-" followed by the visit's Oid.
        var primeira = AgendaSincronizador.Sincronizar(os, new DateTime(2026, 12, 20));
        Assert.True(primeira.Criados > 0);
        Assert.Contains(os.GetObjects<Compromisso>(), c => c.Key == "vt-" + visita.Oid);
        // A second run from a fresh object space has to find everything already in step, so all
        // three counts are zero.
        var segunda = AgendaSincronizador.Sincronizar(application.CreateObjectSpace(typeof(Visita)), new DateTime(2026, 12, 20));
        Assert.Equal((0, 0, 0), (segunda.Criados, segunda.Atualizados, segunda.Removidos));

        // "Exportar Compromissos" on the agenda writes the appointment to the .ics file.
        Frame frame = application.CreateFrame(TemplateContext.View);
        // The export runs on the appointment list shown in a frame, with its controls created as
        // on screen.
        var agenda = application.CreateListView(application.CreateObjectSpace(typeof(Compromisso)), typeof(Compromisso), true);
        frame.SetView(agenda);
        agenda.CreateControls();
        ((SimpleAction)frame.GetController<SchedulerExportViewController>().Actions["exportCanlendarAction"]).DoExecute();
        // The export writes Arquivos/compromissos.ics under the application folder, and the
        // visit's appointment appears there with the UID "vt-<Oid>@circuitmanager".
        Assert.Contains("UID:vt-" + visita.Oid + "@circuitmanager", File.ReadAllText(Path.Combine(Util.DiretorioAplicacao(), "Arquivos", "compromissos.ics")));
    }

    [Fact]
    public void Merging_two_people_moves_the_references_of_the_removed_one()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Irmao));
        var congregacao = os.CreateObject<Congregacao>();
        congregacao.Nome = "Central";
        congregacao.Circuito = NovoCircuito(os);
        var manter = os.CreateObject<Irmao>();
        manter.Nome = "José Souza";
        var remover = os.CreateObject<Irmao>();
        remover.Nome = "José de Souza";
        // The brother who will be removed is the congregation's coordinator, so at least one
        // reference has to move.
        congregacao.Coordenador = remover;
        os.CommitChanges();

        // Mesclar works on the object space's session and returns how many references it moved;
        // the commit that follows is what stores them.
        int movidos = MesclagemPessoas.Mesclar(((XPObjectSpace)os).Session, manter, remover);
        os.CommitChanges();
        Assert.True(movidos >= 1);
        using IObjectSpace leitura = application.CreateObjectSpace(typeof(Irmao));
        Assert.Equal("José Souza", leitura.GetObjects<Congregacao>().Single().Coordenador.Nome);
        // Before the merge, both "José Souza" and "José de Souza" match this pattern; afterwards
        // only the kept one is left.
        Assert.Single(leitura.GetObjects<Irmao>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Nome Like 'José%'")));
    }

    /// <summary>Makes, through "Gerar Itinerário", the one visit of a one-week series to congregation "Central".</summary>
    private Visita UmaVisita(IObjectSpace os)
    {
        var serie = os.CreateObject<Serie>();
        serie.Circuito = NovoCircuito(os);
        // Start and end on the same Tuesday give a series of exactly one week, so the action makes
        // exactly one visit.
        serie.Inicio = serie.Fim = new DateTime(2027, 1, 5);
        var congregacao = os.CreateObject<Congregacao>();
        congregacao.Nome = "Central";
        congregacao.Circuito = serie.Circuito;
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, serie, true));
        ((SimpleAction)frame.GetController<ItinerarioViewController>().Actions.Single()).DoExecute();
        // Refresh comes before the read so that GetObjects finds the visit the action made, and
        // Single then expects exactly one.
        os.Refresh();
        var visita = os.GetObjects<Visita>().Single();
        // The congregation is set but not committed; each caller commits after its own changes.
        visita.Congregacao = os.GetObjects<Congregacao>().Single();
        return visita;
    }

    [Fact]
    public void A_parallel_visit_opened_gets_its_substitute_report_and_its_activity_rows()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Visita));
        var visita = UmaVisita(os);
        // A new brother from the same congregation becomes the parallel substitute; he is
        // committed together with the visit.
        visita.SupSubstitutoParalelo = os.CreateObject<Irmao>();
        visita.SupSubstitutoParalelo.Nome = "João Substituto";
        visita.SupSubstitutoParalelo.Congregacao = visita.Congregacao;
        os.CommitChanges();
        // The test expects that opening the visit in a detail view fills and saves the substitute
        // report and the activity rows, so both are then checked in a new object space.
        application.CreateFrame(TemplateContext.View).SetView(application.CreateDetailView(os, visita, true));

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(Visita));
        var lida = leitura.GetObjectByKey<Visita>(visita.Oid);
        Assert.NotNull(lida.RelatorioSubstituto);
        Assert.NotEmpty(lida.Atividades);
    }

    [Fact]
    public void Updating_the_visits_from_the_configuration_keeps_an_extra_field_service_row_with_its_place()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Configuracao));
        var config = os.GetObjects<Configuracao>().Single();
        var sessao = ((XPObjectSpace)os).Session;
        // Configuration template: a Tuesday row at 9:00 in "Salão do Reino".
        config.ProgramacaoCampos.Add(new ProgramacaoCampo(sessao) { Dia = DiaSemana.Terca, Hora = new TimeSpan(9, 0, 0), Local = "Salão do Reino" });
        var visita = UmaVisita(os);
        // Two Tuesday rows where the template has one: the second, with no time, has the place the user typed.
        visita.ProgramacaoCampos.Add(new ProgramacaoCampo(sessao) { Dia = DiaSemana.Terca, Hora = new TimeSpan(9, 0, 0) });
        visita.ProgramacaoCampos.Add(new ProgramacaoCampo(sessao) { Dia = DiaSemana.Terca, Local = "Casa da irmã Rosa" });
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, config, true));
        ((SimpleAction)frame.GetController<CircuitManager.Controllers.AtualizarVisitasProgramacaoController>().Actions.Single()).DoExecute();

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(Visita));
        // After the update, the 9:00 row has to take the template's place and the extra row has to
        // keep "Casa da irmã Rosa", so the sorted places are those two.
        Assert.Equal(new[] { "Casa da irmã Rosa", "Salão do Reino" }, leitura.GetObjectByKey<Visita>(visita.Oid).ProgramacaoCampos.Where(c => c.Dia == DiaSemana.Terca).Select(c => c.Local).OrderBy(l => l));
    }

    [Fact]
    public void A_parallel_visit_takes_its_congregations_latest_visit_as_the_previous_one()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Visita));
        var visita = UmaVisita(os);
        var norte = os.CreateObject<Congregacao>();
        norte.Nome = "Norte";
        norte.Circuito = visita.Congregacao.Circuito;
        // Norte is a second congregation in the same circuit, with its own number and part, and
        // has one earlier visit dated 2 Jun 2026.
        norte.Numero = 2;
        norte.Parte = os.CreateObject<Parte>();
        norte.Parte.Descricao = "Parte 1";
        var anterior = os.CreateObject<Visita>();
        anterior.Congregacao = norte;
        anterior.Data = new DateTime(2026, 6, 2);
        anterior.Tipo = visita.Tipo;
        var substituto = os.CreateObject<Irmao>();
        substituto.Nome = "João Substituto";
        substituto.Congregacao = norte;
        os.CommitChanges();
        // The earlier visit has to be Norte's only visit before the action, so the later Single(v
        // != anterior) can only find the new one.
        Assert.Same(anterior, norte.Visitas.Single());
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, visita, true));
        var acao = (PopupWindowShowAction)frame.GetController<VisitaAdicionalViewController>().Actions.Single();
        IObjectSpace dialogo = application.CreateObjectSpace(typeof(VisitaPararelaDialogObject));
        Window janela = application.CreatePopupWindow(TemplateContext.PopupWindow, null);
        // The dialog uses its own object space, so Norte and the substitute are brought into it
        // with GetObject before being placed in the dialog object.
        janela.SetView(application.CreateDetailView(dialogo, new VisitaPararelaDialogObject { Congregacao = dialogo.GetObject(norte), SupSubstitutoParalelo = dialogo.GetObject(substituto) }));
        // DoExecute with the popup window acts as accepting the dialog, and the test expects it to
        // return true.
        Assert.True(acao.DoExecute(janela));

        var paralela = norte.Visitas.Single(v => v != anterior);
        // The new parallel visit of Norte has to point to Norte's latest visit, the one from June
        // 2026, as its previous visit.
        Assert.Same(anterior, paralela.VisitaAnterior);
    }

    [Fact]
    public void The_nested_lists_of_IHideToolBar_types_show_no_toolbar()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Visita));
        var visita = UmaVisita(os);
        os.CommitChanges();
        var view = application.CreateDetailView(os, visita, true);
        application.CreateFrame(TemplateContext.View).SetView(view);
        view.CreateControls();
        System.Windows.Forms.Control Barra(string membro)
        {
            // Reading Handle forces the nested list's control to be created, so the toolbar of its
            // inner frame exists and has its final visibility.
            var lista = (DevExpress.ExpressApp.Editors.ListPropertyEditor)view.FindItem(membro);
            _ = ((System.Windows.Forms.Control)lista.Control).Handle;
            return (System.Windows.Forms.Control)lista.Frame.Template;
        }
        // The test expects no toolbar on the Cartoes list and a visible toolbar on the Atividades
        // list.
        Assert.False(Barra(nameof(Visita.Cartoes)).Visible);
        Assert.True(Barra(nameof(Visita.Atividades)).Visible);
    }

    [Fact]
    public void Joining_an_activity_to_a_system_one_moves_its_visit_rows_and_deletes_it()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Atividade));
        var visita = UmaVisita(os);
        // The target is the first seeded activity that is locked and has a type; the source gets
        // that same type.
        var destino = os.GetObjects<Atividade>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Bloqueado = True And Tipo Is Not Null")).First();
        var origem = os.CreateObject<Atividade>();
        origem.Descricao = "Batizados recentes";
        origem.Tipo = destino.Tipo;
        var linha = os.CreateObject<VisitaAtividade>();
        linha.Visita = visita;
        linha.Atividade = origem;
        linha.Valor = 3;
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, origem, true));
        var acao = (SingleChoiceAction)frame.GetController<AtividadeUnirViewController>().Actions.Single();
        // DoExecute shows a modal confirmation and waits for it, so every 200 ms this timer sets
        // Yes on any open form whose title is the action's caption.
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        // "Yes" to the confirmation that shows what the merge will do.
        timer.Tick += (_, _) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()
            .Where(f => f.Text == acao.Caption).ToList().ForEach(f => f.DialogResult = System.Windows.Forms.DialogResult.Yes);
        timer.Start();
        // The choice items are grouped under parent items; the one whose Data is the target's Oid
        // is the activity the source is joined to.
        acao.DoExecute(acao.Items.SelectMany(p => p.Items).Single(i => Equals(i.Data, destino.Oid)));

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(Atividade));
        // After the join, the source activity must be gone and its visit row must point to the
        // target with its value of 3 unchanged.
        Assert.Empty(leitura.GetObjects<Atividade>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Descricao = 'Batizados recentes'")));
        var movida = leitura.GetObjects<VisitaAtividade>().Single(v => v.Visita.Oid == visita.Oid && v.Atividade.Oid == destino.Oid);
        Assert.Equal(3, movida.Valor);
    }
}

