using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using System;

namespace CircuitManager.Module.Controllers;

/// <summary>
/// Aplica o filtro do circuito ativo em toda collection principal da UI.
/// Coleções filhas de um Circuito ou de um objeto já filtrado ficam de fora,
/// exceto os vínculos.
/// </summary>
public class CircuitoFilterController : ViewController<DevExpress.ExpressApp.ListView>
{
    protected override void OnActivated()
    {
        base.OnActivated();

        // Nested lists under a Circuito or under an already scoped object are left unfiltered,
        // because the parent already limits them; link collections (TipoDoVinculo not null) are
        // still filtered.
        if (View.CollectionSource is PropertyCollectionSource { MemberInfo: { } memberInfo } &&
            memberInfo.Owner?.Type is { } owner &&
            CircuitoScopeHelper.TipoDoVinculo(owner, memberInfo.Name) == null &&
            (owner == typeof(Circuito) || CircuitoScopeHelper.IsScoped(owner)))
        {
            return;
        }

        // A null criteria means the type is not tied to a circuit, and the list is left
        // unfiltered.
        var criteria = CircuitoScopeHelper.GetActiveCircuitoCriteria(View.ObjectTypeInfo.Type);
        if (!ReferenceEquals(criteria, null))
            View.CollectionSource.Criteria["CircuitoFilter"] = criteria;
    }

    protected override void OnDeactivated()
    {
        // Removed by key so other criteria set on the same collection source are kept.
        View.CollectionSource.Criteria.Remove("CircuitoFilter");
        base.OnDeactivated();
    }
}
