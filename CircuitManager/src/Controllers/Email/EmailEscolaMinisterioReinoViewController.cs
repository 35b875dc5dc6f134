/*
 * Provides the same two e-mail actions for list views of EscolaMinisterioReinoProgramaDesignacao.
 * "Gerar Emails" sends the selected, designated assignments with report storage and configuration
 * to EmailEventoHelper and opens an InboxForm only when drafts come back. "Próximo orador" pairs
 * each series assignment of the focused row's EscolaMinisterioReinoTurma with the next assignment
 * by Programa.Numero. It stores the successor's text in ProximoOrador, commits, and builds drafts
 * from the configured template.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Escolas.EMR;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using System;
using System.Linq;
using System.Windows.Forms;

namespace CircuitManager.Controllers.Email
{
    /// <summary>
    /// The class is not partial and calls no InitializeComponent, so it has no components container
    /// to dispose.
    /// </summary>
    public class EmailEscolaMinisterioReinoViewController : ViewController
    {
        SimpleAction designacaoEscolaMinisterioReinoAction;
        SimpleAction informacaoOradorAction;

        public EmailEscolaMinisterioReinoViewController()
        {
            // Restricts the controller to list views of EscolaMinisterioReinoProgramaDesignacao,
            // so both actions appear only there.
            TargetObjectType = typeof(EscolaMinisterioReinoProgramaDesignacao);
            TargetViewType = ViewType.ListView;

            // Cria a ação customizada
            designacaoEscolaMinisterioReinoAction = new SimpleAction(this, "designacaoEscolaMinisterioReinoAction", DevExpress.Persistent.Base.PredefinedCategory.Unspecified)
            {
                Caption = "Gerar Emails",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.Independent,
                PaintStyle = ActionItemPaintStyle.Image
            };

            designacaoEscolaMinisterioReinoAction.Execute += DesignacaoAction_Execute;

            // Cria a ação customizada
            informacaoOradorAction = new SimpleAction(this, "informacaoOradorEscolaMinisterioReinoAction", DevExpress.Persistent.Base.PredefinedCategory.Export)
            {
                Caption = "Próximo orador",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = ActionItemPaintStyle.Image
            };

            informacaoOradorAction.Execute += InformacaoOradorAction_Execute;
        }

        void DesignacaoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Configuracao config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            // Oids of the selected rows; the Independent action can run with none selected, which
            // leaves ids empty.
            Guid[] ids = e.SelectedObjects.Cast<BaseObject>().Select(s => s.Oid).ToArray();
            // Deferred filter over all assignments that keeps the selected ones with a Designado;
            // it runs when CreateEmails enumerates it.
            var designacoes = ObjectSpace.GetObjects<EscolaMinisterioReinoProgramaDesignacao>().Where(w => w.Designado != null && ids.Contains(w.Oid));

            var drafts = EmailEventoHelper.CreateEmails(ReportDataProvider.GetReportStorage(Application.ServiceProvider), designacoes, config, Application);

            // No form opens when the helper returns null or an empty list.
            if (drafts == null || drafts.Count == 0)
                return;

            InboxForm inboxForm = new InboxForm();
            inboxForm.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            inboxForm.Show();
            inboxForm.SetDrafts(drafts);
        }

        private void InformacaoOradorAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                if (e.CurrentObject == null)
                {
                    Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                Configuracao configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                // Only the turma of the focused row is processed; other selected rows are not
                // read.
                EscolaMinisterioReinoTurma turma = (e.CurrentObject as EscolaMinisterioReinoProgramaDesignacao).Turma;
                ModeloEmail modeloEmail = configuracao.EscolaMinisterioReinoProximoOrador;

                if (modeloEmail == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O email com texto do próximo orador não foi configurado! Abra a tela de configurações e informe o email!",
                        InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                // Series membership here comes from the assignment's own Serie flag rather than
                // its Programa. For Numero 1, 2 and 3, all in a series, 1 gets 2's text, 2 gets
                // 3's, and 3 is skipped as the last entry.
                var designacoes = turma.Designacoes.OrderBy(o => o.Programa.Numero).ToList();
                var designacoesComparar = turma.Designacoes.Where(p => p.Serie).OrderBy(o => o.Programa.Numero).ToList();

                if (!designacoesComparar.Any())
                {
                    Application.ShowViewStrategy.ShowMessage("Nenhuma parte da série foi encontrada no programa!",
                        InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                var selecionados = new System.Collections.Generic.List<EscolaMinisterioReinoProgramaDesignacao>();

                foreach (var designacao in designacoesComparar)
                {
                    // The candidate's position in the full list; the element after it is the next
                    // program by Numero.
                    var buscarIndex = designacoes.IndexOf(designacao);

                    // Skips the last assignment so buscarIndex + 1 stays inside the list.
                    if (buscarIndex >= designacoes.Count - 1)
                        continue;

                    var designacaoProximoOrador = designacoes[buscarIndex + 1];

                    // Text is produced only when both assignments are designated and the successor
                    // is also a series assignment.
                    if (designacaoProximoOrador.Serie && designacao.Designado != null && designacaoProximoOrador.Designado != null)
                    {
                        string textoProximoOrador = EscolaMinisterioReinoHelper.GerarTextoProximoOrador(designacaoProximoOrador);
                        designacao.ProximoOrador = textoProximoOrador;
                        selecionados.Add(designacao);
                    }
                }

                if (!selecionados.Any())
                {
                    Application.ShowViewStrategy.ShowMessage("Não há oradores designados na turma para gerar os textos!",
                        InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                // Persists the ProximoOrador values written above before the drafts are built from
                // selecionados.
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
                // Exceptions from the commit or from draft creation are shown as an error message
                // instead of propagating.
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Top);
            }
        }
    }
}
