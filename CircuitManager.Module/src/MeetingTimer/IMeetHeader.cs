/*
 * Header contract that holds an array of IMeetItem parts, plus a gap, a splitter flag and a style
 * id.
 */
namespace CircuitManager.Module.MeetingTimer;

public interface IMeetHeader {
    TimeSpan Gap { get; set; }
    IMeetItem[] Parts { get; set; }
    bool Splitter { get; set; }
    Guid StyleId { get; set; }
}
