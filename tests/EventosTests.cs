/*
 * Drives the event features through a fully built Windows application on a fresh SQLite file, the
 * way a user would. Each test creates data in an object space, commits it, opens a list or detail
 * view in a frame, and runs a controller action by its id. It then checks the files written into
 * the program's folders or the objects stored. Some actions end by opening a folder or a viewer,
 * so they are wrapped in AbrindoPasta or followed by closing the viewer forms. One test swaps the
 * application's show-view strategy so a popup is accepted without a user.
 */
using System.Collections;
using System.ComponentModel;
using System.Text.Json;
using CircuitManager.Controllers.Email;
using CircuitManager.Controllers.Eventos;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.MeetingTimer;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win;
using DevExpress.Pdf;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>The assembly, convention, annual meeting and pioneer school jobs, run from their controllers' actions.</summary>
public sealed class EventosTests : IDisposable
{
    /// <summary>
    /// These are keys of meeting timer styles loaded with GetObjectByKey, so the database setup
    /// must already hold them. Evento is also the style the timer file gives to its header items.
    /// </summary>
    private static readonly Guid Evento = Guid.Parse("e9a2297a-1b6a-48db-862c-9f0576d0e191");
    private static readonly Guid Cantico = Guid.Parse("e9a2297a-1b6a-48db-862c-9f0576d0e192");
    private static readonly Guid Secao = Guid.Parse("e9a2297a-1b6a-48db-862c-9f0576d0e1db");
    /// <summary>
    /// Each instance gets its own database file. Dispose deletes only that file, so the folders the
    /// actions write are left in place.
    /// </summary>
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly XafApplication application;

    public EventosTests()
    {
        application = ApplicationBuilder.BuildApplication($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False");
        application.Setup();
        application.CheckCompatibility();
    }

    public void Dispose() => File.Delete(arquivo);

    /// <summary>An active circuit with its part "Norte" and the congregation "Central" in it.</summary>
    private Congregacao NovaCongregacao(IObjectSpace os)
    {
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Numero = 12;
        circuito.SupteCircuito = "João da Silva";
        circuito.Ativo = true;
        var parte = os.CreateObject<Parte>();
        parte.Circuito = circuito;
        parte.Descricao = "Norte";
        var congregacao = os.CreateObject<Congregacao>();
        congregacao.Nome = "Central";
        congregacao.Circuito = circuito;
        congregacao.Parte = parte;
        // Committed here so that object spaces created later, such as the assistant test's edit
        // space, load the circuit and congregation from the database.
        os.CommitChanges();
        return congregacao;
    }

    private static Irmao Pioneiro(IObjectSpace os, Congregacao congregacao, string nome)
    {
        var irmao = os.CreateObject<Irmao>();
        irmao.Nome = nome;
        irmao.Congregacao = congregacao;
        irmao.Pioneiro = true;
        return irmao;
    }

    /// <summary>An assembly of the active circuit whose one part is "Norte", with a program item per (time, theme, style).</summary>
    private static Assembleia NovaAssembleia(IObjectSpace os, params (int Hora, int Minuto, string Tema, Guid? Estilo)[] itens)
    {
        var assembleia = os.CreateObject<Assembleia>();
        assembleia.Tema = "Permaneçam firmes";
        assembleia.Texto = "1 Cor. 15:58";
        assembleia.AnoInicial = 2026;
        assembleia.AnoFinal = 2027;
        // Single throws unless the new assembly already holds exactly one part, so every caller
        // creates the circuit and its one part first.
        assembleia.Partes.Single().Local = "Salão de Assembleias";
        for (int i = 0; i < itens.Length; i++)
        {
            var programa = os.CreateObject<AssembleiaPrograma>();
            // Numero follows the argument order, not the start time, so callers can pass items out
            // of time order.
            programa.Numero = i;
            programa.Inicio = new TimeSpan(itens[i].Hora, itens[i].Minuto, 0);
            programa.Tema = itens[i].Tema;
            programa.Estilo = itens[i].Estilo is Guid estilo ? os.GetObjectByKey<MeetingTimerStyle>(estilo) : null;
            assembleia.Programas.Add(programa);
        }
        os.CommitChanges();
        return assembleia;
    }

    private Frame Lista<T>(IObjectSpace os, T atual, IList selecionados)
    {
        ListView lista = application.CreateListView(os, typeof(T), true);
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(lista);
        // Sets both the current object and the selection, which the controller actions then treat
        // as their targets.
        lista.SetSelection(atual, selecionados);
        return frame;
    }

    private static void Executar<TController>(Frame frame, string acao) where TController : Controller =>
        ((SimpleAction)frame.GetController<TController>().Actions[acao]).DoExecute();

    /// <summary>Runs an action whose last step opens the folder in Windows Explorer, which this machine does not have.</summary>
    private static void AbrindoPasta(Action acao)
    {
        try
        {
            // Only Win32Exception is swallowed, so any other failure still fails the test, and
            // files written before the folder opens are kept.
            acao();
        }
        catch (Win32Exception)
        {
        }
    }

    [Fact]
    public void An_assembly_exported_to_JSON_and_imported_back_has_the_same_program()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Assembleia));
        NovaCongregacao(os);
        var assembleia = NovaAssembleia(os, (9, 40, "Cântico 12", Cantico), (9, 50, "Oração", null), (10, 0, "Discurso temático", Secao));
        var oracao = assembleia.Programas.Single(p => p.Tema == "Oração");
        oracao.Participacao = os.GetObjects<Participacao>().First(p => p.Abreviatura == "O");
        oracao.Duracao = 5;
        oracao.Destacar = true;
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, assembleia, true));
        Executar<AssembleiaExportViewController>(frame, "ExportarAssembleiaJson");

        // The export writes a JSON file named after the theme into the assembly's folder. The
        // import reads that file back into the same object space as a new assembly.
        var importada = new AssembleiaExportManager(os).ImportarDeArquivo(Path.Combine(Util.DiretorioAssembleia(assembleia), "Permaneçam firmes.json"));

        // Compares ordered tuples of every exported field, including the style key, so a lost or
        // altered field fails. Sorting by Inicio keeps the import's own list order from mattering.
        static IEnumerable<object> Programa(Assembleia a) => a.Programas.OrderBy(p => p.Inicio).Select(p => (object)(p.Numero, p.Inicio, p.Duracao, p.Tema,
            p.Participacao?.Abreviatura, p.Exibir, p.Destacar, p.ExibirDetalhes, p.ExibirHora, p.Estilo?.Oid));
        Assert.NotEqual(assembleia.Oid, importada.Oid);
        Assert.Equal((assembleia.Tema, assembleia.Texto, 2026, 2027), (importada.Tema, importada.Texto, importada.AnoInicial, importada.AnoFinal));
        Assert.Equal(Programa(assembleia), Programa(importada));
    }

    [Fact]
    public void The_Meeting_Timer_file_of_an_assembly_part_holds_its_program_in_order_with_the_styles()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Assembleia));
        var congregacao = NovaCongregacao(os);
        // Items are passed out of time order, with 13:40 first, and the file must list them by
        // start time.
        var assembleia = NovaAssembleia(os, (13, 40, "Encerramento", null), (9, 40, "Cântico 12", Cantico), (9, 50, "Oração", null),
            (10, 0, "Discurso temático", null), (13, 30, "Sessão da tarde", Secao));
        AssembleiaParte parte = assembleia.Partes.Single();
        // A designation exists for each program item. The prayer's designation names a pioneer so
        // the file has a speaker to carry.
        parte.Designacoes.Single(d => d.Programa.Tema == "Oração").Designado = Pioneiro(os, congregacao, "Ana Lima");
        os.CommitChanges();
        var designacao = parte.Designacoes.First();
        // The action runs on one selected designation of the part and writes the part's timer file
        // before trying to open its folder.
        AbrindoPasta(() => Executar<ParteProgramaDesignacaoViewController>(Lista(os, designacao, new[] { designacao }), "meetingTimerParteDesignacaoAction"));

        // The file lands in the assembly folder under the part's name, is named after the
        // assembly's description with the .mttx extension, and holds JSON.
        string json = File.ReadAllText(Path.Combine(Util.DiretorioAssembleia(assembleia, "Norte"), assembleia.Descricao + ".mttx"));
        var raiz = JsonSerializer.Deserialize<MeetRoot>(json);
        // StartTimer is the earliest start, 9:40, even though that item was passed second.
        Assert.Equal(new TimeSpan(9, 40, 0), raiz.StartTimer);
        // Expected layout: first a header with the theme and the Evento style. Items with a style
        // become headers labelled with their theme and keep that style. An empty Evento header
        // comes before the prayer. Items without a style become entries carrying the designated
        // person's name, or null.
        Assert.Equal(new object[]
        {
            ("Permaneçam firmes", Evento), ("Cântico 12", Cantico), ("", Evento),
            ("Oração", "Ana Lima"), ("Discurso temático", (string)null), ("Sessão da tarde", Secao), ("Encerramento", (string)null)
        }, raiz.Items.Select(i => i is MeetHeader h ? (object)(h.Label, h.StyleId) : (i.Label, ((MeetItem)i).Speacker)));
        // The prayer names the empty header at index 2 as its parent, so it is nested under that
        // header.
        Assert.Equal(raiz.Items[2].Oid, ((MeetItem)raiz.Items[3]).ParentOid);
    }

    [Fact]
    public void Updating_the_parts_adds_only_the_assignments_missing_from_the_program()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Assembleia));
        NovaCongregacao(os);
        var assembleia = NovaAssembleia(os, (9, 40, "Cântico 12", Cantico), (9, 50, "Oração", null));
        AssembleiaParte parte = assembleia.Partes.Single();
        // The new item is added after the part's designations already exist, so it is the only
        // item without one.
        var nova = os.CreateObject<AssembleiaPrograma>();
        nova.Tema = "Discurso novo";
        nova.Inicio = new TimeSpan(10, 0, 0);
        assembleia.Programas.Add(nova);
        os.CommitChanges();
        var designacao = parte.Designacoes.First();
        Frame frame = Lista(os, designacao, new[] { designacao });

        // Run twice on purpose: the second run must add nothing, so each program item ends with
        // exactly one designation.
        Executar<ParteProgramaDesignacaoViewController>(frame, "atualizarProgramaAction");
        Executar<ParteProgramaDesignacaoViewController>(frame, "atualizarProgramaAction");

        // Comparing the program items with the designations' items, both ordered by start time,
        // catches a missing designation as well as a duplicated one.
        Assert.Equal(assembleia.Programas.OrderBy(p => p.Inicio), parte.Designacoes.Select(d => d.Programa).OrderBy(p => p.Inicio));
    }

    [Fact]
    public void Updating_the_parts_of_an_annual_meeting_adds_the_assignment_of_a_new_program_item()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(ReuniaoAnual));
        var parte = NovaCongregacao(os).Parte;
        var reuniao = os.CreateObject<ReuniaoAnual>();
        reuniao.Tema = "Reunião com os pioneiros";
        var primeiro = os.CreateObject<ReuniaoAnualPrograma>();
        primeiro.Tema = "Boas-vindas";
        reuniao.Programas.Add(primeiro);
        var reuniaoParte = os.CreateObject<ReuniaoAnualParte>();
        reuniaoParte.Parte = parte;
        reuniaoParte.Local = "Salão do Reino";
        reuniao.Partes.Add(reuniaoParte);
        os.CommitChanges();
        // The first commit created the designation for Boas-vindas. This second item arrives
        // afterwards and has no designation until the action runs.
        var segundo = os.CreateObject<ReuniaoAnualPrograma>();
        segundo.Tema = "Perguntas e respostas";
        reuniao.Programas.Add(segundo);
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, reuniaoParte.Designacoes.Single(), true));

        Executar<ReuniaoAnualDesignacaoViewController>(frame, "atualizarProgramaReuniaoAnualAction");

        Assert.Equal(new[] { "Boas-vindas", "Perguntas e respostas" }, reuniaoParte.Designacoes.Select(d => d.Programa.Tema).OrderBy(t => t));
    }

    [Fact]
    public void A_convention_assistant_accepted_gets_one_shift_per_day_and_session()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Congresso));
        NovaCongregacao(os);
        var congresso = os.CreateObject<Congresso>();
        congresso.Tema = "Seja corajoso";
        var pessoa = os.CreateObject<CongressoPessoa>();
        pessoa.Nome = "Davi Reis";
        pessoa.Assistente = true;
        congresso.Pessoas.Add(pessoa);
        os.CommitChanges();

        // A separate object space plays the edit screen. The detail view is opened before the flag
        // changes, so the view's controllers are active while it changes.
        IObjectSpace edicao = application.CreateObjectSpace(typeof(CongressoPessoa));
        var assistente = edicao.GetObject(pessoa);
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(edicao, assistente, true));
        // Toggled true, false, true: switching it off and on again must not leave duplicate shifts
        // behind.
        assistente.AssistenteAceito = true;
        assistente.AssistenteAceito = false;
        assistente.AssistenteAceito = true;

        // Read through a new object space, so only shifts already stored in the database count;
        // the edit space is never committed here.
        var turnos = application.CreateObjectSpace(typeof(PessoaCongressoTurno)).GetObjects<PessoaCongressoTurno>();
        Assert.Equal(Enum.GetValues(typeof(CongressoDia)).Cast<CongressoDia>().SelectMany(d => new[] { (d, EventoTurno.Manha, true), (d, EventoTurno.Tarde, true) }),
            turnos.Where(t => t.Pessoa.Nome == "Davi Reis").Select(t => (t.Dia, t.Turno, t.Disponivel)).OrderBy(t => t.Dia).ThenBy(t => t.Turno));
    }

    [Fact]
    public void The_invitations_of_a_pioneer_school_class_give_one_letter_per_student()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Turma));
        var congregacao = NovaCongregacao(os);
        var escola = os.CreateObject<EscolaPioneiro>();
        escola.Ano = 2026;
        var turma = os.CreateObject<Turma>();
        turma.Numero = 1;
        // Two vacancies give the class two student records once committed, and the test fills
        // those records instead of creating its own.
        turma.Vagas = 2;
        escola.Turmas.Add(turma);
        os.CommitChanges();
        var alunos = turma.Alunos.ToList();
        alunos[0].Aluno = Pioneiro(os, congregacao, "Ana Lima");
        alunos[1].Aluno = Pioneiro(os, congregacao, "Bruno Costa");
        os.CommitChanges();

        // Runs with both students selected, and one letter per student is written into the class
        // folder.
        AbrindoPasta(() => Executar<ConviteEscolaViewController>(Lista(os, alunos[0], alunos), "convitesEscolaAction"));

        var cartas = Directory.GetFiles(Util.DiretorioEscolaTurma(turma), "Carta Convite - *.pdf").OrderBy(c => c).ToList();
        Assert.Equal(new[] { "Carta Convite - Ana Lima.pdf", "Carta Convite - Bruno Costa.pdf" }, cartas.Select(Path.GetFileName));
        using var processador = new PdfDocumentProcessor();
        processador.LoadDocument(cartas[1]);
        // Bruno's letter must not carry Ana's name, so each student gets a separate merge.
        Assert.Contains("Bruno Costa", processador.GetPageText(1));
        Assert.DoesNotContain("Ana Lima", processador.GetPageText(1));
    }

    [Fact]
    public void Two_assignments_of_one_student_chosen_together_give_two_assignment_PDFs()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Turma));
        var congregacao = NovaCongregacao(os);
        var escola = os.CreateObject<EscolaPioneiro>();
        escola.Ano = 2026;
        var turma = os.CreateObject<Turma>();
        turma.Numero = 1;
        escola.Turmas.Add(turma);
        var ana = Pioneiro(os, congregacao, "Ana Lima");
        var designacoes = Enumerable.Range(0, 2).Select(_ => os.CreateObject<TurmaDesignacao>()).ToList();
        // Both designations name the same pioneer, so the two files would share a name.
        designacoes.ForEach(d => { d.Designado1 = ana; turma.Designados.Add(d); });
        os.CommitChanges();

        AbrindoPasta(() => Executar<DesignacoesEscolaViewController>(Lista(os, designacoes[0], designacoes), "designacoesEscolaAction"));

        // The second file gets a " (2)" suffix. Ordinal sorting puts it first because '(' comes
        // before '.' in character order.
        Assert.Equal(new[] { "Designação - Ana Lima (2).pdf", "Designação - Ana Lima.pdf" },
            Directory.GetFiles(Util.DiretorioEscolaTurma(turma), "Designação - *.pdf").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void Designacao_de_Assistente_on_two_chosen_assistants_writes_a_PDF_for_each()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Congresso));
        NovaCongregacao(os);
        var congresso = os.CreateObject<Congresso>();
        congresso.Tema = "Seja corajoso";
        congresso.ServiceYear = 2027;
        var pessoas = new[] { "Davi Reis", "Elias Rocha" }.Select(nome =>
        {
            var pessoa = os.CreateObject<CongressoPessoa>();
            pessoa.Nome = nome;
            pessoa.Assistente = true;
            congresso.Pessoas.Add(pessoa);
            return pessoa;
        }).ToList();
        os.CommitChanges();

        Executar<CongressoPessoaViewController>(Lista(os, pessoas[0], pessoas), "congressoPessoaAction");
        // Each PDF opened in the program's viewer.
        System.Windows.Forms.Application.OpenForms.OfType<CircuitManager.Forms.PDFViewerForm>().ToList().ForEach(j => j.Close());

        Assert.Equal(new[] { "Davi Reis", "Elias Rocha" }.Select(nome => $"Designação de Assistente da Presidência do Congresso 2027 - {nome}.pdf"),
            Directory.GetFiles(Util.DiretorioCongresso(congresso), "Designação de Assistente *.pdf").Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }

    /// <summary>The user picks every person the popup list offers and accepts.</summary>
    private sealed class TodosEscolhidos(XafApplication application) : WinShowViewStrategy(application)
    {
        /// <summary>
        /// Instead of showing the popup, selects every object in its list, wraps the view in a
        /// popup window, and calls the accept callback at once. The action's accept handler
        /// therefore runs with all of them chosen.
        /// </summary>
        public override void ShowPopup(PopupWindowShowAction action, CustomizePopupWindowParamsEventArgs parameters, Func<Window, bool> accepted, Action cancelled)
        {
            var lista = (ListView)parameters.View;
            lista.SetSelection(null, lista.CollectionSource.List);
            Window janela = Application.CreateWindow(TemplateContext.PopupWindow, null, false);
            janela.SetView(lista);
            accepted(janela);
        }
    }

    [Fact]
    public void Enrolling_in_a_pioneer_school_class_adds_the_pioneers_not_yet_in_it_to_its_students()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Turma));
        var congregacao = NovaCongregacao(os);
        var escola = os.CreateObject<EscolaPioneiro>();
        escola.Ano = 2026;
        var turma = os.CreateObject<Turma>();
        turma.Numero = 1;
        escola.Turmas.Add(turma);
        var ana = Pioneiro(os, congregacao, "Ana Lima");
        Pioneiro(os, congregacao, "Bruno Costa");
        // Carlos is created as a pioneer and then unflagged, so he belongs to the same
        // congregation but is not a pioneer.
        Pioneiro(os, congregacao, "Carlos Souza").Pioneiro = false;
        var matriculada = os.CreateObject<TurmaPioneiro>();
        matriculada.Aluno = ana;
        turma.Alunos.Add(matriculada);
        os.CommitChanges();
        // The student list is shown as the nested collection of this class, so the controller can
        // reach the Turma that owns it.
        var alunos = new PropertyCollectionSource(os, typeof(Turma), turma, XafTypesInfo.Instance.FindTypeInfo(typeof(Turma)).FindMember(nameof(Turma.Alunos)));
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateListView(application.FindListViewId(typeof(TurmaPioneiro)), alunos, false));
        application.ShowViewStrategy = new TodosEscolhidos(application);

        ((PopupWindowShowAction)frame.GetController<CircuitManager.Module.Controllers.MatriculaTurmaPioneiroController>().Actions["MatricularTurmaPioneiro"]).ShowPopupWindow();

        // Ana, already enrolled, appears only once, Bruno is added, and Carlos, not a pioneer, is
        // missing.
        Assert.Equal(new[] { "Ana Lima", "Bruno Costa" }, turma.Alunos.Select(a => a.Aluno.Nome).OrderBy(n => n));
    }
}
