/*
 * Immutable description of one planned calendar event. Records compare equal by value across all
 * of these positional members.
 */
namespace CircuitManager.Module.Helpers;

public sealed record RecordEvent(
    string Key, Guid ObjectOid, Type ObjectType,
    Guid CircuitoOid, Guid AgendaOid,
    string Subject, string Description, string Location,
    DateTime Inicio, DateTime Fim,
    bool AllDays, int Label, int Status,
    TimeSpan? RemindIn);
