/*
 * Contract for an object that carries a settable MeetRoot reference.
 */
namespace CircuitManager.Module.MeetingTimer;

public interface IMeet {
    MeetRoot MeetRoot { get; set; }
}
