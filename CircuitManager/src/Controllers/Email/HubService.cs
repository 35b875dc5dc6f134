/*
 * Drives an embedded WebView2 browser through the hub site and turns the JSON responses of the
 * site's own API calls into import objects. The constructor starts the browser and subscribes two
 * handlers. One is the response handler, which reads API traffic as the page produces it. The
 * other is a message channel, which carries results of fetch() calls run inside the page.
 * StartImportAsync clicks through the menus. The response handler then collects person pages,
 * clicks "load more" or the details button, and can fetch extra per-person data with the page's
 * own session. In convention mode, captured objects are raised through OnObjectUpdate instead.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Models.Imports;
using DevExpress.XtraEditors;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CircuitManager.Controllers.Email
{
    public class HubService
    {
        /// <summary>
        /// Language used in detail URLs until CaptureApiContext sees a languageGuid in a real API
        /// request.
        /// </summary>
        private const string DefaultLanguageGuid = "863d3e75-6ecf-4171-bc5f-b33bf0467be0";
        /// <summary>
        /// Number of concurrent workers in LoadPersonsFullDetailAsync; also the divisor in its time
        /// estimate.
        /// </summary>
        private const int DetailWorkers = 3;
        // O endereço do hub: o appSetting "HubUrl", ou o próprio site.
        private static readonly Uri HubUrl = new(ConfigurationManager.AppSettings["HubUrl"] is { Length: > 0 } url ? url : "https://hub.jw.org");
        /// <summary>
        /// All navigation, scripts and response capture go through this control's CoreWebView2,
        /// which exists only after InitializeWebView finishes.
        /// </summary>
        private readonly WebView2 _webView;
        private readonly IHubForm form;
        /// <summary>
        /// When false, the response handler returns at once, so nothing is captured or imported.
        /// </summary>
        private readonly bool tracking;
        private readonly bool escola;
        private readonly bool congresso;
        private readonly bool detalhes;
        /// <summary>
        /// Set by CaptureApiContext from observed API URLs; while it is still empty,
        /// LoadPersonsFullDetailAsync returns without fetching anything.
        /// </summary>
        private Guid circuitGuid;
        /// <summary>
        /// True while per-person details are being fetched; HandlePersonsResponseAsync ignores POST
        /// responses during that time.
        /// </summary>
        private bool loadingDetails;
        /// <summary>
        /// Takes the 36-character guid that follows the circuits segment of a persons API path.
        /// </summary>
        private static readonly Regex CircuitGuidRegex = new(@"/congregation-persons/api/circuits/(?<guid>[0-9a-fA-F-]{36})", RegexOptions.IgnoreCase);
        /// <summary>
        /// Takes the languageGuid query value, whether it follows '?' or '&amp;'.
        /// </summary>
        private static readonly Regex LanguageGuidRegex = new(@"[?&]languageGuid=(?<guid>[0-9a-fA-F-]{36})", RegexOptions.IgnoreCase);
        /// <summary>
        /// Shared client for photo downloads only; it runs outside the page, so it does not send
        /// the headers captured in apiHeaders.
        /// </summary>
        private static readonly HttpClient PhotoClient = new() { Timeout = TimeSpan.FromSeconds(30) };
        private string languageGuid = DefaultLanguageGuid;
        /// <summary>
        /// Headers copied from the page's own API requests and replayed on every script fetch; the
        /// key comparison ignores case, so a header seen again overwrites its older value.
        /// </summary>
        private readonly Dictionary<string, string> apiHeaders = new(StringComparer.OrdinalIgnoreCase);
        public PersonsImportRoot PersonsRoot { get; set; }// Carrega a lista de pessoas atuais da congregação
        public CongregationImportRoot CongregationRoot { get; set; } // Carrega a lista de congregações
        /// <summary>
        /// Open script fetches keyed by request id; FetchAsync adds an entry,
        /// WebView_WebMessageReceived completes it, and FetchAsync removes it when done.
        /// </summary>
        private readonly Dictionary<string, TaskCompletionSource<HubFetchResult>> pendingFetches = new();
        public delegate void ObjectUpdate(object obj);
        public event ObjectUpdate OnObjectUpdate; // Atualiza as propriedades dos objetos de persistência

        public HubService(IHubForm form, Microsoft.Web.WebView2.WinForms.WebView2 webView, bool tracking, bool escola = false, bool congresso = false, bool detalhes = false)
        {
            this.tracking = tracking;
            this.escola = escola; //se escola = true, importa os registros de membros de uma escola, sem os filtros definidos no site hub.jw.org
            this.congresso = congresso; //se congressos = true, temos um fluxo diferente de importação de dados
            this.detalhes = detalhes; //para correção da data de batismo dos registros importados
            this.PersonsRoot = new PersonsImportRoot(); //carrega a lista de pessoas cadastradas na congregação
            _webView = webView ?? throw new ArgumentNullException(nameof(webView));//captura o objeto webView que foi instanciado no construtor do form
            this.form = form; // O formulário que chamou o motodo de carregamento dos dados
            InitializeWebView();
        }
        /// <summary>
        /// async void, so the constructor returns before the browser is ready. The handlers are
        /// attached before Source is set, so responses from the first page load are already seen.
        /// Any failure is shown to the user and not rethrown.
        /// </summary>
        private async void InitializeWebView()
        {
            try
            {
                var environment = await WebView2EnvironmentHelper.CreateAsync();
                await _webView.EnsureCoreWebView2Async(environment);
                _webView.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived; // mostra o evento que captura as respostas das requisições de API
                _webView.CoreWebView2.WebMessageReceived += WebView_WebMessageReceived; // canal de mão dupla com a página do hub (consultas de detalhe)
                _webView.Source = HubUrl; // vai para o site do hub
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(
                    "Não foi possível abrir o navegador interno (WebView2).\r\n" + ex.Message,
                    "Erro ao abrir o navegador",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Every response the page receives passes through here, including static files. Request
        /// context is captured first, so later script fetches have the circuit, language and
        /// headers. Exceptions are swallowed so a failed capture does not stop the import.
        /// </summary>
        private async void CoreWebView2_WebResourceResponseReceived(object sender, CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            if (!tracking)
                return;

            try
            {
                CaptureApiContext(e.Request);

                if (congresso)
                {
                    await HandleConventionResponseAsync(e);
                    return;
                }

                await HandlePersonsResponseAsync(e);
            }
            catch (Exception)
            {
                // A importação não deve abortar na captura de uma requisição secundária (css, js, etc.)
            }
        }
        /// <summary>
        /// Branches are tested in order. A URL whose last segment parses as a guid becomes a
        /// Convention. A "person-responsibilities" segment is matched only by the third branch.
        /// Each result is handed raw to OnObjectUpdate subscribers.
        /// </summary>
        private async Task HandleConventionResponseAsync(CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            string url = e.Request.Uri;
            string lastSegment = url.Split('/').LastOrDefault() ?? string.Empty;

            // se a resposta for responsiva ao path da API, 
            if (url.Contains("/convention-information/api/conventions/") && Guid.TryParse(lastSegment, out _))
            {
                var content = await ReadContentAsync(e.Response);
                if (content is null) return;

                var convention = JsonSerializer.Deserialize<Convention>(content);
                OnObjectUpdate?.Invoke(convention);
            }
            else if (url.Contains("/convention-information/api/responsibilities"))
            {
                var content = await ReadContentAsync(e.Response);
                if (content is null) return;

                var responsibilities = JsonSerializer.Deserialize<IEnumerable<ConventionResponsibility>>(content);
                OnObjectUpdate?.Invoke(responsibilities);
            }
            else if (url.Contains("/convention-information/api/conventions/") && lastSegment.Contains("person-responsibilities"))
            {
                var content = await ReadContentAsync(e.Response);
                if (content is null) return;

                var conventionList = JsonSerializer.Deserialize<ConventionList>(content);
                OnObjectUpdate?.Invoke(conventionList);
            }
            else if (url.Contains("/convention-information/api/conventions/") && url.Contains("/speakers-search/") && lastSegment.Contains("search"))
            {
                var content = await ReadContentAsync(e.Response);
                if (content is null) return;

                var programPartAssignments = JsonSerializer.Deserialize<List<ProgramPartAssignment>>(content);
                OnObjectUpdate?.Invoke(programPartAssignments);
            }
        }
        /// <summary>
        /// Only circuit persons API paths are handled, and the action is taken from the last path
        /// segment. For example ".../circuits/{guid}/congregations" gives "congregations", which is
        /// handled for any method. POST "persons" gives a list page, and POST "detail..." is
        /// handled only after the list holds someone.
        /// </summary>
        private async Task HandlePersonsResponseAsync(CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            var requestUri = new Uri(e.Request.Uri);
            if (!requestUri.AbsolutePath.Contains("/congregation-persons/api/circuits/", StringComparison.OrdinalIgnoreCase))
                return;

            string command = requestUri.Segments.LastOrDefault()?.Trim('/') ?? string.Empty;

            if (command.Equals("congregations", StringComparison.OrdinalIgnoreCase))
            {
                await LoadCongregations(e);
            }
            else if (e.Request.Method == "POST" && !loadingDetails)
            {
                if (command.Equals("persons", StringComparison.OrdinalIgnoreCase))
                {
                    await LoadPersonList(e); // lista de pessoas da congregação
                }
                else if (command.StartsWith("detail", StringComparison.OrdinalIgnoreCase) && PersonsRoot.Persons.Count > 0)
                {
                    await LoadPersonDetail(e); // detalhes de pessoa específica
                }
            }
        }
        /// <summary>
        /// The error for an empty list is thrown on purpose, so that case and any parse failure
        /// both end in the same maximized error dialog.
        /// </summary>
        private async Task LoadCongregations(CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            try
            {
                var content = await ReadContentAsync(e.Response);
                if (content is null) return;
                CongregationRoot = JsonSerializer.Deserialize<CongregationImportRoot>(content);

                if (CongregationRoot?.Congregations is null || CongregationRoot.Congregations.Count == 0)
                    throw new Exception("O arquivo JSON das congregações não trouxe nenhum dado. \r\nPor favor verifique!");
            }
            catch (Exception ex)
            {
                var f = new QuickInfoForm() { Text = "Erro ao carregar os dados das congregações" };
                f.Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}";
                f.WindowState = FormWindowState.Maximized;
                f.ShowDialog();
            }
        }
        /// <summary>
        /// Each page is merged into PersonsRoot, skipping guids already present, so a repeated page
        /// adds no duplicates. TotalCount takes the latest page's value. The last page moves on to
        /// the details view, and any other page asks for more.
        /// </summary>
        private async Task LoadPersonList(CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            var content = await ReadContentAsync(e.Response);
            if (content is null) return;

            var root = JsonSerializer.Deserialize<PersonsImportRoot>(content);
            if (root?.Persons == null) return;

            foreach (var person in root.Persons)
            {
                if (!PersonsRoot.Persons.Any(a => a.PersonGuid == person.PersonGuid))
                    PersonsRoot.Persons.Add(person);
            }

            PersonsRoot.TotalCount = root.TotalCount;

            if (!root.HasNextPage)
                await ShowPersonDetails();
            else
                await LoadPersonPage();
        }
        /// <summary>
        /// Detail records replace list records with the same guid, which moves them to the end of
        /// the list; unknown guids are appended. On the last page the optional full-detail pass
        /// runs before the form's DialogResult is set.
        /// </summary>
        private async Task LoadPersonDetail(CoreWebView2WebResourceResponseReceivedEventArgs e)
        {
            var content = await ReadContentAsync(e.Response);
            if (content is null) return;

            var root = JsonSerializer.Deserialize<PersonsImportRoot>(content);
            if (root?.Persons == null) return;

            foreach (var person in root.Persons)
            {
                var currentPerson = PersonsRoot.Persons.FirstOrDefault(f => f.PersonGuid == person.PersonGuid);
                if (currentPerson != null)
                    PersonsRoot.Persons.Remove(currentPerson);

                PersonsRoot.Persons.Add(person);
            }

            if (!root.HasNextPage)
            {
                if (detalhes) //só carrega os detalhes se for marcado para isso (Add ou Update)
                    await LoadPersonsFullDetailAsync();

                form.DialogResult = DialogResult.OK;
            }
            else
            {
                await LoadPersonPage();
            }
        }

        /// <summary>
        /// Carrega datas, relacionamentos, endereço, e-mails e foto de cada pessoa via API.
        /// </summary>
        private async Task LoadPersonsFullDetailAsync()
        {
            // envia para carregar mais detalhes de cada pessoa
            var persons = PersonsRoot.Persons.Where(w => w.CongregationGuid != Guid.Empty).ToList();
            // Only people with a congregation guid can be fetched, because the congregation is
            // part of every detail URL.
            if (persons.Count == 0 || circuitGuid == Guid.Empty) return;

            // Cada pessoa custa 2 GETs.
            var minutes = Math.Max(1, (int)Math.Ceiling(persons.Count * 2 * 0.5 / DetailWorkers / 60)); // ritmo entre vários GET simultâneos
            var info = $"Foram carregadas {persons.Count} pessoas.\r\n\r\n" +
                       "Deseja carregar também os detalhes de cada pessoa (datas de nascimento, batismo e designação, cônjuge, endereço, e-mails e foto)?\r\n\r\n" +
                       $"Isso faz {persons.Count * 2} consultas e deve levar cerca de {minutes} minuto(s).";

            // The form is cast to IWin32Window so it owns the dialog; anything but Yes leaves only
            // the list data.
            var answer = XtraMessageBox.Show(form as IWin32Window, info, "Detalhes das pessoas",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (answer != DialogResult.Yes) return;

            // Set before any fetch so that POST responses seen during the fetches are not taken as
            // list or detail pages.
            loadingDetails = true;
            var originalText = form.Text;
            // One queue is shared by all workers, so each person is taken by exactly one worker.
            var queue = new Queue<PersonImport>(persons);
            int done = 0, succeeded = 0;
            string abortReason = null;
            var failures = new List<string>();

            // Os gets executam em paralelo.
            async Task WorkerAsync()
            {
                // A worker stops when the queue is empty, when another worker has recorded an
                // authorization abort, or when the browser is gone.
                while (queue.Count > 0 && abortReason is null && !_webView.IsDisposed)
                {
                    var person = queue.Dequeue();
                    try
                    {
                        // Overview comes first because its PrimaryPhotoUrl drives the photo
                        // download; a 404 leaves Overview null and then no photo is fetched.
                        person.Overview = await FetchPersonJsonAsync<PersonOverviewImport>(person, "overview");
                        person.SpiritualStatusDetail = await FetchPersonJsonAsync<PersonSpiritualStatusImport>(person, "spiritual-status");
                        person.PhotoBytes = await DownloadPhotoAsync(person.Overview?.PrimaryPhotoUrl);
                        succeeded++;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Once set, every worker leaves its loop after finishing its current
                        // person, and the rest of the queue is not fetched.
                        abortReason = ex.Message; // sessão inválida: não adianta continuar
                    }
                    catch (Exception ex)
                    {
                        failures.Add($"{person.DisplayName}: {ex.Message}");
                    }

                    done++;
                    if (!_webView.IsDisposed)
                        form.Text = $"Carregando detalhes das pessoas: {done} de {persons.Count}";

                    // Short pause per person per worker to spread the requests out.
                    await Task.Delay(150);
                }
            }

            try
            {
                // Per-person errors are caught inside WorkerAsync, so aborts and failures do not
                // stop this from completing and setting DetailsLoaded.
                await Task.WhenAll(Enumerable.Range(0, DetailWorkers).Select(_ => WorkerAsync()));
                PersonsRoot.DetailsLoaded = true;
            }
            finally
            {
                // Reset in finally so that later POST responses are handled again even if the wait
                // throws.
                loadingDetails = false;
                if (!_webView.IsDisposed)
                    form.Text = originalText;
            }

            if (abortReason is not null || failures.Count > 0)
            {
                var message = abortReason is not null
                    ? $"A consulta dos detalhes foi interrompida: {abortReason}\r\n\r\nAs pessoas serão importadas com os dados da lista; os detalhes já obtidos ({succeeded} pessoas) também serão aproveitados."
                    : $"Não foi possível obter os detalhes de {failures.Count} de {persons.Count} pessoas. As demais serão importadas normalmente.";
                // The summary is followed by one line per failed person, in "name: error" form.
                new QuickInfoForm() { Text = "Detalhes das pessoas", Value = message + "\r\n\r\n" + string.Join("\r\n", failures), WindowState = FormWindowState.Maximized }.ShowDialog();
            }
        }

        /// <summary>
        /// Consulta um sub-recurso de uma pessoa (overview ou spiritual-status) usando a própria
        /// sessão do WebView2 e retorna o JSON desserializado. Respostas 404 geram null.
        /// </summary>
        private async Task<T> FetchPersonJsonAsync<T>(PersonImport person, string resource) where T : class
        {
            // The relative URL is resolved by the page itself, against its own origin.
            var url = $"/congregation-persons/api/circuits/{circuitGuid}/congregations/{person.CongregationGuid}/persons/{person.PersonGuid}/{resource}?languageGuid={languageGuid}";
            // Up to three attempts. 200 returns the parsed body, or null if it is blank. 401/403
            // throws at once. 404 returns null. Any other status, including 0 for a script
            // failure, waits 2 s and then 4 s, and the third failure throws.
            for (int attempt = 1; ; attempt++)
            {
                var result = await FetchAsync(url);

                if (result.Status == 200)
                {
                    return string.IsNullOrWhiteSpace(result.Body)
                        ? null
                        : JsonSerializer.Deserialize<T>(result.Body);

                }
                if (result.Status == 401 || result.Status == 403)
                    throw new UnauthorizedAccessException($"o site recusou o acesso (código {result.Status}). A sessão pode ter expirado ou o usuário não tem permissão para ver os detalhes.");

                if (result.Status == 404)
                    return null;

                if (attempt >= 3)
                    throw new HttpRequestException($"{resource} retornou o código {result.Status} {result.Error}".Trim());

                await Task.Delay(2000 * attempt);
            }
        }

        /// <summary>
        /// Status 0 means the script's fetch() failed. Body is filled only for ok responses, and
        /// Error only when fetch() failed.
        /// </summary>
        private record HubFetchResult(int Status, string Body, string Error);

        /// <summary>
        /// Executa fetch() dentro da página do hub.jw.org, com a sessão da própria página.
        /// O JavaScript devolve o resultado por postMessage, identificado por um id único.
        /// </summary>
        private async Task<HubFetchResult> FetchAsync(string url)
        {
            // The id links the posted message back to this call; "N" format gives plain hex with
            // no hyphens.
            var requestId = Guid.NewGuid().ToString("N");
            // Continuations run asynchronously, so TrySetResult in the message handler does not
            // run the awaiting code inline.
            var tcs = new TaskCompletionSource<HubFetchResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            pendingFetches[requestId] = tcs;

            try
            {
                // The URL and headers are JSON-serialized into the script so they become valid
                // JavaScript literals. credentials: 'include' sends the page's cookies along with
                // the copied headers.
                var script =
                    $"fetch({JsonSerializer.Serialize(url)}, {{ credentials: 'include', headers: {JsonSerializer.Serialize(apiHeaders)} }})" +
                    $"\r\n    .then(async r => window.chrome.webview.postMessage({{ type: 'hubFetch', id: '{requestId}', status: r.status, body: r.ok ? await r.text() : null }}))" +
                    $"\r\n    .catch(e => window.chrome.webview.postMessage({{ type: 'hubFetch', id: '{requestId}', status: 0, error: String(e) }}));";

                // This only starts the script; the result arrives later through
                // WebView_WebMessageReceived.
                await _webView.CoreWebView2.ExecuteScriptAsync(script);
                // WaitAsync throws TimeoutException after 30 seconds, which the detail worker
                // records as a failure for that person.
                return await tcs.Task.WaitAsync(TimeSpan.FromSeconds(30));
            }
            finally
            {
                // Removed whether the fetch completed, timed out or threw, so a late message for
                // this id is ignored.
                pendingFetches.Remove(requestId);
            }
        }

        private static async Task<byte[]> DownloadPhotoAsync(string photoUrl)
        {
            // Anything that is not an absolute https URL gives no photo, and so does any download
            // error.
            if (string.IsNullOrWhiteSpace(photoUrl) || !Uri.TryCreate(photoUrl, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
                return null;

            try { return await PhotoClient.GetByteArrayAsync(uri); }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Only persons API requests are read. Circuit and language guids are updated each time one
        /// appears, and authorization, accept and x- headers are kept for replay.
        /// </summary>
        private void CaptureApiContext(CoreWebView2WebResourceRequest request)
        {
            var url = request.Uri;
            if (!url.Contains("/congregation-persons/api/", StringComparison.OrdinalIgnoreCase))
                return;

            var circuitMatch = CircuitGuidRegex.Match(url);
            if (circuitMatch.Success && Guid.TryParse(circuitMatch.Groups["guid"].Value, out var guid))
                circuitGuid = guid;

            var languageMatch = LanguageGuidRegex.Match(url);
            if (languageMatch.Success)
                languageGuid = languageMatch.Groups["guid"].Value;

            foreach (var header in request.Headers)
            {
                if (header.Key.Equals("authorization", StringComparison.OrdinalIgnoreCase) ||
                    header.Key.Equals("accept", StringComparison.OrdinalIgnoreCase) ||
                    header.Key.StartsWith("x-", StringComparison.OrdinalIgnoreCase))
                {
                    apiHeaders[header.Key] = header.Value;
                }
            }
        }
        /// <summary>
        /// Callers treat null as nothing to import; a non-200 status or a missing stream both give
        /// null.
        /// </summary>
        private static async Task<string> ReadContentAsync(CoreWebView2WebResourceResponseView response)
        {
            if (response.StatusCode != 200)
                return null;

            using var stream = await response.GetContentAsync();
            if (stream is null) return null;
            using var reader = new StreamReader(stream);
            return await reader.ReadToEndAsync();
        }
        /// <summary>
        /// Parse errors and unknown messages are swallowed, so a fetch whose message is lost ends
        /// only through the 30-second timeout.
        /// </summary>
        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // Aceita mensagens apenas da origem da página do hub
                if (!e.Source.StartsWith(HubUrl.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                    return;

                // The message must be an object of type "hubFetch" whose id is still pending.
                using var document = JsonDocument.Parse(e.WebMessageAsJson);
                var root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object ||
                    !root.TryGetProperty("type", out var typeElement) || typeElement.GetString() != "hubFetch" || //garante que é relacionado ao fetch()
                    !root.TryGetProperty("id", out var idElement) ||
                    !pendingFetches.TryGetValue(idElement.GetString() ?? string.Empty, out var tcs)) //garante que o id do fetch é válido e regitrado
                {
                    return;
                }

                // A missing or non-numeric status becomes 0, and a body or error that is not a
                // string becomes null.
                tcs.TrySetResult(new HubFetchResult(
                    root.TryGetProperty("status", out var statusElement) && statusElement.ValueKind == JsonValueKind.Number ? statusElement.GetInt32() : 0,
                    root.TryGetProperty("body", out var bodyElement) && bodyElement.ValueKind == JsonValueKind.String ? bodyElement.GetString() : null,
                    root.TryGetProperty("error", out var errorElement) && errorElement.ValueKind == JsonValueKind.String ? errorElement.GetString() : null));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Faz a automatização na navegação do site para efetivar a importação.
        /// </summary>
        public async Task StartImportAsync()
        {
            // The match is on the exact link text, so a UI in another language or different
            // wording will not be found.
            string script = @"Array.from(document.querySelectorAll('a')).find(el => el.textContent === 'Pessoas da congregação')";//click em pessoas da congregação
            await CheckElementExistsAsync(script);

            await _webView.CoreWebView2.ExecuteScriptAsync(script + ".click();");

            await Task.Delay(2000);

            script = @"Array.from(document.querySelectorAll('a')).find(el => el.textContent === 'Registros de pessoa')"; //registros de pessoa
            await CheckElementExistsAsync(script);


            await _webView.CoreWebView2.ExecuteScriptAsync(script + ".click();");
            await Task.Delay(2000);


            // In school mode the filter page and checkbox are skipped, so the list is applied with
            // no spiritual-status filter.
            if (!escola) // se for uma escola, vai carregar os registros de qualquer pessoa, sem filtro
            {
                //busca por /records/filters
                script = @"Array.from(document.querySelectorAll('a')).find(el => el.getAttribute('href').endsWith('/records/filters'))";
                await CheckElementExistsAsync(script);

                await _webView.CoreWebView2.ExecuteScriptAsync(script + ".click();");
                await Task.Delay(2000);


                //marca o primeiro check-box dos estados espirituais
                script = @"document.querySelector('#spiritualStatuses input[type=""checkbox""]')";
                await CheckElementExistsAsync(script);

                await _webView.CoreWebView2.ExecuteScriptAsync(script + ".click();");
                await Task.Delay(2000);
            }

            //clica no botão do editor de filtro para aplicar o filtro
            script = @"document.querySelector('app-circuit-person-filter-editor button')";
            await CheckElementExistsAsync(script); //aguarda o carregamento do elemento quando executar na máquina local, notebook ou algo mais devagar

            await _webView.CoreWebView2.ExecuteScriptAsync(script + ".click();");

            await Task.Delay(2000);
        }

        /// <summary>
        /// True when the congregation persons link appears within the usual wait of up to 10
        /// checks, 2 s apart.
        /// </summary>
        public async Task<bool> IsHomeAsync()
        {
            bool cmdPesoasCongregacao = await CheckElementExistsAsync("Array.from(document.querySelectorAll('a')).find(el => el.textContent === 'Pessoas da congregação')");
            return cmdPesoasCongregacao;
        }

        /// <summary>
        /// Clicking "Carregar mais" makes the page request the next page, and LoadPersonList
        /// handles that response. If the button is not found, the form title asks the user to click
        /// it by hand.
        /// </summary>
        private async Task LoadPersonPage()
        {
            var script = "Array.from(document.querySelectorAll('button')).find(b => b.querySelector('ptrn-translate')?.textContent.startsWith('Carregar mais'))";

            if (!await ClickElementAsync(script))
                form.Text = @"Não encontrei o botão ""Carregar mais"". Clique nele para continuar a importação.";

            await Task.Delay(3000);
        }
        /// <summary>
        /// Uses an absolute XPath from #content to the first action button of the cards header, so
        /// any change to that layout breaks the lookup. The user is then asked to click it by hand.
        /// </summary>
        private async Task ShowPersonDetails()
        {
            //expressão xPath
            var script = @"document.evaluate(
              '//*[@id=""content""]/app-circuit-persons/section/app-person-cards-header/div/div[1]/div/ptrn-action-buttons/div/ptrn-button[1]/button',
              document,
              null,
              XPathResult.FIRST_ORDERED_NODE_TYPE,
              null
            ).singleNodeValue";


            if (!await ClickElementAsync(script))
                form.Text = @"Não encontrei o botão de detalhes da lista. Clique nele para continuar a importação.";

            await Task.Delay(3000);
        }

        /// <summary>
        /// Returns false without clicking if the element does not appear during the wait.
        /// </summary>
        private async Task<bool> ClickElementAsync(string script)
        {
            if (!await CheckElementExistsAsync(script))
                return false;

            await _webView.CoreWebView2.ExecuteScriptAsync(script + ".click();");

            return true;
        }

        /// <summary>
        /// The script is wrapped as "(expr) != null", and ExecuteScriptAsync returns the JSON text
        /// "true" or "false". With 10 attempts and 2 s apart, a missing element costs about 20 s
        /// before false is returned.
        /// </summary>
        private async Task<bool> CheckElementExistsAsync(string script)
        {
            int maxAttempts = 10;
            int attempts = 0;

            //aguarda até 10 tentativas que o botão seja carregado no DOM
            while (attempts < maxAttempts)
            {
                var result = await _webView.CoreWebView2.ExecuteScriptAsync("(" + script + ") != null");
                if (result.Trim().ToLower() == "true")
                    return true;

                attempts++;
                await Task.Delay(2000);
            }

            return false;
        }
    }
}
