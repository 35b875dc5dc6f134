using System;
using System.Linq;
using DevExpress.ExpressApp.Model;

namespace CircuitManager.Editors;

public sealed partial class HorarioMaskSettingsUpdater
{
    /// <summary>Os membros TimeSpan (horários) de cada classe recebem a máscara de Horário.</summary>
    public override void UpdateNode(ModelNode node)
    {
        foreach (IModelMember membro in ((IModelMembers)node).Where(m => (Nullable.GetUnderlyingType(m.Type) ?? m.Type) == typeof(TimeSpan)))
        {
            membro.EditMask = Mascara.Value;
        }
    }
}
