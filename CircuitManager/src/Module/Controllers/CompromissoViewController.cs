/*
 * Adds a "Gerar Eventos" action to list views whose objects implement ISupportNotifications. The
 * action runs AgendaSincronizador.Sincronizar from the current date. Before syncing, it checks
 * every TipoVisita for a missing EventStatus or EventLegenda. If any is missing, it opens the
 * TipoVisita list in a modal dialog instead, and syncing is tried again when that dialog is
 * accepted. The sync runs in its own object space, so the view's object space is refreshed
 * afterwards. Errors from either path are shown as a message at the top of the window rather than
 * thrown.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.General;
using DevExpress.Xpo;
using System.ComponentModel;
using System.Linq;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp.SystemModule;

namespace CircuitManager.Module.Controllers
{
    public class CompromissoViewController : ViewController
    {
        private readonly SimpleAction _gerarEventosTarefasAction;
        private IContainer components;

        public CompromissoViewController()
        {
            InitializeComponent();
            // Because the target type is an interface, any list view whose object type implements
            // ISupportNotifications gets this action.
            TargetObjectType = typeof(ISupportNotifications);
            TargetViewType = ViewType.ListView;

            // Independent selection lets the action run even when no rows are selected.
            _gerarEventosTarefasAction = new SimpleAction(this, "gerarEventosTarefasAction", PredefinedCategory.View)
            {
                Caption = "Gerar Eventos",
                ImageName = "BO_Scheduler",
                SelectionDependencyType = SelectionDependencyType.Independent,
                ConfirmationMessage = "Tem certeza de que deseja gerar eventos com base nas visitas e assembleias?",
                ToolTip = "Gerar eventos com base nas visitas e assembleias a partir da data atual."
            };
            _gerarEventosTarefasAction.Execute += Gerar_Execute;
        }

        private void Gerar_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                if (ExisteTipoVisitaSemLegenda())
                {
                    Application.ShowViewStrategy.ShowMessage("Antes de gerar os eventos, cadastre a seguir o Status e a Legenda em cada Tipo de Visita!", InformationType.Success, 5000, InformationPosition.Top);

                    // The dialog lists TipoVisita in a new object space of its own, separate from
                    // this view's object space.
                    var os = Application.CreateObjectSpace(typeof(TipoVisita));
                    var structuredView = "TipoVisita_ListView";
                    e.ShowViewParameters.CreatedView = Application.CreateListView(structuredView, Application.CreateCollectionSource(os, typeof(TipoVisita), structuredView), true);
                    e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
                    DialogController dlgCnt = Application.CreateController<DialogController>();
                    // The Accepting handler is attached to the dialog's controller, so syncing
                    // from this path starts only when the user accepts the dialog.
                    dlgCnt.Accepting += DlgCnt_Accepting;
                    e.ShowViewParameters.Controllers.Add(dlgCnt);                    
                }
                else
                    Sincronizar();
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage($"Erro ao gerar eventos: {ex.Message}", InformationType.Error, 5000, InformationPosition.Top);
            }
        }

        private void Sincronizar()
        {
            // The using block disposes the sync object space when it finishes. ObjectSpace.Refresh
            // then reloads this view's own object space so it shows what the sync stored.
            using (var os = Application.CreateObjectSpace(typeof(Compromisso)))
            {
                // DateTime.Now is the starting point for the sync, and the result's ToString text
                // becomes the success message.
                ResultadoSincronizacao resultado = AgendaSincronizador.Sincronizar(os, DateTime.Now);

                ObjectSpace.Refresh();
                Application.ShowViewStrategy.ShowMessage(resultado.ToString(), InformationType.Success, 5000, InformationPosition.Top);
            }
        }

        private bool ExisteTipoVisitaSemLegenda()
        {
            // Any stops at the first TipoVisita that lacks EventStatus or EventLegenda. With no
            // TipoVisita records at all it returns false, and the sync runs directly.
            using (var os = Application.CreateObjectSpace(typeof(TipoVisita)))
                return os.GetObjects<TipoVisita>().Any(w => w.EventStatus == null || w.EventLegenda == null);
        }

        private void DlgCnt_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            // The check reads through a new object space, so it sees only stored TipoVisita
            // values. When a type is still incomplete the handler returns without syncing, and
            // since e.Cancel is not set, the dialog still closes.
            if (ExisteTipoVisitaSemLegenda())
                return;

            try
            {
                Sincronizar();
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage($"Erro ao gerar eventos: {ex.Message}", InformationType.Error, 5000, InformationPosition.Top);
            }
        }

        #region Default XAF Context Menu Code
        /// <summary>
        /// Disposes the container created in InitializeComponent, then runs the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion
    }
}
