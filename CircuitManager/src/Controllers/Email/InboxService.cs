using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;

namespace CircuitManager.Controllers.Email;

/// <summary>
/// Cria os rascunhos de e-mail na caixa de entrada aberta no WebView2: cada rascunho é entregue à página como uma
/// mensagem JSON (destinatários, assunto, corpo HTML e anexos com nome e conteúdo em base64).
/// </summary>
public class InboxService
{
    private readonly WebView2 _webView;

    public InboxService(WebView2 webView)
    {
        _webView = webView ?? throw new ArgumentNullException(nameof(webView));
        // A lista aparece quando a página da caixa de entrada termina de carregar.
        _webView.NavigationCompleted += (s, e) => ProgressPanelHandler?.Invoke(this, e.IsSuccess);
    }

    /// <summary>Mostra (true) ou esconde (false) a lista de rascunhos do formulário.</summary>
    public event EventHandler<bool> ProgressPanelHandler;

    /// <summary>
    /// Entrega os rascunhos à página, um a um, e tira cada um da coleção só depois de entregue; se um falhar, ele e os
    /// seguintes ficam nela. A lista fica escondida durante a entrega e volta se ainda restarem rascunhos.
    /// </summary>
    public async Task CreateDrafts(ObservableCollection<EmailDraft> drafts)
    {
        ProgressPanelHandler?.Invoke(this, false);
        try
        {
            foreach (var draft in drafts.ToList())
            {
                _webView.CoreWebView2.PostWebMessageAsJson(JsonSerializer.Serialize(new
                {
                    to = draft.Destinations,
                    subject = draft.Subject,
                    body = draft.Body,
                    attachments = draft.Files.Select(f => new { name = f.FileName, content = Convert.ToBase64String(File.ReadAllBytes(f.File)) }).ToList()
                }));
                drafts.Remove(draft);
            }
        }
        finally
        {
            ProgressPanelHandler?.Invoke(this, drafts.Count > 0);
        }
    }
}
