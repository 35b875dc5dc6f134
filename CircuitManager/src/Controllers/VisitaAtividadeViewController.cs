#nullable disable
using CircuitManager.Forms;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Cartoes;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using System.Linq;

namespace CircuitManager.Controllers;

/// <summary>
/// Ação customizada da Visita: abre o formulário de Análise de Cartões com a
/// equipe da Visita, aplica as etiquetas definidas nele e recalcula a
/// Transposição das avaliações a partir dos dados recém-importados.
/// </summary>
public class VisitaAtividadeViewController : ViewController
{
    SimpleAction cartoesAction;
    private IContainer components;

    public VisitaAtividadeViewController()
    {
        InitializeComponent();
        TargetObjectType = typeof(Visita);
        TargetViewType = ViewType.DetailView;

        // The action is available only for a single Visita that is not yet completed.
        cartoesAction = new SimpleAction(this, "cartoesAction", PredefinedCategory.Tools)
        {
            Caption = "Analisar Cartões",
            ImageName = "Card",
            SelectionDependencyType = SelectionDependencyType.RequireSingleObject,
            TargetObjectsCriteria = "Concluida = False",
            PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage
        };
        cartoesAction.Execute += CartoesAction_Execute;
    }

    void CartoesAction_Execute(object sender, SimpleActionExecuteEventArgs e)
    {
        var Visita = (Visita)View.CurrentObject;

        var form = new AnaliseCartoes(Visita);
        if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // Verifica se o módulo de gerenciamento de grupos de indivíduos está ativo.
            var Config = ObjectSpace.GetObjects<Configuracao>().FirstOrDefault();
            // With no Configuracao record, the flag defaults to false.
            var comSurdos = Config?.GerenciarSurdos ?? false;

            // Aplica as etiquetas da análise à equipe da Visita.
            TransposicaoVisita.AplicarEtiquetas(ObjectSpace, Visita, form.Etiquetas, comSurdos);

            // Aplica os lançamentos da planilha "Lancamentos" (se carregada).
            if (form.Lancamentos is { } Lanc)
            {
                var Res = LancamentosVisita.Aplicar(ObjectSpace, Visita, Lanc);
                // Months missing either totals or attendance are merged, de-duplicated and sorted
                // by date before being formatted.
                var Sem = Res.SemTotais.Concat(Res.SemAssistencia).Distinct().OrderBy(m => m)
                    .Select(m => m.ToString("MMM/yyyy")).ToList();
                var Info = $"Totais fornecidos: {Res.MesesCartoes} mês(es); pela soma dos cartões: {Res.MesesPelaSoma} mês(es); assistência: {Res.MesesAssistencia} mês(es).";
                if (Sem.Count > 0)
                    Info += $" Sem dados: {string.Join(", ", Sem)}.";
                if (Res.LinhasForaDoPeriodo > 0)
                    Info += $" {Res.LinhasForaDoPeriodo} linha(s) com dados de meses fora do período foram mantidas e entram nas médias.";
                // Success only when no month is missing data and no rows fall outside the period;
                // otherwise the message shows as a warning.
                var Sucesso = Sem.Count == 0 && Res.LinhasForaDoPeriodo == 0;
                // The summary stays visible for 10 seconds on the right.
                Application.ShowViewStrategy.ShowMessage(Info, Sucesso ? InformationType.Success : InformationType.Warning, 10000, InformationPosition.Right);
            }

            // Recalcula a transposição das avaliações a partir dos dados recém-aplicados.
            var Erros = TransposicaoVisita.Calcular(ObjectSpace, Visita);
            foreach (var Msg in Erros)
            {
                Application.ShowViewStrategy.ShowMessage(Msg, InformationType.Warning, 10000, InformationPosition.Right);
            }
        }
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
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
    }
}
