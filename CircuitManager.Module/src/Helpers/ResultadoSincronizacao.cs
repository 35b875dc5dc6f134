/*
 * Immutable sync counters. HouveMudanca is true only when the three counts add up to more than
 * zero, and ToString picks between the summary and the already-up-to-date text on that basis.
 */
namespace CircuitManager.Module.Helpers;

/// <summary>
/// Contadores produzidos pela sincronização da agenda.
/// </summary>
public sealed record ResultadoSincronizacao(int Criados, int Atualizados, int Removidos)
{
  public static readonly ResultadoSincronizacao Nenhum = new(0, 0, 0);

  public bool HouveMudanca => Criados + Atualizados + Removidos > 0;

  public override string ToString() =>
      HouveMudanca
          ? $"Agenda atualizada: {Criados} criado(s), {Atualizados} atualizado(s), {Removidos} removido(s)."
          : "A agenda já estava atualizada.";
}
