using System;
using System.Linq;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.XtraEditors;

namespace CircuitManager.Controllers;

/// <summary>
/// "Mesclar duplicados": na lista de pessoas, com duas linhas selecionadas, junta
/// os dois cadastros num só (ver MesclagemPessoas).
/// </summary>
public class MesclarPessoasViewController : ViewController<DevExpress.ExpressApp.ListView> {
    public MesclarPessoasViewController() {
        TargetObjectType = typeof(Irmao);
        TargetViewNesting = Nesting.Root;

        var mesclar = new SimpleAction(this, "mesclarPessoasAction", PredefinedCategory.Edit) {
            Caption = "Mesclar duplicados",
            ToolTip = "Selecione os dois cadastros da mesma pessoa para juntá-los num só",
            ImageName = "Actions_Merge",
            PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image,
            SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects
        };
        mesclar.Execute += Mesclar_Execute;
    }

    private static string Descricao(Irmao p)
        => string.IsNullOrWhiteSpace(p.CongregacaoNome) ? p.Nome : $"{p.Nome} ({p.CongregacaoNome})";

    private void Mesclar_Execute(object sender, SimpleActionExecuteEventArgs e) {
        var selecionadas = e.SelectedObjects.OfType<Irmao>().ToList();
        if (selecionadas.Count != 2) {
            Application.ShowViewStrategy.ShowMessage("Selecione exatamente dois cadastros da mesma pessoa.", InformationType.Warning);
            return;
        }
        // Mantém o que já existia e junta o recém-importado.
        var ordenados = selecionadas
            .OrderBy(p => p.Origem != OrigemPessoa.Circuito ? 1 : 0)
            .ThenBy(p => p.ImportId == Guid.Empty ? 1 : 0)
            .ToList();
        // The list always has two items here, so the null branch never runs; the pattern only
        // unpacks the pair.
        var (manter, apagar) = ordenados is [var a, var b] ? (a, b) : (null, null);

        // Mais simples de entender contando com a opção: "Sim" fica com o primeiro
        // da lista (manter se a escolha for aceita); "Não" fica com o segundo.
        var resposta = XtraMessageBox.Show(
            $"Juntar os dois cadastros num só?\r\n\r\n" +
            $"Sim: fica \"{Descricao(manter)}\" e \"{Descricao(apagar)}\" é apagado.\r\n" +
            $"Não: fica \"{Descricao(apagar)}\" e \"{Descricao(manter)}\" é apagado.\r\n\r\n" +
            $"Designações, turmas, privilégios, assuntos e o que mais apontava para o cadastro apagado passam para o que fica; o que ele não tem (telefones, e-mails, datas...) é completado.",
            "Mesclar duplicados", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Question);
        if (resposta == System.Windows.Forms.DialogResult.Cancel) {
            return;
        }
        // Any answer other than Yes or Cancel (only No with these buttons) swaps the roles, so the
        // second record is kept.
        if (resposta != System.Windows.Forms.DialogResult.Yes) {
            (manter, apagar) = (apagar, manter);
        }

        // O objeto da lista pode ter alterações pendentes: grava antes, para o que
        // estiver lá dentro (ex.: o cadastro novo da importação) não se perder.
        if (ObjectSpace.IsModified) {
            ObjectSpace.CommitChanges();
        }
        int transferidos;
        // A separate object space keeps the merge and its deletion in one commit; if Mesclar
        // throws, nothing is committed and the list stays as it was.
        using (var os = (XPObjectSpace)Application.CreateObjectSpace(typeof(Irmao))) {
            transferidos = MesclagemPessoas.Mesclar(
                os.Session,
                os.GetObject(manter),
                os.GetObject(apagar));
            os.CommitChanges();
        }
        // The list still holds the deleted record until it reloads from the database.
        ObjectSpace.Refresh();
        Application.ShowViewStrategy.ShowMessage(
            $"Cadastros mesclados em \"{manter.Nome}\" ({transferidos} vínculo(s) transferido(s)).",
            InformationType.Success);
    }
}
