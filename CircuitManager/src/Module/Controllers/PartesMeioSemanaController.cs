using System;
using System.Linq;
using System.Net.Http;
using CircuitManager.Module.BusinessObjects;
using CircuitManager.Module.Helpers;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Controllers;

/// <summary>
/// Garante as partes da reunião do meio de semana da visita antes do quadro de anúncios: a visita que ainda não as
/// tem recebe as da semana dela, baixadas do Meeting Timer. As que já existem (os temas podem ter sido alterados)
/// ficam como estão.
/// </summary>
public static class PartesMeioSemanaController
{
    public static void GarantirPartes(XafApplication application, Visita visita)
    {
        if (visita == null || visita.Data == default || visita.PartesMeioSemana.Count > 0)
        {
            return;
        }

        string falha;
        try
        {
            // The download awaits with ConfigureAwait(false), so waiting here on the UI thread does not deadlock.
            var partes = MeetingTimerProgramacao.BaixarAsync(visita.Data).GetAwaiter().GetResult();
            if (partes is { Count: > 0 })
            {
                using IObjectSpace objectSpace = application.CreateObjectSpace(typeof(Visita));
                // A visit not saved yet is not in the database: its parts come once it is saved.
                if (objectSpace.GetObject(visita) is not { } salva)
                {
                    return;
                }
                MeetingTimerProgramacao.Preencher(objectSpace, salva, partes);
                objectSpace.CommitChanges();
                // The caller's visit reads the saved parts again.
                visita.PartesMeioSemana.Reload();
                return;
            }
            falha = "o Meeting Timer ainda não tem a programação desta semana";
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or InvalidOperationException or System.Collections.Generic.KeyNotFoundException)
        {
            falha = e.Message;
        }

        application.ShowViewStrategy.ShowMessage(
            $"As partes do meio de semana da visita não foram preenchidas ({falha}). Informe-as na visita.",
            InformationType.Warning, 10000, InformationPosition.Top);
    }
}
