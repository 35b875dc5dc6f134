/*
 * Each test fills lista with a JSON array of releases, then points an UpdateChecker at a local
 * server that sends lista back as the body of every request. The constructor starts the server as
 * a background task. The field is read only when a reply is built, so a test can set it after
 * construction. Stopping the listener ends the accept loop, and the last test stops it on purpose
 * to make the address unreachable. The tests check the status and release returned for a newer
 * release, for none newer, and for no answer at all.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using CircuitManager.Helpers;
using Xunit;

namespace CircuitManager.Tests;

/// <summary>
/// The update check against a releases list (GitHub's releases format) served on this machine by a tiny HTTP server on
/// 127.0.0.1. It answers on a plain TcpListener: Mono's HttpListener crashes the process once the CodePages encoding
/// provider (registered by TswinImportador) is in place, since its request parser then asks that provider for the
/// Windows ANSI code page.
/// </summary>
public sealed class UpdateCheckerTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which is read back after Start to build the
    /// address.
    /// </summary>
    private readonly TcpListener servidor = new(IPAddress.Loopback, 0);
    private readonly string endereco;
    private string lista = "[]";

    public UpdateCheckerTests()
    {
        servidor.Start();
        endereco = $"http://127.0.0.1:{((IPEndPoint)servidor.LocalEndpoint).Port}/repos/releases";
        // The task is not awaited; it runs until accepting a client fails.
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient cliente;
                try { cliente = await servidor.AcceptTcpClientAsync(); }
                catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException) { return; }
                using (cliente)
                using (var fluxo = cliente.GetStream())
                {
                    // The request's headers end at the first blank line; a GET has no body.
                    var leitor = new StreamReader(fluxo, Encoding.ASCII);
                    // ReadLineAsync gives "" at the blank line and null at end of stream, and
                    // either one stops the loop.
                    while (!string.IsNullOrEmpty(await leitor.ReadLineAsync())) { }
                    byte[] corpo = Encoding.UTF8.GetBytes(lista);
                    // Content-Length counts the UTF-8 bytes of the body, not its characters, and
                    // Connection: close marks the reply as the last on this connection.
                    byte[] cabecalho = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: {corpo.Length}\r\nConnection: close\r\n\r\n");
                    await fluxo.WriteAsync(cabecalho, 0, cabecalho.Length);
                    await fluxo.WriteAsync(corpo, 0, corpo.Length);
                }
            }
        });
    }

    public void Dispose() => servidor.Stop();

    /// <summary>
    /// With $$, single braces are literal JSON and double braces interpolate; tag and notas go in
    /// unescaped, so they must contain no quotes.
    /// </summary>
    private static string Release(string tag, string notas) => $$"""
        {"tag_name": "{{tag}}", "name": "Circuit Manager {{tag}}", "body": "{{notas}}", "html_url": "https://example.invalid/{{tag}}",
         "assets": [{"name": "Circuit Manager {{tag}}.exe", "browser_download_url": "https://example.invalid/{{tag}}.exe"}]}
        """;

    [Fact]
    public async Task A_newer_release_on_the_list_is_found()
    {
        // The newest entry comes first, and the test expects Releases to still hold all three
        // entries.
        lista = $"[{Release("26.3.0", "Novidades")}, {Release("26.2.10", "Atual")}, {Release("26.1.4", "Antiga")}]";
        var verificador = new UpdateChecker { ReleasesUrl = endereco };

        var (status, release) = await verificador.IsUpdateAvailable();

        Assert.Equal(UpdateStatus.Disponivel, status);
        Assert.Equal("26.3.0", release.TagName);
        Assert.Equal("Novidades", release.Body);
        Assert.Equal("https://example.invalid/26.3.0.exe", Assert.Single(release.Assets).BrowserDownloadUrl);
        Assert.Equal(3, verificador.Releases.Count);
    }

    [Fact]
    public async Task Of_two_newer_releases_the_latest_is_found()
    {
        // Here the newest entry comes second, so the expected result shows the checker comparing
        // versions rather than taking the first entry.
        lista = $"[{Release("26.3.0", "Anterior")}, {Release("26.4.0", "Novidades")}]";

        var (status, release) = await new UpdateChecker { ReleasesUrl = endereco }.IsUpdateAvailable();

        Assert.Equal(UpdateStatus.Disponivel, status);
        Assert.Equal("26.4.0", release.TagName);
    }

    [Fact]
    public async Task The_installed_version_alone_is_not_an_update()
    {
        lista = $"[{Release("26.2.10", "Atual")}, {Release("26.1.4", "Antiga")}]";
        var verificador = new UpdateChecker { ReleasesUrl = endereco };

        var (status, release) = await verificador.IsUpdateAvailable();

        Assert.Equal(UpdateStatus.Atualizado, status);
        // When no entry counts as newer, the release comes back null alongside Atualizado.
        Assert.Null(release);
    }

    [Fact]
    public async Task An_address_that_does_not_answer_makes_the_check_unavailable()
    {
        // Stopping first closes the port, so the request finds nothing listening and Indisponivel
        // is expected.
        servidor.Stop();
        var (status, _) = await new UpdateChecker { ReleasesUrl = endereco }.IsUpdateAvailable();
        Assert.Equal(UpdateStatus.Indisponivel, status);
    }
}
