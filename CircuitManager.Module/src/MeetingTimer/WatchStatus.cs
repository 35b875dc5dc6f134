/*
 * Watch states: normal, running, stopped, the delayed variants of both, or hidden.
 */
namespace CircuitManager.Module.MeetingTimer;

public enum WatchStatus {
    Normal,
    Run,
    RunDelay,
    Stop,
    StopDelay,
    Hide
}
