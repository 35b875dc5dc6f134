/*
 * Adds two record actions to AssembleiaParte views that prepare email drafts for congregations and
 * open them in an inbox window. The notice action collects every record of the same part in the
 * same starting year and fills a notice with the first one or two dates, places and
 * representatives. It then renders the configured report to a PDF in the assembly folder, and can
 * add a merged letter. The letter action attaches only the merged letter. Both actions first show
 * a modal dialog that picks the letter, the email template and the recipients, and cancelling it
 * stops before any file is written.
 */
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.Eventos;
using CircuitManager.Module.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ReportsV2;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.XtraEditors;
using DevExpress.XtraRichEdit;
using DevExpress.XtraScheduler.UI;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mime;
using System.Windows.Forms;
using DevExpressUtil = CircuitManager.Helpers.UtilWin;

namespace CircuitManager.Controllers.Email;
public class EmailAssembleiaAvisoViewController : ViewController
{
    SimpleAction avisoAction;
    SimpleAction cartaAssembleiaAction;
    public EmailAssembleiaAvisoViewController()
    {
        // Limits the controller to views whose object type is AssembleiaParte.
        TargetObjectType = typeof(AssembleiaParte);

        // The action needs exactly one selected object, and the criteria disable it for records
        // not yet saved.
        avisoAction = new SimpleAction(this, "assembleiaParteAvisoAction", PredefinedCategory.RecordActions)
        {
            Caption = "Aviso da Assembleia",
            ImageName = "BO_Contract",
            PaintStyle = ActionItemPaintStyle.Image,
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            TargetObjectsCriteria = "not IsNewObject(This)"
        };
        avisoAction.Execute += AvisoAction_Execute;

        cartaAssembleiaAction = new SimpleAction(this, "cartaAssembleiaAction", PredefinedCategory.RecordActions)
        {
            Caption = "Carta da Assembleia",
            ImageName = "BO_Document",
            PaintStyle = ActionItemPaintStyle.Image,
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            TargetObjectsCriteria = "not IsNewObject(This)"
        };
        cartaAssembleiaAction.Execute += CartaAction_Execute;
    }

    /// <summary>
    /// Builds a notice PDF and opens one draft addressed to the chosen congregations, with the
    /// notice attached and an optional letter before it.
    /// </summary>
    void AvisoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        // Assumes a Configuracao record exists and uses the first one returned.
        var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault()!;
        if (e.CurrentObject is not AssembleiaParte assembleiaParte)
            return;

        // Loads every AssembleiaParte and keeps those whose assembly has the same AnoInicial and
        // whose Parte has the same Oid, the current record included. Sorting by Data puts the
        // earliest in slot 1. For example, with sessions on a later and an earlier date, the
        // earlier one fills Data1 and the later one fills Data2, and any third record is ignored.
        var todosOsAtraso = ObjectSpace.GetObjects<AssembleiaParte>()
            .Where(w => w.Assembleia!.AnoInicial == assembleiaParte.Assembleia!.AnoInicial && w.Parte!.Oid == assembleiaParte.Parte.Oid)
            .OrderBy(s => s.Data)
            .ToArray();
        if (todosOsAtraso.Length == 0)
            return;

        var publicidadeAtraso = new AvisoAssembleia()
        {
            Data1 = todosOsAtraso[0].Data,
            Local1 = todosOsAtraso[0].Local,
            Representante1 = todosOsAtraso[0].Assembleia!.Representante,
            Assinatura = assembleiaParte.Assembleia!.Circuito!.SupteCircuito + " " + assembleiaParte.Assembleia!.Circuito!.Descricao,
            Path = Util.DiretorioAssembleia(assembleiaParte, assembleiaParte.Parte.Descricao),
        };

        // With only one matching record, Data2, Local2 and Representante2 keep their default
        // values.
        if (todosOsAtraso.Length > 1)
        {
            publicidadeAtraso.Data2 = todosOsAtraso[1].Data;
            publicidadeAtraso.Local2 = todosOsAtraso[1].Local;
            publicidadeAtraso.Representante2 = todosOsAtraso[1].Assembleia!.Representante;
        }


        // No letter is preselected and none is required, so the user can send the notice alone. A
        // null result means the dialog was cancelled.
        var envio = EscolherEnvio("Aviso da Assembleia", config, assembleiaParte, null, false);
        if (envio is null)
            return;

        // GerarAviso returns false when no report is configured, and it has already shown the
        // error message.
        var (pathAviso, avisoGerado) = GerarAviso(config, publicidadeAtraso);
        if (!avisoGerado)
            return;

        var draftList = new List<EmailDraft>();
        var draft = new EmailDraft
        {
            Name = assembleiaParte.Parte.Descricao,
            Destinations = envio.Value.Selecionadas.Select(s => $"{config.CodigoPais}{s.Numero}@congregacoes.example").ToArray(),
            Files = new(),
        };
        draft.Subject = envio.Value.ModeloEmail.Name;
        // The template is mail-merged against the current AssembleiaParte, and the result is used
        // as HTML.
        draft.Body = DocumentHelper.MailMergeToHtml(envio.Value.ModeloEmail.Template, assembleiaParte);

        // When a letter is chosen, it is added before the notice, so it is the first attachment.
        if (envio.Value.Carta is not null)
        {
            var pathCarta = GerarCartaAssembleia(envio.Value.Carta, assembleiaParte);
            draft.Files.Add(new EmailAttachment(pathCarta));
            
        }
        draft.Files.Add(new EmailAttachment(pathAviso));
        draftList.Add(draft);

        // The inbox opens maximized and without blocking, and receives its single draft after it
        // is shown.
        var inboxForm = new InboxForm()
        {
            WindowState = FormWindowState.Maximized,
        };
        inboxForm.Show();
        inboxForm.SetDrafts(draftList);
    }

    /// <summary>
    /// Opens one draft with only the merged letter attached.
    /// </summary>
    void CartaAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault()!;
        if (e.CurrentObject is not AssembleiaParte assembleiaParte)
            return;

        // Preselects the configured letter and marks a letter as required. The null-forgiving use
        // of Carta below depends on the dialog returning a letter in this mode.
        var envio = EscolherEnvio("Carta da Assembleia", config, assembleiaParte, config.AvisoAssembleiaCarta, true);
        if (envio is null)
            return;

        var draftList = new List<EmailDraft>();
        var draft = new EmailDraft
        {
            Name = assembleiaParte.Parte.Descricao,
            Destinations = envio.Value.Selecionadas.Select(s => $"{config.CodigoPais}{s.Numero}@congregacoes.example").ToArray(),
        };
        draft.Subject = envio.Value.ModeloEmail.Name;
        draft.Body = DocumentHelper.MailMergeToHtml(envio.Value.ModeloEmail.Template, assembleiaParte);

        var pathCarta = GerarCartaAssembleia(envio.Value.Carta!, assembleiaParte);
        draft.Files.Add(new EmailAttachment(pathCarta));


        draftList.Add(draft);

        var inboxForm = new InboxForm()
        {
            WindowState = FormWindowState.Maximized,
        };
        inboxForm.Show();
        inboxForm.SetDrafts(draftList);
    }

    (string path, bool gerado) GerarAviso(Configuracao config, AvisoAssembleia avisoAssembleia)
    {
        // Returns an empty path with false when no report is configured, so the caller can stop
        // without attaching anything.
        if (config.RelatorioAvisoAssembleia is null)
        {
            Application!.ShowViewStrategy.ShowMessage("O relatório S-317 não foi configurado! Abra a tela de configurações e informe o relatório!",
                InformationType.Error, 10000, InformationPosition.Top);
            return (string.Empty, false);
        }
        return (GerarRelatorio(avisoAssembleia, config.RelatorioAvisoAssembleia), true);
    }

    /// <summary>
    /// Writes the report to the notice's folder, named after the normalized report display name.
    /// The notice is passed as a one-element data source.
    /// </summary>
    string GerarRelatorio(AvisoAssembleia avisoAssembleia, ReportDataV2 reportData)
    {
        string entryName = CircuitManager.Module.Helpers.Util.NormalizeFilename(reportData.DisplayName);
        var reportStorage = ReportDataProvider.GetReportStorage(Application!.ServiceProvider);
        var pasta = avisoAssembleia.Path;
        var pathPdf = Path.Combine(pasta, $"{entryName}.pdf");
        VisitaDocumentHelper.ReportToFile(reportStorage, reportData, pathPdf, [avisoAssembleia], Application!, true);
        return pathPdf;
    }

    /// <summary>
    /// Writes the merged letter into the same folder as the notice, named after the normalized
    /// assembly theme plus .pdf.
    /// </summary>
    string GerarCartaAssembleia(Carta carta, AssembleiaParte assembleiaParte)
    {
        var pasta = Util.DiretorioAssembleia(assembleiaParte, assembleiaParte.Parte.Descricao);
        var filename = Path.Combine(pasta, CircuitManager.Module.Helpers.Util.NormalizeFilename(assembleiaParte.Assembleia!.Tema) + ".pdf");
        DocumentHelper.MailMerge(assembleiaParte, carta.Template, filename, Application!);
        return filename;
    }

    (Carta? Carta, ModeloEmail ModeloEmail, IReadOnlyList<Congregacao> Selecionadas)?
        EscolherEnvio(
            string titulo,
            Configuracao config,
            AssembleiaParte assembleiaParte,
            Carta? carta,
            bool cartaObrigatoria
        )
    {
        // Only letters and email templates whose DataTypeName is the full AssembleiaParte type
        // name are offered, sorted by name.
        var model = ObjectSpace.GetObjects<Carta>()
            .Where(w =>w.DataTypeName == "CircuitManager.Module.BusinessObjects.Eventos.AssembleiaParte")
            .OrderBy(o => o.Name)
            .ToList();
        var modelMail = ObjectSpace.GetObjects<ModeloEmail>()
            .Where(w => w.DataTypeName == "CircuitManager.Module.BusinessObjects.Eventos.AssembleiaParte")
            .OrderBy(o => o.Name)
            .ToList();

        // Só congregações do mesmo circuito da assembleia
        var todasDoCircuito = ObjectSpace.GetObjects<Congregacao>()
            .Where(w => w.Ativa && w.Circuito?.Oid == assembleiaParte.Assembleia?.Circuito?.Oid)
            .ToList();

        // Somente as congregações da mesma parte
        var naParte = todasDoCircuito.Where(w => w.Parte?.Oid == assembleiaParte.Parte?.Oid).ToList();

        // The dialog gets the active congregations of this part and, separately, the rest of the
        // circuit, found with Except. Its results are read before the using block disposes it.
        using var frm = new EnvioAssembleiaForm(
            titulo + " - " + assembleiaParte.Parte?.Descricao,
            model,
            carta,
            cartaObrigatoria,
            modelMail,
            config.AvisoAssembleiaEmail,
            naParte,
            todasDoCircuito.Except(naParte)
            );

        // Any result other than OK, such as closing the window, counts as cancel.
        if (frm.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            return null;

        return (frm.Carta, frm.ModeloEmail, frm.Selecionadas);
    }

    /// <summary>
    /// Loads the stored report, binds the given objects, and exports them to PDF with editable
    /// fields kept as AcroForm fields. When abrirArquivo is true, it also opens the file and shows
    /// a success message.
    /// </summary>
    void ShowReportStorage(ReportDataV2 reportData, string filename, BaseObject[] objects, bool abrirArquivo = true)
    {
        var reportStorage = ReportDataProvider.GetReportStorage(Application.ServiceProvider);
        var xtraReport = reportStorage.LoadReport(reportData);
        xtraReport.DataSource = objects;
        ReportHelper.ExportIOToPdf(xtraReport, filename, new DevExpress.XtraPrinting.PdfExportOptions()
        {
            ExportEditingFieldsToAcroForms = true
        }, Application);

        if (abrirArquivo)
        {
            DevExpressUtil.ProcessStart(filename, "");
            Application.ShowViewStrategy.ShowMessage("Aviso gerado com sucesso!",
                InformationType.Success, 10000, InformationPosition.Top);
        }
    }

    void ReportsDataSourceHelper_ReportVisita(object? sender, CustomSetupReportDataSourceEventArgs e)
    {
        // Uses the view's current object as the report data source.
        e.Report.DataSource = View.CurrentObject;
    }

    void ReportsDataSourceHelper_ReportSerie(object? sender, CustomSetupReportDataSourceEventArgs e)
    {
        // Uses the Serie of the current Visita as the report data source.
        e.Report.DataSource = (View.CurrentObject as Visita)!.Serie;
    }

    /// <summary>
    /// The lifecycle overrides only call the base class, and no handlers are attached or detached
    /// here.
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
