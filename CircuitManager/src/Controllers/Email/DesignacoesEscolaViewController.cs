/*
 * Adds a "Designações" toolbar action to TurmaDesignacao views that renders the configured school
 * assignment report once per selected assignment that has a first assignee. It saves each one as a
 * PDF in the focused record's class folder. The handler checks the report configuration, builds a
 * file name per assignee, and calls DesignacaoEscola to load, bind and export the report.
 * OnActivated and OnDeactivated subscribe and remove the handler, so the action only responds
 * while the controller is active.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraReports.UI;
using Util = CircuitManager.Module.Helpers.Util;

namespace CircuitManager.Controllers.Email;

public class DesignacoesEscolaViewController : ViewController
{
  private SimpleAction designacoesAction;
  
  public DesignacoesEscolaViewController()
  {
    TargetObjectType = typeof (TurmaDesignacao);
    TargetViewType = ViewType.Any;
    
    // Independent selection keeps the action available with no rows selected, and the criteria
    // disables it for objects not yet saved.
    designacoesAction = new(this, "designacoesEscolaAction", DevExpress.Persistent.Base.PredefinedCategory.Edit)
    {
      Caption = "Designações",
      ImageName = "BO_Category",
      SelectionDependencyType = SelectionDependencyType.Independent,
      TargetObjectsCriteria = "not IsNewObject(This)",
      PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
    };
  }

  private void DesignacoesAction_Execute(object sender, SimpleActionExecuteEventArgs e)
  {
    var designacao = e.CurrentObject as TurmaDesignacao;
    // Without a focused record the handler returns before any check or file is made.
    if (designacao == null) return;
    // All PDFs in one run share the focused record's class folder.
    var diretorio = Util.DiretorioEscolaTurma(designacao.Turma);
    var items = e.SelectedObjects;
    var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

    if (config.RelatorioEscolaDesignacao == null)
    {
      Application.ShowViewStrategy.ShowMessage(
        "O relatório de Designações da Escola não foi configurado! Abra a tela de configurações e informe o relatório!",
        InformationType.Warning, 10000,
        InformationPosition.Top);
      return;
    }

    // A new set per execution means repeats are only detected within one click, and the
    // case-insensitive comparer treats names differing only in letter case as the same name.
    var usados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var item in items)
    {
      var d = item as TurmaDesignacao;
      // Only the first assignee drives the file name, and assignments without one produce no file.
      if (d.Designado1 == null) continue;
      // The file name comes from the assignee's name; repeated names in the same run get a
      // numbered suffix so each assignment keeps its own file.
      var filename = Util.PdfSemRepetir(diretorio, "Designação - " + Util.NormalizeFilename(d.Designado1.Nome), usados);
      DesignacaoEscola(d, config.RelatorioEscolaDesignacao, filename);
    }

    // Explorer opens even when no file was written.
    System.Diagnostics.Process.Start("explorer.exe", diretorio);

    Application.ShowViewStrategy.ShowMessage("Documento(s) gerado(s) com sucesso!", InformationType.Success, 10000,
      InformationPosition.Top);
  }

  /// <summary>
  /// Loads the stored report definition through the application's report storage and binds it to a
  /// one-element array, so the report renders this single assignment only. It exports to the given
  /// path with editable fields kept as PDF form fields, and returns that same path.
  /// </summary>
  private string DesignacaoEscola(TurmaDesignacao designacao, ReportDataV2 reportData , string filename)
  {
    var storage = DevExpress.ExpressApp.ReportsV2.ReportDataProvider.GetReportStorage(Application.ServiceProvider);
    XtraReport report = storage.LoadReport(reportData);
    report.DataSource = new object[] { designacao };

    ReportHelper.ExportIOToPdf(report, filename, new DevExpress.XtraPrinting.PdfExportOptions
      {
        ExportEditingFieldsToAcroForms = true
      },
      Application);

    return filename;
  }

  protected override void OnActivated()
  {
    base.OnActivated();
    designacoesAction.Execute += DesignacoesAction_Execute;
  }

  protected override void OnViewControlsCreated()
  {
    base.OnViewControlsCreated();
  }

  protected override void OnDeactivated()
  {
    // Unsubscribe from previously subscribed events.
    designacoesAction.Execute -= DesignacoesAction_Execute;
    // Base deactivation runs after the handler is removed.
    base.OnDeactivated();
  }
}
