using System;
using System.IO;
using System.Text.Json;
using CircuitManager.Module.Helpers;
using DevExpress.LookAndFeel;

namespace CircuitManager.Helpers;

/// <summary>
/// Preferências de aparência gravadas em Aparencia.json na pasta do programa: tema escuro, layout
/// Outlook e último módulo aberto. Valem também na próxima vez que o programa abrir.
/// </summary>
public static class Aparencia
{
    private sealed class Preferencias
    {
        public bool Outlook { get; set; }
        public bool Escuro { get; set; }
        public string Modulo { get; set; }
    }

    private static Preferencias atuais;

    public static event EventHandler LayoutMudou;

    private static string Arquivo => Path.Combine(Util.AppData(), "Aparencia.json");

    private static Preferencias Atuais
    {
        get
        {
            if (atuais == null)
            {
                try
                {
                    atuais = File.Exists(Arquivo) ? JsonSerializer.Deserialize<Preferencias>(File.ReadAllText(Arquivo)) : null;
                }
                catch (JsonException)
                {
                    atuais = null;
                }
                atuais ??= new Preferencias();
            }
            return atuais;
        }
    }

    private static void Salvar()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Arquivo));
        File.WriteAllText(Arquivo, JsonSerializer.Serialize(Atuais));
    }

    public static bool Outlook
    {
        get => Atuais.Outlook;
        set
        {
            if (Atuais.Outlook == value) return;
            Atuais.Outlook = value;
            Salvar();
            LayoutMudou?.Invoke(null, EventArgs.Empty);
        }
    }

    public static bool Escuro
    {
        get => Atuais.Escuro;
        set
        {
            if (Atuais.Escuro == value) return;
            Atuais.Escuro = value;
            Salvar();
            AplicarTema();
        }
    }

    public static string Modulo
    {
        get => Atuais.Modulo;
        set
        {
            if (Atuais.Modulo == value) return;
            Atuais.Modulo = value;
            Salvar();
        }
    }

    /// <summary>Aplica a paleta clara ou escura do tema WXI conforme a preferência gravada.</summary>
    public static void AplicarTema() =>
        UserLookAndFeel.Default.SetSkinStyle(UserLookAndFeel.Default.ActiveSkinName, Escuro ? "Darkness" : "Clearness");
}
