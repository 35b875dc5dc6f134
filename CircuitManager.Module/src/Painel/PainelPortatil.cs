namespace CircuitManager.Module.Painel;

public sealed record PortatilContato(string Nome, string Telefone, bool WhatsApp, string Email) {
    /// <summary>
    /// Unlike the positional members, Foto can be set after construction and starts null; record
    /// equality and hash codes include it, so setting it changes comparisons.
    /// </summary>
    public string? Foto { get; set; }
}

public sealed record PortatilTexto(string Titulo, string Texto);
public sealed record PortatilEnvio(string Titulo, bool Ok);
/// <summary>
/// Both values are nullable, so either may be absent.
/// </summary>
public sealed record PortatilKpi(string Titulo, double? Atual, double? Anterior);
public sealed record PortatilComparativo(string Tipo, string Atividade, double? Anterior, double? Atual);
public sealed record PortatilAssistencia(string Rotulo, double MeioSemana, double FimSemana);
