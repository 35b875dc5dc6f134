/*
 * Timed meeting part holding a speaker, a counsel flag, a watch status and TimeSpan values for
 * allotted time, start and stopwatch readings, on top of the base item fields.
 */
using System;

namespace CircuitManager.Module.MeetingTimer
{
    public class MeetItem : MeetItemBase, IMeetItem
    {
        public bool IsCounsel { get; set; }
        public TimeSpan PartTimer { get; set; }
        public bool ShowPartNumber { get; set; }
        public String Speacker { get; set; }
        public TimeSpan StartTimer { get; set; }
        public WatchStatus Status { get; set; }
        public TimeSpan StopWatchStart { get; set; }
        public TimeSpan StopWatchUpdate { get; set; }
    }
}
