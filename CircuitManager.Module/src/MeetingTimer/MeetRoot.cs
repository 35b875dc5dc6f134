/*
 * Top node of a meeting, holding culture name, progress, start time and an observable item list
 * created empty so callers can add at once.
 */
using System;
using System.Collections.ObjectModel;

namespace CircuitManager.Module.MeetingTimer
{
    public class MeetRoot : MeetItemBase, IMeetRoot
    {
        public string CurrentCultureName { get; set; }
        public double ProgressPercent { get; set; }
        public TimeSpan StartTimer { get; set; }
        public ObservableCollection<IMeetItem> Items { get; set; } = new ObservableCollection<IMeetItem>();
    }
}
