/*
 * Drives the two hub import actions end to end without a network. Each test starts an action on a
 * detail view, and a WinForms timer on the same message loop finds the forms as they open and
 * answers them. For the circuit, the timer feeds JSON built here into the hub form's web view as
 * resource responses and queued script results. It then declines the detail pass, presses Importar
 * and keeps the log. A second run with changed JSON must update the records the first one wrote.
 * The congress test feeds four answers and closes the hub, and the tests read the database back
 * through fresh object spaces.
 */
using CircuitManager.Controllers;
using CircuitManager.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;
using System.Windows.Forms;

namespace CircuitManager.Tests;

/// <summary>
/// Circuito "Importar Dados do Circuito": HubForm opens the hub, whose API answers (JSON made here) reach HubService
/// through the WebView2 stand-in's events as the page would get them; ImportForm's checklist is finished with every node
/// checked and the controller writes the records. The modal forms are driven by a timer of the same message loop.
/// </summary>
public sealed class HubImportTests : IDisposable
{
    /// <summary>
    /// These fixed GUIDs tie the JSON together: people point at congregations, and congregations
    /// point at their coordinator and circuit part. Reusing them in the second import is what lets
    /// it count as an update of the same records.
    /// </summary>
    private const string CircuitoGuid = "0d5c3c4e-1111-4a2b-9c3d-000000000001";
    private const string ParteGuid = "0d5c3c4e-2222-4a2b-9c3d-000000000001";
    private const string CentralGuid = "0d5c3c4e-3333-4a2b-9c3d-000000000001";
    private const string NorteGuid = "0d5c3c4e-3333-4a2b-9c3d-000000000002";
    private const string JoaoGuid = "0d5c3c4e-4444-4a2b-9c3d-000000000001";
    private const string MariaGuid = "0d5c3c4e-4444-4a2b-9c3d-000000000002";
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly XafApplication application;

    public HubImportTests()
    {
        application = ApplicationBuilder.BuildApplication($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False");
        application.Setup();
        application.CheckCompatibility();
    }

    public void Dispose() => File.Delete(arquivo);

    /// <summary>
    /// The second congregation's name is a parameter so the second import can rename it. The first
    /// congregation arrives as "Central - SP", and the test expects it stored as "Central".
    /// </summary>
    private static string Congregacoes(string norte) => $$"""
        {"congregations": [
          {"congregationGuid": "{{CentralGuid}}", "name": "Central - SP", "number": 101, "coordinatorPersonGuid": "{{JoaoGuid}}", "circuitPartGuid": "{{ParteGuid}}"},
          {"congregationGuid": "{{NorteGuid}}", "name": "{{norte}}", "number": 102, "circuitPartGuid": "{{ParteGuid}}"}],
         "circuitParts": [{"circuitPartGuid": "{{ParteGuid}}", "name": "Parte 1"}]}
        """;

    /// <summary>
    /// The first person's spiritual status is a parameter: "elder" must set Anciao, and a later
    /// "ministerialServant" must set Servo and clear Anciao. hasNextPage false makes this the only
    /// page. The test expects the international prefix dropped from the phone number and the area
    /// code put in parentheses.
    /// </summary>
    private static string Pessoas(string situacaoJoao) => $$"""
        {"totalCount": 2, "hasNextPage": false, "items": [
          {"personGuid": "{{JoaoGuid}}", "gender": "male", "displayName": "João Pereira", "spiritualStatus": "{{situacaoJoao}}",
           "congregationGuid": "{{CentralGuid}}", "phone": {"formattedPhoneNumber": "+55 11 98765-4321", "isWhatsAppEnabled": true} },
          {"personGuid": "{{MariaGuid}}", "gender": "female", "displayName": "Maria Souza", "isRegularPioneer": true,
           "congregationGuid": "{{NorteGuid}}", "email": {"emailAddress": "maria@example.invalid", "emailType": "personal"} }]}
        """;

    /// <summary>
    /// Walks every control below pai depth first, each parent before its descendants, so buttons
    /// nested in panels are found too.
    /// </summary>
    private static IEnumerable<Control> Controles(Control pai) => pai.Controls.Cast<Control>().SelectMany(c => Controles(c).Prepend(c));

    /// <summary>Runs the action while a timer answers each form it opens; gives back the log the import shows.</summary>
    private static string Importar(SimpleAction acao, string congregacoes, string pessoas)
    {
        // Set only when a QuickInfoForm appears, so it stays null if the import shows none.
        string log = null;
        // The hub is answered only once; later ticks that see the same HubForm still open skip
        // that branch.
        bool respondido = false;
        // Past this deadline every tick closes all open forms, so a stuck dialog ends the test
        // instead of hanging it.
        var prazo = DateTime.Now.AddSeconds(30);
        // A WinForms timer ticks on the UI thread, so it keeps firing inside modal message loops
        // the action opens and can reach their forms.
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (_, _) =>
        {
            // ToList takes a snapshot because closing a form inside the loop changes
            // Application.OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (DateTime.Now > prazo)
                {
                    form.Close();
                }
                else if (form is HubForm hub && !respondido)
                {
                    respondido = true;
                    // Find searches nested controls as well, and Single fails unless exactly one
                    // control is named webView.
                    var web = (WebView2)hub.Controls.Find("webView", true).Single();
                    // An absolute path resolved against the page's source keeps its scheme and
                    // host and replaces only the path, so the answers seem to come from the page's
                    // own site.
                    var api = new Uri(web.Source, $"/congregation-persons/api/circuits/{CircuitoGuid}/");
                    CoreWebView2 core = web.CoreWebView2;
                    // The list's last page makes the service look for and click the detail-list button.
                    core.QueueScriptResult("true");
                    core.QueueScriptResult("null");
                    // BeginInvoke posts the responses to the hub form's thread, and they run after
                    // this tick handler returns.
                    hub.BeginInvoke(new Action(() =>
                    {
                        core.RaiseWebResourceResponseReceived(new(new Uri(api, "congregations").AbsoluteUri), new(200, congregacoes));
                        // The persons list is requested by POST, and the same payload also answers
                        // the detail request.
                        core.RaiseWebResourceResponseReceived(new(new Uri(api, "persons").AbsoluteUri, "POST"), new(200, pessoas));
                        core.RaiseWebResourceResponseReceived(new(new Uri(api, "detail").AbsoluteUri, "POST"), new(200, pessoas));
                    }));
                }
                else if (form.Text == "Detalhes das pessoas")
                {
                    // "No" to the per-person detail pass: the list's data is imported as it came.
                    form.DialogResult = DialogResult.No;
                }
                else if (form is ImportForm)
                {
                    // Single fails if the checklist form has no button captioned Importar, or more
                    // than one.
                    Controles(form).OfType<Button>().Single(b => b.Text == "Importar").PerformClick();
                }
                else if (form is QuickInfoForm info)
                {
                    // The info form's text is the import's report, and the tests pass it on as the
                    // message of their asserts.
                    log = info.Value;
                    info.Close();
                }
            }
        };
        // The timer has to start before DoExecute, because the forms it answers open during that
        // call and the log is read only after it returns.
        timer.Start();
        acao.DoExecute();
        return log;
    }

    [Fact]
    public void Importar_dados_do_circuito_creates_the_congregations_and_people_and_a_second_import_updates_them()
    {
        IObjectSpace os = application.CreateObjectSpace(typeof(Circuito));
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Numero = 12;
        circuito.SupteCircuito = "João da Silva";
        circuito.Ativo = true;
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, circuito, true));
        // The action is taken from the controller of the frame showing the circuit, so it runs
        // with that circuit as the current object.
        var acao = (SimpleAction)frame.GetController<CircuitoViewController>().Actions["wizardAction"];

        // First run: two congregations and two people are new.
        string log = Importar(acao, Congregacoes("Norte"), Pessoas("elder"));
        using (IObjectSpace leitura = application.CreateObjectSpace(typeof(Irmao)))
        {
            var congregacoes = leitura.GetObjects<Congregacao>().OrderBy(c => c.Numero).ToList();
            // The import log is the assert message, so a failed import shows what it reported.
            Assert.True(new[] { "Central", "Norte" }.SequenceEqual(congregacoes.Select(c => c.Nome)), log);
            // Both congregations get the one circuit part listed under circuitParts.
            Assert.All(congregacoes, c => Assert.Equal("Parte 1", c.Parte.Descricao));
            var joao = leitura.GetObjects<Irmao>().Single(i => i.Nome == "João Pereira");
            // Assert.Same shows that the coordinator GUID resolved to the imported person object
            // itself.
            Assert.Same(joao, congregacoes[0].Coordenador);
            Assert.True(joao.Anciao);
            Assert.Equal("(11) 98765-4321", joao.Contato.Telefone1);
            Assert.Equal("Norte", leitura.GetObjects<Irmao>().Single(i => i.Nome == "Maria Souza").Congregacao.Nome);
        }

        // Second run on the same circuit: one congregation is renamed, and the first person
        // changes status.
        log = Importar(acao, Congregacoes("Norte Novo"), Pessoas("ministerialServant"));
        using (IObjectSpace leitura = application.CreateObjectSpace(typeof(Irmao)))
        {
            Assert.True(new[] { "Central", "Norte Novo" }.SequenceEqual(leitura.GetObjects<Congregacao>().OrderBy(c => c.Numero).Select(c => c.Nome)), log);
            // Still two people, so the second import changed the existing records rather than
            // adding more.
            Assert.Equal(2, leitura.GetObjects<Irmao>().Count);
            var joao = leitura.GetObjects<Irmao>().Single(i => i.Nome == "João Pereira");
            // The new status must replace the old one: Servo set and Anciao cleared.
            Assert.True(joao.Servo && !joao.Anciao, log);
        }
    }

    /// <summary>Congresso "Importar Dados do Congresso": the header, the responsibilities, the people with theirs (found
    /// while still uncommitted) and the speakers' parts arrive as four hub answers and are written to the open congress.</summary>
    [Fact]
    public void Importar_dados_do_congresso_writes_the_header_people_responsibilities_and_parts()
    {
        // These GUIDs are for the convention, the responsibility and the person who holds it. The
        // responsibility GUID is what links that person to the responsibility in the third answer.
        const string conv = "5a1b2c3d-0000-4000-8000-000000000001", resp = "6a1b2c3d-0000-4000-8000-000000000001", pedro = "7a1b2c3d-0000-4000-8000-000000000001";
        IObjectSpace os = application.CreateObjectSpace(typeof(Congresso));
        var congresso = os.CreateObject<Congresso>();
        congresso.Name = "Congresso";
        congresso.Tema = "Tema";
        // The imported part is later expected on this start date.
        congresso.StartDate = new DateTime(2027, 7, 9);
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, congresso, true));
        // The action is taken from the controller of the frame showing the congress, so the import
        // writes into this open congress.
        var acao = (SimpleAction)frame.GetController<CongressoViewController>().Actions["wizardCongressoAction"];
        using var timer = new System.Windows.Forms.Timer { Interval = 200 };
        var prazo = DateTime.Now.AddSeconds(30);
        bool respondido = false;
        timer.Tick += (_, _) =>
        {
            // An error shown by the import (or the deadline) closes every form, so the test fails instead of waiting.
            if (DateTime.Now > prazo || Application.OpenForms.OfType<QuickInfoForm>().Any()) Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
            // Waits until the hub form exists and is visible, and answers it only once.
            if (Application.OpenForms.OfType<HubForm>().FirstOrDefault() is not { Visible: true } hub || respondido) return;
            respondido = true;
            CoreWebView2 core = ((WebView2)hub.Controls.Find("webView", true).Single()).CoreWebView2;
            string api = $"https://hub.example/convention-information/api/conventions/{conv}";
            // serviceYear arrives as a string, and the test expects the number 2027 on the
            // congress.
            core.RaiseWebResourceResponseReceived(new(api), new(200, $$"""{"name": "Congresso Regional", "startDate": "2027-07-09", "endDate": "2027-07-11", "serviceYear": "2027", "venueName": "Pavilhão"}"""));
            core.RaiseWebResourceResponseReceived(new("https://hub.example/convention-information/api/responsibilities"), new(200, $$"""[{"responsibilityGuid": "{{resp}}", "description": "Indicador"}]"""));
            // The person and the link to the responsibility come in one answer, so the link must
            // find a person the import has created but not yet committed.
            core.RaiseWebResourceResponseReceived(new(api + "/person-responsibilities"), new(200, $$"""{"persons": [{"personGuid": "{{pedro}}", "displayName": "Pedro Lima"}], "personResponsibilities": [{"personGuid": "{{pedro}}", "responsibilityGuid": "{{resp}}"}]}"""));
            // The part's own date differs from the congress's, yet the assert below expects the
            // congress start date.
            core.RaiseWebResourceResponseReceived(new(api + "/speakers-search/search"), new(200, """[{"programPartAssignmentKey": "k1", "date": "2027-05-14T00:00:00", "time": "09:40:00", "theme": "Sejam corajosos", "outlineNumber": "0", "speaker": {"personGuid": "9a1b2c3d-0000-4000-8000-000000000009", "displayName": "Paulo Orador"}}]"""));
            // Closing the hub lets DoExecute go on to write what the four answers delivered.
            hub.Close();
        };
        timer.Start();
        acao.DoExecute();

        using IObjectSpace leitura = application.CreateObjectSpace(typeof(Congresso));
        var lido = leitura.GetObjects<Congresso>().Single();
        Assert.Equal(("Congresso Regional", "Pavilhão", 2027), (lido.Name, lido.Local, lido.ServiceYear));
        // Responsabilidades may hold entries without a person, and exactly one of them must have
        // one.
        var responsabilidade = lido.Responsabilidades.Single(r => r.Pessoa != null);
        Assert.Equal(("Indicador", "Pedro Lima"), (responsabilidade.Responsabilidade.Descricao, responsabilidade.Pessoa.Nome));
        var parte = lido.Programas.Single();
        // The part's date is compared on its Date only, because the time comes separately.
        Assert.Equal((new DateTime(2027, 7, 9), "Sejam corajosos", "Paulo Orador"), (parte.Data.Date, parte.Tema, parte.Designado.Nome));
    }
}
