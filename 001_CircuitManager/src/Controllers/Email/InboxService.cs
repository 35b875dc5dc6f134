using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.WinForms;

namespace CircuitManager.Controllers.Email;

/// <summary>Cria os rascunhos de e-mail na caixa de entrada aberta no WebView2. Ainda por fazer.</summary>
public class InboxService
{
    public InboxService(WebView2 webView) => throw new NotImplementedException();

    /// <summary>Mostra (true) ou esconde (false) a lista de rascunhos do formulário.</summary>
    public event EventHandler<bool> ProgressPanelHandler;

    public Task CreateDrafts(ObservableCollection<EmailDraft> drafts) => throw new NotImplementedException();
}
