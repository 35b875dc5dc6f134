/*
 * Pairs a year number with that year's monthly entries, and PortatilPublicador.Cartao holds a list
 * of these.
 */
namespace CircuitManager.Module.Painel;

public sealed record PortatilAnoServico(int Ano, IReadOnlyList<PortatilMes> Meses);
