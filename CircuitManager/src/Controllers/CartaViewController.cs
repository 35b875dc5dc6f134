/*
 * Adds two actions to detail views of mail-merge documents. One fills a letter template with
 * objects picked in a popup list and saves each result as a PDF. The other builds email drafts for
 * the current circuit's congregations, coordinators or secretaries. The email action first works
 * out the recipient kind from the chosen item. It then gathers address/merge-object pairs and
 * turns each pair into a draft: a merged PDF attachment when the current object is a Carta, or a
 * merged HTML body when it is a ModeloEmail. Finally it hands the drafts to an InboxForm window.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.Mail;
using DevExpress.Persistent.Base;
using DevExpress.XtraRichEdit;
using DevExpress.XtraScheduler;
using CircuitManager.Controllers.Email;
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ListView = DevExpress.ExpressApp.ListView;

namespace CircuitManager.Controllers
{
    /// <summary>
    /// Applies only to detail views whose object implements IRichTextMailMergeData; the
    /// letter-generation action is limited further to Carta objects.
    /// </summary>
    public class CartaViewController : ViewController
    {
        /// <summary>
        /// Casts whatever is stored in View.Tag, so it returns null when nothing has been stored
        /// there yet.
        /// </summary>
        public RichEditControl CurrentRichEditControl => (RichEditControl)View.Tag;

        public CartaViewController()
        {
            InitializeComponent();
            TargetObjectType = typeof(IRichTextMailMergeData);
            TargetViewType = ViewType.DetailView;

            // The popup's contents come from PopupAction_CustomizePopupWindowParams, and the
            // objects picked in it reach DadosAction_Execute; the criteria hide the action when
            // the Carta has no DataType to list.
            dadosAction = new PopupWindowShowAction(this, "dadosCartaAction", DevExpress.Persistent.Base.PredefinedCategory.Edit)
            {
                Caption = "Gerar Cartas",
                ImageName = "AssignTask",
                TargetObjectType = typeof(Carta),
                TargetObjectsCriteria = "DataType is not null"
            };
            dadosAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
            dadosAction.Execute += DadosAction_Execute;
            dadosAction.CustomizePopupWindowParams += PopupAction_CustomizePopupWindowParams;


            // With ItemIsOperation, picking one of the three items below runs Execute at once with
            // that item as SelectedChoiceActionItem.
            enviarEmailAction = new SingleChoiceAction(this, "enviarEmailAction", DevExpress.Persistent.Base.PredefinedCategory.Edit)
            {
                Caption = "Enviar carta por Email",
                ImageName = "outlook",
                ItemType = SingleChoiceActionItemType.ItemIsOperation
            };
            enviarEmailAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;


            congregacoesChoiceAction = new ChoiceActionItem("Para todas as Congregações", "ParaCongregacoes");
            congregacoesChoiceAction.ImageName = "BO_Address";
            coordenadoresChoiceAction = new ChoiceActionItem("Para todos os Coordenadores", "ParaCoordenadores");
            coordenadoresChoiceAction.ImageName = "NewCustomer";
            secretariosChoiceAction = new ChoiceActionItem("Para todos os Secretários", "ParaSecretarios");
            secretariosChoiceAction.ImageName = "NewCustomer";

            enviarEmailAction.Items.Add(congregacoesChoiceAction);
            enviarEmailAction.Items.Add(coordenadoresChoiceAction);
            enviarEmailAction.Items.Add(secretariosChoiceAction);

            enviarEmailAction.Execute += EnviarEmailAction_Execute;
        }

        private void EnviarEmailAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            // The recipient kind defaults to congregations, so any item other than the coordinator
            // or secretary item sends to congregations.
            IRichTextMailMergeData? mailMerge = (IRichTextMailMergeData)View.CurrentObject;
            if (mailMerge is null)
                return;

            Type type = mailMerge.DataType;
            TipoDestinatario tipoDestinatario = TipoDestinatario.Congregacoes;
            if (e.SelectedChoiceActionItem.Equals(coordenadoresChoiceAction))
            {
                tipoDestinatario = TipoDestinatario.Coordenadores;
            }
            else if (e.SelectedChoiceActionItem.Equals(secretariosChoiceAction))
            {
                tipoDestinatario = TipoDestinatario.Secretarios;
            }

            // For a circuit, every pair from GetDestinatarios carries the same circuit object, so
            // one draft is built with all addresses as recipients and the first pair's object as
            // merge data; with no recipients the default tuple gives null merge data.
            if (type == typeof(Circuito))
            {
                IEnumerable<(string, object)> destinations = GetDestinatarios(type, tipoDestinatario);
                var files = destinations.Select(s => s.Item1).ToArray();
                
                EmailDraft email = CreateDraft(mailMerge, files, destinations.FirstOrDefault().Item2);

                string subject = mailMerge.Name;
                EnviarEmails(subject, [email]);
            }
            else if (type == typeof(Congregacao))
            {
                // For a congregation, each recipient gets its own draft, merged with the
                // congregation that recipient belongs to.
                var emails = GetDestinatarios(type, tipoDestinatario).Select(s => CreateDraft(mailMerge, [s.Item1], s.Item2)).ToList();

                EnviarEmails(mailMerge.Name, emails);
            }
            else
            {
                // For any other data type, the user picks the merge object from a list of that
                // type shown in its own object space.
                var newListObjectSpace = Application.CreateObjectSpace(type);
                ListView callerListView = Application.CreateListView(newListObjectSpace, type, true);

                // Runs when the popup is accepted; every draft is merged with the first selected
                // object, and nothing happens if no object is selected.
                void EmailRecipientsSelector()
                {
                    if (callerListView.SelectedObjects.Count == 0)
                    {
                        return;
                    }
                    var emails = GetDestinatarios(type, tipoDestinatario).Select(s => CreateDraft(mailMerge, [s.Item1], callerListView.SelectedObjects[0])).ToList();
                    EnviarEmails(mailMerge.Name, emails);
                }
                
                Application.ShowViewStrategy.ShowViewInPopupWindow(
                    callerListView,
                    EmailRecipientsSelector);
            }
        }

        /// <summary>
        /// Keeps the addresses from GetEmails; for a circuit it swaps each paired congregation for
        /// the current circuit, loaded by AppInformation.CircuitoId, so the letter merges circuit
        /// data.
        /// </summary>
        IEnumerable<(string, object)> GetDestinatarios(Type type, TipoDestinatario tipoDestinatario)
        {
            var e = GetEmails(tipoDestinatario);
            if (type == typeof(Circuito))
            {
                var mergeData = ObjectSpace.GetObjectByKey<Circuito>(AppInformation.CircuitoId);
                return e.Select(s => (s.Item1, (object)mergeData));
            }

            return e;
        }

        /// <summary>
        /// Considers only congregations whose circuit matches AppInformation.CircuitoId and pairs
        /// each address with its congregation; the lists are built eagerly, so later enumeration
        /// does not query again.
        /// </summary>
        IEnumerable<(string, object)> GetEmails(TipoDestinatario tipoDestinatario)
        {
            var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            switch (tipoDestinatario)
            {
                case TipoDestinatario.Congregacoes:
                    // Congregation addresses are composed rather than read: the first
                    // Configuracao's country code followed by the congregation number, at a fixed
                    // domain; for example, code AB and number 12 give AB12 at that domain.
                    return ObjectSpace.GetObjects<Congregacao>().Where(w => w.Circuito.Oid == AppInformation.CircuitoId).Select(s => ($"{config.CodigoPais}{s.Numero}@syrotec.org", (object)s)).ToList();

                case TipoDestinatario.Coordenadores:
                    // Coordinators are kept only when they have a non-empty contact email that
                    // contains the fixed domain; other addresses are skipped.
                    return ObjectSpace.GetObjects<Congregacao>().Where(w => w.Circuito.Oid == AppInformation.CircuitoId && w.Coordenador != null && !string.IsNullOrEmpty(w.Coordenador.Contato.Email) && w.Coordenador.Contato.Email.Contains("@syrotec.org")).Select(s => (s.Coordenador.Contato.Email, (object)s)).ToList();

                case TipoDestinatario.Secretarios:
                    // Secretaries are filtered by the same email rule as coordinators.
                    return ObjectSpace.GetObjects<Congregacao>().Where(w => w.Circuito.Oid == AppInformation.CircuitoId && w.Secretario != null && !string.IsNullOrEmpty(w.Secretario.Contato.Email) && w.Secretario.Contato.Email.Contains("@syrotec.org")).Select(s => (s.Secretario.Contato.Email, (object)s)).ToList();
            }

            return [];
        }

        private DevExpress.Mime.MailMessage CreateMessage(IRichTextMailMergeData mailMerge, object mergeData, string destination, string body)
        {
            DevExpress.Mime.MailMessage message = new()
            {
                To = { new MailAddress(destination, "") },
                Subject = mailMerge.Name,
                Body = body,
                BodyText = body,
                ContentType = "text/html",
            };

            message.To.ToList().ForEach(draft =>
            {
                message.BodyHtml = $"<p>A(o) " + draft.DisplayName + @",</p>" + message.BodyHtml;

            });

            message.Attachments.Add(DevExpress.Mime.MimePart.CreateAttachment(GerarCarta(mailMerge, mergeData), "Carta.pdf"));
            message.BodyHtml = DocumentHelper.MailMergeToHtml(mailMerge.Template, mergeData);

            return message;
        }

        /// <summary>
        /// What the draft carries depends on the type of the view's current object. A Carta gets a
        /// generated PDF, a ModeloEmail gets a merged HTML body, and any other type gets only the
        /// name and recipients.
        /// </summary>
        private EmailDraft CreateDraft(IRichTextMailMergeData mailMerge, string[] destinations, object mergeData)
        {
            EmailDraft email = new()
            {
                Name = mailMerge.Name,
                Destinations = destinations,
            };

            Type type = View.CurrentObject.GetType(); 
            if (type == typeof(Carta))
            {
                string file = GerarCarta(mailMerge, mergeData);
                email.Files = [ new EmailAttachment(file)];
            }
            else if (type == typeof(ModeloEmail))
            {
                string body = DocumentHelper.MailMergeToHtml(mailMerge.Template, mergeData);
                email.Body = body;
            }

            return email;
        }

        private void Controller_CustomizeRichEditControl(object sender, CustomizeRichEditEventArgs e)
        {
            if (sender.GetType() == typeof(RichTextPropertyEditor) && Tag == null)
            {
                View.Tag = e.RichEditControl;
            }
        }

        /// <summary>
        /// Generates one PDF per object picked in the popup, then shows a success notice for 5000
        /// ms and opens the output folder.
        /// </summary>
        private void DadosAction_Execute(object sender, PopupWindowShowActionExecuteEventArgs e)
        {
            if (e.PopupWindowViewSelectedObjects.Count == 0)
            {
                return;
            }

            (string dir, string[] files) = GerarCarta(e.PopupWindowViewSelectedObjects);

            Application.ShowViewStrategy.ShowMessage("Documento(s) gerada(s) com sucesso!", InformationType.Success, 5000, InformationPosition.Bottom);

            UtilWin.ProcessStart(dir, "");
        }

        /// <summary>
        /// Merges exactly one record into the template. The template is loaded into one server, and
        /// the record at index 0 of a one-element source is merged into the second server's
        /// document. That document is then exported to PDF in the letters folder.
        /// </summary>
        private string GerarCarta(IRichTextMailMergeData mailMerge, object mergeData)
        {
            // The file name uses the merge object's ToString, normalized by
            // Util.NormalizeFilename, so two objects with the same text map to the same path.
            string fileName = $"{mailMerge.Name} - {mergeData}.pdf";
            string file = Path.Combine(Util.DiretorioCarta(), Util.NormalizeFilename(fileName));
            using RichEditDocumentServer baseDocServer = new RichEditDocumentServer();
            using RichEditDocumentServer documentServer = new RichEditDocumentServer();
            baseDocServer.LoadDocument(mailMerge.Template);
            DevExpress.XtraRichEdit.API.Native.MailMergeOptions mailMergeOptions = baseDocServer.CreateMailMergeOptions();
            mailMergeOptions.DataSource = new[] { mergeData };
            mailMergeOptions.FirstRecordIndex = mailMergeOptions.LastRecordIndex = 0;
            baseDocServer.MailMerge(mailMergeOptions, documentServer.Document);
            documentServer.ExportToPdf(file);

            return file;
        }

        /// <summary>
        /// Applies the current Carta's template to each selected object in turn and reuses both
        /// document servers across iterations. It returns the folder together with the generated
        /// paths, in selection order.
        /// </summary>
        private (string dir, string[] files) GerarCarta(IList SelectedObjects)
        {
            List<string> files = new List<string>();

            Carta document = (Carta)View.CurrentObject;
            string dir = Util.DiretorioCarta();
            using RichEditDocumentServer baseDocServer = new RichEditDocumentServer();
            using RichEditDocumentServer documentServer = new RichEditDocumentServer();
            foreach (object selectedObject in SelectedObjects)
            {
                // The template is reloaded before every merge so each record is merged from the
                // template itself.
                baseDocServer.LoadDocument(document.Template);
                DevExpress.XtraRichEdit.API.Native.MailMergeOptions mailMergeOptions = baseDocServer.CreateMailMergeOptions();
                mailMergeOptions.DataSource = new[] { selectedObject };
                mailMergeOptions.FirstRecordIndex = mailMergeOptions.LastRecordIndex = 0;
                baseDocServer.MailMerge(mailMergeOptions, documentServer.Document);
                string fileName = $"{document.Name} - {selectedObject}.pdf";
                string file = Path.Combine(dir, Util.NormalizeFilename(fileName));
                documentServer.ExportToPdf(file);
                files.Add(file);
            }
            return (dir, files.ToArray());
        }

        /// <summary>
        /// Shows the inbox window without blocking, then loads the drafts into it and keeps it
        /// above other windows.
        /// </summary>
        private void EnviarEmails(string subject, List<EmailDraft> emails)
        {
            InboxForm form = new InboxForm();
            form.WindowState = FormWindowState.Maximized;
            form.Show();
            form.SetDrafts(emails);
            form.TopMost = true;
        }

        /// <summary>
        /// Wraps the given files and recipients into one draft named by the subject and opens it in
        /// the same kind of inbox window.
        /// </summary>
        private void EnviarEmails(string subject, string[] files, string[] destinations)
        {
            EmailDraft email = new()
            {
                Name = subject,
                Destinations = destinations,
                Files = files.Select(s => new EmailAttachment(s)).ToList()
            };

            InboxForm form = new InboxForm();
            form.WindowState = FormWindowState.Maximized;
            form.Show();
            form.SetDrafts([email]);
            form.TopMost = true;
        }

        /// <summary>
        /// Lists objects of the Carta's DataType in a new object space, so selections in the popup
        /// are independent of the detail view's object space.
        /// </summary>
        void PopupAction_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            Carta detailView = (Carta)View.CurrentObject;
            Type type = detailView.DataType;
            IObjectSpace newListObjectSpace = Application.CreateObjectSpace(type);
            ListView newListView = Application.CreateListView(newListObjectSpace, type, true);            
            e.View = newListView;
        }

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
        }

        /// <summary>
        /// Clears the controller's Tag and detaches the rich-edit customization handler before base
        /// deactivation, so the handler is not kept on the frame's RichTextServiceController after
        /// this controller is deactivated.
        /// </summary>
        protected override void OnDeactivated()
        {
            if (Tag != null)
            {
                Tag = null;
            }

            RichTextServiceController controller = Frame.GetController<RichTextServiceController>();
            if (controller != null)
            {
                controller.CustomizeRichEditControl -= Controller_CustomizeRichEditControl;
            }
            base.OnDeactivated();
        }

        /// <summary>
        /// Disposes the component container created by InitializeComponent only when called from
        /// Dispose rather than a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Created once in the constructor; EnviarEmailAction_Execute compares the selected item
        /// against these choice items to pick the recipient kind.
        /// </summary>
        private PopupWindowShowAction dadosAction;
        private SingleChoiceAction enviarEmailAction;
        private ChoiceActionItem congregacoesChoiceAction;
        private ChoiceActionItem coordenadoresChoiceAction;
        private ChoiceActionItem secretariosChoiceAction;
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
