using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Controllers;

/// <summary>
/// Defesa em profundidade: uma DetailView aberta não tem ListView atrás
/// que seja filtrada pelo Circuito ativo. Se o objeto for de outro
/// Circuito, fecha em vez de permitir salvar dados num
/// Circuito que o usuário não está visualizando.
/// </summary>
public class CircuitoDetailViewGuardController : ViewController<DetailView>
{
    protected override void OnActivated()
    {
        base.OnActivated();

        var currentObject = View.CurrentObject;
        // New objects are skipped because they have not been assigned to any circuit yet.
        if (currentObject == null || ObjectSpace.IsNewObject(currentObject)) return;

        if (!CircuitoScopeHelper.IsInActiveCircuito(currentObject))
        {
            Application.ShowViewStrategy.ShowMessage(
                "Este registro pertence a outro Circuito e não pode ser aberto.",
                InformationType.Warning, 6000, InformationPosition.Bottom);

            // Closing, rather than only warning, prevents saving changes to a record outside the
            // open circuit.
            View.Close();
        }
    }
}
