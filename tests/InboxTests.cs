/*
 * Checks the e-mail path from a visit. Running the visit e-mail action with its notice item opens
 * an InboxForm whose list holds one draft, addressed from the congregation number, with a PDF
 * attachment. The list appears once the mailbox page has loaded. InboxService then posts each
 * draft to the web view as one JSON message and removes it from the bound collection. The second
 * test shows that a draft whose file cannot be read makes CreateDrafts throw and stays listed
 * after the drafts already handed over.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CircuitManager.Controllers.Email;
using CircuitManager.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.XtraEditors;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>Visit e-mails: the drafts the controller builds open in the inbox and go to the mailbox page it shows.</summary>
public sealed class InboxTests : IDisposable
{
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");

    /// <summary>
    /// The action leaves its InboxForm open, so every such form is disposed here before the
    /// database file is deleted.
    /// </summary>
    public void Dispose()
    {
        foreach (var form in System.Windows.Forms.Application.OpenForms.OfType<InboxForm>().ToList()) form.Dispose();
        File.Delete(arquivo);
    }

    [Fact]
    public async Task Aviso_da_Visita_opens_the_inbox_with_the_notice_draft_and_hands_it_to_the_mailbox_page()
    {
        XafApplication application = ApplicationBuilder.BuildApplication($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False");
        application.Setup();
        application.CheckCompatibility();
        IObjectSpace os = application.CreateObjectSpace(typeof(Visita));
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Numero = 12;
        circuito.SupteCircuito = "João da Silva";
        circuito.Ativo = true;
        var congregacao = os.CreateObject<Congregacao>();
        congregacao.Nome = "Central";
        // The expected destination address below is built from this congregation number.
        congregacao.Numero = 4321;
        congregacao.Circuito = circuito;
        var serie = os.CreateObject<Serie>();
        serie.Circuito = circuito;
        var visita = os.CreateObject<Visita>();
        visita.Serie = serie;
        // The visit type comes from the single Configuracao row, and Single fails if the database
        // has none or several.
        visita.Tipo = os.GetObjects<Configuracao>().Single().TipoVisita;
        visita.Congregacao = congregacao;
        visita.Data = new DateTime(2027, 1, 5);
        os.CommitChanges();
        Frame frame = application.CreateFrame(TemplateContext.View);
        frame.SetView(application.CreateDetailView(os, visita, true));
        var acao = (SingleChoiceAction)frame.GetController<EmailVisitaViewController>().Actions["emailVisitaAction"];

        // The e-mail is chosen by the item's caption, and the call returns with the inbox form
        // still open.
        acao.DoExecute(acao.Items.Single(i => i.Caption == "Aviso da Visita"));

        var inbox = System.Windows.Forms.Application.OpenForms.OfType<InboxForm>().Single();
        var lista = inbox.Controls.Find("listBoxControl1", true).OfType<ListBoxControl>().Single();
        // The list is bound to the same collection the service empties, so removals show in the
        // form.
        var rascunhos = (ObservableCollection<EmailDraft>)lista.DataSource;
        var rascunho = Assert.Single(rascunhos);
        Assert.Equal(new[] { "cong0944321@congregacoes.example" }, rascunho.Destinations);
        var aviso = Assert.Single(rascunho.Files);
        Assert.Equal("Aviso da Visita.pdf", aviso.FileName);
        // The list stays hidden until the mailbox page has loaded.
        Assert.False(lista.Visible);
        // The mailbox page loads once the form is on screen; then the list shows.
        System.Windows.Forms.Application.DoEvents();
        Assert.Equal("http://127.0.0.1/caixa/", inbox.WebViewControl.Source.AbsoluteUri);
        Assert.True(lista.Visible);

        // Awaiting the call ensures every post and removal has finished before the asserts.
        await new InboxService(inbox.WebViewControl).CreateDrafts(rascunhos);

        // One posted message per draft, so exactly one here.
        var mensagem = JsonDocument.Parse(Assert.Single(inbox.WebViewControl.CoreWebView2.PostedJsonMessages)).RootElement;
        Assert.Equal(rascunho.Destinations, mensagem.GetProperty("to").EnumerateArray().Select(e => e.GetString()));
        Assert.Equal(rascunho.Subject, mensagem.GetProperty("subject").GetString());
        Assert.Contains("Central", mensagem.GetProperty("body").GetString());
        var anexo = Assert.Single(mensagem.GetProperty("attachments").EnumerateArray().ToList());
        Assert.Equal(aviso.FileName, anexo.GetProperty("name").GetString());
        // The attachment travels as Base64 and must match the file byte for byte, and its first
        // four bytes identify a PDF.
        byte[] pdf = Convert.FromBase64String(anexo.GetProperty("content").GetString());
        Assert.Equal(File.ReadAllBytes(aviso.File), pdf);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
        // A draft that was handed over is removed from the bound collection.
        Assert.Empty(rascunhos);
    }

    [Fact]
    public async Task A_draft_whose_attachment_cannot_be_read_stays_listed_after_the_ones_handed_over()
    {
        // A WebView2 that is not on any form is enough for InboxService.
        var webView = new WebView2();
        await webView.EnsureCoreWebView2Async();
        var entregue = new EmailDraft { Destinations = ["a@congregacoes.example"], Subject = "Um" };
        // The attachment path is a new Guid with no file behind it, so reading it raises
        // FileNotFoundException, which is an IOException.
        var falho = new EmailDraft { Destinations = ["b@congregacoes.example"], Subject = "Dois", Files = [new EmailAttachment(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf"))] };
        var rascunhos = new ObservableCollection<EmailDraft> { entregue, falho };
        var lista = new List<bool>();
        var servico = new InboxService(webView);
        servico.ProgressPanelHandler += (s, visivel) => lista.Add(visivel);

        // The read failure propagates out of CreateDrafts.
        await Assert.ThrowsAnyAsync<IOException>(() => servico.CreateDrafts(rascunhos));

        // The first draft was posted before the failing one was reached.
        Assert.Contains("\"Um\"", Assert.Single(webView.CoreWebView2.PostedJsonMessages));
        // Only the draft that failed remains, so a later attempt retries just that one.
        Assert.Equal(new[] { falho }, rascunhos);
        // The progress handler is called with false and then true, in that order.
        Assert.Equal(new[] { false, true }, lista);
    }
}
