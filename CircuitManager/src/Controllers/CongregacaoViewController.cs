/*
 * Adds a popup action to the detail view of a Congregacao. The action collects appointment and
 * removal text in a dialog object, renders the configured report for it to a PDF, and opens an
 * e-mail draft to the congregation with that PDF attached. CustomizePopupWindowParams builds the
 * dialog bound to the current congregation. Execute runs when the popup is confirmed: it checks
 * the input and the configuration, then writes the file and shows the InboxForm.
 */
using CircuitManager.Controllers.Email;
using CircuitManager.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CircuitManager.Controllers
{
    public class CongregacaoViewController : ViewController
    {
        private PopupWindowShowAction recomendacaoEntreVisitasAction;
        private IContainer components;

        public CongregacaoViewController()
        {
            InitializeComponent();

            TargetObjectType = typeof(Congregacao);
            TargetViewType = ViewType.DetailView;

            // The criteria enable the action only when the congregation and its circuit are both
            // active, and only when exactly one object is selected.
            recomendacaoEntreVisitasAction = new PopupWindowShowAction(this, "recomendacaoEntreVisitasAction", PredefinedCategory.PopupActions
            )
            {
                Caption = "Recomendação Entre Visitas",
                ImageName = "outlook",
                TargetObjectsCriteria = "[Ativa] = True And [Circuito.Ativo] = True",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject
            };
            recomendacaoEntreVisitasAction.CustomizePopupWindowParams += CustomizePopupWindowParams;
            recomendacaoEntreVisitasAction.Execute += Execute;
        }

        void CustomizePopupWindowParams(Object sender, CustomizePopupWindowParamsEventArgs e)
        {
            e.Size = new Size(800, 500);

            var congregacao = (Congregacao)View.CurrentObject;
            // The dialog object is built with new and then shown in a detail view over a fresh
            // object space; true is the isRoot argument of CreateDetailView.
            IObjectSpace space = Application.CreateObjectSpace(typeof(DesignacaoRemocaoEntreVisitaDialogObject));
            DesignacaoRemocaoEntreVisitaDialogObject dialogObject = new DesignacaoRemocaoEntreVisitaDialogObject();
            dialogObject.Congregacao = congregacao;

            e.View = Application.CreateDetailView(space, dialogObject, true);
        }

        void Execute(object sender, PopupWindowShowActionExecuteEventArgs e)
        {
            if (e.CurrentObject == null) return;

            var congregacao = e.CurrentObject as Congregacao;
            var dialogObject = (DesignacaoRemocaoEntreVisitaDialogObject)e.PopupWindowViewCurrentObject;
            // Null fields concatenate as empty text, so this is true only when all three fields
            // are null or empty. If only DesignacaoServos is "x", the joined text is "x" and
            // sending goes on. Setting CanCloseWindow to false keeps the popup open so the user
            // can fill a field.
            if (String.IsNullOrEmpty(dialogObject.DesignacaoAnciaos + dialogObject.DesignacaoServos + dialogObject.RemocaoAnciaosServos))
            {
                Application.ShowViewStrategy.ShowMessage("Preencha pelo menos um dos campos!", InformationType.Success, 3000);
                e.CanCloseWindow = false;
                return;
            }

            // Settings come from the first Configuracao object. If the report or the mail template
            // is not set, a message is shown and the method returns without setting
            // CanCloseWindow, so the popup closes and nothing is sent.
            var conf = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            var template = conf.DesigncaoRemocao;
            if (template == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório de Designação e Remoção entre visitas não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Success, 10000, InformationPosition.Top);
                return;
            }
            var mailTemplate = conf.DesignacaoEntreVisitas;
            if (mailTemplate == null)
            {
                Application.ShowViewStrategy.ShowMessage("A Carta de Designação e Remoção entre visitas não foi configurada! Abra a tela de configurações e informe o modelo de e-mail!", InformationType.Success, 10000, InformationPosition.Top);
                return;
            }

            // The path is the letter directory plus "<report name> - <congregation name>.pdf". The
            // report name goes through Util.NormalizeFilename, and the congregation name gets
            // string.Normalize, which applies Unicode normalization, not filename cleanup.
            string file = Path.Combine(Util.DiretorioCarta(), Util.NormalizeFilename(template.DisplayName) + " - " + congregacao.Nome.Normalize() + ".pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), template, file, new object[] { dialogObject }, Application, true);
            // The single destination joins the configured country code and the congregation number
            // at a fixed mail domain. The body merges the mail template with the congregation.
            var draft = new EmailDraft
            {
                Name = Path.GetFileNameWithoutExtension(file),
                Destinations = [
                    $"{conf.CodigoPais}{congregacao.Numero}@jwpub.org"
                ],
                Files = [new EmailAttachment(file)],
                Body = DocumentHelper.MailMergeToHtml(mailTemplate.Template, congregacao)
            };

            // ShowDialog is modal, so Execute returns only after the inbox window closes.
            var inboxForm = new InboxForm()
            {
                WindowState = FormWindowState.Maximized
            };
            inboxForm.SetDrafts(new List<EmailDraft> { draft });
            inboxForm.ShowDialog();
        }

        /// <summary>
        /// Keeps only selected objects whose contact e-mail is non-null and contains the fixed
        /// domain; every selected object must implement IJWPubMail or Cast throws. The draft has no
        /// name and no attachments. The form is shown non-modally, and TopMost is switched on and
        /// off to bring it to the front without pinning it there.
        /// </summary>
        void EmailAction_Execute(Object sender, SimpleActionExecuteEventArgs e)
        {
            EmailDraft draft = new EmailDraft
            {
                Name = "",
                Destinations = e.SelectedObjects.Cast<IJWPubMail>().
                    Where(w => w.Contato.Email != null && w.Contato.Email.Contains("@jwpub.org")).
                    Select(s => s.Contato.Email).
                    ToArray(),
                Files = new List<EmailAttachment>()
            };

            var inboxForm = new InboxForm()
            {
                WindowState = FormWindowState.Maximized
            };
            inboxForm.Show();
            inboxForm.SetDrafts(new List<EmailDraft> { draft });
            inboxForm.TopMost = true;
            inboxForm.Activate();
            inboxForm.TopMost = false;
        }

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

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
