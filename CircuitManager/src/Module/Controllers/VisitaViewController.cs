/*
 * Adds a "Gerar Documentos" dropdown to Visita detail views that turns the current visit into PDF
 * documents in the congregation's visit folder. The constructor builds the menu items. OnActivated
 * attaches the handler, loads the first Configuracao, and shows, hides or renames items to match
 * its flags. VisitaAction_Execute reloads that configuration and sends the chosen item to one of
 * the Gerar* methods. Most of those methods read a report reference from the configuration, warn
 * and stop when it is unset, export the report for the visit to a PDF named after the report, and
 * optionally open it. Combined items run several generators without opening each file, then open
 * the folder, and the "all" item also merges the schedule PDFs into one file.
 */
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using D = DevExpress;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Pdf;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;



namespace CircuitManager.Module.Controllers
{
    // For more typical usage scenarios, be sure to check out https://docs.devexpress.com/eXpressAppFramework/DevExpress.ExpressApp.ViewController.
    public class VisitaViewController : ViewController
    {
        /// <summary>
        /// Single dropdown whose chosen item decides which document is produced. Its Execute
        /// handler is attached in OnActivated and detached in OnDeactivated, so clicks do nothing
        /// outside an active view.
        /// </summary>
        SingleChoiceAction visitaAction;
        /// <summary>
        /// Menu items that VisitaAction_Execute compares by reference to choose a branch.
        /// OnActivated rewrites the captions of programacaoAtividades and documentosFormularios and
        /// toggles programacaoAnciaos and relatorioSurdos.
        /// </summary>
        D.ExpressApp.Actions.ChoiceActionItem documentosGeral, documentosIniciais, documentosFormularios, avisoVisita, cartaDesignacaoRemocao, cartaCongregacao, relatorioVisita, recomendacaoEntreVisita, programacaoVisita, programacaoAtividades, programacaoAnciaos, pautaAnciaos, relatorioSurdos;
        /// <summary>
        /// First Configuracao found in the object space, or null if there is none. It is loaded in
        /// OnActivated and again on every execute, so settings saved after the view opened still
        /// apply. Every generator reads its report references and flags from here.
        /// </summary>
        private Configuracao config;
        /// <summary>
        /// Instance helper, used only by GerarCartaCongregacao. Report exports go through the
        /// static VisitaDocumentHelper.ReportToFile instead.
        /// </summary>
        private readonly VisitaDocumentHelper visitaDocumentHelper;

        /// <summary>
        /// Limits the controller to Visita detail views and builds the action with its fixed items.
        /// </summary>
        public VisitaViewController()
        {
            TargetObjectType = typeof(Visita);
            TargetViewType = ViewType.DetailView;
            visitaDocumentHelper = new VisitaDocumentHelper();
            // RequireSingleObject enables the action only when exactly one object is current.
            // ItemIsOperation makes each item run when clicked instead of staying selected as a
            // mode.
            visitaAction = new SingleChoiceAction(this, "visitaAction", DevExpress.Persistent.Base.PredefinedCategory.View)
            {
                Caption = "Gerar Documentos",
                ImageName = "ExportToPDF",
                ItemType = SingleChoiceActionItemType.ItemIsOperation,
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            };
            
            // Items are created with null data, so only their identity tells them apart in the
            // handler.
            documentosGeral = new ChoiceActionItem("Gerar todos (exceto relatório e designação)", null);
            documentosIniciais = new ChoiceActionItem("Gerar Aviso e Carta", null);
            cartaDesignacaoRemocao = new ChoiceActionItem("Carta de Designação e Remoção", null);
            documentosFormularios = new ChoiceActionItem("Gerar Formulários (Quadro, Atividades, Anciãos)", null);
            avisoVisita = new ChoiceActionItem("Aviso da Visita", null);
            cartaCongregacao = new ChoiceActionItem("Carta da Congregação", null);
            programacaoVisita = new ChoiceActionItem("Programação da Visita (Quadro)", null);
            programacaoAtividades = new ChoiceActionItem("Programação da Visita (Atividades)", null);
            programacaoAnciaos = new ChoiceActionItem("Programação da Visita (Anciãos)", null);
            pautaAnciaos = new ChoiceActionItem("Pauta Reunião de Anciãos", null);
            relatorioVisita = new ChoiceActionItem("Relatório da Visita", null);
            recomendacaoEntreVisita = new ChoiceActionItem("Recomendação entre visitas", null);
            // relatorioSurdos is not added here. OnActivated adds it only when the configuration
            // enables GerenciarSurdos.
            relatorioSurdos = new ChoiceActionItem("Informação Adicional - Surdos", null);

            // The order of these Add calls is the order of the entries in the dropdown.
            visitaAction.Items.Add(documentosGeral);
            visitaAction.Items.Add(documentosIniciais);
            visitaAction.Items.Add(documentosFormularios);
            visitaAction.Items.Add(avisoVisita);
            visitaAction.Items.Add(cartaDesignacaoRemocao);
            visitaAction.Items.Add(cartaCongregacao);
            visitaAction.Items.Add(programacaoVisita);
            visitaAction.Items.Add(programacaoAtividades);
            visitaAction.Items.Add(programacaoAnciaos);
            visitaAction.Items.Add(pautaAnciaos);
            visitaAction.Items.Add(relatorioVisita);
        }


        /// <summary>
        /// Reloads the configuration and runs the branch for the clicked item. Each item matches
        /// exactly one of the checks below.
        /// </summary>
        private void VisitaAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

            // These four checks are standalone ifs, separate from the else-if chain that starts at
            // documentosIniciais. None of their items appears in that chain.
            if (e.SelectedChoiceActionItem.Equals(avisoVisita))
            {
                GerarAvisoVisita(e);
            }

            if (e.SelectedChoiceActionItem.Equals(cartaDesignacaoRemocao))
                GerarCartaDesignacaoRemocao(e);

            if (e.SelectedChoiceActionItem.Equals(relatorioVisita))
                GerarRelatorioVisita(e);

            if (e.SelectedChoiceActionItem.Equals(pautaAnciaos))
                GerarPautaAnciaos(e);

            // Runs its generators with abrirArquivo false, so no single file opens, then opens the
            // visit folder once.
            if (e.SelectedChoiceActionItem.Equals(documentosIniciais))
            {
                GerarAvisoVisita(e, false);
                GerarAvisoVisita(e, false);
                GerarCartaCongregacao(e, false);

                
                UtilWin.ProcessStart(Util.DiretorioCongregacaoVisita(e.CurrentObject as Visita));
            }
            else if (e.SelectedChoiceActionItem.Equals(documentosFormularios))
            {
                // Anciãos is added only when AtividadesPeloRelatorio is set. This matches
                // OnActivated, which deactivates the programacaoAnciaos item otherwise.
                GerarProgramacaoVisita(e, false);
                GerarProgramacaoAtividades(e, false);
                if (config.AtividadesPeloRelatorio)
                    GerarProgramacaoAnciaos(e, false);
                UtilWin.ProcessStart(Util.DiretorioCongregacaoVisita(e.CurrentObject as Visita));
            }
            else if (e.SelectedChoiceActionItem.Equals(documentosGeral))
            {
                GerarAvisoVisita(e, false);
                GerarCartaCongregacao(e, false);
                // The generators return the PDF path, or null when their report is unset;
                // GerarProgramacaoAtividades also returns null in form mode. The appends below
                // skip nulls. Example with AtividadesPeloRelatorio true and all reports
                // configured: "Programação completa.pdf" holds the quadro, atividades and anciãos
                // pages in that order. With the flag false, viewPath and routinePath2 are null, so
                // "Quadro de anúncios.pdf" holds only the quadro pages.
                var routinePath = GerarProgramacaoVisita(e, false);
                var viewPath = GerarProgramacaoAtividades(e, false);
                var routinePath2 = config.AtividadesPeloRelatorio ? GerarProgramacaoAnciaos(e, false) : null;
                var finalPath = Util.DiretorioCongregacaoVisita(e.CurrentObject as Visita);
                // The merged file is created in the visit folder. The using block disposes the
                // processor before the folder is opened below.
                using (var processor = new PdfDocumentProcessor())
                {
                    processor.CreateEmptyDocument(Path.Combine(finalPath, config.AtividadesPeloRelatorio ? "Programação completa.pdf" : "Quadro de anúncios.pdf"));
                    if (routinePath != null)
                        processor.AppendDocument(routinePath);
                    if (viewPath != null)
                        processor.AppendDocument(viewPath);
                    if (routinePath2 != null)
                        processor.AppendDocument(routinePath2);
                }
                // Opens the folder, not the merged file, so the individual PDFs are visible next
                // to it.
                UtilWin.ProcessStart(finalPath);
            }
            else if (e.SelectedChoiceActionItem.Equals(cartaCongregacao))
            {
                GerarCartaCongregacao(e);
            }
            else if (e.SelectedChoiceActionItem.Equals(programacaoVisita))
            {
                GerarProgramacaoVisita(e);
            }
            else if (e.SelectedChoiceActionItem.Equals(programacaoAtividades))
            {
                GerarProgramacaoAtividades(e);
            }
            else if (e.SelectedChoiceActionItem.Equals(programacaoAnciaos))
            {
                GerarProgramacaoAnciaos(e);
            }
            else if (e.SelectedChoiceActionItem.Equals(relatorioSurdos))
            {
                GerarRelatorioSurdos(e);
            }
        }

        /// <summary>
        /// Exports the designation/removal report for the visit and returns its path, or null when
        /// the report is unset. Unlike GerarAvisoVisita, it has no try/catch here.
        /// </summary>
        private string GerarCartaDesignacaoRemocao(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;
            // The report receives a one-element array as its data source, not the bare object.
            Visita[] visitas = new[] { visita };

            var reportData = config.DesigncaoRemocao;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório de Designação e Remoção não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }
            // The target is the visit folder from Util.DiretorioCongregacaoVisita plus the
            // report's normalized DisplayName and ".pdf". A report shown as "Carta X" is written
            // to "<folder>/<normalized Carta X>.pdf", the same name on every run.
            string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, visitas, Application, true);

            if (abrirArquivo)
            {
                // Opens the file only when called alone. Combined runs pass false and open the
                // folder instead.
                UtilWin.ProcessStart(target, "");
                Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            return target;
        }

        /// <summary>
        /// Same export pattern, but wraps generation in try/catch. Any exception becomes an error
        /// toast and (false, null); success returns (true, path). The callers in this class ignore
        /// the returned tuple.
        /// </summary>
        private (bool success, string path) GerarAvisoVisita(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;

            var reportData = config.RelatorioAvisoVisita;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório do aviso da visita não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return (false, null);
            }
            try
            {
                string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
                VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, new[] { visita }, Application, true);

                if (abrirArquivo)
                {
                    UtilWin.ProcessStart(target, "");
                    Application.ShowViewStrategy.ShowMessage("Relatório gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
                }

                return (true, target);
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Top);
                return (false, null);
            }
        }

        /// <summary>
        /// Exports the final visit report. It returns nothing, so it cannot be part of a merge;
        /// errors are shown as a toast, as in GerarAvisoVisita.
        /// </summary>
        private void GerarRelatorioVisita(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;

            var reportData = config.RelatorioFinalVisita;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da visita não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return;
            }
            try
            {
                string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
                VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, new[] { visita }, Application, true);
                if (abrirArquivo)
                {
                    UtilWin.ProcessStart(target, "");
                    Application.ShowViewStrategy.ShowMessage("Relatório gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
                }
            }
            catch (Exception ex)
            {
                Application.ShowViewStrategy.ShowMessage(ex.Message, InformationType.Error, 10000, InformationPosition.Top);
                return;
            }
        }

        /// <summary>
        /// Builds the letter from the configured template text through the helper instance instead
        /// of a report export. The success toast appears even when abrirArquivo is false, so
        /// combined runs show it too.
        /// </summary>
        private string GerarCartaCongregacao(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;

            if (config.CartaAvisoCongregacao == null)
            {
                Application.ShowViewStrategy.ShowMessage("A 'Carta para os anciãos' não foi configurada! Abra a tela de configurações e informe a carta que deseja usar!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }
            // The helper decides the file location and returns the path, which is passed back for
            // opening.
            var path = visitaDocumentHelper.GerarCartaVisita(visita, config.CartaAvisoCongregacao.Template, Application);
            if (abrirArquivo)
                UtilWin.ProcessStart(path);
            Application.ShowViewStrategy.ShowMessage("Carta gerada com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            return path;
        }

        /// <summary>
        /// Exports the quadro schedule and returns its path. documentosGeral uses that path as the
        /// first document of the merge.
        /// </summary>
        private string GerarProgramacaoVisita(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;
            Visita[] visitas = new[] { visita };

            var reportData = config.Programacao;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da Programação do Quadro não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            // Runs before the export, so whatever GarantirPartes sets up on the visit is present
            // when the report reads it. The call happens only after the report check passes.
            PartesMeioSemanaController.GarantirPartes(Application, visita);
            string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, visitas, Application, true);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(target, "");
                Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            return target;
        }

        /// <summary>
        /// Works in two modes chosen by AtividadesPeloRelatorio: a PDF report when the flag is set,
        /// otherwise a fill-in form file produced by ProgramacaoAtividadesViewController.
        /// </summary>
        private string GerarProgramacaoAtividades(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;
            if (!config.AtividadesPeloRelatorio)
            {
                // In form mode, a file is generated and its path kept locally. The method still
                // returns null, so documentosGeral never tries to append this non-report file to
                // the merged PDF.
                string outro = CircuitManager.Controllers.ProgramacaoAtividadesViewController.GerarArquivo(Application, visita);
                if (abrirArquivo)
                {
                    // Refresh and the Explorer window run only when called alone. Combined runs
                    // only generate the file.
                    ObjectSpace.Refresh();
                    // The "/select," argument opens Explorer on the folder with the generated form
                    // highlighted, instead of opening the file itself.
                    Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{outro}\"") { UseShellExecute = true });
                    Application.ShowViewStrategy.ShowMessage("Formulário de informações da visita gerado! Envie para o coordenador do corpo de anciãos preencher e depois use Informações da Visita > Importar formulário preenchido.",
                        InformationType.Success, 10000, InformationPosition.Top);
                }
                return null;
            }

            // Report mode: the same export pattern as the other schedules, using
            // config.ProgramacaoAtividades.
            Visita[] visitas = new[] { visita };
            var reportData = config.ProgramacaoAtividades;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da Programação das Atividades não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, visitas, Application, true);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(target, "");
                Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            return target;
        }

        /// <summary>
        /// Exports the anciãos schedule. The combined branches call it only when
        /// AtividadesPeloRelatorio is set.
        /// </summary>
        private string GerarProgramacaoAnciaos(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;
            Visita[] visitas = new[] { visita };

            var reportData = config.ProgramacaoAnciaos;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da Programação dos Anciãos não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, visitas, Application, true);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(target, "");
                Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            return target;
        }

        /// <summary>
        /// Exports the elders' meeting agenda for the visit. Only the standalone pautaAnciaos item
        /// calls it.
        /// </summary>
        private string GerarPautaAnciaos(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;
            Visita[] visitas = new[] { visita };

            var reportData = config.PautaAnciaos;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da Pauta dos Anciãos não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, visitas, Application, true);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(target, "");
                Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            return target;
        }

        /// <summary>
        /// Exports the additional information for deaf congregations. Its data source is the array
        /// of AtividadeSurdo built from the visit, not the visit itself.
        /// </summary>
        private string GerarRelatorioSurdos(SingleChoiceActionExecuteEventArgs e, bool abrirArquivo = true)
        {
            var visita = e.CurrentObject as Visita;

            // The activity figures are computed before the configuration check, so the catalog
            // lookups run even when the report turns out to be unset.
            var atividadesSurdos = GerarAtividadesSurdos(visita);

            var reportData = config.InformacaoAdicionalSurdo;
            if (reportData == null)
            {
                Application.ShowViewStrategy.ShowMessage("O relatório da Programação dos Anciãos não foi configurado! Abra a tela de configurações e informe o relatório!", InformationType.Warning, 10000, InformationPosition.Top);
                return null;
            }

            string target = Path.Combine(Util.DiretorioCongregacaoVisita(visita), $"{Util.NormalizeFilename(reportData.DisplayName)}.pdf");
            VisitaDocumentHelper.ReportToFile(ReportDataProvider.GetReportStorage(Application.ServiceProvider), reportData, target, atividadesSurdos, Application, true);

            if (abrirArquivo)
            {
                UtilWin.ProcessStart(target, "");
                Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
            }
            return target;
        }

        /// <summary>
        /// Builds one AtividadeSurdo with a constructor call instead of through the object space.
        /// It fills pairs of general and deaf figures looked up by catalog description. The two
        /// school totals have only a general value, and the studies and territory fields have only
        /// a deaf value. The single-item array is the report's data source.
        /// </summary>
        private AtividadeSurdo[] GerarAtividadesSurdos(Visita visita)
        {
            var atividade = new AtividadeSurdo
            {
                Visita = visita,

                MediaGeralReuniaoMeioSemana = GetAtividadeValue(visita, "Média reunião no meio da semana"),
                MediaSurdosReuniaoMeioSemana = GetAtividadeSurdoValue(visita, "Média reunião no meio da semana"),

                MediaGeralReuniaoFimDeSemana = GetAtividadeValue(visita, "Média reunião no fim de semana"),
                MediaSurdosReuniaoFimDeSemana = GetAtividadeSurdoValue(visita, "Média reunião no fim de semana"),

                QuantidadePublicadoresGeral = GetAtividadeValue(visita, "Média de publicadores"),
                QuantidadePublicadoresSurdos = GetAtividadeSurdoValue(visita, "Média de publicadores"),

                QuantidadePioneirosRegularesGeral = GetAtividadeValue(visita, "Total de pioneiros regulares"),
                QuantidadePioneirosRegularesSurdos = GetAtividadeSurdoValue(visita, "Total de pioneiros regulares"),

                QuantidadeServosMinisteriaisGeral = GetAtividadeValue(visita, "Total de servos"),
                QuantidadeServosMinisteriaisSurdos = GetAtividadeSurdoValue(visita, "Total de servos"),

                QuantidadeAncioesGeral = GetAtividadeValue(visita, "Total de anciãos"),
                QuantidadeAncioesSurdos = GetAtividadeSurdoValue(visita, "Total de anciãos"),

                QuantidadeFormadosEBCC = GetAtividadeValue(visita, "Formados na EBCC"),
                QuantidadeFormadosEER = GetAtividadeValue(visita, "Formados na EER"),

                QuantidadePioneirosEspeciaisGeral = GetAtividadeValue(visita, "Total de pioneiros especiais"),
                QuantidadePioneirosEspeciaisSurdos = GetAtividadeSurdoValue(visita, "Total de pioneiros especiais"),

                QuantidadeEstudantesBibliaSurdosNativos = GetAtividadeSurdoValue(visita, "Média de estudos bíblicos"),

                QuantidadeSurdosNativosTerritorio = GetAtividadeSurdoValue(visita, "Quantidade de surdos/nativos no território"),
                QuantidadeEnderecosSurdosNativos = GetAtividadeSurdoValue(visita, "Quantidade de endereços de surdos/nativos cadastrados"),
            };
            // Wrapped in an array because ReportToFile receives a collection as the data source.
            return new[] { atividade };
        }

        /// <summary>Resolve o grupo do catálogo de uma atividade pelo texto.</summary>
        private static string GrupoDoCatalogo(string atividade)
            => CatalogoAtividades.Grupos.FirstOrDefault(g => g.Atividades.Any(a => a.Descricao == atividade))?.Descricao;

        /// <summary>
        /// Finds the catalog group whose activities include this exact description and reads the
        /// general value for it. If no group matches, the group is null and is passed to
        /// CatalogoAtividades.Valor as is.
        /// </summary>
        private double GetAtividadeValue(Visita visita, string name)
            => CatalogoAtividades.Valor(visita, GrupoDoCatalogo(name), name);

        /// <summary>
        /// Same lookup as GetAtividadeValue, but reads the deaf-specific value through
        /// CatalogoAtividades.ValorSurdo.
        /// </summary>
        private double GetAtividadeSurdoValue(Visita visita, string name)
            => CatalogoAtividades.ValorSurdo(visita, GrupoDoCatalogo(name), name);

        /// <summary>
        /// Makes the view's current object the report's data source.
        /// </summary>
        private void ReportsDataSourceHelper_ReportVisita(object sender, DevExpress.ExpressApp.ReportsV2.CustomSetupReportDataSourceEventArgs e)
        {
            e.Report.DataSource = base.View.CurrentObject;
        }

        /// <summary>
        /// Makes the Serie of the current visit the report's data source, instead of the visit.
        /// </summary>
        private void ReportsDataSourceHelper_ReportSerie(object sender, DevExpress.ExpressApp.ReportsV2.CustomSetupReportDataSourceEventArgs e)
        {
            e.Report.DataSource = (base.View.CurrentObject as Visita).Serie;
        }

        /// <summary>
        /// Runs each time the controller is activated for a Visita detail view. It attaches the
        /// handler and adapts the menu to the current configuration.
        /// </summary>
        protected override void OnActivated()
        {
            base.OnActivated();
            // Perform various tasks depending on the target View.
            visitaAction.Execute += VisitaAction_Execute;
            config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            // A null configuration counts as not managing deaf congregations. The Contains check
            // keeps repeated activations from adding the item twice.
            if (config?.GerenciarSurdos == true)
            {
                if (!visitaAction.Items.Contains(relatorioSurdos))
                    visitaAction.Items.Add(relatorioSurdos);
            }
            else if (config?.GerenciarSurdos != true)
                visitaAction.Items.Remove(relatorioSurdos);

            // With no configuration this is false, so the menu falls into form mode.
            bool atividadesPeloRelatorio = config?.AtividadesPeloRelatorio == true;
            // The caption follows the mode that GerarProgramacaoAtividades will use.
            programacaoAtividades.Caption = atividadesPeloRelatorio ? "Programação da Visita (Atividades)" : "Informações da Visita (formulário)";
            // Active is a keyed list of conditions, and the item shows only while all its keys are
            // true. Setting the "Formulario" key to false hides the anciãos schedule in form mode.
            programacaoAnciaos.Active["Formulario"] = atividadesPeloRelatorio;
            documentosFormularios.Caption = atividadesPeloRelatorio
                ? "Gerar Formulários (Quadro, Atividades, Anciãos)" : "Gerar Formulários (Quadro e Informações da Visita)";
        }
        /// <summary>
        /// Only calls the base implementation.
        /// </summary>
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
        }
        /// <summary>
        /// Detaching here matters because OnActivated attaches on every activation. Without it, a
        /// reused controller would run each generator once per extra subscription.
        /// </summary>
        protected override void OnDeactivated()
        {
            // Unsubscribe from previously subscribed events and release other references and resources.
            visitaAction.Execute -= VisitaAction_Execute;
            base.OnDeactivated();
        }
    }
}
