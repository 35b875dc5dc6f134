using System;
using System.IO;
using System.Threading;
using DevExpress.Data.Mask;
using DevExpress.Data.Mask.Internal;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.Utils;
using DevExpress.XtraEditors.Mask;

namespace CircuitManager.Editors;

/// <summary>
/// Horário (hh:mm): máscara de TimeSpan no modo Duration, com o cursor avançando sozinho e a
/// própria máscara usada como formato de exibição, gravada uma vez só e guardada em Mascara.
/// </summary>
public sealed partial class HorarioMaskSettingsUpdater : ModelNodesGeneratorUpdater<ModelBOModelMemberNodesGenerator>
{
    /// <summary>
    /// ExecutionAndPublication runs Criar once even when several threads ask at the same time, and
    /// all of them get the same string.
    /// </summary>
    private static readonly Lazy<string> Mascara = new(Criar, LazyThreadSafetyMode.ExecutionAndPublication);

    private static string Criar()
    {
        RepositoryItemTimeSpanEdit repo = new();
        repo.MaskSettings.Configure((MaskSettings.TimeSpan s) =>
        {
            s.MaskExpression = "hh:mm";
            s.InputMode = TimeSpanMaskInputMode.Duration;
            s.UseAdvancingCaret = true;
        });
        repo.UseMaskAsDisplayFormat = true;

        using MemoryStream stream = new();
        repo.MaskSettings.Save(stream);
        // UseMaskAsDisplayFormat belongs to the repository item, not to MaskSettings, so it is
        // appended as its marker after the Base64 of the saved settings.
        return Convert.ToBase64String(stream.ToArray()) + EditMaskHelper.UseMaskAsDisplayFormatString;
    }
}
