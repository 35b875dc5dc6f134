/*
 * Drives the home dashboard view: it keeps a reference date, loads one week of data through
 * PainelInicialService and hands the result to every panel item, then to the visit actions
 * mirrored in the Ribbon. Reloads come from the week actions, the Refresh action, panel commands
 * and, after an 800 ms pause, from commits in object spaces the application creates while the
 * controller is active. OnActivated wires these events and OnDeactivated unwinds them. The
 * carregando flag keeps the controller's own loading object space out of the commit watch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Painel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
#pragma warning disable CS0618
using DevExpress.ExpressApp.Win;
#pragma warning restore CS0618
#pragma warning disable CS0618
using DevExpress.ExpressApp.Win.Templates;
#pragma warning restore CS0618
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Templates.ActionControls;
using DevExpress.ExpressApp.Templates.ActionControls.Binding;
using DevExpress.Persistent.Base;
using DevExpress.Utils.Svg;
using Timer = System.Windows.Forms.Timer;

namespace CircuitManager.Painel
{
    // Controlador da visão "PainelInicial_DashboardView".
    public class PainelInicialController : ViewController<DashboardView>
    {
        public const string PainelViewId = "PainelInicial_DashboardView";
        private const string ChavePainel = "PainelInicial";

        /// <summary>
        /// Debounce timer: each commit restarts it, and its Tick stops it before loading, so a
        /// burst of commits yields one reload 800 ms after the last one.
        /// </summary>
        private readonly Timer recarregarTimer = new Timer { Interval = 800 };
        /// <summary>
        /// Object spaces whose Committed and Disposed events are hooked; the set blocks double
        /// subscription and lets OnDeactivated unhook the ones still alive.
        /// </summary>
        private readonly HashSet<IObjectSpace> observados = new HashSet<IObjectSpace>();
        /// <summary>
        /// Navigation lookups by item id, null values included, so a menu item found to be absent
        /// is not searched for again.
        /// </summary>
        private readonly Dictionary<string, PainelItemNavegacao?> cacheNavegacao = new Dictionary<string, PainelItemNavegacao?>();
        // Ações "da visita", espelhadas no Ribbon.
        private PainelAcoesVisita? acoesVisita;
        /// <summary>
        /// Bindings between visit actions and the Ribbon controls made for them, kept so they can
        /// be hidden and released on deactivation.
        /// </summary>
        private readonly List<ActionBinding> botoesDaVisita = new List<ActionBinding>();
        /// <summary>
        /// Date the loaded week is derived from; starts at today and moves in 7-day steps.
        /// </summary>
        private DateTime referencia = DateTime.Today;
        /// <summary>
        /// True only while Carregar creates and reads its object space, so
        /// Application_ObjectSpaceCreated skips that space.
        /// </summary>
        private bool carregando;

        public PainelInicialController()
        {
            // Restricts the controller, and with it the three week actions created below, to the
            // dashboard view with this id.
            TargetViewId = PainelViewId;
            CriarAcao("PainelSemanaAnterior", "Semana anterior",
                "Action_Navigation_History_Back", "Mostra a semana anterior", () => MudarSemana(-7));
            CriarAcao("PainelSemanaAtual", "Hoje",
                "GoToToday", "Volta para a semana atual", () => MudarSemana(0));
            CriarAcao("PainelProximaSemana", "Próxima semana",
                "Action_Navigation_History_Forward", "Mostra a próxima semana", () => MudarSemana(7));
            // Stopping first makes each countdown fire once; as a Windows Forms timer it ticks on
            // the UI thread, where Carregar can touch the controls.
            recarregarTimer.Tick += (_, _) =>
            {
                recarregarTimer.Stop();
                Carregar();
            };
        }

        private void CriarAcao(string id, string caption, string imagem, string dica, Action executar)
        {
            // Passing the controller as owner registers the action with it, so the action is
            // available only while the controller is active.
            SimpleAction acao = new SimpleAction(this, id, PredefinedCategory.View)
            {
                Caption = caption,
                ImageName = imagem,
                ToolTip = dica,
                PaintStyle = ActionItemPaintStyle.CaptionAndImage
            };
            acao.Execute += (_, _) => executar();
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Every object space created from now on is offered to the commit watch until
            // OnDeactivated unsubscribes.
            Application.ObjectSpaceCreated += Application_ObjectSpaceCreated;
            // A visão do painel tem suas próprias ações; as do DashboardCustomizationController
            // (Personalizar/Salvar/Restaurar este painel) não cabem aqui.
            Frame.GetController<DashboardCustomizationController>()?.OrganizeDashboardAction.Active[ChavePainel] = false;
            Frame.GetController<RefreshController>()?.RefreshAction.Executed += RefreshAction_Executed;
            try
            {
                // If the visit actions fail to build, the error is only logged and acoesVisita
                // stays null, which turns off the Ribbon mirroring and the visit update in
                // Carregar.
                acoesVisita = new PainelAcoesVisita(Application);
            }
            catch (Exception ex)
            {
                Tracer.LogError(ex);
            }
            // Ribbon controls need the frame's template; when there is none yet, the mirroring
            // waits for the next TemplateChanged.
            if (Frame.Template != null)
                ColocarAcoesDaVisitaNoRibbon();
            else
                Frame.TemplateChanged += Frame_TemplateChanged;
        }

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            // Panel controls exist only from this point, so command subscriptions and the first
            // load happen here rather than in OnActivated.
            foreach (PainelViewItem item in View.GetItems<PainelViewItem>())
            {
                if (item.Painel != null)
                    item.Painel.ComandoSolicitado += Painel_ComandoSolicitado;
            }
            Carregar();
        }

        protected override void OnDeactivated()
        {
            Application.ObjectSpaceCreated -= Application_ObjectSpaceCreated;
            // Removing the key drops this controller's veto instead of leaving the customization
            // action forced off in other views of the frame.
            Frame.GetController<DashboardCustomizationController>()?.OrganizeDashboardAction.Active.RemoveItem(ChavePainel);
            Frame.GetController<RefreshController>()?.RefreshAction.Executed -= RefreshAction_Executed;
            Frame.TemplateChanged -= Frame_TemplateChanged;
            RetirarAcoesDaVisitaDoRibbon();
            acoesVisita?.Dispose();
            acoesVisita = null;
            // Spaces already disposed have removed themselves in ObjectSpace_Disposed, so only
            // live ones remain to unhook here.
            foreach (IObjectSpace objectSpace in observados)
            {
                objectSpace.Committed -= ObjectSpace_Committed;
                objectSpace.Disposed -= ObjectSpace_Disposed;
            }
            observados.Clear();
            // Stops a pending reload so it cannot fire after the view's events have been detached.
            recarregarTimer.Stop();
            foreach (PainelViewItem item in View.GetItems<PainelViewItem>())
            {
                if (item.Painel != null)
                    item.Painel.ComandoSolicitado -= Painel_ComandoSolicitado;
            }
            base.OnDeactivated();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) recarregarTimer.Dispose();
            base.Dispose(disposing);
        }

        private void MudarSemana(int dias)
        {
            // Zero returns to today; any other value shifts the current reference, e.g. 10/03 with
            // -7 gives 03/03 and with 7 gives 17/03.
            referencia = dias == 0 ? DateTime.Today : referencia.AddDays(dias);
            Carregar();
        }

        private void Carregar()
        {
            // Calls before the controls exist, such as an early commit, are dropped;
            // OnViewControlsCreated performs the first load.
            if (View == null || !View.IsControlCreated) return;
            PainelSemana dados;
            try
            {
                // Set before CreateObjectSpace so the ObjectSpaceCreated handler already sees it;
                // the finally block resets it even when loading throws.
                carregando = true;
                using IObjectSpace objectSpace = Application.CreateObjectSpace(typeof(Visita));
                // The object space lives only for this call; the service receives the reference
                // date and the current moment.
                dados = new PainelInicialService(objectSpace).Carregar(referencia, DateTime.Now);
            }
            catch (Exception ex)
            {
                // On failure the panels are not touched and keep what they showed last.
                Application.ShowViewStrategy.ShowMessage("Não foi possível carregar o painel: " + ex.Message,
                    InformationType.Error, 6000, InformationPosition.Top);
                return;
            }
            finally
            {
                carregando = false;
            }
            // Panels resolve navigation captions and icons through ItemNavegacao, which answers
            // from the cache after the first lookup of each id.
            PainelContexto contexto = new PainelContexto(ItemNavegacao);
            foreach (PainelViewItem item in View.GetItems<PainelViewItem>())
                item.Painel?.Exibir(dados, contexto);
            try
            {
                // The visit actions follow the focused visit, or receive null when the week has no
                // focus; their errors are only logged so the panel update already done stands.
                acoesVisita?.Exibir(dados.Foco?.Visita);
            }
            catch (Exception ex)
            {
                Tracer.LogError(ex);
            }
        }

        private void RefreshAction_Executed(object? sender, ActionBaseEventArgs e)
        {
            Carregar();
        }

        #region Ações da visita no Ribbon

        private void Frame_TemplateChanged(object? sender, EventArgs e)
        {
            Frame.TemplateChanged -= Frame_TemplateChanged;
            ColocarAcoesDaVisitaNoRibbon();
        }

        // Espelha as ações da visita na área de ações do Ribbon, com bindings próprios do painel.
        private void ColocarAcoesDaVisitaNoRibbon()
        {
            // Needs both the visit actions and a template exposing action containers; otherwise
            // nothing is mirrored.
            if (acoesVisita == null || Frame.Template is not IActionControlsSite site) return;
            // Several containers can share a category; only the first one per category is used.
            Dictionary<string, IActionControlContainer> containers = site.ActionContainers
                .GroupBy(c => c.ActionCategory)
                .ToDictionary(g => g.Key, g => g.First());
            foreach (ActionBase acao in acoesVisita.Acoes)
            {
                // An action keeps its own category when a container exists for it, a predefined
                // category without a container falls back to the "View" container, and any other
                // category is skipped.
                string? categoria = containers.ContainsKey(acao.Category)
                    ? acao.Category
                    : Enum.IsDefined(typeof(PredefinedCategory), acao.Category) ? "View" : null;
                if (categoria == null || !containers.TryGetValue(categoria, out IActionControlContainer? container)) continue;
                // The prefix gives the mirrored control its own id, and FindActionControl reuses a
                // control left from an earlier activation instead of adding a second one.
                string id = "PainelInicial." + acao.Id;
                IActionControl? actionControl = container.FindActionControl(id);
                if (actionControl == null)
                {
                    // The control kind follows the action kind, with its item or value type, so
                    // the binding created next can drive it.
                    if (acao is SingleChoiceAction singleChoice)
                        actionControl = container.AddSingleChoiceActionControl(id, singleChoice.IsHierarchical(), singleChoice.ItemType);
                    else if (acao is ParametrizedAction parametrizedAction)
                        actionControl = container.AddParametrizedActionControl(id, parametrizedAction.ValueType);
                    else
                        actionControl = container.AddSimpleActionControl(id);
                }
                botoesDaVisita.Add(ActionBindingFactory.Instance.Create(acao, actionControl));
            }
        }

        private void RetirarAcoesDaVisitaDoRibbon()
        {
            foreach (ActionBinding binding in botoesDaVisita)
            {
                // Controls stay in their container, only hidden, which is why
                // ColocarAcoesDaVisitaNoRibbon looks them up before adding new ones.
                binding.ActionControl.SetVisible(false);
                binding.Dispose();
            }
            botoesDaVisita.Clear();
        }

        #endregion

        #region Comandos dos controles

        private void Painel_ComandoSolicitado(object? sender, PainelComandoEventArgs e)
        {
            // Command types without a case here are ignored.
            switch (e.Comando.Tipo)
            {
                case PainelComandoTipo.Abrir: Abrir(e.Comando.Alvo); break;
                case PainelComandoTipo.Navegar: Navegar(e.Comando.ItemNavegacao); break;
                case PainelComandoTipo.SemanaAnterior: MudarSemana(-7); break;
                case PainelComandoTipo.SemanaSeguinte: MudarSemana(7); break;
                case PainelComandoTipo.SemanaAtual: MudarSemana(0); break;
                case PainelComandoTipo.Atualizar: Carregar(); break;
                case PainelComandoTipo.GerarEventos: GerarEventos(); break;
            }
        }

        private void Abrir(PainelAlvo? alvo)
        {
            if (alvo == null) return;
            // A new object space per open; on success it passes to the detail view created as
            // root, and it is disposed here only when the key finds no object.
            IObjectSpace objectSpace = Application.CreateObjectSpace(alvo.ObjectType);
            object objeto = objectSpace.GetObjectByKey(alvo.ObjectType, alvo.Oid);
            if (objeto == null)
            {
                objectSpace.Dispose();
                Application.ShowViewStrategy.ShowMessage("O registro não foi encontrado. Atualize o painel.",
                    InformationType.Warning, 4000, InformationPosition.Top);
                return;
            }
            Application.ShowViewStrategy.ShowViewFromCommonView(
                Application.CreateDetailView(objectSpace, objeto, true), null, null);
        }

        private void Navegar(string id)
        {
            // Searches the main window's navigation, so it needs that window and its navigation
            // controller to exist.
            SingleChoiceAction? acao = Application.MainWindow?.GetController<ShowNavigationItemController>()?.ShowNavigationItemAction;
            ChoiceActionItem? item = acao == null ? null : EncontrarItem(acao.Items, id);
            if (item == null)
            {
                Application.ShowViewStrategy.ShowMessage("Esta função não está disponível no menu.",
                    InformationType.Warning, 4000, InformationPosition.Top);
                return;
            }
            // acao is non-null here because an item can only be found when acao was.
            acao!.DoExecute(item);
        }

        private PainelItemNavegacao? ItemNavegacao(string id)
        {
            // TryGetValue also succeeds for a stored null, so an id known to be absent returns
            // null at once.
            if (cacheNavegacao.TryGetValue(id, out PainelItemNavegacao? cacheado)) return cacheado;
            SingleChoiceAction? acao = Application.MainWindow?.GetController<ShowNavigationItemController>()?.ShowNavigationItemAction;
            // While the navigation is missing or empty, an empty entry is returned without
            // caching, so a later call can still resolve the id.
            if (acao == null || acao.Items.Count == 0)
                return new PainelItemNavegacao(null, null);
            ChoiceActionItem? item = EncontrarItem(acao.Items, id);
            PainelItemNavegacao? resultado = item == null
                ? null
                : new PainelItemNavegacao(item.Caption, CarregarImagem(item.ImageName));
            cacheNavegacao[id] = resultado;
            return resultado;
        }

        private static ChoiceActionItem? EncontrarItem(ChoiceActionItemCollection itens, string id)
        {
            foreach (ChoiceActionItem candidato in itens)
            {
                // An inactive or disabled item is skipped together with its whole subtree, since
                // the recursion below is never reached for it.
                if (!candidato.Active.ResultValue || !candidato.Enabled.ResultValue) continue;
                if (candidato.Id == id) return candidato;
                // Depth-first: the children of a candidate are searched before its next sibling.
                ChoiceActionItem? encontrado = EncontrarItem(candidato.Items, id);
                if (encontrado != null) return encontrado;
            }
            return null;
        }

        private static SvgImage? CarregarImagem(string? imageName)
        {
            // Only SVG images are converted; a missing name, an empty entry, a non-SVG image or
            // absent bytes give null.
            if (string.IsNullOrEmpty(imageName)) return null;
            ImageInfo info = ImageLoader.Instance.GetImageInfo(imageName);
            if (info.IsEmpty || !info.IsSvgImage || info.ImageBytes == null) return null;
            using MemoryStream stream = new MemoryStream(info.ImageBytes);
            return SvgImage.FromStream(stream);
        }

        private void GerarEventos()
        {
            using IObjectSpace objectSpace = Application.CreateObjectSpace(typeof(Compromisso));
            // Each visit type needs both EventStatus and EventLegenda; one missing value on any
            // type stops generation and opens the visit type list instead.
            if (objectSpace.GetObjects<TipoVisita>().Any(tipo => tipo.EventStatus == null || tipo.EventLegenda == null))
            {
                Application.ShowViewStrategy.ShowMessage(
                    "Antes de gerar os eventos, cadastre o Status e a Legenda em cada Tipo de Visita.",
                    InformationType.Warning, 6000, InformationPosition.Top);
                Navegar("TipoVisita_ListView");
                return;
            }
            try
            {
                // This object space is created while carregando is false, so it is watched and any
                // commit on it also schedules a reload.
                ResultadoSincronizacao resultado = AgendaSincronizador.Sincronizar(objectSpace, DateTime.Now);
                Application.ShowViewStrategy.ShowMessage(resultado.ToString(),
                    InformationType.Success, 4000, InformationPosition.Top);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage("Erro ao gerar eventos: " + ex.Message,
                    InformationType.Error, 6000, InformationPosition.Top);
            }
            // Reloads whether synchronization succeeded or failed, but not after the early return
            // above.
            Carregar();
        }

        #endregion

        #region Atualização automática

        private void Application_ObjectSpaceCreated(object? sender, ObjectSpaceCreatedEventArgs e)
        {
            // HashSet.Add returns false for a space already watched, which prevents a second
            // subscription.
            if (carregando || !observados.Add(e.ObjectSpace)) return;
            e.ObjectSpace.Committed += ObjectSpace_Committed;
            e.ObjectSpace.Disposed += ObjectSpace_Disposed;
        }

        private void ObjectSpace_Committed(object? sender, EventArgs e)
        {
            // Stop then Start restarts the countdown, e.g. commits at 0 ms and 500 ms lead to a
            // single reload at about 1300 ms.
            recarregarTimer.Stop();
            recarregarTimer.Start();
        }

        private void ObjectSpace_Disposed(object? sender, EventArgs e)
        {
            // The handler is attached only to object spaces, so the sender is cast to one.
            IObjectSpace objectSpace = (IObjectSpace)sender!;
            objectSpace.Committed -= ObjectSpace_Committed;
            objectSpace.Disposed -= ObjectSpace_Disposed;
            observados.Remove(objectSpace);
        }

        #endregion
    }
}
