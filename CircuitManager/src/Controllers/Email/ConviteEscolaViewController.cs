/*
 * Adds a "Convites" toolbar action to TurmaPioneiro views that mail-merges the configured school
 * invitation letter into one PDF per selected record that has a student. The files go into the
 * school folder of the focused record's class. The constructor builds the action, OnActivated
 * subscribes its handler and OnDeactivated removes it, so the action only responds while the
 * controller is active. The handler stops with a warning when no letter is configured; otherwise
 * it writes the files, opens the folder in Explorer and shows a success message.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.BaseImpl;
using Util = CircuitManager.Module.Helpers.Util;

namespace CircuitManager.Controllers.Email;

public class ConviteEscolaViewController : ViewController
{
  private SimpleAction convitesAction;
  
  public ConviteEscolaViewController()
  {
    TargetObjectType = typeof (TurmaPioneiro);
    TargetViewType = ViewType.Any;
    
    // Independent selection keeps the action available with no rows selected, while the criteria
    // disables it for objects not yet saved.
    convitesAction = new(this, "convitesEscolaAction", DevExpress.Persistent.Base.PredefinedCategory.Edit)
    {
      Caption = "Convites",
      ImageName = "BO_Category",
      SelectionDependencyType = SelectionDependencyType.Independent,
      TargetObjectsCriteria = "not IsNewObject(This)",
      PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
    };
  }

  private void ConvitesAction_Execute(object sender, SimpleActionExecuteEventArgs e)
  {
    var pioneiro = e.CurrentObject as TurmaPioneiro;
    // Nothing happens without a focused record, even if other rows are selected.
    if (pioneiro == null) return;
    // Every selected record's PDF goes to the focused record's class folder, not to each record's
    // own class.
    var diretorio = Util.DiretorioEscolaTurma(pioneiro.Turma);
    var items = e.SelectedObjects;
    var config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

    if (config.CartaEscola == null)
    {
      Application.ShowViewStrategy.ShowMessage(
        "A Carta Convite da Escola não foi configurada! Abra a tela de configurações e informe a carta!",
        InformationType.Warning, 10000,
        InformationPosition.Top);
      return;
    }

    foreach (var item in items)
    {
      var p = item as TurmaPioneiro;
      // Records without a student produce no file and are skipped silently.
      if (p.Aluno == null) continue;
      var filename = Path.Combine(diretorio, "Carta Convite - " + Util.NormalizeFilename(p.Aluno.Nome) + ".pdf");
      DocumentHelper.MailMerge(p, config.CartaEscola.Template, filename, Application);
    }

    // Explorer opens even when every record was skipped and no file was written.
    System.Diagnostics.Process.Start("explorer.exe", diretorio);
    
    Application.ShowViewStrategy.ShowMessage("Documento(s) gerado(s) com sucesso!", InformationType.Success, 10000, InformationPosition.Top);
  }

  protected override void OnActivated()
  {
    base.OnActivated();
    convitesAction.Execute += ConvitesAction_Execute;
  }

  protected override void OnViewControlsCreated()
  {
    base.OnViewControlsCreated();
  }

  protected override void OnDeactivated()
  {
    // Unsubscribe from previously subscribed events.
    convitesAction.Execute -= ConvitesAction_Execute;
    base.OnDeactivated();
  }
}
