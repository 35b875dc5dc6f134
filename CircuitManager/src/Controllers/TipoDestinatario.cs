namespace CircuitManager.Controllers;

/// <summary>A quem a carta é enviada por e-mail.</summary>
public enum TipoDestinatario
{
    Congregacoes,
    Coordenadores,
    Secretarios
}
