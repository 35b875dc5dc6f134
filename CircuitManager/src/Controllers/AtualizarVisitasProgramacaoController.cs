/*
 * Applies the configuration open in this detail view to visits that already exist and are dated
 * today or later. The action first saves pending edits in the view. It then opens a separate
 * object space and selects visits that have a congregation and whose series belongs to an active
 * circuit. Each of those visits is passed to ProgramacaoPadrao.Atualizar with the configuration,
 * the batch is committed once, and the number of selected visits is shown.
 */
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Programacao;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Data.Filtering;

namespace CircuitManager.Controllers {
    /// <summary>
    /// Na ficha de uma configuração de programação: leva os dados desta configuração
    /// para as visitas já criadas — de hoje em diante — nas congregações do circuito dela
    /// (exceto o que o servo ou o cooperador já colocou em cada visita).
    /// </summary>
    public class AtualizarVisitasProgramacaoController : ObjectViewController<DetailView, Configuracao> {
        public AtualizarVisitasProgramacaoController() {
            var atualizarAction = new SimpleAction(this, "atualizarVisitasProgramacaoAction",
                "AtualizarVisitasProgramacaoCategory") {
                Caption = "Atualizar as visitas de hoje em diante",
                ToolTip = "Leva o serviço de campo, os pastoreios, os estudos e as refeições desta configuração para as visitas já criadas, de hoje em diante",
                ImageName = "Actions_Refresh",
                PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image,
                ConfirmationMessage = "Os dias e horários do serviço de campo, dos pastoreios, dos estudos e das refeições das visitas de hoje em diante passarão a ser os desta configuração. O que já foi preenchido em cada visita (publicadores, anfitriões, telefones, endereços, comentários) é mantido.\r\n\r\nAtualizar as visitas?"
            };
            atualizarAction.Execute += Atualizar_Execute;
        }

        private void Atualizar_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // Saving first matters because the separate object space below reads from the store,
            // so unsaved edits in this view would not reach the visits.
            if (ObjectSpace.IsModified) {
                ObjectSpace.CommitChanges();
            }
            int atualizadas;
            using (var os = Application.CreateObjectSpace(typeof(Visita))) {
                // GetObject loads the view's configuration into the new object space so it can be
                // used with the visits loaded there.
                var config = os.GetObject<Configuracao>(ViewCurrentObject);
                // DateTime.Today is midnight, so a visit dated earlier today still qualifies;
                // ToList materialises the selection so its count is available after the commit.
                var visitas = os.GetObjects<Visita>(CriteriaOperator.Parse(
                    "Data >= ? And Congregacao Is Not Null And Serie.Circuito.Ativo = True", DateTime.Today)).ToList();
                foreach (var visita in visitas) {
                    ProgramacaoPadrao.Atualizar(visita, config);
                }
                // There is one commit for the whole batch, and it still runs when nothing matched.
                os.CommitChanges();
                atualizadas = visitas.Count;
            }
            // With 3 selected visits the message reads "3 visita(s) atualizada(s)…" as a success;
            // with 0 it is an info note. Either message stays for 8000 ms.
            Application.ShowViewStrategy.ShowMessage(
                atualizadas == 0
                    ? "Não há visitas a congregações de hoje em diante para atualizar."
                    : $"{atualizadas} visita(s) atualizada(s) com a programação desta configuração.",
                atualizadas == 0 ? InformationType.Info : InformationType.Success, 8000);
        }
    }
}
