/*
 * Imports circuit data into the detail view of a Circuito. A toolbar action opens two dialogs: the
 * first gathers the source data and the second lets the user tick which parts, congregations and
 * persons to bring in. The ticked nodes are split by exact type and passed to UpdateDataBase. That
 * method reconciles them with the circuit's stored Parte, Congregacao and Irmao records in several
 * ordered passes inside the view's ObjectSpace, writing a readable change log into one shared
 * StringBuilder. After the commit, photos are written to disk and the log is shown; a failure
 * rolls the ObjectSpace back and shows the exception instead.
 */
using CircuitManager.Forms;
using CircuitManager.Models.Imports;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Utils.Extensions;
using System.Linq;
using System.Text;

using CircuitManager.Module.BusinessObjects;
using DevExpress.Data.Filtering;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Controllers;
// For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController
public class CircuitoViewController : ViewController {
    /// <summary>
    /// The single import action, created in the constructor and kept for the controller's lifetime.
    /// </summary>
    SimpleAction wizardAction;

    public CircuitoViewController() {
        // These two settings make the action appear only in detail views whose object is a
        // Circuito, so View.CurrentObject can be cast to Circuito later.
        TargetObjectType = typeof(Circuito);
        TargetViewType = ViewType.DetailView;
        wizardAction = new SimpleAction(this, "wizardAction", PredefinedCategory.Edit) {
            Caption = "Importar Dados do Circuito",
            ImageName = "ManageQueries",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            PaintStyle = ActionItemPaintStyle.CaptionAndImage
        };
        // Subscribed once here; the handler runs each time the user clicks the action.
        wizardAction.Execute += WizardAction_Execute;
    }

    /// <summary>
    /// Runs the dialog chain, where cancelling either dialog ends the import with nothing changed.
    /// Errors raised while building or showing the dialogs are caught here, while errors during the
    /// database update are caught inside UpdateDataBase itself.
    /// </summary>
    private void WizardAction_Execute(object sender, SimpleActionExecuteEventArgs e) {
        try {
            // The named flags configure which data the hub gathers; its CongregationsImportRoot
            // and PersonsRoot results feed the selection dialog below.
            var form = new HubForm(tranking: true, escola: false, congresso: false, detalhes: true);
            if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            var form2 = new ImportForm(form.CongregationsImportRoot, form.PersonsRoot);
            if (form2.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;

            // Types are compared exactly with GetType(), so a subclass of an import type would be
            // left out. If AllCheckedNodes is null, each sequence is null; UpdateDataBase treats
            // null as empty.
            var partes = form2.AllCheckedNodes?.Where(w => w.GetType() == typeof(CircuitPartImport))?.Select(s => s as CircuitPartImport);
            var congregacoes = form2.AllCheckedNodes?.Where(w => w.GetType() == typeof(CongregationImport))?.Select(s => s as CongregationImport);
            var pessoas = form2.AllCheckedNodes?.Where(w => w.GetType() == typeof(PersonImport))?.Select(s => s as PersonImport);

            // The simulate flag is left at its default of false here, so this path always commits.
            UpdateDataBase(partes, congregacoes, pessoas);

        } catch(Exception ex) {
            // Shows message, source and inner message on separate lines in a maximized window, so
            // the user sees the cause without a crash.
            var form = new QuickInfoForm() {
                Text = "Erro ao carregar os dados",
                Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}",
                WindowState = System.Windows.Forms.FormWindowState.Maximized
            };
            form.ShowDialog();
        }
    }

    /// <summary>
    /// Reconciles imported items with stored records in a fixed order: parts, then congregations,
    /// then persons, then congregation coordinator and secretary, then spouses. Each later pass
    /// refers to objects settled by an earlier one, so the order must not change. Every import Guid
    /// is written to the record's ImportId, so a later import finds the record directly.
    /// </summary>
    private void UpdateDataBase(IEnumerable<CircuitPartImport> partes, IEnumerable<CongregationImport> congregacoes, IEnumerable<PersonImport> pessoas, bool simulate = false) {
        try {
            var logBuilder = new StringBuilder();

            var circuito = View.CurrentObject as Circuito;
            // The stored records are loaded once, before any object is created. They serve as
            // lookup sources and as fallbacks when a Guid is not in the per-run dictionaries.
            var partesDb = ObjectSpace.GetObjects<Parte>(CriteriaOperator.Parse("Circuito = ?", circuito.Oid));
            var congregacoesDb = ObjectSpace.GetObjects<Congregacao>(CriteriaOperator.Parse("Circuito = ?", circuito.Oid));
            var irmaosDb = ObjectSpace.GetObjects<Irmao>(CriteriaOperator.Parse("Congregacao.Circuito = ?", circuito.Oid));
            // These dictionaries map import Guid to the record handled in this run, including
            // newly created ones, so later passes link to exactly that object.
            var partesPorImportId = new Dictionary<Guid, Parte>();
            var congregacoesPorImportId = new Dictionary<Guid, Congregacao>();
            var irmaosPorImportId = new Dictionary<Guid, Irmao>();

            foreach (var item in partes ?? Enumerable.Empty<CircuitPartImport>()) {
                // Matching order for parts: by ImportId first. Otherwise, among parts not yet
                // linked (ImportId empty), by trimmed description ignoring case, then by equal
                // last character. For example, stored "Parte 2" matches imported "Grupo 2".
                var parteDb = partesDb.FirstOrDefault(f => f.ImportId == item.CircuitPartGuid);
                var novaParte = parteDb == null;
                var parteAlterada = false;

                if (novaParte) {
                    // A part found by one of these fallbacks keeps novaParte true. It is neither
                    // logged as added nor compared, and the "no data changed" line is skipped for
                    // it.
                    parteDb = partesDb.FirstOrDefault(f => f.ImportId == Guid.Empty && string.Equals(f.Descricao?.Trim(), item.Name?.Trim(), StringComparison.OrdinalIgnoreCase))
                        ?? partesDb.FirstOrDefault(f => f.ImportId == Guid.Empty && !string.IsNullOrEmpty(f.Descricao) && !string.IsNullOrEmpty(item.Name) && f.Descricao.Last() == item.Name.Last());

                    if (parteDb == null) {
                        parteDb = ObjectSpace.CreateObject<Parte>();
                        logBuilder.AppendLine($"Parte adicionada: {item.Name}");
                        novaParte = true;
                    }

                } else {
                    logBuilder.AppendLine($"Parte: {item.Name}");
                    parteAlterada = LogChanges(logBuilder, parteDb.Descricao, item.Name, "Parte Descrição") || parteAlterada;
                }

                // These fields are overwritten whatever the match route was, so the import always
                // wins over stored values.
                parteDb.Circuito = circuito;
                parteDb.ImportId = item.CircuitPartGuid;
                parteDb.Descricao = item.Name;
                // The indexer assignment means a duplicate Guid in the input keeps the last record
                // handled.
                partesPorImportId[item.CircuitPartGuid] = parteDb;

                if (!novaParte && !parteAlterada) {
                    logBuilder.AppendLine("    Nenhum dado alterado");
                    logBuilder.AppendLine();
                }
            }

            foreach (var item in congregacoes ?? Enumerable.Empty<CongregationImport>()) {
                // Congregations match by ImportId, then by Numero. Unlike parts, the number
                // fallback also accepts congregations already linked to another ImportId.
                var congregacaoDb = congregacoesDb.FirstOrDefault(f => f.ImportId == item.CongregationGuid);
                var novaCongregacao = congregacaoDb == null;
                var congregacaoAlterada = false;

                if (novaCongregacao) {
                    congregacaoDb = congregacoesDb.FirstOrDefault(f => f.Numero == item.Number);
                    if (congregacaoDb == null) {
                        congregacaoDb = ObjectSpace.CreateObject<Congregacao>();
                        logBuilder.AppendLine($"Congregação adicionada: {item.Name}");
                        novaCongregacao = true;
                    }
                } else {
                    logBuilder.AppendLine($"Congregação: {item.Name}");
                    congregacaoAlterada = LogChanges(logBuilder, congregacaoDb.Nome, item.Name, "Nome") || congregacaoAlterada;
                    congregacaoAlterada = LogChanges(logBuilder, congregacaoDb.Numero.ToString(), item.Number.ToString(), "Número") || congregacaoAlterada;
                }

                congregacaoDb.Circuito = circuito;
                congregacaoDb.ImportId = item.CongregationGuid;
                // The stored name passes through CongregacaoHelper.NormalizeName with the
                // circuit's state. This needs Circuito to be assigned first, on the line above.
                congregacaoDb.Nome = CongregacaoHelper.NormalizeName(item.Name, congregacaoDb.Circuito.Estado);
                congregacaoDb.Numero = item.Number;
                // The part is taken from this run's dictionary when the import Guid was handled
                // above. Otherwise it is looked up among stored parts, and it ends up null when
                // neither has it.
                congregacaoDb.Parte = partesPorImportId.TryGetValue(item.CircuitPartGuid, out var congregacaoParte)
                    ? congregacaoParte
                    : partesDb.FirstOrDefault(f => f.ImportId == item.CircuitPartGuid);
                congregacoesPorImportId[item.CongregationGuid] = congregacaoDb;
                
                if (!novaCongregacao && !congregacaoAlterada) {
                    logBuilder.AppendLine("    Nenhum dado alterado");
                    logBuilder.AppendLine();
                }
            }

            foreach (var item in pessoas ?? Enumerable.Empty<PersonImport>()) {
                // Persons match by ImportId, then by an email that is non-empty in the database
                // and equal ignoring case, then by exact name within the congregation carrying the
                // imported Guid. Each miss leaves novoIrmao true until an object is created.
                var irmaoDb = irmaosDb.FirstOrDefault(f => f.ImportId == item.PersonGuid);
                var novoIrmao = irmaoDb == null;
                var irmaoAlterado = false;

                if (novoIrmao) {
                    // A person matched here, or by name below, gets novoIrmao false but skips the
                    // else branch. So its details are logged by ApplyPersonDetails, but it gets no
                    // header line and no comparison of role, phone or email.
                    irmaoDb = irmaosDb.FirstOrDefault(f => !String.IsNullOrEmpty(f.Contato.Email) && f.Contato.Email?.ToLower() == item.EmailAddress?.ToLower());
                    novoIrmao = irmaoDb == null;
                    if (novoIrmao) {
                        irmaoDb = irmaosDb.FirstOrDefault(f => f.Nome == item.DisplayName && f.Congregacao.ImportId == item.CongregationGuid);
                        novoIrmao = irmaoDb == null;
                        if (novoIrmao) {
                            irmaoDb = ObjectSpace.CreateObject<Irmao>();
                            logBuilder.AppendLine($"Pessoa adicionada: {item.DisplayName}");
                        }
                    }
                } else {
                    logBuilder.AppendLine($"Pessoa: {item.DisplayName}");
                    irmaoAlterado = LogChanges(logBuilder, irmaoDb.Nome, item.DisplayName, "Pessoa Nome") || irmaoAlterado;
                    irmaoAlterado = LogChanges(logBuilder, irmaoDb.Pioneiro.ToString(), item.IsRegularPioneer.ToString(), "Pioneiro") || irmaoAlterado;
                    // Roles come from the SpiritualStatus string: "elder" sets Anciao and
                    // "ministerialServant" sets Servo, so at most one of the two is true.
                    irmaoAlterado = LogChanges(logBuilder, irmaoDb.Anciao.ToString(), (item.SpiritualStatus == "elder").ToString(), "Ancião") || irmaoAlterado;
                    irmaoAlterado = LogChanges(logBuilder, irmaoDb.Servo.ToString(), (item.SpiritualStatus == "ministerialServant").ToString(), "Servo") || irmaoAlterado;
                    if (!string.IsNullOrEmpty(item.PhoneNumber)) {
                        // The stored phone is compared with the formatted value, so only a real
                        // difference in the number is logged, not a difference in layout.
                        irmaoAlterado = LogChanges(logBuilder, irmaoDb.Contato.Telefone1, FormatPhone(item.PhoneNumber), "Telefone") || irmaoAlterado;
                        irmaoAlterado = LogChanges(logBuilder, irmaoDb.Contato.WhatsApp.ToString(), (item.Phone != null && item.Phone.IsWhatsAppEnabled).ToString(), "WhatsApp") || irmaoAlterado;
                    }
                    if (!string.IsNullOrEmpty(item.EmailAddress)) {
                        // The email goes to the work field or the personal field depending on its
                        // domain. Only the chosen field is compared.
                        irmaoAlterado = IsJwpubEmail(item.EmailAddress)
                            ? LogChanges(logBuilder, irmaoDb.Contato.Email, item.EmailAddress, "Email") || irmaoAlterado
                            : LogChanges(logBuilder, irmaoDb.Contato.EmailPessoal, item.EmailAddress, "Email Pessoal") || irmaoAlterado;
                    }
                }

                irmaoDb.ImportId = item.PersonGuid;
                irmaoDb.Nome = item.DisplayName;
                // Any gender value other than "male", null included, marks the person as Irma.
                irmaoDb.Irma = item.Gender != "male";
                irmaoDb.Pioneiro = item.IsRegularPioneer;
                irmaoDb.Anciao = item.SpiritualStatus == "elder";
                irmaoDb.Servo = item.SpiritualStatus == "ministerialServant";
                // Uses the congregation handled in this run when available, so new persons can be
                // linked to congregations created moments earlier in the same session.
                irmaoDb.Congregacao = congregacoesPorImportId.TryGetValue(item.CongregationGuid, out var irmaoCongregacao)
                    ? irmaoCongregacao
                    : congregacoesDb.FirstOrDefault(f => f.ImportId == item.CongregationGuid);

                if (!string.IsNullOrEmpty(item.PhoneNumber)) {
                    irmaoDb.Contato.Telefone1 = FormatPhone(item.PhoneNumber);
                    irmaoDb.Contato.WhatsApp = item.Phone.IsWhatsAppEnabled;
                }
                if (!string.IsNullOrEmpty(item.EmailAddress)) {
                    if (IsJwpubEmail(item.EmailAddress)) {
                        irmaoDb.Contato.Email = item.EmailAddress;
                    } else {
                        irmaoDb.Contato.EmailPessoal = item.EmailAddress;
                    }
                }

                // Details are logged only for persons that already existed, which keeps the log
                // for new persons to the single "added" line.
                irmaoAlterado = ApplyPersonDetails(irmaoDb, item, logBuilder, !novoIrmao) || irmaoAlterado;

                irmaosPorImportId[item.PersonGuid] = irmaoDb;

                if (!novoIrmao && !irmaoAlterado) {
                    logBuilder.AppendLine("    Nenhum dado alterado");
                    logBuilder.AppendLine();
                }
            }

            foreach (var item in congregacoes ?? Enumerable.Empty<CongregationImport>()) {
                // A second pass over congregations runs after persons, because coordinator and
                // secretary refer to persons that may have just been created.
                var congregacaoDb = congregacoesPorImportId.TryGetValue(item.CongregationGuid, out var congregacaoAtualizadaDb)
                    ? congregacaoAtualizadaDb
                    : congregacoesDb.FirstOrDefault(f => f.ImportId == item.CongregationGuid);
                // A null CoordinatorPersonGuid skips the dictionary. The fallback search then
                // finds nothing, so the coordinator becomes null.
                var novoCoordenador = item.CoordinatorPersonGuid is Guid coordinatorGuid && irmaosPorImportId.TryGetValue(coordinatorGuid, out var novoCoordenadorCongregacao)
                    ? novoCoordenadorCongregacao
                    : irmaosDb.FirstOrDefault(f => f.ImportId == item.CoordinatorPersonGuid);
                var novoSecretario = item.SecretaryPersonGuid is Guid secretaryGuid && irmaosPorImportId.TryGetValue(secretaryGuid, out var novoSecretarioCongregacao)
                    ? novoSecretarioCongregacao
                    : irmaosDb.FirstOrDefault(f => f.ImportId == item.SecretaryPersonGuid);

                // A change is detected by comparing the current holder's ImportId with the
                // imported Guid. For example, no current coordinator and a null imported Guid
                // means no change.
                var alterarCoordenador = congregacaoDb?.Coordenador?.ImportId != item.CoordinatorPersonGuid;
                var alterarSecretario = congregacaoDb?.Secretario?.ImportId != item.SecretaryPersonGuid;

                if (alterarCoordenador || alterarSecretario) {
                    logBuilder.AppendLine($"Congregação alterada: {item.Name}");
                }

                // The flag overload logs from the decision made above, so a removal to null still
                // shows as a change. Its return value is not needed here.
                LogChanges(logBuilder, alterarCoordenador, congregacaoDb?.Coordenador?.NomeReduzido, novoCoordenador?.NomeReduzido, "Coordenador");
                LogChanges(logBuilder, alterarSecretario, congregacaoDb?.Secretario?.NomeReduzido, novoSecretario?.NomeReduzido, "Secretário");

                // When the congregation cannot be resolved, the change is logged but nothing is
                // assigned.
                if (congregacaoDb != null) {
                    if (alterarCoordenador) {
                        congregacaoDb.Coordenador = novoCoordenador;
                    }
                    if (alterarSecretario) {
                        congregacaoDb.Secretario = novoSecretario;
                    }
                }
            }

            foreach (var item in pessoas ?? Enumerable.Empty<PersonImport>()) {
                // Spouses are linked last, once every person in the batch has a record. Persons
                // without a spouse Guid, or whose own record was not handled in this run, are
                // skipped.
                var spouseGuid = item.Overview?.Spouse?.PersonGuid ?? Guid.Empty;
                if (spouseGuid == Guid.Empty || !irmaosPorImportId.TryGetValue(item.PersonGuid, out var irmaoDb)) {
                    continue;
                }

                var pessoaConjugeDb = irmaosPorImportId.TryGetValue(spouseGuid, out var conjugeAtualizado)
                    ? conjugeAtualizado
                    : irmaosDb.FirstOrDefault(f => f.ImportId == spouseGuid);
                // Nothing is logged when the spouse is unknown or already linked to the same
                // object.
                if (pessoaConjugeDb == null || irmaoDb.PessoaConjuge == pessoaConjugeDb) {
                    continue;
                }

                logBuilder.AppendLine($"Pessoa alterada: {item.DisplayName}");
                LogChanges(logBuilder, irmaoDb.PessoaConjuge?.Nome, pessoaConjugeDb.Nome, "Cônjuge");
                irmaoDb.PessoaConjuge = pessoaConjugeDb;
            }

            // In simulation, every pending change is discarded and the view's objects are
            // reloaded, but the log built above is still shown.
            if(simulate) {
                ObjectSpace.Rollback(true);
                Application.ShowViewStrategy.ShowMessage($"Simulação realizada com sucesso!",
                    InformationType.Success, 5000, InformationPosition.Top);

                ObjectSpace.Refresh();
                
            } else {
                // Photos are saved only after a successful commit. The commit can throw, and then
                // the catch below rolls back and no files are written.
                ObjectSpace.CommitChanges();
                SavePhotos(pessoas, irmaosPorImportId, logBuilder);
                Application.ShowViewStrategy.ShowMessage($"Dados importados com sucesso!",
                    InformationType.Success, 5000, InformationPosition.Top);
            }

            var form = new QuickInfoForm() {
                WindowState = System.Windows.Forms.FormWindowState.Maximized,
                Value = logBuilder.ToString()
            };
            form.ShowDialog();
        } catch(Exception ex) {
            // Rolls back everything done in this call, so a failure in any pass leaves the stored
            // data as it was before the import.
            ObjectSpace.Rollback(true);
            var form = new QuickInfoForm() {
                Text = "Erro ao importar os dados",
                Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}",
                WindowState = System.Windows.Forms.FormWindowState.Maximized
            };
            form.ShowDialog();
        }
    }

    /// <summary>
    /// Compares with string equality, which is case-sensitive and treats null and "" as different.
    /// Returns whether a line was written, so callers can OR it into their changed flag.
    /// </summary>
    private bool LogChanges(StringBuilder logBuilder, string oldValue, string newValue, string propertyName) {
        if (oldValue != newValue) {
            logBuilder.AppendLine($"    {propertyName} alterado de '{oldValue}' para '{newValue}'");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Logs only on the flag passed in, for callers that decide a change by comparing something
    /// other than the displayed values.
    /// </summary>
    private bool LogChanges(StringBuilder logBuilder, bool change, string oldValue, string newValue, string propertyName) {
        if (change) {
            logBuilder.AppendLine($"    {propertyName} alterado de '{oldValue}' para '{newValue}'");
            return true;
        }
        return false;
    }

    // Domínios do JWPUB que indicam que o e-mail deve ir para o campo Email (Trabalho).
    private static bool IsJwpubEmail(string email) =>
        email?.EndsWith("@jwpub.org", StringComparison.OrdinalIgnoreCase) ?? false;

    // Atualiza os dados de situação espiritual, histórico espiritual e contatos da pessoa.
    // Retorna true se algo foi alterado.
    private bool ApplyPersonDetails(Irmao itemDb, PersonImport item, StringBuilder logBuilder, bool logar) {
        // Each update below is ORed after the call, so the update always runs even when alterado
        // is already true.
        var alterado = false;

        // Dates are applied only when the detail block is present; a missing date inside it leaves
        // the stored value alone.
        if (item.SpiritualStatusDetail is { } status) {
            alterado = UpdateDate(logBuilder, logar, itemDb.DataNascimento, status.BirthDate, v => itemDb.DataNascimento = v, "Nascimento") || alterado;
            alterado = UpdateDate(logBuilder, logar, itemDb.DataBatismo, status.BaptismDate, v => itemDb.DataBatismo = v, "Batismo") || alterado;

            // The appointment date counts only for elders and ministerial servants. Other persons
            // keep their stored DataDesignacao.
            if (item.SpiritualStatus == "elder" || item.SpiritualStatus == "ministerialServant") {
                alterado = UpdateDate(logBuilder, logar, itemDb.DataDesignacao, status.AppointmentDate, v => itemDb.DataDesignacao = v, "Designação") || alterado;
            }

            // For someone who is not a regular pioneer, DateTime.MinValue is passed, which clears
            // DataPioneiro to MinValue. FormatDate logs that as an empty value.
            alterado = UpdateDate(logBuilder, logar, itemDb.DataPioneiro, item.IsRegularPioneer ? status.RegularPioneerSinceDate : DateTime.MinValue, v => itemDb.DataPioneiro = v, "Pioneiro desde") || alterado;
        }

        var overview = item.Overview;
        // The hope from the spiritual detail takes precedence over the one in the overview; with
        // neither, Ungido is left unchanged.
        string esperanca = item.SpiritualStatusDetail?.Hope ?? overview?.Hope;
        if (esperanca != null) {
            alterado = UpdateValue(logBuilder, logar, itemDb.Ungido, esperanca == "anointed", v => itemDb.Ungido = v, "Ungido", logValores: true) || alterado;
        }

        // Everything after this point reads from the overview, so without it only dates and hope
        // can change.
        if (overview is null) {
            return alterado;
        }

        if (!string.IsNullOrEmpty(overview.JwpubEmail)) {
            alterado = UpdateValue(logBuilder, logar, itemDb.Contato.Email, overview.JwpubEmail, v => itemDb.Contato.Email = v, "Email", logValores: true) || alterado;
        }
        if (!string.IsNullOrEmpty(overview.ExternalEmail)) {
            alterado = UpdateValue(logBuilder, logar, itemDb.Contato.EmailPessoal, overview.ExternalEmail, v => itemDb.Contato.EmailPessoal = v, "Email Pessoal", logValores: true) || alterado;
        }

        // Mobiles come before landlines, so a mobile is the first choice for Telefone1. Formatted
        // values over 20 characters are dropped.
        var telefones = overview.Mobiles.Concat(overview.Phones)
            .Where(w => !string.IsNullOrWhiteSpace(w))
            .Select(FormatPhone)
            .Where(w => w.Length <= 20)
            .ToList();

        // Telefone1 is filled only when empty. An existing first phone is never replaced by this
        // method.
        if (string.IsNullOrEmpty(itemDb.Contato.Telefone1) && telefones.Count > 0) {
            alterado = UpdateValue(logBuilder, logar, itemDb.Contato.Telefone1, telefones[0], v => itemDb.Contato.Telefone1 = v, "Telefone", logValores: true) || alterado;
        }
        // Compared by digits only, so "(11) 3333-4444" and "1133334444" count as the same number.
        // This reads Telefone1 after the possible update above.
        var telefone2 = telefones.FirstOrDefault(f => OnlyDigits(f) != OnlyDigits(itemDb.Contato.Telefone1));
        if (telefone2 != null && OnlyDigits(telefone2) != OnlyDigits(itemDb.Contato.Telefone2)) {
            alterado = UpdateValue(logBuilder, logar, itemDb.Contato.Telefone2, telefone2, v => itemDb.Contato.Telefone2 = v, "Telefone 2", logValores: true) || alterado;
        }

        var endereco = ParseAddress(overview.PhysicalAddress, item.DisplayName);
        if (endereco is not null) {
            // An Endereco is created only when the parse produced something to store.
            itemDb.Endereco ??= ObjectSpace.CreateObject<Endereco>();
            var atual = itemDb.Endereco;
            var alterouEndereco = false;
            // Each field is updated without logging, and a single summary line is written
            // afterwards. Null parsed fields overwrite stored values too.
            alterouEndereco = UpdateValue(logBuilder, false, atual.Logradouro, endereco.Logradouro, v => atual.Logradouro = v, "Logradouro", logValores: false) || alterouEndereco;
            alterouEndereco = UpdateValue(logBuilder, false, atual.EnderecoNumero, endereco.Numero, v => atual.EnderecoNumero = v, "Número", logValores: false) || alterouEndereco;
            alterouEndereco = UpdateValue(logBuilder, false, atual.Complemento, endereco.Complemento, v => atual.Complemento = v, "Complemento", logValores: false) || alterouEndereco;
            alterouEndereco = UpdateValue(logBuilder, false, atual.Bairro, endereco.Bairro, v => atual.Bairro = v, "Bairro", logValores: false) || alterouEndereco;
            alterouEndereco = UpdateValue(logBuilder, false, atual.Cidade, endereco.Cidade, v => atual.Cidade = v, "Cidade", logValores: false) || alterouEndereco;
            alterouEndereco = UpdateValue(logBuilder, false, atual.UF, endereco.UF, v => atual.UF = v, "UF", logValores: false) || alterouEndereco;
            alterouEndereco = UpdateValue(logBuilder, false, atual.CEP, endereco.CEP, v => atual.CEP = v, "CEP", logValores: false) || alterouEndereco;

            if (alterouEndereco && logar) {
                logBuilder.AppendLine("    Endereço atualizado");
            }
            alterado = alterouEndereco || alterado;
        }

        return alterado;
    }

    /// <summary>
    /// Compares only the date part and stores only the date, so time-of-day differences never
    /// count. A null new value means no change.
    /// </summary>
    private static bool UpdateDate(StringBuilder logBuilder, bool logar, DateTime atual, DateTime? novo, Action<DateTime> setter, string propertyName) {
        if (!novo.HasValue || atual.Date == novo.Value.Date) {
            return false;
        }
        if (logar) {
            logBuilder.AppendLine($"    {propertyName} alterado de '{FormatDate(atual)}' para '{FormatDate(novo.Value)}'");
        }

        setter(novo.Value.Date);
        return true;
    }

    /// <summary>
    /// MinValue stands for "no date" and is shown as empty; other dates use the current culture's
    /// short format.
    /// </summary>
    private static string FormatDate(DateTime data) => data == DateTime.MinValue ? string.Empty : data.ToShortDateString();

    /// <summary>
    /// Uses the default equality comparer for T, so strings compare ordinally and case-sensitively.
    /// With logar false, the value is still set and true is still returned, only silently.
    /// </summary>
    private static bool UpdateValue<T>(StringBuilder logBuilder, bool logar, T atual, T novo, Action<T> setter, string propertyName, bool logValores) {
        if (EqualityComparer<T>.Default.Equals(atual, novo)) {
            return false;
        }

        if (logar) {
            logBuilder.AppendLine(logValores
                ? $"    {propertyName} alterado de '{atual}' para '{novo}'"
                : $"    {propertyName} atualizado");
        }

        setter(novo);
        return true;
    }

    /// <summary>
    /// Keeps only digit characters. A null input yields an empty string, which lets callers compare
    /// without null checks.
    /// </summary>
    private static string OnlyDigits(string value) => new(value?.Where(char.IsDigit).ToArray());

    /// <summary>
    /// Strips the 55 country code when the text starts with "+55", or when the digits start with 55
    /// and are 12 or 13 long. It then formats 10 or 11 digits; any other length is returned trimmed
    /// as given. For example, "+55 11 91234-5678" gives 13 digits, 11 after the strip, and "(11)
    /// 91234-5678".
    /// </summary>
    private static string FormatPhone(string phone) {
        if (string.IsNullOrWhiteSpace(phone)) {
            return phone;
        }

        var digits = OnlyDigits(phone);
        if (phone.TrimStart().StartsWith("+55") || (digits.StartsWith("55") && (digits.Length == 12 || digits.Length == 13))) {
            digits = digits[2..];
        }

        return digits.Length switch {
            10 => $"({digits[..2]}) {digits[2..6]}-{digits[6..]}",
            11 => $"({digits[..2]}) {digits[2..7]}-{digits[7..]}",
            _ => phone.Trim()
        };
    }

    /// <summary>
    /// Two-letter codes accepted as the UF of a "city - UF" line. A match whose letters are not in
    /// this list is not treated as the city line.
    /// </summary>
    private static readonly string[] UFs = { "AC", "AL", "AP", "AM", "BA", "CE", "DF", "ES", "GO", "MA", "MT", "MS", "MG", "PA", "PB", "PR", "PE", "PI", "RJ", "RN", "RS", "RO", "RR", "SC", "SP", "SE", "TO" };
    /// <summary>
    /// Accepts eight digits, with an optional dot after the second and an optional hyphen before
    /// the last three, such as "01.234-567" or "01234567".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex CepRegex = new(@"^\d{2}\.?\d{3}-?\d{3}$");
    /// <summary>
    /// The lazy city group stops before the spaces and the comma or hyphen. For example, "São Paulo
    /// - SP" yields city "São Paulo" and UF "SP".
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex CidadeUfRegex = new(@"^(?<cidade>.+?)\s*[,-]\s*(?<uf>[A-Z]{2})$");

    // Quebra o endereço formatado do JWPUB (linhas separadas por \n) no formato do sistema: Logradouro, Número - Complemento, Bairro, Cidade/UF, CEP.
    private static EnderecoImportado ParseAddress(string formatado, string nomePessoa) {
        // Returns null when there is nothing to parse, so callers leave the stored address
        // untouched.
        if (string.IsNullOrWhiteSpace(formatado)) {
            return null;
        }

        // O jw.org monta o endereço formatado com a pessoa como primeira linha e a forma de contato (A/C, C/O) como segunda; essas linhas não fazem parte do endereço.
        var linhas = formatado.Replace("\r", string.Empty).Split('\n')
            .Select(s => s.Trim())
            .Where(w => w.Length > 0 && !string.Equals(w, nomePessoa?.Trim(), StringComparison.OrdinalIgnoreCase) && !w.StartsWith("A/C", StringComparison.OrdinalIgnoreCase) && !w.StartsWith("C/O", StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Parsing peels known lines off from the end: first the postal code, then the city/UF
        // line. What remains is the street line, then the neighbourhood, then extra lines.
        string cep = null;
        string cidade = null;
        string uf = null;

        // The last matching line is taken, and it is removed so it cannot be read again as street
        // or neighbourhood.
        var cepLinha = linhas.LastOrDefault(l => CepRegex.IsMatch(l));
        if (cepLinha != null) {
            var digitos = OnlyDigits(cepLinha);
            cep = $"{digitos[..2]}.{digitos[2..5]}-{digitos[5..]}";
            linhas.Remove(cepLinha);
        }

        var cidadeLinha = linhas.LastOrDefault(l => {
            var match = CidadeUfRegex.Match(l);
            return match is { Success: true } && UFs.Contains(match.Groups["uf"].Value);
        });
        if (cidadeLinha != null) {
            var match = CidadeUfRegex.Match(cidadeLinha);
            cidade = match.Groups["cidade"].Value.Trim();
            uf = match.Groups["uf"].Value;
            linhas.Remove(cidadeLinha);
        }

        // With nothing left and no city or postal code, the address is treated as absent.
        if (linhas.Count == 0 && cidade == null && cep == null) {
            return null;
        }

        // Splits the first remaining line into at most three pieces, so commas after the second
        // one stay inside the complement. For example, "Rua A, 123, Bloco 2, Apto 4" gives street
        // "Rua A", number "123" and complement "Bloco 2, Apto 4".
        var logDigital = (linhas.ElementAtOrDefault(0) ?? string.Empty).Split(new[] { ',' }, 3).Select(parte => parte.Trim()).ToArray();
        var complemento = new List<string>();
        if (logDigital.Length > 2) {
            complemento.Add(logDigital[2]);
        }
        // Lines from the third on are added to the complement, joined with " - ". The second line
        // is the neighbourhood.
        complemento.AddRange(linhas.Skip(2));

        // Worked example: with the person's name, "Rua A, 123", "Centro", "Campinas - SP" and
        // "13015-000", the result is street "Rua A", number "123", neighbourhood "Centro", city
        // "Campinas", UF "SP" and postal code "13.015-000". UF and postal code are already short,
        // so they are not truncated.
        return new EnderecoImportado(
            Limit(NullIfEmpty(logDigital[0])),
            Limit(logDigital.Length > 1 ? NullIfEmpty(logDigital[1]) : null),
            Limit(complemento.Count > 0 ? string.Join(" - ", complemento) : null),
            Limit(linhas.ElementAtOrDefault(1)),
            Limit(cidade),
            uf,
            cep);
    }

    /// <summary>
    /// Whitespace-only pieces become null, so an empty street or number is stored as null rather
    /// than as blanks.
    /// </summary>
    private static string NullIfEmpty(string value) => string.IsNullOrWhiteSpace(value) ? null : value;

    // As colunas de texto da entidade Irmao têm limite de tamanho; valores maiores quebram a atualização (o valor fica na sessão e é reaplicado a cada refresh).
    private static string Limit(string value) => value?.Length > 100 ? value[..100] : value;

    /// <summary>
    /// The parsed address passed between ParseAddress and ApplyPersonDetails. Numero is written to
    /// the entity's EnderecoNumero field.
    /// </summary>
    private record EnderecoImportado(string Logradouro, string Numero, string Complemento, string Bairro, string Cidade, string UF, string CEP);

    // Salva as fotos das pessoas no diretório da aplicação, no formato ImportId.jpg.
    private static void SavePhotos(IEnumerable<PersonImport> pessoas, Dictionary<Guid, Irmao> irmaosPorImportId, StringBuilder logBuilder) {
        // Counters feed a single summary line, written only if at least one write was attempted.
        var salvas = 0;
        var comErro = 0;

        foreach (var item in pessoas ?? Enumerable.Empty<PersonImport>()) {
            // Skipped: persons without photo bytes, persons not handled in this run, and records
            // with no ArquivoFoto path.
            if (item.PhotoBytes is null || !irmaosPorImportId.TryGetValue(item.PersonGuid, out var irmaoDb) || irmaoDb.ArquivoFoto is null) {
                continue;
            }

            try {
                // Creating a directory that already exists does nothing, so this is cheap to
                // repeat on every loop.
                Directory.CreateDirectory(Irmao.DiretorioFotos);
                File.WriteAllBytes(irmaoDb.ArquivoFoto, item.PhotoBytes);
                salvas++;
            } catch (Exception ex) {
                // A failed file write is logged and counted but does not stop the other photos.
                // The data is already committed by then.
                comErro++;
                logBuilder.AppendLine($"Não foi possível salvar a foto de {item.DisplayName}: {ex.Message}");
            }
        }

        if (salvas > 0 || comErro > 0) {
            logBuilder.AppendLine($"Fotos salvas em {Irmao.DiretorioFotos}: {salvas}" + (comErro > 0 ? $" ({comErro} com erro)" : string.Empty));
        }
    }

    /// <summary>
    /// These lifecycle overrides only call the base class; the action needs no per-view setup or
    /// teardown.
    /// </summary>
    protected override void OnActivated() {
        base.OnActivated();
    }
    protected override void OnViewControlsCreated() {
        base.OnViewControlsCreated();
    }
    protected override void OnDeactivated() {
        base.OnDeactivated();
    }
}
