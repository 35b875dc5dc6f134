/*
 * Defines an immutable record for one agenda entry with start, end and all-day flag.
 */
using CircuitManager.Module.Programacao;

namespace CircuitManager.Module.Painel;

public sealed record PortatilCompromisso(DateTime Inicio, DateTime Fim, bool DiaInteiro, string Assunto, string Local);
