/*
 * Adds two report actions to CongressoPessoa views, and both are enabled only when every selected
 * person has Assistente set. Both read the DesignacaoAssistente report from the first Configuracao
 * record and stop with a warning when it is missing. The first action renders the report once per
 * selected person and writes one PDF each into that person's congress directory. The second passes
 * the whole selection to EmailEventoHelper to build email drafts, then shows them in a maximized
 * InboxForm. Any exception in either handler appears as a 10-second error message and does not
 * propagate.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.XtraReports.UI;
using DevExpress.Persistent.BaseImpl;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Controllers.Email
{
    public class CongressoPessoaViewController : ViewController
    {
        SimpleAction congressoPessoaAction;
        SimpleAction assistenteCongressoPessoaAction;
        public CongressoPessoaViewController() : base()
        {
            // Limits this controller to views whose object type is CongressoPessoa.
            TargetObjectType = typeof(CongressoPessoa);

            // RequireMultipleObjects enables the action for one or more selected objects, and the
            // criteria further require Assistente to be true on each of them.
            congressoPessoaAction = new SimpleAction(this, "congressoPessoaAction", DevExpress.Persistent.Base.PredefinedCategory.Reports)
            {
                Caption = "Designação de Assistente",
                ImageName = "InsertTableOfContents",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = CriteriaOperator.FromLambda<CongressoPessoa>(x => x.Assistente).ToString(),
                PaintStyle = ActionItemPaintStyle.Caption
            };
            congressoPessoaAction.Execute += CongressoPessoaAction_Execute;

            // Uses the same selection rule and criteria as the PDF action, so both actions are
            // enabled for the same selections.
            assistenteCongressoPessoaAction = new SimpleAction(this, "assistenteCongressoPessoaAction", DevExpress.Persistent.Base.PredefinedCategory.Reports)
            {
                Caption = "Emails das Designações de Assistente",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = ActionItemPaintStyle.Caption,
                TargetObjectsCriteria = CriteriaOperator.FromLambda<CongressoPessoa>(x => x.Assistente).ToString()
            };
            assistenteCongressoPessoaAction.Execute += AssistenteCongressoPessoaAction_Execute; ;
        }

        /// <summary>
        /// Builds one PDF per selected person by calling ShowReportStorage with a one-element
        /// array, so the report's data source never holds more than one person.
        /// </summary>
        private void CongressoPessoaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                // Every selected object gets its own PDF.
                var pessoas = e.SelectedObjects.Cast<CongressoPessoa>().ToList();

                var reportData = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault().DesignacaoAssistente;
                // Checking here, before the loop, means a missing report setting writes no files
                // at all.
                if (reportData == null)
                {
                    Application.ShowViewStrategy.ShowMessage($"O relatório de Designação de Assistente da Presidência do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Right);
                    return;
                }

                foreach (var pessoa in pessoas)
                {
                    // The file name joins the congress ServiceYear and the person's Nome, so two
                    // selected people with the same Nome in the same congress write to the same
                    // path.
                    var filename = Path.Combine(Util.DiretorioCongresso(pessoa.Congresso), $"Designação de Assistente da Presidência do Congresso {pessoa.Congresso.ServiceYear} - {pessoa.Nome}.pdf");
                    // abrirArquivo is true, so each generated PDF is opened and a success message
                    // is shown once per person.
                    ShowReportStorage<CongressoPessoa[]>(reportData, filename, new CongressoPessoa[] { pessoa }, true);
                }

            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage($"{ex.Message}", InformationType.Error, 10000, InformationPosition.Right);
            }
        }
        private void AssistenteCongressoPessoaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                // Returns early on an empty selection, which also keeps pessoas.FirstOrDefault()
                // further down from returning null.
                if (e.SelectedObjects.Count == 0)
                    return;

                // The Cast is deferred and is enumerated again by FirstOrDefault and by
                // CreateEmails.
                var pessoas = e.SelectedObjects.Cast<CongressoPessoa>();

                var configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var reportData = configuracao.DesignacaoAssistente;
                if (reportData == null)
                {
                    Application.ShowViewStrategy.ShowMessage($"O relatório de Designação de Assistente da Presidência do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Right);
                    return;
                }

                var inboxForm = new CircuitManager.Forms.InboxForm();
                inboxForm.WindowState = FormWindowState.Maximized;

                // Every draft is created against the DesignacaoAssistente report and the
                // EmailDesignacaoAssistente setting, with an empty string array. The directory
                // comes only from the first selected person's congress, even when the selection
                // spans several congresses.
                var emails = EmailEventoHelper.CreateEmails<CongressoPessoa>(
                    ReportDataProvider.GetReportStorage(Application.ServiceProvider),
                    pessoas,
                    reportData,
                    Array.Empty<string>(),
                    configuracao.EmailDesignacaoAssistente,
                    Util.DiretorioCongresso(pessoas.FirstOrDefault().Congresso),
                    Application);
                // When CreateEmails returns null, the inbox form is never shown.
                if (emails == null)
                    return;

                // The form is shown first, and the drafts are loaded into it afterwards.
                inboxForm.Show();
                inboxForm.SetDrafts(emails);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage($"{ex.Message}", InformationType.Error, 10000, InformationPosition.Right);
            }
        }
        /// <summary>
        /// Loads the stored report layout through the application's report storage, binds objects
        /// as its data source, and exports it to filename as a PDF. With abrirArquivo set, it also
        /// opens the file and shows a success message.
        /// </summary>
        private void ShowReportStorage<T>(ReportDataV2 reportData, string filename, T objects, bool abrirArquivo = true)
        {
            XtraReport emailMessage = ReportDataProvider.GetReportStorage(Application.ServiceProvider).LoadReport(reportData);
            emailMessage.DataSource = objects;
            ReportHelper.ExportIOToPdf(emailMessage, filename, new DevExpress.XtraPrinting.PdfExportOptions()
            {
                // Permite edição dos campos de formulários
                ExportEditingFieldsToAcroForms = true
            }, Application);
            if (abrirArquivo)
            {
                UtilWin.ProcessStart(filename);
                Application.ShowViewStrategy.ShowMessage("Documento(s) gerado(s) com sucesso!", InformationType.Success, 10000, InformationPosition.Right);
            }
        }
    }
}
