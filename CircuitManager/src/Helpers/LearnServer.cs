using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CircuitManager.Helpers;

/// <summary>
/// Servidor HTTP local do conteúdo dos tutoriais, no prefixo dado (http://localhost:porta/caminho/). Nenhum tutorial
/// acompanha o programa: o prefixo responde com a página dos tutoriais e qualquer outro caminho com 404.
/// Atende por um TcpListener: o HttpListener do Mono deixa de ler os pedidos depois que o provedor de code pages
/// (registrado pelo TswinImportador) entra no processo.
/// </summary>
public class LearnServer
{
    private const string Pagina = "<!DOCTYPE html><html lang=\"pt-BR\"><head><meta charset=\"utf-8\"><title>Tutoriais</title></head>" +
        "<body><h1>Tutoriais</h1><p>Nenhum tutorial foi instalado com o programa.</p></body></html>";

    private readonly TcpListener listener;
    private readonly string caminho;
    private readonly Task atendimento;

    public LearnServer(string prefix)
    {
        var uri = new Uri(prefix);
        caminho = uri.AbsolutePath;
        listener = new TcpListener(uri.IsLoopback ? IPAddress.Loopback : IPAddress.Any, uri.Port);
        listener.Start();
        atendimento = Task.Run(AtenderAsync);
    }

    private async Task AtenderAsync()
    {
        while (true)
        {
            TcpClient cliente;
            try { cliente = await listener.AcceptTcpClientAsync(); }
            catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException) { return; }
            _ = Task.Run(() => ResponderAsync(cliente));
        }
    }

    /// <summary>Uma resposta por conexão: lê a linha do pedido e os cabeçalhos (um GET não tem corpo) e fecha.</summary>
    private async Task ResponderAsync(TcpClient cliente)
    {
        using (cliente)
        using (var fluxo = cliente.GetStream())
        {
            try
            {
                var leitor = new StreamReader(fluxo, Encoding.ASCII);
                var pedido = (await leitor.ReadLineAsync() ?? string.Empty).Split(' ');
                while (!string.IsNullOrEmpty(await leitor.ReadLineAsync())) { }

                var alvo = pedido.Length > 1 ? pedido[1].Split('?')[0] : string.Empty;
                var achou = alvo == caminho || alvo == caminho + "index.html";
                byte[] corpo = Encoding.UTF8.GetBytes(achou ? Pagina : "Não encontrado");
                byte[] cabecalho = Encoding.ASCII.GetBytes((achou ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") +
                    $"\r\nContent-Type: {(achou ? "text/html" : "text/plain")}; charset=utf-8\r\nContent-Length: {corpo.Length}\r\nConnection: close\r\n\r\n");
                await fluxo.WriteAsync(cabecalho, 0, cabecalho.Length);
                await fluxo.WriteAsync(corpo, 0, corpo.Length);
            }
            catch (IOException)
            {
                // O navegador fechou a conexão antes da resposta.
            }
        }
    }

    /// <summary>Para de aceitar conexões e espera o laço de atendimento terminar.</summary>
    public async Task Stop()
    {
        listener.Stop();
        await atendimento;
    }
}
