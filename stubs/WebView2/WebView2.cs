// Stand-in for Microsoft.Web.WebView2 (WinForms control and Core): keeps what it is given, raises the navigation events
// and hands messages/responses given to its public Raise methods, or a recorded session's responses (.har) chosen in its
// context menu, to the handlers; no page is ever loaded or run.
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2Environment
    {
        public string BrowserExecutableFolder { get; }
        public string UserDataFolder { get; }
        public CoreWebView2Environment(string browserExecutableFolder = null, string userDataFolder = null)
        { BrowserExecutableFolder = browserExecutableFolder; UserDataFolder = userDataFolder; }
        /// <summary>
        /// Completes at once with whatever folders it is given and looks for no runtime, where
        /// WebView2 fails when no WebView2 runtime is installed.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
            => Task.FromResult(new CoreWebView2Environment(browserExecutableFolder, userDataFolder));
    }

    public class CoreWebView2CreationProperties { }

    public class CoreWebView2InitializationCompletedEventArgs : EventArgs
    {
        public bool IsSuccess => InitializationException == null;
        public Exception InitializationException { get; }
        public CoreWebView2InitializationCompletedEventArgs(Exception initializationException = null) => InitializationException = initializationException;
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; }
        public ulong NavigationId { get; }
        public bool Cancel { get; set; }
        public CoreWebView2NavigationStartingEventArgs(string uri, ulong navigationId) { Uri = uri; NavigationId = navigationId; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        public ulong NavigationId { get; }
        public bool IsSuccess { get; }
        public CoreWebView2NavigationCompletedEventArgs(ulong navigationId, bool isSuccess) { NavigationId = navigationId; IsSuccess = isSuccess; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        public string Source { get; }
        public string WebMessageAsJson { get; }
        public CoreWebView2WebMessageReceivedEventArgs(string source, string webMessageAsJson) { Source = source; WebMessageAsJson = webMessageAsJson; }
        /// <summary>The message as a string when it was posted as one (JSON string literal), else an ArgumentException as in WebView2.</summary>
        public string TryGetWebMessageAsString()
        {
            var t = WebMessageAsJson?.Trim();
            if (t == null || t.Length < 2 || t[0] != '"') throw new ArgumentException("The message is not a string.");
            return System.Text.RegularExpressions.Regex.Unescape(t.Substring(1, t.Length - 2));
        }
    }

    /// <summary>The request headers, in the order given.</summary>
    public class CoreWebView2HttpRequestHeaders : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> _headers = new();
        public void SetHeader(string name, string value) { _headers.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)); _headers.Add(new(name, value)); }
        public string GetHeader(string name) => _headers.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => _headers.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CoreWebView2WebResourceRequest
    {
        public string Uri { get; set; }
        public string Method { get; set; } = "GET";
        public CoreWebView2HttpRequestHeaders Headers { get; } = new();
        public CoreWebView2WebResourceRequest(string uri, string method = "GET") { Uri = uri; Method = method; }
    }

    public class CoreWebView2WebResourceResponseView
    {
        private readonly byte[] _content;
        public int StatusCode { get; }
        public string ReasonPhrase { get; }
        /// <param name="content">The body; null when the response has none.</param>
        public CoreWebView2WebResourceResponseView(int statusCode, byte[] content, string reasonPhrase = null)
        { StatusCode = statusCode; _content = content; ReasonPhrase = reasonPhrase; }
        public CoreWebView2WebResourceResponseView(int statusCode, string content)
            : this(statusCode, content == null ? null : System.Text.Encoding.UTF8.GetBytes(content)) { }
        public Task<Stream> GetContentAsync() => Task.FromResult<Stream>(_content == null ? null : new MemoryStream(_content, false));
    }

    public class CoreWebView2WebResourceResponseReceivedEventArgs : EventArgs
    {
        public CoreWebView2WebResourceRequest Request { get; }
        public CoreWebView2WebResourceResponseView Response { get; }
        public CoreWebView2WebResourceResponseReceivedEventArgs(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceResponseView response)
        { Request = request; Response = response; }
    }

    public class CoreWebView2
    {
        private readonly Queue<string> _scriptResults = new();
        private ulong _lastNavigationId;
        internal CoreWebView2(CoreWebView2Environment environment) => Environment = environment;

        public CoreWebView2Environment Environment { get; }
        public string Source { get; private set; } = "about:blank";
        /// <summary>HTML given to NavigateToString, latest last.</summary>
        public List<string> NavigatedHtml { get; } = new();
        /// <summary>Messages given to PostWebMessageAsJson / PostWebMessageAsString, in order.</summary>
        public List<string> PostedJsonMessages { get; } = new();
        public List<string> PostedStringMessages { get; } = new();
        /// <summary>Scripts given to ExecuteScriptAsync, in order.</summary>
        public List<string> ExecutedScripts { get; } = new();
        /// <summary>The responses of a loaded recording (.har), by URL.</summary>
        public Dictionary<string, CoreWebView2WebResourceResponseView> RecordedResponses { get; } = new();

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2WebResourceResponseReceivedEventArgs> WebResourceResponseReceived;

        /// <summary>
        /// Raises NavigationStarting and NavigationCompleted synchronously, before returning, and
        /// loads nothing, where WebView2 navigates asynchronously and raises both events later.
        /// </summary>
        public void Navigate(string uri)
        {
            var id = ++_lastNavigationId;
            var starting = new CoreWebView2NavigationStartingEventArgs(uri, id);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel) { NavigationCompleted?.Invoke(this, new(id, false)); return; }
            Source = uri;
            NavigationCompleted?.Invoke(this, new(id, true));
        }

        public void NavigateToString(string htmlContent) { NavigatedHtml.Add(htmlContent); Navigate("about:blank"); }
        /// <summary>
        /// Only recorded here, where WebView2 delivers the message to the page's script.
        /// </summary>
        public void PostWebMessageAsJson(string webMessageAsJson) => PostedJsonMessages.Add(webMessageAsJson);
        public void PostWebMessageAsString(string webMessageAsString) => PostedStringMessages.Add(webMessageAsString);

        /// <summary>Records the script; its result is the JSON text queued with QueueScriptResult (none queued: NotImplementedException).
        /// With a recording loaded, the hub import's fetch script is answered from it as the page would: its hubFetch message
        /// with the request's id, the recorded status and body (404 when the recording holds no answer for the URL).</summary>
        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            ExecutedScripts.Add(javaScript);
            var fetch = System.Text.RegularExpressions.Regex.Match(javaScript, @"^fetch\((""(?:[^""\\]|\\.)*"").*?type: 'hubFetch', id: '(\w+)'", System.Text.RegularExpressions.RegexOptions.Singleline);
            if (fetch.Success && RecordedResponses.Count > 0)
            {
                var url = new Uri(new Uri(Source), System.Text.Json.JsonSerializer.Deserialize<string>(fetch.Groups[1].Value)).AbsoluteUri;
                var status = RecordedResponses.TryGetValue(url, out var resposta) ? resposta.StatusCode : 404;
                var body = status is >= 200 and < 300 && resposta.GetContentAsync().Result is { } conteudo ? new StreamReader(conteudo).ReadToEnd() : null;
                RaiseWebMessageReceived(Source, System.Text.Json.JsonSerializer.Serialize(new { type = "hubFetch", id = fetch.Groups[2].Value, status, body }));
                return Task.FromResult("{}");
            }
            return _scriptResults.Count > 0 ? Task.FromResult(_scriptResults.Dequeue())
                : Task.FromException<string>(new NotImplementedException("No script engine in the WebView2 stand-in; queue a result with QueueScriptResult."));
        }
        public void QueueScriptResult(string resultAsJson) => _scriptResults.Enqueue(resultAsJson);

        /// <summary>Hands a message "posted by the page" at <paramref name="source"/> to the WebMessageReceived handlers.</summary>
        public void RaiseWebMessageReceived(string source, string webMessageAsJson)
            => WebMessageReceived?.Invoke(this, new(source, webMessageAsJson));
        public void RaiseWebResourceResponseReceived(CoreWebView2WebResourceRequest request, CoreWebView2WebResourceResponseView response)
            => WebResourceResponseReceived?.Invoke(this, new(request, response));
    }
}

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, System.ComponentModel.ISupportInitialize
    {
        private Uri _source, pendente;
        public bool AllowExternalDrop { get; set; } = true;
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; } = Color.White;
        public double ZoomFactor { get; set; } = 1d;
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;
        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<EventArgs> SourceChanged;

        /// <summary>Setting it navigates (creating the core first when needed, as WebView2 does).</summary>
        public Uri Source
        {
            get => _source;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                EnsureCore(null);
                // As in the browser control, the page loads once the control is on screen.
                if (!IsHandleCreated) { pendente = value; return; }
                CoreWebView2.Navigate(value.AbsoluteUri);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (pendente is { } uri) { pendente = null; BeginInvoke(new Action(() => CoreWebView2.Navigate(uri.AbsoluteUri))); }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            // Creates the core and raises CoreWebView2InitializationCompleted before handing back
            // a completed task, where WebView2 initializes asynchronously and raises the event
            // later.
            EnsureCore(environment);
            return Task.CompletedTask;
        }

        private void EnsureCore(CoreWebView2Environment environment)
        {
            if (CoreWebView2 != null) return;
            var core = new CoreWebView2(environment ?? new CoreWebView2Environment());
            core.NavigationStarting += (s, e) => NavigationStarting?.Invoke(this, e);
            core.NavigationCompleted += (s, e) =>
            {
                var changed = e.IsSuccess && _source?.AbsoluteUri != core.Source;
                if (e.IsSuccess) _source = new Uri(core.Source);
                if (changed) SourceChanged?.Invoke(this, EventArgs.Empty);
                NavigationCompleted?.Invoke(this, e);
            };
            CoreWebView2 = core;
            CoreWebView2InitializationCompleted?.Invoke(this, new());
        }

        public Task<string> ExecuteScriptAsync(string script) => (CoreWebView2 ?? throw new InvalidOperationException("CoreWebView2 is not initialized.")).ExecuteScriptAsync(script);
        public void NavigateToString(string htmlContent) { EnsureCore(null); CoreWebView2.NavigateToString(htmlContent); }

        /// <summary>No page is drawn: the control shows its address, and its context menu hands the responses of a recorded
        /// session (an HTTP Archive, .har, as browsers save it) to CoreWebView2's WebResourceResponseReceived, in their order.</summary>
        public WebView2()
        {
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add("Carregar respostas gravadas (.har)...", null, (s, e) => CarregarHar());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, $"{_source}\r\n(sem navegador: o botão direito carrega respostas gravadas, .har)", Font, ClientRectangle, ForeColor, TextFormatFlags.WordBreak);
        }

        private void CarregarHar()
        {
            using var dialogo = new OpenFileDialog { Filter = "HTTP Archive (*.har)|*.har" };
            if (dialogo.ShowDialog(this) != DialogResult.OK) return;
            EnsureCore(null);
            using var har = System.Text.Json.JsonDocument.Parse(File.ReadAllText(dialogo.FileName));
            // Every response is kept before any is handed on: the program's own fetch scripts may ask for any of them meanwhile.
            var respostas = new List<(CoreWebView2WebResourceRequest, CoreWebView2WebResourceResponseView)>();
            foreach (var entrada in har.RootElement.GetProperty("log").GetProperty("entries").EnumerateArray())
            {
                var pedido = entrada.GetProperty("request");
                var request = new CoreWebView2WebResourceRequest(pedido.GetProperty("url").GetString(), pedido.GetProperty("method").GetString());
                foreach (var cabecalho in pedido.GetProperty("headers").EnumerateArray())
                    request.Headers.SetHeader(cabecalho.GetProperty("name").GetString(), cabecalho.GetProperty("value").GetString());
                var resposta = entrada.GetProperty("response");
                var conteudo = resposta.GetProperty("content");
                string texto = conteudo.TryGetProperty("text", out var t) ? t.GetString() : null;
                byte[] bytes = texto == null ? null : conteudo.TryGetProperty("encoding", out var codificacao) && codificacao.GetString() == "base64"
                    ? Convert.FromBase64String(texto) : System.Text.Encoding.UTF8.GetBytes(texto);
                // A URL that appears twice keeps only its last response for the fetch lookups in
                // ExecuteScriptAsync, while every entry is still raised below.
                respostas.Add((request, CoreWebView2.RecordedResponses[request.Uri] = new(resposta.GetProperty("status").GetInt32(), bytes, resposta.GetProperty("statusText").GetString())));
            }
            foreach (var (request, response) in respostas) CoreWebView2.RaiseWebResourceResponseReceived(request, response);
        }

        void System.ComponentModel.ISupportInitialize.BeginInit() { }
        void System.ComponentModel.ISupportInitialize.EndInit() { }
    }
}
