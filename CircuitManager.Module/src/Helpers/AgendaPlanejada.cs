namespace CircuitManager.Module.Helpers;

/// <summary>
/// Resultado puro do planejamento da agenda: os eventos desejados e as origens
/// que foram avaliadas por inteiro.
/// </summary>
public sealed class AgendaPlanejada(
  IReadOnlyList<RecordEvent> eventos,
  IReadOnlySet<Guid> origensAvaliadas)
{
  public IReadOnlyList<RecordEvent> Eventos { get; } = eventos;
  /// <summary>
  /// Origins whose entries were evaluated in full; Eventos holds the desired events that resulted.
  /// </summary>
  public IReadOnlySet<Guid> OrigensAvaliadas { get; } = origensAvaliadas;
}
