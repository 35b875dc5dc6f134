/*
 * Exercises two ways a visit leaves the program and comes back. Each test gets its own encrypted
 * SQLite file, created by the data layer and then brought up to date by DatabaseUpdater with the
 * module. It works through short-lived object spaces on the shared layer. The panel test builds
 * the panel data, embeds a photo, encrypts the page under a password, reads it back, adds notes
 * and imports them into the visit and the person. The form test generates the activities file,
 * edits its embedded JSON as the page would, and imports the changes; importing the same file
 * again changes nothing.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using CircuitManager.Helpers;
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Painel;
using CircuitManager.Module.Programacao;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>The visit taken out of the program and back: the portable panel and the visit information form.</summary>
public sealed class PainelPortatilTests : IDisposable
{
    private readonly string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dbs");
    private readonly IDataLayer camada;
    /// <summary>
    /// A fixed clock is passed to the builders, so which visit counts as current does not depend on
    /// when the test runs.
    /// </summary>
    private readonly DateTime agora = new(2026, 12, 16, 10, 0, 0);

    public PainelPortatilTests()
    {
        // DatabaseAndSchema creates both the file and its tables when they are first used.
        camada = XpoDefault.GetDataLayer($"XpoProvider=SQLite;Data Source={arquivo};Password=k;Pooling=False", AutoCreateOption.DatabaseAndSchema);
        // Runs the module's database updaters against the new file before any test opens an object
        // space.
        new DatabaseUpdater(Novo, [new CircuitManagerModule()]).Update();
    }

    /// <summary>
    /// Each call gets a new unit of work on the shared layer, so the next object space reads fresh
    /// what an earlier one committed.
    /// </summary>
    private IObjectSpace Novo() => new XPObjectSpace(XafTypesInfo.Instance, new UnitOfWork(camada));

    public void Dispose()
    {
        // The layer is disposed first so that it releases the file before the file is deleted.
        camada.Dispose();
        File.Delete(arquivo);
    }

    /// <summary>A visit this week to "Central", whose coordinator is an elder with a photo.</summary>
    private (Guid Visita, Guid Anciao) CriarVisita()
    {
        using var os = Novo();
        var circuito = os.CreateObject<Circuito>();
        circuito.Estado = "SP";
        circuito.Ativo = true;
        circuito.SupteCircuito = "João Pereira";
        var serie = os.CreateObject<Serie>();
        serie.Circuito = circuito;
        var congregacao = os.CreateObject<Congregacao>();
        congregacao.Nome = "Central";
        congregacao.Circuito = circuito;
        var anciao = os.CreateObject<Irmao>();
        anciao.Nome = "Carlos Souza";
        anciao.Anciao = true;
        anciao.ImportId = Guid.NewGuid();
        anciao.Congregacao = congregacao;
        congregacao.Coordenador = anciao;
        var visita = os.CreateObject<Visita>();
        visita.Serie = serie;
        visita.Congregacao = congregacao;
        visita.Data = new DateTime(2026, 12, 15);
        visita.Tipo = os.GetObjects<Configuracao>().Single().TipoVisita;
        os.CommitChanges();

        // CreateDirectory does nothing if the photo directory already exists.
        Directory.CreateDirectory(Irmao.DiretorioFotos);
        using (var bitmap = new System.Drawing.Bitmap(80, 120))
        {
            // A blank 80 by 120 JPEG is written to the person's photo path, so ColocarFotos has a
            // photo to embed.
            bitmap.Save(anciao.ArquivoFoto, System.Drawing.Imaging.ImageFormat.Jpeg);
        }
        // The Oids are returned after the commit, and later object spaces load fresh copies of the
        // objects by them.
        return (visita.Oid, anciao.Oid);
    }

    [Fact]
    public void A_portable_panel_opens_only_with_its_password_and_its_notes_come_back_into_the_visit()
    {
        var (visitaId, anciaoId) = CriarVisita();
        string html;
        using (var os = Novo())
        {
            var visita = os.GetObjectByKey<Visita>(visitaId);
            var dados = PainelPortatil.Montar(os, visita, agora);
            PainelPortatil.ColocarFotos(os, visita, dados, irmao => FotoPessoa.DataUri(irmao, 64));
            // The coordinator's photo is embedded as a JPEG data URI.
            Assert.StartsWith("data:image/jpeg;base64,", dados.Coordenador.Foto);
            Assert.NotEmpty(Assert.Single(dados.Atividades).Campo);
            html = PainelPortatil.GerarHtml(new PortatilConteudo { Dados = dados }, "segredo do painel");
        }

        // The congregation's name must not show in the page text, because the content is
        // encrypted.
        Assert.DoesNotContain("Central", html);
        // A wrong password and a null password both throw CryptographicException rather than
        // returning data.
        Assert.Throws<CryptographicException>(() => PainelPortatil.LerHtml(html, "outra senha"));
        Assert.Throws<CryptographicException>(() => PainelPortatil.LerHtml(html, null));
        // The password form starts with an empty password.
        using (var pergunta = new CircuitManager.Forms.SenhaPainelPortatilForm(false))
        {
            Assert.Equal(string.Empty, pergunta.Senha);
        }
        // A page that carries no panel content throws InvalidDataException, which tells it apart
        // from a wrong password.
        Assert.Throws<InvalidDataException>(() => PainelPortatil.LerHtml("<html><body>nada</body></html>", "segredo do painel"));
        var conteudo = PainelPortatil.LerHtml(html, "segredo do painel");
        Assert.Equal("Central", conteudo.Dados.Congregacao);
        // The person created as an elder appears in the Anciãos group.
        Assert.Equal("Anciãos", Assert.Single(conteudo.Dados.Pessoas, p => p.Id == anciaoId).Grupo);

        // What the phone writes back: the same page, the notes in it, under the same password.
        conteudo.Notas.Geral = "Boa participação no campo.";
        conteudo.Notas.Reunioes[PainelPortatil.Reunioes[2]] = "Falar sobre o pastoreio.";
        conteudo.Notas.Pessoas[anciaoId] = "Pode cuidar das contas.";
        // The round trip goes through a new page under the same password, as the phone would save
        // it.
        var devolvido = PainelPortatil.LerHtml(PainelPortatil.GerarHtml(conteudo, "segredo do painel"), "segredo do painel");

        using (var os = Novo())
        {
            var resultado = PainelPortatil.Importar(os, devolvido);
            os.CommitChanges();
            // The result is a record compared by value, so every one of its fields must match.
            Assert.Equal(new PainelPortatil.ResultadoImportacao(false, true, 1, false), resultado);
        }
        using (var os = Novo())
        {
            var visita = os.GetObjectByKey<Visita>(visitaId);
            Assert.Contains("Boa participação no campo.", visita.Relatorio);
            Assert.Contains("Reunião com anciãos e servos: Falar sobre o pastoreio.", visita.Relatorio);
            // The note keyed by the person's Oid ends up in that person's Comentarios.
            Assert.Contains("Pode cuidar das contas.", os.GetObjectByKey<Irmao>(anciaoId).Comentarios);
            // A second import of the same page reports it as already imported.
            Assert.True(PainelPortatil.Importar(os, devolvido).JaImportado);
        }
    }

    [Fact]
    public void A_visit_form_filled_in_and_imported_changes_the_visit()
    {
        var (visitaId, _) = CriarVisita();
        string caminho;
        using (var os = Novo())
        {
            // GerarArquivo writes the page to disk and returns its path, and the commit saves any
            // changes it made in the object space.
            caminho = FormularioAtividades.GerarArquivo(os.GetObjectByKey<Visita>(visitaId), agora);
            os.CommitChanges();
        }
        string html = File.ReadAllText(caminho);
        var dados = FormularioAtividades.LerHtml(html);
        // A freshly generated file reads back as complete.
        Assert.True(dados.Completo);
        Assert.Equal("Central", dados.Congregacao);

        // What the elders do in the page: fill a shepherding call, set the meeting, add a subject
        // and remove a field service row; the page keeps its JSON with those edits.
        dados.Pastoreios[0].Publicador = "Ana Lima";
        dados.Pastoreios[0].Hora = "09:30";
        dados.Reunioes.MeioDia = (int)DiaSemana.Quinta;
        dados.Reunioes.MeioHora = "19:30";
        dados.Pauta.Add(new FormularioPauta { Id = Guid.NewGuid(), Nova = true, Assunto = "Território" });
        dados.Removidos.Add(dados.Campo[0].Id);
        dados.Campo.RemoveAt(0);
        // The replacement swaps the content of the data script element. Singleline lets .*? span
        // lines, and the lazy match stops at the first closing script tag that follows.
        html = Regex.Replace(html, "(id=\"formulario-dados\">).*?(</script>)",
            m => m.Groups[1].Value + JsonSerializer.Serialize(dados) + m.Groups[2].Value, RegexOptions.Singleline);

        int campos;
        using (var os = Novo())
        {
            // Counted before the import, so the check below can show that exactly one field
            // service row was removed.
            campos = os.GetObjectByKey<Visita>(visitaId).ProgramacaoCampos.Count;
            var resultado = FormularioAtividades.Importar(os, FormularioAtividades.LerHtml(html));
            os.CommitChanges();
            Assert.Equal(new FormularioAtividades.ResultadoImportacao(2, true, 0, 1), resultado);
        }
        using (var os = Novo())
        {
            var visita = os.GetObjectByKey<Visita>(visitaId);
            // Ordenados gives the display order, and its first entry is expected to be the one
            // edited at index 0.
            var pastoreio = ProgramacaoPadrao.Ordenados(visita.ProgramacaoPastoreios).First();
            Assert.Equal(("Ana Lima", new TimeSpan(9, 30, 0)), (pastoreio.Publicador, pastoreio.Hora.Value));
            // The meeting day and time are stored on the congregation as text, so Quinta with
            // 19:30 reads back as the string asserted.
            Assert.Equal("Quinta-feira às 19:30", visita.Congregacao.ReuniaoMeioSemana);
            Assert.Equal("Território", Assert.Single(visita.Pautas).Assunto);
            // The field service row listed under Removidos was deleted.
            Assert.Equal(campos - 1, visita.ProgramacaoCampos.Count);
            // The same file again changes nothing.
            Assert.Equal(new FormularioAtividades.ResultadoImportacao(0, false, 0, 0), FormularioAtividades.Importar(os, FormularioAtividades.LerHtml(html)));
            // A couple's agenda is for reading: it is not imported.
            var agenda = FormularioAtividades.LerHtml(File.ReadAllText(FormularioAtividades.ExportarProgramacao(visita, ProgramacaoCasal.Superintendente, agora)));
            // A couple's agenda exported from the visit makes Importar throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => FormularioAtividades.Importar(os, agenda));
        }
    }
}
