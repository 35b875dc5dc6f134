using System;

namespace CircuitManager.Helpers;

/// <summary>Preferências de aparência gravadas: tema escuro, layout Outlook e último módulo. Ainda por fazer.</summary>
public static class Aparencia
{
    public static event EventHandler LayoutMudou;

    public static bool Outlook
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public static bool Escuro
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public static string Modulo
    {
        get => throw new NotImplementedException();
        set => throw new NotImplementedException();
    }

    public static void AplicarTema() => throw new NotImplementedException();
}
