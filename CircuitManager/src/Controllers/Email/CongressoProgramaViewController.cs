/*
 * Adds seven toolbar actions to views of congress program parts. Three of them render configured
 * reports to PDF in the congress directory and open the file. Three build email drafts through
 * EmailEventoHelper and show them in an InboxForm. The last assembles speaker-introduction text in
 * a dialog. Each handler first reads the first Configuracao in the ObjectSpace, and most stop with
 * a ten-second message when the report or email template they need is not set. Handlers that start
 * from the current object work on its whole Congresso, while the designation emails use only the
 * selected rows. The next-speaker handler writes ProximoOrador and commits before drafting.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos.Congressos;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Models;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Win.Utils;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using System.Windows.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace CircuitManager.Controllers.Email
{
    /// <summary>
    /// The action fields are created in the constructor, and each Execute handler runs on its own,
    /// sharing only the controller's ObjectSpace and Application.
    /// </summary>
    public class CongressoProgramaViewController : ViewController
    {
        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose when disposing is true.
        /// </summary>
        private IContainer components;
        private SimpleAction congressoProgramaAction;
        private SimpleAction designacaoCongressoAction;
        private SimpleAction substitutoCongressoAction;
        private SimpleAction informacaoOradorAction;
        private SimpleAction textosInstroducoesOradorAction;
        private SimpleAction responsabilidadesCongressoAction;
        private SimpleAction assistentesPresidenciaCongressoAction;

        public CongressoProgramaViewController()
        {
            InitializeComponent();
            
            // Restricting TargetObjectType makes XAF activate this controller, and so all seven
            // actions, only in views whose objects are CongressoPrograma.
            TargetObjectType = typeof(CongressoPrograma);

            // RequireMultipleObjects enables the action once one or more rows are selected, and
            // the criteria keeps it off parts that are not yet saved.
            congressoProgramaAction = new SimpleAction(this, "congressoProgramaAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Programa do Congresso",
                ImageName = "InsertTableOfContents",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                TargetObjectsCriteria = "not IsNewObject(This)",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };
            congressoProgramaAction.Execute += CongressoProgramaAction_Execute;

            // The criteria ties the designation emails to parts whose Participacao abbreviation is
            // O or P; the handler then narrows this to selected rows that have a Designado.
            designacaoCongressoAction = new SimpleAction(this, "designacaoCongressoAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Emails (Pres. e Orações)",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image,
                TargetObjectsCriteria = "Participacao.Abreviatura In ('O','P')"
            };
            designacaoCongressoAction.Execute += DesignacaoCongressoAction_Execute;

            substitutoCongressoAction = new SimpleAction(this, "substitutoCongressoAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Substituições",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image,
            };
            substitutoCongressoAction.Execute += SubstitutoCongressoAction_Execute;            

            informacaoOradorAction = new SimpleAction(this, "informacaoOradorAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Próximo orador",
                ImageName = "outlook",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };
            informacaoOradorAction.Execute += InformacaoOradorActionAction_Execute;

            textosInstroducoesOradorAction = new SimpleAction(this, "textosInstroducoesOradorAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Introduções",
                ImageName = "ExportToTXT",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage
            };
            textosInstroducoesOradorAction.Execute += TextosInstroducoesOradorAction_Execute;

            responsabilidadesCongressoAction = new SimpleAction(this, "responsabilidadesCongressoAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Responsabilidades",
                ImageName = "TableLayout",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };
            responsabilidadesCongressoAction.Execute += responsabilidadesCongressoAction_Execute;

            assistentesPresidenciaCongressoAction = new SimpleAction(this, "assistentesPresidenciaCongressoAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Tabela da Presidência",
                ImageName = "FieldHeadersPivotTable",
                SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };
            assistentesPresidenciaCongressoAction.Execute += assistentesPresidenciaCongressoAction_Execute;
        }

        /// <summary>
        /// Builds a plain-text listing for the current object's whole Congresso: one block per
        /// weekday and turno, each line holding a designated part's next-speaker text, a dash and
        /// its theme. The result is shown in a QuickInfoForm, so the selection only needs one row.
        /// </summary>
        private void TextosInstroducoesOradorAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                if (e.CurrentObject is null)
                {
                    Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, timer: 10000, InformationPosition.Default);
                    return;
                }

                var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var congresso = (e.CurrentObject  as CongressoPrograma).Congresso;

                // Keeps parts with a positive Numero or with Participacao abbreviation "O"; the
                // null-conditional lets a part without Participacao qualify only through its
                // number. GroupBy yields groups in the order each (weekday, turno) key first
                // appears in Programas, with items in their original order. Because the key is
                // DayOfWeek rather than the date, parts on the same weekday of different weeks
                // fall into one group.
                var agrupados = congresso.Programas
                    .Where(p => (p.Numero > 0 || p.Participacao?.Abreviatura == "O"))
                    .ToList()
                    .GroupBy(p => (p.Data.DayOfWeek, p.Turno));

                foreach (var grupo in agrupados)
                {
                    // DayOfWeek prints its English enum name, so a header reads like "=== Saturday
                    // - " followed by the turno.
                    sb.AppendLine($"=== {grupo.Key.DayOfWeek} - {grupo.Key.Turno} ===");

                    foreach (var item in grupo)
                    {
                        // A part without Designado adds no line, so a group can end up as just its
                        // header and a blank line.
                        if (item.Designado is not null)
                        {
                            var textoProximoOrador = CongressoHelper.GerarTextoProximoOrador(item);
                            sb.Append(textoProximoOrador);
                            sb.Append(" - ");
                            sb.AppendLine(item.Tema);
                        }
                    }
                    sb.AppendLine();
                }

                var form = new QuickInfoForm { Value = sb.ToString() };
                form.ShowDialog();
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, timer: 10000, InformationPosition.Default);
            }
        }

        /// <summary>
        /// For each series part whose successor is also a designated series part, stores on the
        /// part the text introducing that successor. It then commits and drafts one email per
        /// stored part from the configured ProximoOrador template.
        /// </summary>
        private void InformacaoOradorActionAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                if (e.CurrentObject is null)
                {
                    Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, timer: 10000, InformationPosition.Default);
                    return;
                }

                var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var congresso = (e.CurrentObject as CongressoPrograma).Congresso;

                var modeloEmail = config.ProximoOrador;

                if (modeloEmail is null)
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "O email com texto do próximo orador na série não foi configurado! Abra a tela de configurações e informe o email!",
                        InformationType.Info, timer: 10000, InformationPosition.Default);

                    return;
                }

                // Todos os programas, ordenados por número
                var programasOrdenados = congresso.Programas.OrderBy(o => o.Numero).ToList();

                // Apenas os programas que pertencem à série
                var programasSerie = congresso.Programas.Where(p => p.Serie).OrderBy(o => o.Numero).ToList();

                if (!programasSerie.Where(w => w.Serie).Any())
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "Nenhuma parte da série foi encontrada no programa!",
                        InformationType.Info, timer: 10000, InformationPosition.Default);

                    return;
                }

                // Worked example with Numeros 1 to 5 and Serie on 2, 3 and 4, all designated. Part
                // 2 takes part 3's text and part 3 takes part 4's. Part 4 is skipped because part
                // 5 is not in the series. The successor is the next entry by position in the
                // ordered list, not Numero + 1, so gaps in numbering are bridged.
                List<CongressoPrograma> painelOradores = new List<CongressoPrograma>();
                foreach (var programa in programasSerie)
                {
                    // Encontrar o próximo programa na lista geral
                    var index = programasOrdenados.IndexOf(programa);
                    // Skips the last part overall, where index + 1 equals Count and indexing would
                    // go out of range.
                    if (index + 1 >= programasOrdenados.Count)
                        continue;
                    var proximoPrograma = programasOrdenados[index + 1];

                    // Só faz sentido se o próximo também for da série e tiver designado
                    if (proximoPrograma.Serie && programa.Designado != null && proximoPrograma.Designado != null)
                    {
                        var textoProximoOrador = CongressoHelper.GerarTextoProximoOrador(proximoPrograma);

                        // The text is written onto the current part, not the next one, so the
                        // email for part 2 carries part 3's introduction.
                        programa.ProximoOrador = textoProximoOrador;

                        painelOradores.Add(programa);
                    }
                }

                if (!painelOradores.Any())
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "Não há oradores designados na série para gerar os textos!",
                        InformationType.Info, timer: 10000, InformationPosition.Default);

                    return;
                }

                // Persists the ProximoOrador values before the drafts are built, so they stay
                // saved even if draft creation fails or the inbox is closed.
                ObjectSpace.CommitChanges();

                // The form is created before CreateEmails; when that returns null the handler
                // returns and the form is never shown.
                var form = new InboxForm { WindowState = FormWindowState.Maximized };

                var emails = EmailEventoHelper.CreateEmails(painelOradores, modeloEmail, Application);

                if (emails is null)
                    return;

                form.Show();
                form.SetDrafts(emails);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, timer: 10000, InformationPosition.Default);
            }
        }

        /// <summary>
        /// Renders the configured presidency table report for the current Congresso only and opens
        /// the PDF. It uses the criteria-based overload, so the report keeps its own data source
        /// and is filtered by Oid.
        /// </summary>
        private void assistentesPresidenciaCongressoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is null)
            {
                Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, timer: 10000, InformationPosition.Default);
                return;
            }

            // If the current object is not a CongressoPrograma or has no Congresso, the handler
            // returns with no message.
            var congresso = (e.CurrentObject as CongressoPrograma)?.Congresso;

            if (congresso is null)
                return;

            var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            var reportData = config.TabelaPresidencia;
            if (reportData is null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório 'Tabela da presidência' não foi encontrado!", InformationType.Error, timer: 10000, InformationPosition.Default);
                return;
            }

            // The file goes in the congress directory and is named from the ServiceYear, as
            // "Tabela da presidência <ServiceYear>.pdf".
            var targetFileName = Path.Combine(congresso.DiretorioCongresso(), $"{"Tabela da presidência"} {congresso.ServiceYear}.pdf");
            // The positional ? parameter binds the Oid as a value instead of formatting it into
            // the criteria text.
            var paramFilter = CriteriaOperator.Parse("[Oid] = ?", congresso.Oid);
            ShowReportStorage(reportData, targetFileName, paramFilter);
        }

        /// <summary>
        /// Loads the stored report and applies the filter twice: as FilterString, and through
        /// ReportsDataSourceHelper.SetupBeforePrint so the report's XAF data source loads only
        /// matching objects. It then exports with default PDF options and opens the file. If the
        /// reports module or its helper is not found, nothing is exported or opened and no message
        /// is shown.
        /// </summary>
        private void ShowReportStorage(ReportDataV2 reportData, string filename, CriteriaOperator filter)
        {
            var reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);
            var report = reportStorage.LoadReport(reportData) as XtraReport;
            // Uses the text form of the criteria, which includes the Oid value.
            report.FilterString = filter.ToString();
            var reportsModule = DevExpress.ExpressApp.ReportsV2.ReportsModuleV2.FindReportsModule(Application.Modules);
            if (reportsModule != null && reportsModule.ReportsDataSourceHelper != null)
            {
                reportsModule.ReportsDataSourceHelper.SetupBeforePrint(report, null, filter, false, null, false);

                ReportHelper.ExportIOToPdf(report, filename, null, Application);
                CircuitManager.Helpers.UtilWin.ProcessStart(filename, "");
            }
        }

        /// <summary>
        /// Renders the RelatorioResponsabilidades report with the current object's Congresso as its
        /// only data row, then opens the PDF.
        /// </summary>
        private void responsabilidadesCongressoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is null)
            {
                Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, timer: 10000, InformationPosition.Default);
                return;
            }

            var congresso = (e.CurrentObject as CongressoPrograma).Congresso;
            var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            var reportData = config.RelatorioResponsabilidades;
            if (reportData is null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da 'Responsabilidades do Congresso' não foi encontrado!", InformationType.Info, timer: 10000, InformationPosition.Default);
                return;
            }

            var targetFileName = Path.Combine(congresso.DiretorioCongresso(), $"{"Responsabilidades do Congresso"} {congresso.ServiceYear}.pdf");
            // The collection expression builds a one-element Congresso array, and the generic
            // overload sets it directly as DataSource, so the report binds to exactly this
            // congress without any filter.
            ShowReportStorage<Congresso[]>(reportData, targetFileName, [congresso]);
        }

        /// <summary>
        /// Drafts emails for substitutes. It first checks the substitution report, the substitution
        /// email template and every participation's designation report. It then groups the congress
        /// parts by Substituto and hands the groups to CreateEmails.
        /// </summary>
        private void SubstitutoCongressoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                if (e.CurrentObject is null)
                {
                    Application.ShowViewStrategy.ShowMessage("Selecione alguma parte do programa!", InformationType.Info, timer: 10000, InformationPosition.Default);
                    return;
                }

                var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
                var congresso = (e.CurrentObject as CongressoPrograma).Congresso;

                if (config.RelatorioSubstituicao is null)
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "O relatório das partes da substituição do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!",
                        InformationType.Info, timer: 10000, InformationPosition.Default);

                    return;
                }

                if (config.EmailSubstituicao is null)
                {
                    Application.ShowViewStrategy.ShowMessage(
                        "O email com texto da substituição do Congresso não foi configurado! Abra a tela de configurações e informe o email!",
                        InformationType.Info, timer: 10000, InformationPosition.Default);

                    return;
                }

                // The first Participacao without a DesignacaoCongresso report aborts the whole run
                // and is named in the message; later entries are not checked.
                foreach (var item in config.Participacoes)
                {
                    if (item.DesignacaoCongresso is null)
                    {
                        Application.ShowViewStrategy.ShowMessage(
                            $"O relatório da {item.Designacao} do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!"
                            , InformationType.Info
                            , timer: 10000
                            , InformationPosition.Default);

                        return;
                    }
                }

                // Parts without a Substituto are excluded, and a substitute covering, for example,
                // parts 3 and 7 becomes one group of two items. The query is deferred and runs
                // when CreateEmails enumerates it.
                var subs = congresso.Programas.Where(w => w.Substituto is not null)
                    .GroupBy(g => g.Substituto);

                var form = new InboxForm { WindowState = FormWindowState.Maximized };

                var emails = EmailEventoHelper.CreateEmails(
                    ReportDataProvider.GetReportStorage(Application.ServiceProvider), 
                    congresso 
                    , subs 
                    , config
                    , Application);

                if (emails is null)
                    return;

                form.Show();
                form.SetDrafts(emails);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, timer: 10000, InformationPosition.Default);
            }
        }

        /// <summary>
        /// Works from the selected rows instead of the current object's Congresso, drafting
        /// designation emails with each participation's configured report.
        /// </summary>
        private void DesignacaoCongressoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

                // Selected objects are cast to BaseObject to read their Oid; the Oids are then
                // matched against CongressoPrograma objects from this controller's ObjectSpace.
                var ids = e.SelectedObjects.Cast<BaseObject>().Select(s => s.Oid).ToArray();

                // Selected rows without a Designado are dropped. The query is deferred, so it is
                // evaluated when CreateEmails enumerates it, after the report check below has
                // passed.
                var programas = ObjectSpace.GetObjects<CongressoPrograma>()
                    .Where(w => w.Designado is not null
                        && ids.Contains(w.Oid));

                // Verifica se as designações têm relatórios
                foreach (var item in config.Participacoes)
                {
                    if (item.DesignacaoCongresso is null)
                    {
                        Application.ShowViewStrategy.ShowMessage(
                            $"O relatório da {item.Designacao} do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!"
                            , InformationType.Info
                            , timer: 10000
                            , InformationPosition.Default);

                        return;
                    }
                }

                var form = new InboxForm() { WindowState = FormWindowState.Maximized };

                var emails = EmailEventoHelper.CreateEmails(ReportDataProvider.GetReportStorage(Application.ServiceProvider), programas, config, Application);

                if (emails is null)
                    return;

                form.Show();
                form.SetDrafts(emails);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, timer: 10000, InformationPosition.Default);
            }
        }

        /// <summary>
        /// Renders the configured Programa do Congresso report with all parts of the current
        /// object's Congresso as data source, then opens the PDF.
        /// </summary>
        private void CongressoProgramaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {   
            var congresso = (e.CurrentObject as CongressoPrograma).Congresso;
            var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            var reportData = config.ProgramaCongresso;
            if (reportData is null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório do Programa do Congresso não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Info, timer: 10000, InformationPosition.Default);
                return;
            }

            var targetFileName = Path.Combine(congresso.DiretorioCongresso(), $"Programa do Congresso {congresso.ServiceYear}.pdf");
            // The spread copies Programas into a CongressoPrograma array, which becomes the
            // report's DataSource.
            ShowReportStorage<CongressoPrograma[]>(reportData, targetFileName, [.. congresso.Programas]);
        }

        /// <summary>
        /// Binds the given objects directly as DataSource and exports them to PDF with
        /// ExportEditingFieldsToAcroForms, so the report's editable fields become fillable PDF form
        /// fields. When abrirArquivo is true (the default, used by both callers), it opens the file
        /// and shows a success message.
        /// </summary>
        private void ShowReportStorage<T>(ReportDataV2 reportData, string filename, T objects, bool abrirArquivo = true)
        {
            var reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);

            var report = reportStorage.LoadReport(reportData) as XtraReport;
            report.DataSource = objects;

            ReportHelper.ExportIOToPdf(report, filename, new PdfExportOptions() { ExportEditingFieldsToAcroForms = true }, Application);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(filename, "");

                Application.ShowViewStrategy.ShowMessage("Documento(s) gerado(s) com sucesso!", InformationType.Success, timer: 10000, InformationPosition.Default);
            }
        }

        private void EmailAction_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            var email = new EmailDraft()
            {
                Name = "",
                Destinations = e.SelectedObjects.Cast<IJWPubMail>()
                    .Where(w => w.Contato.Email != null && w.Contato.Email.Contains("@syrotec.org"))
                    .Select(s => s.Contato.Email).ToArray(),

                Files = [],
            };

            var form = new InboxForm() { WindowState = FormWindowState.Maximized };

            form.Show();

            form.SetDrafts([email]);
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
        /// <summary>
        /// Releases the designer container only on the disposing path, then lets the base
        /// controller dispose its actions.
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
        /// Creates the container held in components, which Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
