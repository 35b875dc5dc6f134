using System;
using CircuitManager.Module.BusinessObjects;
using DevExpress.ExpressApp;

namespace CircuitManager.Module.Controllers;

/// <summary>Garante as partes da reunião do meio de semana da visita. Ainda por fazer.</summary>
public static class PartesMeioSemanaController
{
    public static void GarantirPartes(XafApplication application, Visita visita) => throw new NotImplementedException();
}
