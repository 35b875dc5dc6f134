/*
 * Adds a "Gerar Emails" action to list views of ReuniaoAnualParteProgramaDesignacao that builds
 * email drafts for the selected assignments and shows them in a maximized InboxForm. It first
 * requires the configured PastaPreDiscursos folder to exist. It then passes the report storage,
 * the selected assignments that have an assignee, the configuration and the application to
 * EmailEventoHelper.CreateEmails, which returns the drafts. The handler is subscribed once in the
 * constructor and is never removed; the designer container is created in InitializeComponent and
 * released in Dispose.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CircuitManager.Forms;
using CircuitManager.Helpers;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.RAP;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.BaseImpl;

namespace CircuitManager.Controllers.Email;

public class EmailReuniaoAnualAssembleiaViewController : ViewController
{
  private SimpleAction designacaoReuniaoAnualAction;
  private System.ComponentModel.IContainer components;

  public EmailReuniaoAnualAssembleiaViewController()
  {
    InitializeComponent();

    TargetObjectType = typeof(ReuniaoAnualParteProgramaDesignacao);
    TargetViewType = ViewType.ListView;

    // Independent selection keeps the button enabled with nothing selected; in that case the
    // filter below matches no rows and an empty draft list is shown.
    designacaoReuniaoAnualAction = new(this, "designacaoReuniaoAnualAction", DevExpress.Persistent.Base.PredefinedCategory.RecordsNavigation)
    {
      Caption = "Gerar Emails",
      ImageName = "outlook",
      SelectionDependencyType = SelectionDependencyType.Independent,
      PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
    };

    designacaoReuniaoAnualAction.Execute += DesignacaoAction_Execute;
  }

  private void DesignacaoAction_Execute(object sender, SimpleActionExecuteEventArgs e)
  {
    var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

    // Directory.Exists returns false for a null or empty path as well as for a missing folder, so
    // an unset setting also stops here.
    if (!Directory.Exists(config.PastaPreDiscursos))
    {
      Application.ShowViewStrategy.ShowMessage(
        "A pasta de discursos não foi configurada! Abra a tela de configurações e informe a pasta de discursos!",
        InformationType.Error, 3000);

      // Explorer is still started with the configured path before returning.
      System.Diagnostics.Process.Start("explorer.exe", config.PastaPreDiscursos);

      return;
    }

    // Selected rows are reduced to their Oid keys, which requires every selected object to derive
    // from BaseObject.
    var ids = e.SelectedObjects.Cast<BaseObject>().Select(s => s.Oid).ToArray();

    // Rows are fetched again from this controller's object space and matched by key, keeping only
    // those with an assignee. The Where is lazy, so the filter runs when CreateEmails enumerates
    // it.
    var designacoes = ObjectSpace.GetObjects<ReuniaoAnualParteProgramaDesignacao>()
      .Where(w => w.Designado != null && ids.Contains(w.Oid));

    var inbox = new InboxForm
    {
      WindowState = System.Windows.Forms.FormWindowState.Maximized
    };

    // The inbox appears before CreateEmails runs, so it is already visible while the drafts are
    // generated.
    inbox.Show();

    var emailDrafts =
      EmailEventoHelper.CreateEmails(DevExpress.ExpressApp.ReportsV2.ReportDataProvider.GetReportStorage(Application.ServiceProvider), designacoes, config, Application);

    inbox.SetDrafts(emailDrafts);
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
    if (disposing && (components != null))
    {
      components.Dispose();
    }

    base.Dispose(disposing);
  }

  #region Component Designer generated code
  /// <summary> 
  /// Required method for Designer support - do not modify 
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
    components = new System.ComponentModel.Container();
  }

  #endregion
}
