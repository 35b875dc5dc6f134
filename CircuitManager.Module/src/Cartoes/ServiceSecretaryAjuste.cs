/*
 * Immutable record that pairs a month date with three group totals and compares by value.
 */
using System;
using CircuitManager.Module.Cartoes;

namespace CircuitManager.Module.Cartoes;

public sealed record ServiceSecretaryAjuste(DateTime Mes, TotalGrupo Publicadores, TotalGrupo Auxiliares, TotalGrupo Regulares)
{
}
