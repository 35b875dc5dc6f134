/*
 * Adds a "Gerar Emails" choice action to Turma views with two operations: invitation letters for
 * the class's students or assignment sheets for its designees. Either branch groups the records by
 * recipient through Destino, builds one EmailDraft per recipient, and attaches freshly generated
 * PDFs written into the class's school folder. The drafts are then handed to a maximized
 * InboxForm. The config field is loaded in OnActivated and reloaded at each execution; Destino
 * reads it, so it has to be set before any grouping runs. The handler is subscribed once in the
 * constructor and is never removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CircuitManager.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.BusinessObjects.ESP;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.BaseImpl;
using DevExpress.XtraReports.UI;
using Util = CircuitManager.Module.Helpers.Util;

namespace CircuitManager.Controllers.Email;

public class EmailEscolaViewController : ViewController
{
  private SingleChoiceAction escolaAction;
  private ChoiceActionItem conviteAction;
  private ChoiceActionItem designacaoAction;
  private Configuracao config;
  private System.ComponentModel.IContainer components;
  
  public EmailEscolaViewController()
  {
    TargetObjectType = typeof (Turma);
    TargetViewType = ViewType.Any;

    // ItemIsOperation makes each item run the handler immediately instead of acting as a
    // persistent selection, and one selected Turma is required.
    escolaAction = new SingleChoiceAction(this, "emailTurmaAction", DevExpress.Persistent.Base.PredefinedCategory.Edit)
    {
      Caption = "Gerar Emails",
      ImageName = "outlook",
      ItemType = SingleChoiceActionItemType.ItemIsOperation,
      SelectionDependencyType = SelectionDependencyType.RequireSingleObject
    };

    conviteAction = new ChoiceActionItem("Convite da Escola", null)
    {
      ImageName = "BO_Task"
    };

    designacaoAction = new ChoiceActionItem("Designações da Escola", null)
    {
      ImageName = "BO_Task"
    };

    escolaAction.Items.Add(conviteAction);
    escolaAction.Items.Add(designacaoAction);
    escolaAction.Execute += ConviteAction_Execute;
  }

  private void ConviteAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
  {
    // Reloaded so the templates and Destino use the current configuration rather than the one read
    // at activation.
    config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();

    var turma = e.CurrentObject as Turma;
    var fullPath = Util.DiretorioEscolaTurma(turma);
    var storage = DevExpress.ExpressApp.ReportsV2.ReportDataProvider.GetReportStorage(Application.ServiceProvider);

    var emailDrafts = new List<EmailDraft>();


    // The chosen item is compared with the instances created in the constructor, so only those two
    // items trigger a branch.
    if (e.SelectedChoiceActionItem.Equals(conviteAction))
    {
      // The key is a value tuple (name, address), so students whose Destino gives equal pairs, for
      // example the same congregation, share one draft.
      var convites = turma.Alunos
        .Where(aluno => aluno.Aluno != null)
        .GroupBy(aluno => Destino(aluno.Aluno))
        .Select(grupo => new
        {
          Destino = grupo.Key,
          Alunos = grupo.ToList()
        })
        .ToList();

      foreach (var convite in convites)
      {
        var emailDraft = new EmailDraft
        {
          Name = convite.Destino.Item1,
          Destinations = convite.Destino.Item2 == null ? [] : [convite.Destino.Item2],
          Files = []
        };

        // Subject and Body are reassigned on each pass, so the draft keeps the text merged from
        // the group's last student, while attachments accumulate one letter per student.
        foreach (var aluno in convite.Alunos)
        {
          var modelo = config.EmailEscola;
          emailDraft.Subject = modelo.Name;
          emailDraft.Body = DocumentHelper.MailMergeToHtml(modelo.Template, aluno);

          emailDraft.Files.Add(new EmailAttachment(
            DocumentHelper.MailMerge(
              aluno,
              config.CartaEscola.Template,
              Path.Combine(fullPath, "Carta Convite - " + Util.NormalizeFilename(aluno.Aluno.Nome) + ".pdf"),
              Application)));
        }

        emailDrafts.Add(emailDraft);
      }
    }

    if (e.SelectedChoiceActionItem.Equals(designacaoAction))
    {
      // Grouping uses only the first assignee; assignments without one are left out.
      var designacoes = turma.Designados
        .Where(x => x.Designado1 != null)
        .GroupBy(designacao =>
          Destino(designacao.Designado1))
        .Select(grupo => new
        {
          Destino = grupo.Key,
          Designacoes = grupo.Select(s => (Designado: s.Designado1, Designacao: s)).ToList()
        })
        .ToList();

      // Repeated names in the same run get a numbered suffix, as in the "Designações" action, so
      // each assignment keeps its own file.
      var usados = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      // The set of used names spans all recipients in this run, so suffixes stay unique across
      // drafts.
      foreach (var designacao in designacoes)
      {
        var emailDraft = new EmailDraft
        {
          Name = designacao.Destino.Item1,
          Destinations = designacao.Destino.Item2 == null ? [] : [designacao.Destino.Item2],
          Files = []
        };

        // As with invitations, the body ends up merged from the group's last assignment and each
        // assignment adds one PDF.
        foreach (var item in designacao.Designacoes)
        {
          var modelo = config.EmailEscolaDesignacao;
          emailDraft.Subject = modelo.Name;
          emailDraft.Body = DocumentHelper.MailMergeToHtml(modelo.Template, item.Designacao);

          emailDraft.Files.Add(new EmailAttachment(
            DesignacaoEscola(
              item.Designacao,
              config.RelatorioEscolaDesignacao,
              Util.PdfSemRepetir(fullPath, "Designação - " + Util.NormalizeFilename(item.Designado.Nome), usados))));
        }

        emailDrafts.Add(emailDraft);
      }
    }

    var inbox = new InboxForm
    {
      WindowState = System.Windows.Forms.FormWindowState.Maximized
    };

    // The form is shown before the drafts are loaded into it.
    inbox.Show();
    inbox.SetDrafts(emailDrafts);
  }

  /// <summary>
  /// Loads the stored report, binds it to this assignment alone, exports it with editable fields as
  /// PDF form fields, and returns the path so it can be wrapped as an attachment.
  /// </summary>
  private string DesignacaoEscola(TurmaDesignacao designacao, ReportDataV2 reportData, string filename)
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

  /// <summary>
  /// With a congregation set, the name is the congregation's and the address is built from
  /// config.CodigoPais and the congregation's Numero. Otherwise the address is the first non-blank
  /// of Email and EmailPessoal, which is null if both are blank. The name is Nome, or with
  /// CongregacaoNome appended in parentheses: Nome "A" and CongregacaoNome "B" give "A (B)".
  /// </summary>
  private (string, string) Destino(Irmao pessoa)
  {
    if (pessoa.Congregacao != null)
    {
      return (pessoa.Congregacao.Nome, $"{config.CodigoPais}{pessoa.Congregacao.Numero}@congregacoes.example");
    }

    string email = new[] { pessoa.Contato?.Email, pessoa.Contato?.EmailPessoal }
      .FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));

    var congregacao = pessoa.CongregacaoNome;

    return (string.IsNullOrWhiteSpace(congregacao)
        ? pessoa.Nome
        : pessoa.Nome + " (" + congregacao + ")",
      email);
  }

  protected override void OnActivated()
  {
    base.OnActivated();
    // Gives Destino a configuration even before the first execution reloads it.
    config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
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
  /// Releases the designer container along with the controller.
  /// </summary>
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
