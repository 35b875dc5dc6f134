/*
 * Runs only on the two Irmao list variants. While active, it hooks
 * NewObjectViewController.ObjectCreated to preset new records and offers an action that imports
 * pioneers through HubForm followed by ImportForm. The import matches existing people in three
 * steps, overwrites their fields, commits once and shows a change log; an exception rolls back the
 * whole batch. The ObjectCreated subscription made in OnActivated is removed in OnDeactivated.
 */
using CircuitManager.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace CircuitManager.Controllers
{
    //Controller responsável pelas listas de pessoas (irmãos) nas variantes "Pioneiros" e "Fora do Circuito".
    //Cada variante força dois comportamentos distintos:
    //- Novo registro: a variante determina o preenchimento da pessoa recém-criada. Fora do Circuito sempre cria
    //  com Origem = OutroCircuito; Pioneiros sempre cria com Pioneiro = true.
    //- Importar Pioneiros do Hub: action custom usando HubForm/ImportForm. Visível nas duas variantes já que a
    //  importação é compartilhada.
    public class PioneiroViewController : ViewController<DevExpress.ExpressApp.ListView>
    {
        /// <summary>
        /// These view ids activate the controller; ListaForaDoCircuito also selects the preset in
        /// Novo_ObjectCreated.
        /// </summary>
        public const string ListaForaDoCircuito = "Irmao_ListView_ForaDoCircuito";
        public const string ListaPioneiros = "Irmao_ListView_Pioneiros";

        private readonly SimpleAction wizardAction;
        private NewObjectViewController novo;

        public PioneiroViewController()
        {
            // Limits the controller to Irmao views; OnActivated then narrows it by view id.
            TargetObjectType = typeof(CircuitManager.Module.BusinessObjects.Irmao);
            wizardAction = new SimpleAction(this, "wizardPioneerAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Importar Pioneiros do Hub",
                ImageName = "ManageQueries",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage
            };
            wizardAction.Execute += WizardAction_Execute;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // On any other Irmao list this key deactivates the controller, and with it the import
            // action.
            Active["ListaPioneiros"] = View.Id == ListaForaDoCircuito || View.Id == ListaPioneiros;
            if (!Active)
            {
                return;
            }

            // The frame may lack this controller, hence the null check; the reference is kept so
            // the same instance can be unsubscribed.
            novo = Frame.GetController<NewObjectViewController>();
            if (novo != null)
            {
                novo.ObjectCreated += Novo_ObjectCreated;
            }
        }

        protected override void OnDeactivated()
        {
            if (novo != null)
            {
                novo.ObjectCreated -= Novo_ObjectCreated;
            }
            novo = null;
            base.OnDeactivated();
        }

        private void Novo_ObjectCreated(object sender, ObjectCreatedEventArgs e)
        {
            if (e.CreatedObject is not CircuitManager.Module.BusinessObjects.Irmao irmao)
            {
                return;
            }

            // The controller is only active on the two lists, so any other id here is the
            // Pioneiros list.
            if (View.Id == ListaForaDoCircuito)
            {
                irmao.Origem = CircuitManager.Module.BusinessObjects.OrigemPessoa.OutroCircuito;
            }
            else
            {
                irmao.Pioneiro = true;
            }
        }

        private void WizardAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                var showHubForm = new HubForm(true, true, false, false);
                // Cancelling either dialog ends the action without touching data.
                if (showHubForm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                var importForm = new ImportForm(showHubForm.CongregationsImportRoot, showHubForm.PersonsRoot);
                if (importForm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // Only checked nodes are imported; if AllCheckedNodes is null, Importar still
                // commits and shows an empty log.
                var congregations = importForm.AllCheckedNodes?.OfType<Models.Imports.CongregationImport>();
                var persons = importForm.AllCheckedNodes?.OfType<Models.Imports.PersonImport>();

                //Nomes de todas as congregações recebidas (checadas e não checadas), por guid, usados para
                //preencher a congregação externa de quem é de outro circuito.
                var nomesCongregacoes = (showHubForm.CongregationsImportRoot?.Congregations ?? Enumerable.Empty<Models.Imports.CongregationImport>())
                    .Concat(congregations ?? Enumerable.Empty<Models.Imports.CongregationImport>())
                    .GroupBy(c => c.CongregationGuid)
                    .ToDictionary(g => g.Key, g => g.First().Name);

                // Duplicate guids keep the first name, which is the root list's, because it comes
                // first in the concatenation.
                Importar(persons ?? Array.Empty<Models.Imports.PersonImport>(), nomesCongregacoes);
            }
            catch (Exception ex)
            {
                new QuickInfoForm
                {
                    Text = "Erro ao carregar os dados",
                    Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}",
                    WindowState = FormWindowState.Maximized
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Works on the controller's ObjectSpace and shows the log only after a successful commit
        /// and refresh.
        /// </summary>
        private void Importar(IEnumerable<Models.Imports.PersonImport> pessoas, IReadOnlyDictionary<Guid, string> nomesCongregacoes)
        {
            try
            {
                var log = new StringBuilder();
                // May be null when no circuit is active; outsiders then get no circuit, and name
                // normalization gets a null state.
                var circuito = ObjectSpace.FirstOrDefault<CircuitManager.Module.BusinessObjects.Circuito>(c => c.Ativo);
                var congregacoes = ObjectSpace
                    .GetObjects<CircuitManager.Module.BusinessObjects.Congregacao>(Module.Helpers.CircuitoScopeHelper.GetActiveCircuitoCriteria(typeof(CircuitManager.Module.BusinessObjects.Congregacao)));
                // Materialized as a list so created people can be appended; a person repeated in
                // the import then matches the object created earlier instead of creating a
                // duplicate.
                var irmaos = ObjectSpace.GetObjects<CircuitManager.Module.BusinessObjects.Irmao>(
                    DevExpress.Data.Filtering.CriteriaOperator.Parse("Circuito.Ativo = True")).ToList();

                // Only people flagged as special pioneer, special service or regular pioneer are
                // imported.
                foreach (var item in pessoas.Where(w => w.IsSpecialPioneer || w.IsSpecialService || w.IsRegularPioneer))
                {
                    // Primeiro pelo ImportId; senão pelo e-mail; por último pelo nome junto com a congregação.
                    var irmao = irmaos.FirstOrDefault(f => f.ImportId == item.PersonGuid)
                        ?? (string.IsNullOrEmpty(item.EmailAddress) ? null
                            : irmaos.FirstOrDefault(f => string.Equals(f.Contato?.Email, item.EmailAddress, StringComparison.OrdinalIgnoreCase)
                                || string.Equals(f.Contato?.EmailPessoal, item.EmailAddress, StringComparison.OrdinalIgnoreCase)))
                        ?? irmaos.FirstOrDefault(f => Module.Painel.PainelPortatil.ChaveNome(f.Nome) == Module.Painel.PainelPortatil.ChaveNome(item.DisplayName)
                            && f.Congregacao?.ImportId == item.CongregationGuid);

                    // A null result means the person's congregation is not in the active circuit.
                    var congregacao = congregacoes.FirstOrDefault(c => c.ImportId == item.CongregationGuid);

                    if (irmao == null)
                    {
                        irmao = ObjectSpace.CreateObject<CircuitManager.Module.BusinessObjects.Irmao>();
                        irmaos.Add(irmao);
                        log.AppendLine($"Pessoa adicionada: {item.DisplayName}");
                    }
                    else
                    {
                        log.AppendLine($"Pessoa: {item.DisplayName}");
                        // Differences are logged before the fields are overwritten; booleans are
                        // compared as "True"/"False" text.
                        Mudou(log, irmao.Nome, item.DisplayName, "Nome");
                        Mudou(log, irmao.PioneiroEspecial.ToString(), item.IsSpecialPioneer.ToString(), "Pioneiro especial");
                        Mudou(log, irmao.Anciao.ToString(), (item.SpiritualStatus == "elder").ToString(), "Ancião");
                        Mudou(log, irmao.Servo.ToString(), (item.SpiritualStatus == "ministerialServant").ToString(), "Servo");
                    }

                    // Storing the guid on every match means the next import finds this person in
                    // the first step.
                    irmao.ImportId = item.PersonGuid;
                    irmao.Nome = item.DisplayName;
                    // Any gender other than "male", including null, gives Irma = true.
                    irmao.Irma = item.Gender != "male";
                    irmao.PioneiroEspecial = item.IsSpecialPioneer;
                    // A person with only special service or regular pioneer gets Pioneiro = true
                    // and PioneiroEspecial = false.
                    irmao.Pioneiro = !item.IsSpecialPioneer;
                    irmao.Anciao = item.SpiritualStatus == "elder";
                    irmao.Servo = item.SpiritualStatus == "ministerialServant";

                    if (congregacao != null)
                    {
                        // Pioneiros locais ficam sem "Origem" e ligados à congregação do circuito.
                        irmao.Origem = CircuitManager.Module.BusinessObjects.OrigemPessoa.Circuito;
                        irmao.Congregacao = congregacao;
                    }
                    else if (irmao.Origem != CircuitManager.Module.BusinessObjects.OrigemPessoa.Viajante)
                    {
                        // People already marked Viajante keep their origin and links when the
                        // congregation is not local; everyone else becomes an outsider linked to
                        // the active circuit.
                        irmao.Origem = CircuitManager.Module.BusinessObjects.OrigemPessoa.OutroCircuito;
                        irmao.Congregacao = null;
                        irmao.Circuito = circuito;
                        if (nomesCongregacoes.TryGetValue(item.CongregationGuid, out var nomeCongregacao))
                        {
                            // The external name comes from every congregation the hub sent,
                            // checked or not, so it is filled even when the congregation was not
                            // selected.
                            irmao.CongregacaoExterna = Module.Helpers.CongregacaoHelper.NormalizeName(nomeCongregacao, circuito?.Estado);
                        }
                    }

                    if (!string.IsNullOrEmpty(item.PhoneNumber))
                    {
                        // Phone and e-mail are only written when present, so empty import values
                        // never clear existing contact data.
                        irmao.Contato.Telefone1 = item.PhoneNumber;
                        irmao.Contato.WhatsApp = item.Phone.IsWhatsAppEnabled;
                    }

                    if (!string.IsNullOrEmpty(item.EmailAddress))
                    {
                        // Addresses on the domain tested here go to Email and all others to
                        // EmailPessoal, the same two fields the e-mail match step searches.
                        if (item.EmailAddress.Contains("@jwpub.org"))
                        {
                            irmao.Contato.Email = item.EmailAddress;
                        }
                        else
                        {
                            irmao.Contato.EmailPessoal = item.EmailAddress;
                        }
                    }
                }

                // A single commit covers the whole batch; the refresh reloads the list with the
                // saved data.
                ObjectSpace.CommitChanges();
                Application.ShowViewStrategy.ShowMessage("Dados importados com sucesso!");
                ObjectSpace.Refresh();
                new QuickInfoForm { Value = log.ToString(), WindowState = FormWindowState.Maximized }.ShowDialog();
            }
            catch (Exception ex)
            {
                // Discards every change of this run, including newly created people.
                ObjectSpace.Rollback();
                new QuickInfoForm
                {
                    Text = "Erro ao importar os dados",
                    Value = $"{ex.Message}\r\n{ex.Source}\r\n{ex.InnerException?.Message}",
                    WindowState = FormWindowState.Maximized
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Uses ordinal string inequality, so null versus empty counts as a change and is logged.
        /// </summary>
        private static void Mudou(StringBuilder log, string antes, string depois, string campo)
        {
            if (antes != depois)
            {
                log.AppendLine($"    {campo} alterado de '{antes}' para '{depois}'");
            }
        }
    }
}
