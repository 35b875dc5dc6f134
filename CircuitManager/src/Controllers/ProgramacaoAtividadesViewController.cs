/*
 * Adds a four-item action to Visita views. The items write the visit's activity form, read
 * filled-in copies back, and export an agenda for either couple. Each item first saves pending
 * edits in the view's ObjectSpace. It then works in a fresh ObjectSpace that rereads the visit and
 * commits whatever the generation or import changed. Finally it refreshes the view's ObjectSpace
 * so the screen shows those commits. Generated files are revealed in Explorer, and an import
 * totals its results over every chosen file into one summary message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using CircuitManager.Module.Programacao;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;

namespace CircuitManager.Controllers;

/// <summary>
/// Gera e importa o formulário de informações da visita e exporta as agendas dos casais.
/// </summary>
public class ProgramacaoAtividadesViewController : ViewController
{
    /// <summary>
    /// The single action whose chosen item decides the operation; the four item fields below are
    /// compared by reference in AtividadesAction_Execute to dispatch it.
    /// </summary>
    private readonly SingleChoiceAction atividadesAction;
    private readonly ChoiceActionItem gerarItem;
    private readonly ChoiceActionItem importarItem;
    private readonly ChoiceActionItem viajanteItem;
    private readonly ChoiceActionItem acompanhanteItem;

    public ProgramacaoAtividadesViewController()
    {
        TargetObjectType = typeof(Visita);
        TargetViewType = ViewType.Any;

        // ItemIsOperation makes picking an item run Execute at once instead of keeping a selected
        // item, and RequireSingleObject leaves the action enabled only with exactly one object
        // selected.
        atividadesAction = new SingleChoiceAction(this, "programacaoAtividadesAction", PredefinedCategory.Edit)
        {
            Caption = "Informações da Visita",
            ToolTip = "Formulário com a programação da semana (serviço de campo, pastoreios, estudos e refeições) e " +
                      "a pauta e as recomendações dos anciãos, para a congregação preencher",
            ImageName = "BO_Scheduler",
            ItemType = SingleChoiceActionItemType.ItemIsOperation,
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject
        };

        gerarItem = new ChoiceActionItem("Gerar formulário", null) { ImageName = "Export" };
        importarItem = new ChoiceActionItem("Importar formulário preenchido", null) { ImageName = "Import" };
        // BeginGroup puts a separator before the two agenda items, splitting them from the form
        // items.
        viajanteItem = new ChoiceActionItem("Agenda do casal viajante (esposa)", null)
        {
            ImageName = "BO_Contact",
            BeginGroup = true
        };
        acompanhanteItem = new ChoiceActionItem("Agenda do casal acompanhante", null) { ImageName = "BO_Customer" };

        atividadesAction.Items.Add(gerarItem);
        atividadesAction.Items.Add(importarItem);
        atividadesAction.Items.Add(viajanteItem);
        atividadesAction.Items.Add(acompanhanteItem);

        atividadesAction.Execute += AtividadesAction_Execute;
    }

    protected override void OnActivated()
    {
        base.OnActivated();
        View.SelectionChanged += View_SelectionChanged;
        // Only a change to SupSubstituto re-evaluates the companion item; other property edits
        // leave its visibility as it was until the selection changes or the controller is
        // activated again.
        ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        AtualizarItens();
    }

    protected override void OnDeactivated()
    {
        // Detaches exactly the two handlers OnActivated attached, before the base deactivation
        // runs.
        View.SelectionChanged -= View_SelectionChanged;
        ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
        base.OnDeactivated();
    }

    private void View_SelectionChanged(object sender, EventArgs e) => AtualizarItens();

    private void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Visita.SupSubstituto))
            AtualizarItens();
    }

    /// <summary>
    /// The item is visible when there is no current Visita or the visit is accompanied; it is
    /// hidden only for a current visit whose Acompanhado is false.
    /// </summary>
    private void AtualizarItens() =>
        acompanhanteItem.Active["Acompanhada"] = View?.CurrentObject is not Visita visita || visita.Acompanhado;

    private void AtividadesAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
    {
        if (e.CurrentObject is not Visita visita)
            return;

        // A visit with no congregation gets a 3-second info toast and no operation runs.
        if (visita.Congregacao is null)
        {
            Application.ShowViewStrategy.ShowMessage(
                "As informações da visita são feitas para visitas a congregações.",
                InformationType.Info, 3000);
            return;
        }

        // Every operation rereads the visit in a separate ObjectSpace, so unsaved edits on screen
        // must be committed first or the file would reflect the last saved state.
        if (ObjectSpace.IsModified)
            ObjectSpace.CommitChanges();

        var item = e.SelectedChoiceActionItem;
        if (item == gerarItem)
            Gerar(visita);
        else if (item == importarItem)
            Importar(visita);
        else if (item == viajanteItem)
            Exportar(visita, ProgramacaoCasal.Superintendente);
        else if (item == acompanhanteItem)
            Exportar(visita, ProgramacaoCasal.Acompanhante);
    }

    /// <summary>
    /// Gera o formulário a partir da visita lida num ObjectSpace próprio e grava o que a geração alterar.
    /// </summary>
    public static string GerarArquivo(XafApplication application, Visita visita)
    {
        // Takes only the application so other callers can use it too; GetObject brings the visit
        // into this ObjectSpace, and disposing it at the end of the method discards anything left
        // uncommitted.
        using var os = application.CreateObjectSpace(typeof(Visita));
        var objeto = os.GetObject(visita)!;
        string caminho = FormularioAtividades.GerarArquivo(objeto, DateTime.Now);
        if (os.IsModified)
            os.CommitChanges();
        // Checked after the commit, so the file is still returned and saved changes kept even when
        // the form has no schedule; the warning stays 20 seconds on the left.
        if (ProgramacaoPadrao.SemHorarios(objeto))
            application.ShowViewStrategy.ShowMessage(
                "O formulário foi gerado sem nenhum horário de serviço de campo, estudos ou pastoreios. " +
                "Configure a sua programação e a da sua esposa em Configuração › Visita › Informações da Visita › " +
                "Atividades: as próximas visitas já vêm com esses horários. Para esta visita, use Atualizar as " +
                "visitas de hoje em diante (no mesmo lugar) ou preencha os horários na aba Informações da Visita, " +
                "e gere o formulário de novo.",
                InformationType.Info, 20000, InformationPosition.Left);
        return caminho;
    }

    /// <summary>Exporta a agenda de um dos casais da visita (viajante ou acompanhante). Mesma releitura de <see cref="GerarArquivo"/>.</summary>
    public static string ExportarProgramacao(XafApplication application, Visita visita, ProgramacaoCasal casal)
    {
        // Same reread-and-commit pattern as GerarArquivo, without the empty-schedule check.
        using var os = application.CreateObjectSpace(typeof(Visita));
        string caminho = FormularioAtividades.ExportarProgramacao(os.GetObject(visita)!, casal, DateTime.Now);
        if (os.IsModified)
            os.CommitChanges();
        return caminho;
    }

    private void Gerar(Visita visita)
    {
        string caminho = GerarArquivo(Application, visita);
        // Reloads the view's ObjectSpace so it shows what the separate ObjectSpace committed.
        ObjectSpace.Refresh();
        Application.ShowViewStrategy.ShowMessage(
            (visita.Acompanhado
                ? "Formulário gerado, com os estudos e as refeições do casal acompanhante. "
                : "Formulário gerado. ") +
            "Envie para o coordenador do corpo de anciãos; ele preenche, toca em “Salvar” ou “Compartilhar” " +
            "e devolve o arquivo para você importar.",
            InformationType.Success, 10000);
        // explorer /select opens the containing folder with the file highlighted; the quotes keep
        // paths with spaces intact.
        Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + caminho + "\"") { UseShellExecute = true });
    }

    private void Exportar(Visita visita, ProgramacaoCasal casal)
    {
        // Checked here as well as through the item's visibility, so the companion agenda is
        // refused for a non-accompanied visit however the item was reached.
        if (casal == ProgramacaoCasal.Acompanhante && !visita.Acompanhado)
        {
            Application.ShowViewStrategy.ShowMessage(
                "Esta visita não é acompanhada.",
                InformationType.Info, 3000);
            return;
        }

        string caminho = ExportarProgramacao(Application, visita, casal);
        ObjectSpace.Refresh();
        Application.ShowViewStrategy.ShowMessage(
            (casal == ProgramacaoCasal.Acompanhante ? "Agenda do casal acompanhante" : "Agenda do casal viajante") +
            " gerada, com as reuniões, o serviço de campo, os estudos e as refeições da semana. " +
            "Pode ser enviada como está: abre em qualquer celular, sem senha, e cada compromisso tem um botão para comentar.",
            InformationType.Success, 10000);
        Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + caminho + "\"") { UseShellExecute = true });
    }

    private void Importar(Visita visita)
    {
        // Several filled forms can be imported in one pass, starting in the congregation's folder
        // when Diretorio finds it.
        using var dialogo = new OpenFileDialog
        {
            Title = "Importar formulário de informações da visita preenchido",
            Filter = "Formulário de informações da visita (*.html)|*.html",
            Multiselect = true,
            InitialDirectory = Diretorio(visita)
        };
        if (dialogo.ShowDialog() != DialogResult.OK)
            return;

        // Totals over all files: the three counts are summed and reunioes becomes true if any file
        // updated meeting times.
        int alterados = 0;
        bool reunioes = false;
        int naoEncontrados = 0;
        int anciaos = 0;
        foreach (string arquivo in dialogo.FileNames)
        {
            FormularioDados dados;
            try
            {
                // Only InvalidDataException or JsonException is caught here: the file is reported
                // in a warning and skipped, while other exceptions propagate out of the loop.
                dados = FormularioAtividades.LerHtml(File.ReadAllText(arquivo));
            }
            catch (Exception e) when (e is InvalidDataException or System.Text.Json.JsonException)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    Path.GetFileName(arquivo) + ": " + e.Message,
                    "Importar informações da visita", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                continue;
            }

            // The question is asked only when the ids differ; answering Yes imports into the visit
            // the file names, through dados, not into the selected one, and any other answer skips
            // the file.
            if (dados.VisitaId != visita.Oid &&
                DevExpress.XtraEditors.XtraMessageBox.Show(
                    $"O arquivo \"{Path.GetFileName(arquivo)}\" é da visita a {dados.Congregacao} ({dados.Periodo}), não da visita selecionada. " +
                    "Importar mesmo assim para a visita do arquivo?",
                    "Importar informações da visita", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                continue;

            try
            {
                // Each file gets its own ObjectSpace and commit, so one file failing does not undo
                // earlier files, and its counts are added only after a successful commit.
                using var os = Application.CreateObjectSpace(typeof(Visita));
                var resultado = FormularioAtividades.Importar(os, dados);
                os.CommitChanges();
                alterados += resultado.Alterados;
                reunioes |= resultado.Reunioes;
                naoEncontrados += resultado.NaoEncontrados;
                anciaos += resultado.Anciaos;
            }
            catch (InvalidOperationException ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message, "Importar informações da visita",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        // Refreshed once after the loop so the view shows every file's committed changes.
        ObjectSpace.Refresh();
        var partes = new System.Collections.Generic.List<string>();
        if (alterados > 0)
            partes.Add($"{alterados} linha(s) da programação atualizada(s)");
        if (anciaos > 0)
            partes.Add($"{anciaos} item(ns) da parte dos anciãos (pauta, recomendações e última visita)");
        if (reunioes)
            partes.Add("dias e horários das reuniões atualizados na congregação");
        // With alterados 3 and reunioes true the message lists both parts joined by "; "; with no
        // parts it says nothing new came in and uses InformationType.None.
        string mensagem = partes.Count > 0
            ? "Importação concluída: " + string.Join("; ", partes) + "."
            : "O formulário não trouxe nada novo.";
        // The count of ignored lines is appended whether or not anything was imported.
        if (naoEncontrados > 0)
            mensagem += $" {naoEncontrados} linha(s) do arquivo não existem mais na visita e foram ignoradas.";
        Application.ShowViewStrategy.ShowMessage(mensagem,
            partes.Count > 0 ? InformationType.Success : InformationType.None, 10000);
    }

    /// <summary>
    /// Pasta da congregação da visita, se existir; senão, Documentos.
    /// </summary>
    private static string Diretorio(Visita visita)
    {
        // Any exception while building or checking the congregation path falls back to Documents,
        // so opening the dialog does not fail.
        try
        {
            string caminho = Util.DiretorioCongregacaoVisita(visita);
            return Directory.Exists(caminho) ? caminho : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
        catch
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }
}
