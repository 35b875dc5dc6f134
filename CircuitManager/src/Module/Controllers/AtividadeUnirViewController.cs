/*
 * Merges the current, unblocked Atividade into a blocked Atividade that the user picks from a menu
 * grouped by Tipo. The menu is rebuilt from the view's ObjectSpace each time the controller
 * activates. Each leaf item carries the target's Oid. On execute, both activities are reloaded in
 * a separate object space. AtividadeMesclador first produces counts for a confirmation dialog,
 * then performs the merge, and the result is committed, logged and reported. Afterwards the view's
 * own ObjectSpace is refreshed, or a DetailView is closed when the source was deleted.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;

namespace CircuitManager.Module.Controllers
{
    /// <summary>
    /// Unir duas atividades: a atividade aberta passa para uma atividade do sistema,
    /// preservando os valores já digitados nas visitas. A atividade unida é
    /// desativada por padrão; só é excluída se não tiver nenhum valor digitado.
    /// </summary>
    public class AtividadeUnirViewController : ViewController
    {
        /// <summary>
        /// Its items are two levels deep: one folder per Tipo whose Data is null, holding leaves
        /// whose Data is the target Atividade's Oid as a Guid.
        /// </summary>
        private readonly SingleChoiceAction unirAction;

        public AtividadeUnirViewController()
        {
            TargetObjectType = typeof(Atividade);

            // The criteria "Bloqueado = False" limits the source to unblocked activities, while
            // the menu only lists blocked ones. ItemIsOperation makes picking an item run Execute
            // directly.
            unirAction = new SingleChoiceAction(this, "UnirAtividadeDoSistema",
                DevExpress.Persistent.Base.PredefinedCategory.Edit)
            {
                Caption = "Unir a uma atividade do sistema",
                ToolTip = "Passa os valores desta atividade para uma atividade do sistema, " +
                          "sem perder o que foi digitado nas visitas.",
                ImageName = "Action_CloneMerge_Merge_Object",
                ItemType = SingleChoiceActionItemType.ItemIsOperation,
                SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
                TargetObjectsCriteria = "Bloqueado = False",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image
            };
            unirAction.Execute += UnirAction_Execute;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            CarregarAtividadesDoSistema();
        }

        private void CarregarAtividadesDoSistema()
        {
            // Clearing first keeps repeated activations from stacking duplicate folders.
            unirAction.Items.Clear();

            // Sorting before GroupBy fixes the display order, because GroupBy keeps the order in
            // which keys and elements first appear. Folders follow Tipo.Ordem, and leaves inside
            // each folder follow Ordem and then Descricao. Grouping is by the Tipo object itself.
            var grupos = ObjectSpace
                .GetObjects<Atividade>(DevExpress.Data.Filtering.CriteriaOperator.Parse("Bloqueado = True And Tipo Is Not Null"))
                .OrderBy(a => a.Tipo.Ordem).ThenBy(a => a.Ordem).ThenBy(a => a.Descricao)
                .GroupBy(a => a.Tipo);

            foreach (var grupo in grupos)
            {
                var pasta = new ChoiceActionItem(grupo.Key.Descricao, null);
                foreach (var atividade in grupo)
                    pasta.Items.Add(new ChoiceActionItem(atividade.Descricao, atividade.Oid));

                unirAction.Items.Add(pasta);
            }
        }

        private void UnirAction_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            // Folder items have null Data, so choosing a folder, or anything that is not a Guid,
            // ends here without effect.
            if (!(e.SelectedChoiceActionItem?.Data is Guid oidDestino))
                return;

            if (!(View.CurrentObject is Atividade origemAtual))
                return;

            // The merge is committed in another object space, and the ObjectSpace.Refresh that
            // follows would discard pending edits, so unsaved changes block the action.
            if (ObjectSpace.IsModified)
            {
                Application.ShowViewStrategy.ShowMessage(
                    "Salve ou cancele as alterações antes de unir a atividade.",
                    InformationType.Warning, 3000);
                return;
            }

            // A dedicated object space keeps the merge and its commit apart from the view's own
            // object space. The using declaration disposes it when the method returns.
            using var objectSpace = Application.CreateObjectSpace(typeof(Atividade));
            var origem = objectSpace.GetObjectByKey<Atividade>(origemAtual.Oid);
            var destino = objectSpace.GetObjectByKey<Atividade>(oidDestino);
            // Either key may have no matching object, and merging an activity into itself is
            // refused.
            if (origem == null || destino == null || origem == destino)
                return;

            var mesclador = new AtividadeMesclador(objectSpace);
            // The preview counts are used only to build the confirmation text. Mesclar below does
            // the actual work on the same pair.
            var previa = mesclador.Simular(origem, destino);

            // Button2 (No) is the default, so pressing Enter does not start a merge.
            var resposta = XtraMessageBox.Show(Confirmacao(origem, destino, previa),
                unirAction.Caption, MessageBoxButtons.YesNo,
                MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
            if (resposta != DialogResult.Yes)
                return;

            // The source's description is captured before the merge, because the merge may delete
            // the source (OrigemExcluida).
            var descricaoOrigem = Descrever(origem);

            var resultado = mesclador.Mesclar(origem, destino);
            objectSpace.CommitChanges();

            Tracing.Tracer.LogText($"Atividade {descricaoOrigem} unida a {Descrever(destino)}: {resultado}");

            // A deleted source cannot stay open in a DetailView. In every other case, reloading
            // the view's ObjectSpace shows the committed result.
            if (View is DetailView && resultado.OrigemExcluida)
                View.Close();
            else
                ObjectSpace.Refresh();

            // Example: Movidas 3, Combinadas 2 and Conflitos 1 give "… 5 visita(s)." plus a
            // sentence saying that 1 visit stays on the deactivated source.
            var mensagem = $"{descricaoOrigem} unida a {Descrever(destino)}: " +
                           $"{resultado.Movidas + resultado.Combinadas} visita(s).";
            if (resultado.Conflitos > 0)
                mensagem += $" {resultado.Conflitos} visita(s) com valores diferentes continuam em " +
                            $"{descricaoOrigem} (desativada) para revisão.";

            Application.ShowViewStrategy.ShowMessage(mensagem,
                resultado.Conflitos > 0 ? InformationType.Warning : InformationType.Success,
                10000, InformationPosition.Bottom);
        }

        /// <summary>
        /// Builds the text as a question, a blank line, then either a "no values" line when all
        /// three counts are zero or one bullet per nonzero count. It continues with the delete or
        /// deactivate outcome and, last, a warning when the two Tipos differ.
        /// </summary>
        private static string Confirmacao(Atividade origem, Atividade destino, AtividadeMesclador.Resultado previa)
        {
            var texto = new StringBuilder($"Unir {Descrever(origem)} a {Descrever(destino)}?");
            texto.AppendLine().AppendLine();

            if (previa.Movidas + previa.Combinadas + previa.Conflitos == 0)
                texto.AppendLine("A atividade não tem valores em nenhuma visita.");

            if (previa.Movidas > 0)
                texto.AppendLine($"• {previa.Movidas} visita(s) passam para '{destino.Descricao}'.");

            if (previa.Combinadas > 0)
                texto.AppendLine($"• {previa.Combinadas} visita(s) já têm '{destino.Descricao}': os valores são combinados (campo zerado recebe o valor preenchido).");

            if (previa.Conflitos > 0)
                texto.AppendLine($"• {previa.Conflitos} visita(s) têm valores diferentes nas duas: ficam como estão, para revisão.");

            texto.AppendLine();
            texto.Append(previa.OrigemExcluida
                ? $"Depois disso, '{origem.Descricao}' será excluída."
                : $"'{origem.Descricao}' será desativada (não entra nas novas visitas), " +
                  $"mas continua nas visitas em revisão.");

            // Both activities come from the same object space, so comparing references is enough
            // to tell whether they share the same Tipo.
            if (!ReferenceEquals(origem.Tipo, destino.Tipo))
                texto.AppendLine().AppendLine().Append("Atenção: as atividades estão em grupos diferentes.");

            return texto.ToString();
        }

        /// <summary>
        /// A null Tipo yields empty parentheses, for example "'Limpeza' ()". The description is
        /// trimmed.
        /// </summary>
        private static string Descrever(Atividade atividade) =>
            $"'{atividade.Descricao?.Trim()}' ({atividade.Tipo?.Descricao})";
    }
}
