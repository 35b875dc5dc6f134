/*
 * Downloads the first .exe asset of a release to a local file, streaming it in 8 KB chunks.
 * ProgressChanged is raised after each chunk when the server reports the size.
 * DownloadLatestRelease returns true only when the whole body has been written. Cancellation and
 * every other failure are caught, reported through a final event that carries only a status text,
 * and returned as false.
 */
using System;

using System.Net.Http;

using System.Threading;

using System.Threading.Tasks;

namespace CircuitManager.Helpers;

public class DownloadProgressEventArgs : EventArgs
{
    public long BytesReceived { get; set; }
    public long TotalBytesToReceive { get; set; }
    public double ProgressPercentage { get; set; }
    public string Status { get; set; }
    public bool IsCompleted { get; set; }
}



public class DownloadProgressService
{
    public event EventHandler<DownloadProgressEventArgs> ProgressChanged;


    public async Task<bool> DownloadLatestRelease(UpdateRelease release, string destinationPath, CancellationToken cancellationToken = default)
    {
        try
        {
            // Busca o asset executável correspondente

            var downloadUrl = release.Assets
                .FirstOrDefault(f => f.BrowserDownloadUrl.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                ?.BrowserDownloadUrl;

            // With no asset URL ending in .exe (in any case) there is nothing to download, so
            // false is returned without raising an event.
            if (string.IsNullOrEmpty(downloadUrl))
                return false;

            using (var httpClient = new HttpClient())
            {
                // Configuração do HttpClient para grandes arquivos
                httpClient.Timeout = Timeout.InfiniteTimeSpan;

                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed to disk instead of buffered in memory. With the infinite timeout, only
                // the token can stop a slow download.
                using (var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    // A non-success status throws here and is handled by the general catch below,
                    // which returns false.
                    response.EnsureSuccessStatusCode();

                    // Obtém o tamanho total do arquivo
                    long totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    // Without a Content-Length header no progress events are raised, but the file
                    // is still written.
                    bool canReportProgress = totalBytes != -1;

                    using (var contentStream = await response.Content.ReadAsStreamAsync())

                    using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        byte[] buffer = new byte[8192]; // Buffer de 8KB
                        long totalBytesRead = 0L;
                        int bytesRead;

                        while ((bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
                            totalBytesRead += bytesRead;

                            // Relata o progresso quando o tamanho total é conhecido
                            if (canReportProgress)
                            {
                                // Gives the percentage of the known total: 4096 of 16384 bytes
                                // gives 25.0.
                                var progress = (double)totalBytesRead / totalBytes * 100;
                                OnProgressChanged(new DownloadProgressEventArgs
                                {
                                    BytesReceived = totalBytesRead,
                                    TotalBytesToReceive = totalBytes,
                                    ProgressPercentage = progress,
                                    Status = "Downloading..."
                                });
                            }

                            // Verifica se o download foi cancelado
                            cancellationToken.ThrowIfCancellationRequested();
                        }
                    }
                }
            }


            return true;
        }
        catch (OperationCanceledException)
        {
            OnProgressChanged(new DownloadProgressEventArgs
            {
                Status = "Download canceled"
            });

            return false;
        }
        catch (Exception ex)
        {
            OnProgressChanged(new DownloadProgressEventArgs
            {
                Status = $"Error: {ex.Message}"
            });

            return false;
        }
    }



    protected virtual void OnProgressChanged(DownloadProgressEventArgs e)
    {
        ProgressChanged?.Invoke(this, e);
    }


}
