/*
 * Adds two toolbar actions to list views of ParteProgramaDesignacao that turn program assignments
 * into e-mail drafts shown in an InboxForm. "Gerar Emails" passes the selected assignments that
 * have a Designado to EmailEventoHelper, together with the report storage and the first
 * Configuracao. "Próximo orador" walks the assignments of the focused row's AssembleiaParte in
 * Programa.Numero order. It writes a next-speaker text into each series assignment whose following
 * assignment is also in a series, commits, and builds drafts from the configured ModeloEmail.
 * Exceptions raised inside the handlers' try blocks are shown as messages instead of propagating.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraEditors;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CircuitManager.Controllers.Email
{
    public partial class EmailAssembleiaViewController : ViewController
    {
        /// <summary>
        /// Action bound to DesignacaoAssembleiaAction_Execute; its Independent selection mode keeps
        /// it enabled even with no rows selected.
        /// </summary>
        SimpleAction designacaoAssembleiaAction;
        SimpleAction informacaoOradorAction;

        public EmailAssembleiaViewController()
        {
            // Creates the components container from the designer part, which Dispose later
            // releases.
            InitializeComponent();

            // Restricts this controller to list views of ParteProgramaDesignacao, so both actions
            // appear only there.
            TargetObjectType = typeof(ParteProgramaDesignacao);
            TargetViewType = ViewType.ListView;

            // Cria a ação customizada
            designacaoAssembleiaAction = new SimpleAction(this, "designacaoAssembleiaAction", DevExpress.Persistent.Base.PredefinedCategory.Unspecified)
            {
                Caption = "Gerar Emails",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.Independent,
                PaintStyle = ActionItemPaintStyle.Image
            };

            designacaoAssembleiaAction.Execute += DesignacaoAssembleiaAction_Execute;

            // Cria a ação customizada
            informacaoOradorAction = new SimpleAction(this, "informacaoOradorAssembleiaAction", DevExpress.Persistent.Base.PredefinedCategory.Export)
            {
                Caption = "Próximo orador",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = ActionItemPaintStyle.Image
            };

            informacaoOradorAction.Execute += InformacaoOradorAction_Execute;
        }

        private void InformacaoOradorAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                // CurrentObject is the focused row; without it there is no AssembleiaParte to
                // walk.
                if (e.CurrentObject == null)
                {
                    Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                Configuracao configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                // All further work uses the parte of the focused row only; the rest of the
                // selection is not read.
                AssembleiaParte parte = (e.CurrentObject as ParteProgramaDesignacao).Parte;
                ModeloEmail modeloEmail = configuracao.AssembleiaProximoOrador;

                if (modeloEmail == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O email com texto do próximo orador na série não foi configurado! Abra a tela de configurações e informe o email!",
                        InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                // Two orderings of the same collection by Programa.Numero: the full list supplies
                // each assignment's successor, and the filtered one holds only series assignments
                // as candidates. For Numero 1 (series), 2 (series), 3 (not series), 4 (series),
                // assignment 1 gets 2 as next speaker, 2 is skipped because 3 is not in a series,
                // and 4 is skipped because it is last.
                var designacoes = parte.Designacoes.OrderBy(o => o.Programa.Numero).ToList();
                var designacoesComparar = parte.Designacoes.Where(p => p.Programa.Serie).OrderBy(o => o.Programa.Numero).ToList();

                if (!designacoesComparar.Where(w => w.Programa.Serie).Any())
                {
                    Application.ShowViewStrategy.ShowMessage("Nenhuma parte da série foi encontrada no programa!",
                        InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                List<ParteProgramaDesignacao> selecionados = new List<ParteProgramaDesignacao>();

                foreach (var designacao in designacoesComparar)
                {
                    // The candidate's position in the full list, so the element after it is the
                    // next program by Numero, whether or not that one is in a series.
                    var buscarIndex = designacoes.IndexOf(designacao);

                    // The last assignment has no successor; skipping it keeps buscarIndex + 1
                    // inside the list.
                    if (buscarIndex >= designacoes.Count - 1)
                        continue;

                    var designacaoProximoOrador = designacoes[buscarIndex + 1];

                    // Text is produced only when both assignments are designated and the successor
                    // also belongs to a series.
                    if (designacaoProximoOrador.Programa.Serie && designacao.Designado != null && designacaoProximoOrador.Designado != null)
                    {
                        string textoProximoOrador = AssembleiaHelper.GerarTextoProximoOrador(designacaoProximoOrador);
                        // ProximoOrador is written onto the assignment object and persisted by the
                        // commit below.
                        designacao.ProximoOrador = textoProximoOrador;
                        selecionados.Add(designacao);
                    }
                }

                if (!selecionados.Any())
                {
                    Application.ShowViewStrategy.ShowMessage("Não há oradores designados na série para gerar os textos!",
                        InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                // Persists the ProximoOrador values before drafts are built; reached only when at
                // least one assignment was updated.
                ObjectSpace.CommitChanges();

                InboxForm inboxForm = new InboxForm();
                inboxForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;

                var drafts = EmailEventoHelper.CreateEmails(selecionados, modeloEmail, Application);

                // On a null result the form created above is never shown.
                if (drafts == null)
                    return;

                inboxForm.Show();
                inboxForm.SetDrafts(drafts);
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, including the commit, ends up as an error
                // message.
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Top);
            }
        }

        void DesignacaoAssembleiaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Takes the first Configuracao found; its PastaDiscursos must name an existing folder
            // before any e-mail is built.
            Configuracao configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            if (!Directory.Exists(configuracao.PastaDiscursos))
            {
                Application.ShowViewStrategy.ShowMessage("A pasta de discursos não foi configurada! Abra a tela de configurações e informe a pasta de discursos!", InformationType.Error, 3000);
                // Opens Explorer with the configured path before returning without building
                // drafts.
                Process.Start("explorer.exe", configuracao.PastaDiscursos);
                return;
            }

            try
            {
                // Collects the Oids of the selected rows; with none selected the array is empty
                // and no assignment matches.
                Guid[] ids = e.SelectedObjects.Cast<BaseObject>().Select(s => s.Oid).ToArray();
                // Keeps only selected assignments that have a Designado; this Where is deferred
                // LINQ, so it runs when CreateEmails enumerates it.
                var designacoes = ObjectSpace.GetObjects<ParteProgramaDesignacao>().Where(w => w.Designado != null && ids.Contains(w.Oid));

                InboxForm inboxForm = new InboxForm();
                inboxForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                // The form is shown before the drafts are created and is filled once CreateEmails
                // returns.
                inboxForm.Show();

                var drafts = EmailEventoHelper.CreateEmails(ReportDataProvider.GetReportStorage(Application.ServiceProvider), designacoes, configuracao, Application);

                inboxForm.SetDrafts(drafts);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 3000);
            }
        }


        /// <summary>
        /// These lifecycle overrides only call the base implementation.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
        }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }
    }
}
