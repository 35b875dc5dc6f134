/*
 * Adds five image actions to detail views of a program-part assignment for the annual meeting.
 * Designações exports one PDF report per selected assignment. Programa exports one PDF of every
 * assignment in the part. Atualizar Partes adds assignments for event programs that the part
 * lacks. Meeting Timer hands the part to MeetingTimerManager. Próximo orador fills in next-speaker
 * texts and opens email drafts. The report actions take their templates from the first
 * Configuracao object and write into the event's annual-meeting directory through
 * ShowReportStorage.
 */
using CircuitManager.Controllers.Email;
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.RAP;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraPrinting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;


namespace CircuitManager.Controllers.Eventos
{
    public class ReuniaoAnualDesignacaoViewController : ViewController
    {
        private SimpleAction designacoesAction;
        private SimpleAction programaAction;
        private SimpleAction atualizarProgramaAction;
        private SimpleAction meetingTimerAction;
        private SimpleAction informacaoOradorAction;
        /// <summary>
        /// Created in InitializeComponent and released in Dispose.
        /// </summary>
        private IContainer components;

        public ReuniaoAnualDesignacaoViewController()
        {
            // With these two settings the controller and its actions appear only in detail views
            // of ReuniaoAnualParteProgramaDesignacao.
            TargetObjectType = typeof(ReuniaoAnualParteProgramaDesignacao);
            TargetViewType = ViewType.DetailView;
            InitializeComponent();

            // The "not IsNewObject(This)" criterion keeps the action disabled until the assignment
            // has been saved. The same criterion is used for the program, update and timer
            // actions.
            designacoesAction = new SimpleAction(this, "designacoesPreAssembleiaAction", PredefinedCategory.Reports)
            {
                Caption = "Designações",
                ImageName = "SnapFooter",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };

            designacoesAction.Execute += DesignacoesAction_Execute;

            programaAction = new SimpleAction(this, "programaReuniaoAnualAction", PredefinedCategory.Reports)
            {
                Caption = "Programa",
                ImageName = "InsertTableOfContents",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };

            programaAction.Execute += ProgramaAction_Execute;

            // Updating the parts and starting the timer both require exactly one selected object.
            atualizarProgramaAction = new SimpleAction(this, "atualizarProgramaReuniaoAnualAction", PredefinedCategory.Reports)
            {
                Caption = "Atualizar Partes",
                ImageName = "CustomizeMergeField",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };

            atualizarProgramaAction.Execute += atualizarProgramaAction_Execute;

            meetingTimerAction = new SimpleAction(this, "meetingTimerReuniaoAnualAction", PredefinedCategory.Reports)
            {
                Caption = "Meeting Timer",
                ImageName = "meetingtimercolor",
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };

            meetingTimerAction.Execute += MeetingTimerAction_Execute;

            // This action has no TargetObjectsCriteria, so it is also offered for unsaved objects.
            // Its handler therefore checks for a missing current object itself.
            informacaoOradorAction = new SimpleAction(this, "informacaoOradorReuniaoAnualAction", PredefinedCategory.Reports)
            {
                Caption = "Próximo orador",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };

            informacaoOradorAction.Execute += InformacaoOradorAction_Execute;
        }

        /// <summary>
        /// Walks the part's assignments in program-number order and gives each series assignment
        /// the next-speaker text of its immediate successor. It then commits and opens drafts built
        /// from the configured email template. Example: programs 1(series), 2(series), 3(not
        /// series), 4(series). Program 1 gets the text for 2. Program 2 is skipped because its
        /// successor, 3, is not series. Program 4 is skipped because it is last.
        /// </summary>
        private void InformacaoOradorAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                if (e.CurrentObject == null)
                {
                    Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                var configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var parteDesignacao = (ReuniaoAnualParteProgramaDesignacao)e.CurrentObject;
                var parte = parteDesignacao.Parte;
                var emailModelo = configuracao.ReuniaoAnualProximoOrador;

                if (emailModelo == null)
                {
                    Application.ShowViewStrategy.ShowMessage("O email com texto do próximo orador não foi configurado! Abra a tela de configurações e informe o email!", InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                // The full ordered list is used to find neighbours and the series-only list
                // chooses which assignments to fill. As a result, a non-series part between two
                // series parts breaks the chain.
                var designacoesOrdenadas = parte.Designacoes.OrderBy(o => o.Programa.Numero).ToList();
                var designacoesOrdenadasSerie = parte.Designacoes.Where(p => p.Serie).OrderBy(o => o.Programa.Numero).ToList();

                if (!designacoesOrdenadasSerie.Any())
                {
                    Application.ShowViewStrategy.ShowMessage("Nenhuma parte da série foi encontrada no programa!", InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                var targets = new List<ReuniaoAnualParteProgramaDesignacao>();
                foreach (var designacaoAtual in designacoesOrdenadasSerie)
                {
                    var index = designacoesOrdenadas.IndexOf(designacaoAtual);
                    // The last assignment has no successor, so it never receives a text.
                    if (index < designacoesOrdenadas.Count - 1)
                    {
                        var designacaoProxima = designacoesOrdenadas[index + 1];
                        // Both speakers must already be designated; otherwise the pair is left
                        // unchanged and produces no email.
                        if (designacaoProxima.Serie && designacaoAtual.Designado != null && designacaoProxima.Designado != null)
                        {
                            string texto = ReuniaoAnualHelper.GerarTextoProximoOrador(designacaoProxima);

                            designacaoAtual.ProximoOrador = texto;
                            targets.Add(designacaoAtual);
                        }
                    }
                }

                if (!targets.Any())
                {
                    Application.ShowViewStrategy.ShowMessage("Não há oradores designados na parte para gerar os textos!", InformationType.Info, 10000, InformationPosition.Top);
                    return;
                }

                // The texts are persisted before the drafts are built, so they stay saved even
                // when CreateEmails returns null and no form is shown.
                ObjectSpace.CommitChanges();

                var form = new InboxForm
                {
                    WindowState = System.Windows.Forms.FormWindowState.Maximized
                };

                var drafts = EmailEventoHelper.CreateEmails(targets, emailModelo, this.Application);
                if (drafts == null) return;

                // The form is shown before the drafts are set, and only when drafts exist.
                form.Show();
                form.SetDrafts(drafts);
            }
            catch (Exception ex)
            {
                // Any exception in the flow above is shown as an error message for ten seconds
                // instead of propagating.
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Top);
            }
        }

        private void MeetingTimerAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var parteDesignacao = e.CurrentObject as ReuniaoAnualParteProgramaDesignacao;
            // Passes the whole part, not just the current assignment, to the timer.
            MeetingTimerManager.ProgramaToMeet(parteDesignacao.Parte);
        }

        private void atualizarProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var parteDesignacao = e.CurrentObject as ReuniaoAnualParteProgramaDesignacao;
            // Counts the stored program parts of this event and compares them with the loaded
            // assignments; missing parts are added only when the counts differ.
            var qtdLoaded = ObjectSpace.GetObjectsCount(typeof(ReuniaoAnualPrograma), CriteriaOperator.Parse("[Evento].[Oid] = ?", parteDesignacao.Parte.Evento.Oid));

            if (qtdLoaded != parteDesignacao.Parte.Designacoes.Count)
            {
                // Loads every ReuniaoAnualPrograma and filters by event Oid in memory. Example: an
                // event has 5 programs and the part has 3 assignments. The counts differ, so the
                // loop adds assignments for the 2 missing programs.
                var partes = ObjectSpace.GetObjects<ReuniaoAnualPrograma>().Where(w => w.Evento.Oid == parteDesignacao.Parte.Evento.Oid);
                foreach (var parte in partes)
                {
                    // Matching on program Oid skips programs that already have an assignment, so
                    // repeated runs add nothing twice.
                    if (!parteDesignacao.Parte.Designacoes.Any(a => a.Programa.Oid == parte.Oid))
                    {
                        // New assignments go into the current session and are not committed here,
                        // so they persist only when the view's changes are saved.
                        var novaDesignacao = new ReuniaoAnualParteProgramaDesignacao(parteDesignacao.Session)
                        {
                            Programa = parte
                        };
                        parteDesignacao.Parte.Designacoes.Add(novaDesignacao);
                    }
                }
            }
        }

        private void ProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var parteDesignacao = e.CurrentObject as ReuniaoAnualParteProgramaDesignacao;
            var parte = parteDesignacao.Parte;
            var configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            // Uses the PreProgramaAssembleia template. The data source is all of the part's
            // assignments, so a single PDF covers the whole program.
            var reportData = configuracao.PreProgramaAssembleia;

            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório do Programa da Reunião Especial com os Pioneiros não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Info, 10000, InformationPosition.Top);
                return;
            }

            var dir = Util.DiretorioReuniaoAnual(parte.Evento);
            var filename = System.IO.Path.Combine(dir, Util.NormalizeFilename("Programa da Reunião Especial com os Pioneiros.pdf"));

            // The collection expression copies Designacoes into an array, which becomes the
            // report's data source.
            ShowReportStorage(reportData, filename, [.. parte.Designacoes]);
        }

        private void DesignacoesAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var parteDesignacao = e.CurrentObject as ReuniaoAnualParteProgramaDesignacao;
            var selecteds = e.SelectedObjects.Cast<ReuniaoAnualParteProgramaDesignacao>();
            var configuracao = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            var reportData = configuracao.DesignacaoPreAssembleia;

            // Chooses the template by participation. If the current object's program has a
            // Participacao, the matching entry in configuracao.Participacoes supplies its
            // Designacao report. Otherwise, or when that report is empty, DesignacaoPreAssembleia
            // is used. The one template chosen from the current object applies to all selected
            // assignments.
            var parcipacao = parteDesignacao.Programa.Participacao == null ? null : configuracao.Participacoes.Where(w => w.Participacao?.Oid == parteDesignacao.Programa.Participacao.Oid).FirstOrDefault();
            reportData = parcipacao?.Designacao;

            if (reportData == null)
            {
                reportData = configuracao.DesignacaoPreAssembleia;
            }

            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório de Designações da Reunião Especial com os Pioneiros não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Info, 10000, InformationPosition.Top);
                return;
            }

            var parte = parteDesignacao.Parte;
            var dir = Util.DiretorioReuniaoAnual(parte.Evento);
            // Writes one PDF per selected assignment, named "Numero - Tema.pdf" (for example "3 -
            // Tema.pdf"). Passing false prevents each file from opening; instead the directory is
            // opened once after the loop.
            foreach (var selected in selecteds)
            {
                var filename = System.IO.Path.Combine(dir, Util.NormalizeFilename($"{selected.Programa.Numero} - {selected.Programa.Tema}.pdf"));
                ShowReportStorage(reportData, filename, [selected], false);
            }

            UtilWin.ProcessStart(dir);
        }

        /// <summary>
        /// Loads the stored report layout, binds it to the given objects and exports a PDF with
        /// editing fields as AcroForm fields. When abrirArquivo is true it also opens the file and
        /// shows a success message.
        /// </summary>
        private void ShowReportStorage(ReportDataV2 reportData, string filename, object[] objects, bool abrirArquivo = true)
        {
            var report = ReportDataProvider.GetReportStorage(Application.ServiceProvider).LoadReport(reportData);
            report.DataSource = objects;
            ReportHelper.ExportIOToPdf(report, filename, new PdfExportOptions { ExportEditingFieldsToAcroForms = true }, this.Application);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(filename);
                Application.ShowViewStrategy.ShowMessage("Documento(s) gerado(s) com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
        }

        /// <summary>
        /// The lifecycle overrides below only call the base implementation.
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

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only during explicit disposal, not from a finalizer path.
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
