/*
 * Adds a "Gerar Emails" action to Visita views. For the single selected visit, it builds e-mail
 * drafts from the Configuracao record's templates and reports and opens them in an InboxForm. Each
 * preset item merges a configured template into the body and renders PDFs into the folder from
 * Util.DiretorioCongregacaoVisita. A preset returns early with a warning when something it
 * requires is not configured. "Personalizado" instead opens a modal list of EnviosVisita profiles:
 * ValidarEnviosVisita gates the dialog's Accepting event, and ProcessarEnvioPersonalizado builds
 * the attachments from the chosen profile's flags. The helpers read config, so config must be
 * loaded first; OnActivated loads it and each execution reloads it.
 */
using CircuitManager.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Controllers;
using CircuitManager.Module.Helpers;
using DevExpress.CodeParser;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Office.Crypto;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Office.DigitalSignatures;
using DevExpress.Persistent.BaseImpl;
using System.IO;
using DevExpress.ExpressApp.CodeAnalysis;
using DevExpress.Pdf;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo.DB;



namespace CircuitManager.Controllers.Email
{
    public partial class EmailVisitaViewController : ViewController
    {
        /// <summary>
        /// Single action whose drop-down items select which kind of e-mail to build for the current
        /// visit.
        /// </summary>
        private SingleChoiceAction visitaAction;
        /// <summary>
        /// The item fields are kept so VisitaAction_Execute can pick a branch by testing
        /// e.SelectedChoiceActionItem with Equals against each of them.
        /// </summary>
        ChoiceActionItem visitaRegular;
        ChoiceActionItem documentosVisitaRegular;
        ChoiceActionItem posVisita;
        ChoiceActionItem recomendacaoVisita;
        ChoiceActionItem pautaVisita;
        ChoiceActionItem personalizado;
        /// <summary>
        /// First Configuracao object in the view's object space, or null if there is none. The
        /// branches and helpers read its members without checking, so a Configuracao record is
        /// expected to exist whenever the action runs.
        /// </summary>
        private CircuitManager.Module.BusinessObjects.Configuracao config = null;

        /// <summary>
        /// Shared helper used by ProcessarEnvioPersonalizado for letters; inside
        /// VisitaAction_Execute a local variable of the same name is used instead.
        /// </summary>
        private readonly VisitaDocumentHelper visitaDocumentHelper;
        public EmailVisitaViewController()
        {
            // The controller activates for Visita objects in both list and detail views.
            TargetObjectType = typeof(Visita);
            TargetViewType = ViewType.Any;

            visitaDocumentHelper = new VisitaDocumentHelper();

            // ItemIsOperation makes each item run as a command instead of staying selected.
            // RequireSingleObject enables the action only when exactly one object is selected,
            // which Execute relies on when it reads e.CurrentObject.
            visitaAction = new SingleChoiceAction(this, "emailVisitaAction", PredefinedCategory.Edit)
            {
                Caption = "Gerar Emails",
                ImageName = "outlook",
                ItemType = SingleChoiceActionItemType.ItemIsOperation,
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject
            };

            // Items carry no data; they are told apart only by comparison with these fields, so
            // the captions can change freely.
            visitaRegular = new ChoiceActionItem("Aviso da Visita", null) { ImageName = "BO_Task", };
            documentosVisitaRegular = new ChoiceActionItem("Documentos da Visita", null) { ImageName = "BO_Task" };
            posVisita = new ChoiceActionItem("Relatório da Visita", null) { ImageName = "BO_Task", };
            recomendacaoVisita = new ChoiceActionItem("Recomendação Entre Visitas", null) { ImageName = "BO_Task" };
            pautaVisita = new ChoiceActionItem("Pauta da Visita", null) { ImageName = "BO_Task" };
            personalizado = new ChoiceActionItem("Personalizado", null) { ImageName = "FormatCells" };

            // The order of these Add calls is the order of the items in the drop-down menu.
            visitaAction.Items.Add(visitaRegular);
            visitaAction.Items.Add(documentosVisitaRegular);
            visitaAction.Items.Add(posVisita);
            visitaAction.Items.Add(recomendacaoVisita);
            visitaAction.Items.Add(pautaVisita);
            visitaAction.Items.Add(personalizado);

            visitaAction.Execute += VisitaAction_Execute;
        }

        /// <summary>
        /// Preset branches each build one draft addressed to the congregation. Subject is the
        /// template's Name and Body is DocumentHelper.MailMergeToHtml of the template with the
        /// visit as data. PDFs are added, then the draft goes into emailDrafts. The InboxForm opens
        /// at the end only if a draft was added, so early returns and the Personalizado branch open
        /// nothing here.
        /// </summary>
        private void VisitaAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            var visita = e.CurrentObject as Visita;
            // Folder where every generated PDF of this run is written; all file names below are
            // combined with it.
            string path = Util.DiretorioCongregacaoVisita(visita);

            // Resolved once and passed to every ReportToFile call and to
            // ProcessarEnvioPersonalizado.
            var reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);
            // Read again on each run, replacing the value set in OnActivated, so the helpers
            // called later in this run see this instance.
            config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            VisitaDocumentHelper visitaDocumentHelper = new VisitaDocumentHelper();

            List<EmailDraft> emailDrafts = new List<EmailDraft>();

            // The custom path builds nothing here: it shows a modal list of profiles, and the
            // draft is built later in the accept handler, so emailDrafts stays empty for this
            // branch.
            if (e.SelectedChoiceActionItem.Equals(personalizado))
            {
                // The popup list gets its own object space rather than this view's ObjectSpace, so
                // profiles opened there are tracked apart from the visit view.
                var newObjectSpace = Application.CreateObjectSpace(typeof(EnviosVisita));
                var collectionSourceDisp = Application.CreateCollectionSource(newObjectSpace, typeof(EnviosVisita), "EnviosVisita_ListView");
                var listView = Application.CreateListView("EnviosVisita_ListView", collectionSourceDisp, true);

                var controller = Application.CreateController<DialogController>();
                // Captured by both lambdas: the Accepting handler sets it, and the AcceptAction
                // handler builds the draft only when it is true.
                bool IsValid = false;

                controller.Accepting += (s, acceptingArgs) =>
                {
                    // CurrentObject is the focused row of the popup list; it is null when no
                    // profile is focused, and the dialog then stays open with a 3-second warning.
                    var objeto = listView.CurrentObject as EnviosVisita;
                    if (objeto == null)
                    {
                        acceptingArgs.Cancel = true;
                        Application.ShowViewStrategy.ShowMessage($"Selecione um perfil de envio!", InformationType.Warning, 3000);
                        return;
                    }
                    else if (!ValidarEnviosVisita(objeto, out string mensagemErro))
                    {
                        // Setting Cancel keeps the popup open so the user can correct or change
                        // the profile; the validation message is shown for 3000 ms.
                        IsValid = false;
                        acceptingArgs.Cancel = true;
                        Application.ShowViewStrategy.ShowMessage(mensagemErro, InformationType.Error, 3000);
                        return;
                    }
                    else
                    {
                        IsValid = true;
                    }
                };

                controller.AcceptAction.Execute += (s, acceptArgs) =>
                {
                    if (IsValid)
                    {
                        // The focused row is read again here because only the flag, not the
                        // object, was kept from validation.
                        var objeto = listView.CurrentObject as EnviosVisita;
                        ProcessarEnvioPersonalizado(visita, objeto, path, reportStorage);
                    }
                };

                // Shows the profile list as a modal popup; the added DialogController supplies the
                // accept and cancel buttons and the handlers above.
                e.ShowViewParameters.CreatedView = listView;
                e.ShowViewParameters.Context = TemplateContext.PopupWindow;
                e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
                e.ShowViewParameters.Controllers.Add(controller);
            }
            else if (e.SelectedChoiceActionItem.Equals(visitaRegular))
            {
                // The recipient is CodigoPais followed by the congregation number; for example,
                // CodigoPais "AB" and Numero 42 give the local part "AB42" at a fixed domain. The
                // draft is built before the template check, so a missing template just discards
                // it.
                EmailDraft emailDraft = new EmailDraft()
                {

                    Name = visita.Congregacao.Nome,
                    Destinations = new string[] { $"{ config.CodigoPais}{visita.Congregacao.Numero}@congregacoes.example" },
                    Files = new List<EmailAttachment>()
                };

                // Accompanied visits use a separate template; whichever one is selected must be
                // configured.
                var model = visita.Acompanhado ? config.EmailVisitaAcompanhado : config.EmailVisita;
                if (model == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O modelo de email do aviso da visita não foi configurado! Abra a tela de configurações e informe o modelo!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                emailDraft.Subject = model.Name;
                emailDraft.Body = DocumentHelper.MailMergeToHtml(model.Template, visita);
                // The notice report is optional. GerarRelatorio writes it into the visit folder
                // and returns its path.
                if (config.RelatorioAvisoVisita != null)
                {
                    var file = GerarRelatorio(visita, config.RelatorioAvisoVisita);
                    emailDraft.Files.Add(new EmailAttachment(file));
                }
                emailDrafts.Add(emailDraft);
            }
            else if (e.SelectedChoiceActionItem.Equals(documentosVisitaRegular))
            {
                // The checks run in order. The notice letter is generated before the Programacao
                // check, so a later early return leaves that letter file on disk without producing
                // a draft.
                var emailFormularioVisita = config.EmailFormularioVisita;
                if (emailFormularioVisita == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O modelo de email para o formulário da visita não foi configurado! Abra a tela de configurações e informe o modelo!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }
                EmailDraft emailDraft = new EmailDraft()
                {
                    Name = visita.Congregacao.Nome,
                    Destinations = new string[] { $"{ config.CodigoPais}{visita.Congregacao.Numero}@congregacoes.example" },
                    Files = new List<EmailAttachment>()
                };
                emailDraft.Subject = emailFormularioVisita.Name;
                emailDraft.Body = DocumentHelper.MailMergeToHtml(emailFormularioVisita.Template, visita);

                if (config.CartaAvisoCongregacao != null)
                {
                    // Carta de aviso da visita.
                    emailDraft.Files.Add(new EmailAttachment(visitaDocumentHelper.GerarCartaVisita(visita, config.CartaAvisoCongregacao.Template, Application, config.CartaAvisoCongregacao.Name)));
                }
                if (config.Programacao == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório da Programação do Quadro não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }
                // The activities and elders reports are required only when AtividadesPeloRelatorio
                // is true, the only mode in which AnexarProgramacao renders them.
                var reportDataAtividades = config.ProgramacaoAtividades;
                if (reportDataAtividades == null && config.AtividadesPeloRelatorio)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório da Programação das Atividades não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }
                var reportDataAnciaos = config.ProgramacaoAnciaos;
                if (reportDataAnciaos == null && config.AtividadesPeloRelatorio)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório da Programação dos Anciãos não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }
                // Adds the merged programme. The accompanying couple's activities are added as a
                // separate report only in report mode, and only for an accompanied visit.
                AnexarProgramacao(emailDraft, visita, path);
                if (config.AtividadesPeloRelatorio && visita.Acompanhado)
                {
                    emailDraft.Files.Add(new EmailAttachment(AtividadesAcompanhante(visita, path, reportDataAtividades)));
                }
                emailDrafts.Add(emailDraft);
            }
            else if (e.SelectedChoiceActionItem.Equals(posVisita))
            {
                // The post-visit report branch needs the EmailPosVisita template; the final report
                // is required, while expenses and designation letters are added only when they
                // apply.
                EmailDraft emailDraft = new EmailDraft()
                {
                    Name = visita.Congregacao.Nome,
                    Destinations = new string[] { $"{ config.CodigoPais}{visita.Congregacao.Numero}@congregacoes.example" },
                    Files = new List<EmailAttachment>()
                };
                if (config.EmailPosVisita == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O modelo de email do relatório da visita não foi configurado! Abra a tela de configurações e informe o modelo!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }
                emailDraft.Subject = config.EmailPosVisita.Name;
                emailDraft.Body = DocumentHelper.MailMergeToHtml(config.EmailPosVisita.Template, visita);
                // If rendering the final report throws, the error is shown and the draft is still
                // added without that file. The return for a missing report inside the try exits
                // the whole method.
                try
                {
                    var reportData = config.RelatorioFinalVisita;
                    if (reportData == null)
                    {
                        Application.ShowViewStrategy.ShowMessage($"O relatório da visita não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                        return;
                    }
                    var filename = Path.Combine(path, Util.NormalizeFilename(reportData.DisplayName) + ".pdf");
                    emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, reportData, filename, new object[] { visita }, Application, true)));
                }
                catch (Exception ex)
                {
                    Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Bottom);
                }



                // Added only when the visit has expenses and the report is configured; this call
                // sits outside the try, so its exceptions are not caught here.
                if (visita.PossuiDespesas && config.RelatorioDespesas != null)
                {
                    var filename = Path.Combine(path, $"Relatório de Depesas.pdf");
                    emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, config.RelatorioDespesas, filename, new object[] { visita }, Application, true)));
                }
                // The designation/removal letter is attached when the visit has either flag set
                // and the report exists; otherwise it is skipped without a message.
                if (visita.PossuiDesignacao || visita.PossuiRemocao)
                {
                    if (config.DesigncaoRemocao != null)
                    {
                        var filename = Path.Combine(path, $"Carta de Designação e ou Remoção.pdf");
                        emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, config.DesigncaoRemocao, filename, new object[] { visita }, Application, true)));
                    }
                }
                emailDrafts.Add(emailDraft);
            }
            else if (e.SelectedChoiceActionItem.Equals(recomendacaoVisita))
            {
                // Both the template and the designation report must be configured, even when the
                // visit has no designation or removal; in that case the draft is sent with no
                // attachment.
                var emailModel = config.DesignacaoEntreVisitas;
                if (emailModel == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O modelo de e-mail de designação entre visitas não foi configurado! Abra a tela de configurações e informe o modelo!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                var reportData = config.DesigncaoRemocao;
                if (reportData == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório de Designação ou Remoção não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                EmailDraft emailDraft = new EmailDraft()
                {
                    Name = visita.Congregacao.Nome,
                    Destinations = new string[] { $"{ config.CodigoPais}{visita.Congregacao.Numero}@congregacoes.example" },
                    Files = new List<EmailAttachment>()
                };
                emailDraft.Subject = emailModel.Name;
                emailDraft.Body = DocumentHelper.MailMergeToHtml(emailModel.Template, visita);
                try
                {
                    if (visita.PossuiDesignacao || visita.PossuiRemocao)
                    {

                        var filename = Path.Combine(path, $"Carta de Designação e ou Remoção.pdf");
                        emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, reportData, filename, new object[] { visita }, Application, true)));
                    }

                }
                catch (Exception ex)
                {
                    Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Bottom);
                }
                emailDrafts.Add(emailDraft);
            }
            else if (e.SelectedChoiceActionItem.Equals(pautaVisita))
            {
                // The agenda branch requires the EmailPautaVisita template and the PautaAnciaos
                // report before any draft is built.
                var emailModel = config.EmailPautaVisita;
                if (emailModel == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O modelo de e-mail de pauta da visita não foi configurado! Abra a tela de configurações e informe o modelo!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                var reportData = config.PautaAnciaos;
                if (reportData == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O relatório da Pauta da Visita não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Bottom);
                    return;
                }

                EmailDraft emailDraft = new EmailDraft()
                {
                    Name = visita.Congregacao.Nome,
                    Destinations = new string[] { $"{ config.CodigoPais}{visita.Congregacao.Numero}@congregacoes.example" },
                    Files = new List<EmailAttachment>()
                };
                emailDraft.Subject = emailModel.Name;
                emailDraft.Body = DocumentHelper.MailMergeToHtml(emailModel.Template, visita);
                try
                {
                    var filename = Path.Combine(path, $"Pauta da Visita.pdf");
                    // Opens the editor dialog. The fixed file name is attached only when the user
                    // confirms with OK; cancelling still produces a draft without the agenda.
                    if (ReportToFileWithPreview(reportStorage, reportData, filename, new object[] { visita }) != null)
                    {
                        emailDraft.Files.Add(new EmailAttachment(filename));
                    }
                }
                catch (Exception ex)
                {
                    Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Bottom);
                }
                emailDrafts.Add(emailDraft);
            }

            // All preset branches that reach this point add exactly one draft, so the form shows
            // one draft.
            if (emailDrafts.Count > 0)
            {
                var inboxForm = new InboxForm
                {
                    WindowState = FormWindowState.Maximized
                };
                // The form is shown non-modally, so this method returns while the user works with
                // the drafts.
                inboxForm.Show();
                inboxForm.SetDrafts(emailDrafts);
            }
        }

        /// <summary>
        /// Builds one draft from the profile's flags. Unlike the preset branches, each missing
        /// configuration entry is skipped silently rather than warned about. Runs from the dialog's
        /// accept handler, after validation has required EmailEnvio and at least one document.
        /// </summary>
        private void ProcessarEnvioPersonalizado(Visita visita, EnviosVisita enviosVisita, string path, IReportStorage reportStorage)
        {
            List<EmailDraft> emailDrafts = new List<EmailDraft>();

            EmailDraft emailDraft = new EmailDraft()
            {
                Name = visita.Congregacao.Nome,
                Destinations = new string[] { $"{ config.CodigoPais}{visita.Congregacao.Numero}@congregacoes.example" },
                Files = new List<EmailAttachment>()
            };

            // Subject and body come only from the profile's template; without one, the draft has
            // neither.
            if (enviosVisita.EmailEnvio != null)
            {
                emailDraft.Subject = enviosVisita.EmailEnvio.Name;
                emailDraft.Body = DocumentHelper.MailMergeToHtml(enviosVisita.EmailEnvio.Template, visita);
            }

            if (enviosVisita.AvisoVisita && config.RelatorioAvisoVisita != null)
            {
                var file = GerarRelatorio(visita, config.RelatorioAvisoVisita);
                emailDraft.Files.Add(new EmailAttachment(file));
            }
            if (enviosVisita.CartaAvisoCongregacao && config.CartaAvisoCongregacao != null)
            {
                emailDraft.Files.Add(new EmailAttachment(visitaDocumentHelper.GerarCartaVisita(visita, config.CartaAvisoCongregacao.Template, Application, config.CartaAvisoCongregacao.Name)));

            }

            // Same requirement as the documents branch: Programacao must exist and, in report
            // mode, both sub-reports too, or nothing is attached.
            if (enviosVisita.ProgramacaoCompleta && config.Programacao != null )
            {
                if (!config.AtividadesPeloRelatorio || (config.ProgramacaoAtividades != null && config.ProgramacaoAnciaos != null))
                {
                    AnexarProgramacao(emailDraft, visita, path);
                }
            }
            if (enviosVisita.AtividadesAcompanhante && visita.Acompanhado)
            {
                // Outside report mode the accompanying couple's schedule is exported by
                // ProgramacaoAtividadesViewController for the Acompanhante side. In report mode
                // AtividadesAcompanhante renders ProgramacaoAtividades.
                if (!config.AtividadesPeloRelatorio)
                {
                    emailDraft.Files.Add(new EmailAttachment(ProgramacaoAtividadesViewController.ExportarProgramacao(Application, visita, ProgramacaoCasal.Acompanhante)));
                }
                else
                {
                    if (config.ProgramacaoAtividades != null)
                    {
                        emailDraft.Files.Add(new EmailAttachment(AtividadesAcompanhante(visita, path, config.ProgramacaoAtividades)));
                    }
                    
                }
            }
            // Uses the same normalized-DisplayName file name as the post-visit branch, so both
            // write the same file in the visit folder.
            if (enviosVisita.RelatorioFinalVisita && config.RelatorioFinalVisita != null)
            {
                var filename = Path.Combine(path, Util.NormalizeFilename(config.RelatorioFinalVisita.DisplayName) + ".pdf");
                emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, config.RelatorioFinalVisita, filename, new object[] { visita }, Application, true)));
            }
            if (enviosVisita.RelatorioDespesas && visita.PossuiDespesas && config.RelatorioDespesas != null)
            {
                var filename = Path.Combine(path, $"Relatório de Depesas.pdf");
                emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, config.RelatorioDespesas, filename, new object[] { visita }, Application, true)));
            }
            // The letter needs the profile flag, a designation or removal on the visit, and the
            // report all together.
            if (enviosVisita.DesignacaoRemocao)
            {
                if (visita.PossuiDesignacao || visita.PossuiRemocao)
                {
                    if (config.DesigncaoRemocao != null)
                    {
                        var filename = Path.Combine(path, $"Carta de Designação e ou Remoção.pdf");
                        emailDraft.Files.Add(new EmailAttachment(VisitaDocumentHelper.ReportToFile(reportStorage, config.DesigncaoRemocao, filename, new object[] { visita }, Application, true)));
                    }
                }
            }
            if (enviosVisita.PautaVisita && config.PautaAnciaos != null)
            {
                // Fixed name in the visit folder; a later agenda render overwrites the previous
                // file.
                var filename = Path.Combine(path, $"Pauta da Visita.pdf");

                // Abre a pré-visualização do relatório; o anexo só é incluído se o usuário confirmar.
                if (ReportToFileWithPreview(reportStorage,  config.PautaAnciaos, filename, new object[] { visita }) != null)
                {
                     emailDraft.Files.Add(new EmailAttachment(filename));
                }
            }
            // Each profile letter that has a template is rendered by GerarCartaVisita under its
            // Name; entries without Carta are skipped.
            foreach (var anexo in enviosVisita.Cartas)
            {
                if (anexo.Carta != null)
                {
                    var filename = Path.Combine(path, Util.NormalizeFilename(anexo.Carta.Name) + ".pdf");
                    emailDraft.Files.Add(new EmailAttachment(visitaDocumentHelper.GerarCartaVisita(visita, anexo.Carta.Template, Application, anexo.Carta.Name)));
                }
            }
            // Only attachments whose file still exists are added; validation already rejected
            // missing ones, and this check covers files removed after validation.
            foreach (var anexo in enviosVisita.Anexos)
            {
                if (anexo.Arquivo != null && System.IO.File.Exists(anexo.Arquivo.FullName))
                {
                    emailDraft.Files.Add(new EmailAttachment(anexo.Arquivo.FullName));
                }
            }

            emailDrafts.Add(emailDraft);

            var inboxForm = new InboxForm
            {
                WindowState = FormWindowState.Maximized
            };
            inboxForm.Show();
            inboxForm.SetDrafts(emailDrafts);
        }

        /// <summary>
        /// Shows ReportFastEditorForm modally and disposes it on exit. Returns filename only for
        /// DialogResult.OK and null for any other result; writing the file is left to the form.
        /// </summary>
        public static string ReportToFileWithPreview(
    IReportStorage reportStorage,
    ReportDataV2 reportData,
    string filename,
    object[] objects)
        {
            // Passa para a sua tela de edição/preview
            using (var previewForm = new ReportFastEditorForm(reportStorage, reportData, objects, filename))
            {
                var result = previewForm.ShowDialog();

                if (result == DialogResult.OK)
                {
                    return filename; // gerado e confirmado
                }
            }

            return null; // cancelado pelo usuário
        }
        /// <summary>
        /// Loads the activities report and sets its Irmao and Irma parameters, when the report
        /// defines them, from the substitute's Nome and Conjuge. It binds the single visit as data
        /// and exports to a fixed file name in path, replacing any earlier file.
        /// </summary>
        private string AtividadesAcompanhante(Visita visita, string path, ReportDataV2 reportDataAtividades)
        {
            IReportStorage reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider); ;
            string filenameAtividade = Path.Combine(path, "Atividades do Casal Acompanhante.pdf");
            var reportAtividades = reportStorage.LoadReport(reportDataAtividades);
            if (reportAtividades.Parameters["Irmao"] != null)
                reportAtividades.Parameters["Irmao"].Value = visita.SupSubstituto.Nome;
            if (reportAtividades.Parameters["Irma"] != null)
                reportAtividades.Parameters["Irma"].Value = visita.SupSubstituto.Conjuge;

            reportAtividades.DataSource = new object[] { visita };
            // Form fields are exported as AcroForm fields, so the PDF stays fillable.
            ReportHelper.ExportIOToPdf(reportAtividades, filenameAtividade, new DevExpress.XtraPrinting.PdfExportOptions { ExportEditingFieldsToAcroForms = true }, Application);
            return filenameAtividade;
        }

        /// <summary>
        /// GarantirPartes runs before any report is rendered. In report mode, the programme,
        /// activities and elders PDFs are merged in that order into "Programação Completa.pdf".
        /// Otherwise the programme alone goes through PdfHelper.Marge into "Quadro de
        /// anúncios.pdf", and the file from ProgramacaoAtividadesViewController.GerarArquivo is
        /// attached separately.
        /// </summary>
        private void AnexarProgramacao(EmailDraft email, Visita visita, string path)
        {
            PartesMeioSemanaController.GarantirPartes(Application, visita);
            var programacao = GerarRelatorio(visita, config.Programacao);
            if (config.AtividadesPeloRelatorio)
            {
                var atividade = GerarRelatorio(visita, config.ProgramacaoAtividades);
                var anciao = GerarRelatorio(visita, config.ProgramacaoAnciaos);

                // anexando todos os relatorios numa unica programação.

                var filename = Path.Combine(path, "Programação Completa.pdf");
                email.Files.Add(new EmailAttachment(file: PdfHelper.Marge(filename, [programacao, atividade, anciao])));
            }
            else
            {
                var filename = Path.Combine(path, "Quadro de anúncios.pdf");
                email.Files.Add(new EmailAttachment(file: PdfHelper.Marge(filename, [programacao])));
                email.Files.Add(new EmailAttachment(ProgramacaoAtividadesViewController.GerarArquivo(Application, visita)));
            }
        }

        /// <summary>
        /// Writes the report for one visit to the visit folder under its normalized DisplayName
        /// plus ".pdf" and returns that path. Two reports whose names normalize alike overwrite
        /// each other.
        /// </summary>
        private string GerarRelatorio(Visita visita, ReportDataV2 reportDataProgramacao)
        {
            // Gerar Reports
            IReportStorage reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);
            string path = Util.DiretorioCongregacaoVisita(visita);
            string filenameProgramcao = Path.Combine(path, Util.NormalizeFilename(reportDataProgramacao.DisplayName) + ".pdf");

            VisitaDocumentHelper.ReportToFile(reportStorage, reportDataProgramacao, filenameProgramcao, new object[] { visita }, Application, true);
            return filenameProgramcao;
        }

        /// <summary>
        /// Returns at once for an empty name or a missing file. Otherwise it forces two garbage
        /// collections with finalizers run in between, then waits 50 ms; any exception is ignored.
        /// </summary>
        private void LiberarArquivo(string filename)
        {
            if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
                return;

            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                System.Threading.Thread.Sleep(50);
            }
            catch { }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Loads the configuration when the controller activates; VisitaAction_Execute reads it
            // again on each run.
            config = ObjectSpace.GetObjects<CircuitManager.Module.BusinessObjects.Configuracao>().FirstOrDefault();
        }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }

        /// <summary>
        /// Returns false with a message at the first failed check, in this order: description,
        /// e-mail template, at least one document flag or letter or attachment, then attachments
        /// whose file is missing.
        /// </summary>
        private bool ValidarEnviosVisita(EnviosVisita enviosVisita, out string mensagemErro)
        {
            mensagemErro = string.Empty;
            if (string.IsNullOrEmpty(enviosVisita.Descricao))
            {
                mensagemErro = "Dê uma descrição para o seu tipo de envio!";
                return false;
            }
            if (enviosVisita.EmailEnvio == null)
            {
                mensagemErro = "O modelo de email é obrigatório! Por favor, selecione um modelo de email.";
                return false;
            }
            if (!enviosVisita.AvisoVisita &&
                       !enviosVisita.CartaAvisoCongregacao &&
                       !enviosVisita.ProgramacaoCompleta &&
                       !enviosVisita.AtividadesAcompanhante &&
                       !enviosVisita.RelatorioFinalVisita &&
                       !enviosVisita.RelatorioDespesas &&
                       !enviosVisita.DesignacaoRemocao &&
                       !enviosVisita.PautaVisita &&
                       enviosVisita.Cartas.Count <= 0 &&
                       enviosVisita.Anexos.Count <= 0)
            {
                mensagemErro = "Selecione pelo menos um documento, carta ou anexo para enviar!";
                return false;
            }
            // Only attachments with a non-empty FullName that does not exist are counted; an
            // attachment with no Arquivo is ignored here and skipped later.
            var arquivosInvalidos = enviosVisita.Anexos
                .Where(a => a.Arquivo != null && !string.IsNullOrEmpty(a.Arquivo.FullName) && !System.IO.File.Exists(a.Arquivo.FullName))
                .ToList();

            if (arquivosInvalidos.Any())
            {
                // For example, two missing files give "Existem 2 anexo(s)..." followed by one
                // bullet line per FileName.
                mensagemErro = $"Existem {arquivosInvalidos.Count} anexo(s) com arquivo inválido ou não encontrado:\n\n" +
                              $"• {string.Join("\n• ", arquivosInvalidos.Select(s => s.Arquivo.FileName))}\n\n" +
                              $"Por favor, verifique os arquivos anexados.";
                return false;
            }
            return true;
        }
    }
}
