/*
 * Root contract: the culture name, an observable item collection that raises change notifications,
 * and a start timer.
 */
using System.Collections.ObjectModel;

namespace CircuitManager.Module.MeetingTimer;

public interface IMeetRoot {
    string CurrentCultureName { get; set; }
    ObservableCollection<IMeetItem> Items { get; set; }
    TimeSpan StartTimer { get; set; }
}
