/*
 * One monthly entry holding a date, two flags, two counts and optional notes.
 */
namespace CircuitManager.Module.Painel;

public sealed record PortatilMes(DateTime Mes, bool Participou, int Estudos, bool PioneiroAuxiliar, int Horas, string? Observacoes);
