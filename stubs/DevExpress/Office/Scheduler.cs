// Stand-in for DevExpress Scheduler (DevExpress.XtraScheduler and its UI, Exchange and iCalendar namespaces): a plain
// SchedulerControl with its storage of appointments, labels and statuses, and an iCalendar (RFC 5545) text exporter.
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraScheduler.iCalendar.Components;

namespace DevExpress.XtraScheduler
{
    [Flags]
    public enum WeekDays { Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64 }

    public enum SchedulerViewType { Day, WorkWeek }

    public class TimeOfDayInterval
    {
        public TimeOfDayInterval(TimeSpan start, TimeSpan end) { Start = start; End = end; }
        public TimeSpan Start { get; }
        public TimeSpan End { get; }
    }

    /// <summary>The days the scheduler treats as work days (Monday to Friday until changed).</summary>
    public class WorkDaysCollection : List<WeekDays>
    {
        public WorkDaysCollection() => Add(WeekDays.Monday | WeekDays.Tuesday | WeekDays.Wednesday | WeekDays.Thursday | WeekDays.Friday);
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    public class WorkWeekView
    {
        public bool ShowFullWeek { get; set; }
        public TimeOfDayInterval VisibleTime { get; set; } = new(TimeSpan.Zero, TimeSpan.FromDays(1));
    }

    /// <summary>The scheduler: a plain control keeping its storage, work days and view settings.</summary>
    public class SchedulerControl : Control
    {
        public SchedulerDataStorage Storage { get; set; } = new();
        public WorkDaysCollection WorkDays { get; } = new();
        public SchedulerViewType ActiveViewType { get; set; }
        public WorkWeekView WorkWeekView { get; } = new();
    }

    public interface ISchedulerStorageBase
    {
        AppointmentStorage Appointments { get; }
    }

    public class SchedulerDataStorage : Component, ISchedulerStorageBase
    {
        public AppointmentStorage Appointments { get; } = new();
    }

    public class AppointmentStorage
    {
        public AppointmentLabelCollection Labels { get; } = new();
        public AppointmentStatusCollection Statuses { get; } = new();
        public List<Appointment> Items { get; } = new();
    }

    public class AppointmentLabel
    {
        public AppointmentLabel(string displayName) => DisplayName = displayName;
        public string DisplayName { get; set; }
        public Color Color { get; private set; }
        public void SetColor(Color color) => Color = color;
    }

    public class AppointmentStatus
    {
        public AppointmentStatus(string displayName) => DisplayName = displayName;
        public string DisplayName { get; set; }
        public Brush Brush { get; private set; }
        public void SetBrush(Brush brush) => Brush = brush;
    }

    public class AppointmentLabelCollection : List<AppointmentLabel>
    {
        /// <summary>A new label, not yet added to the collection.</summary>
        public AppointmentLabel CreateNewLabel(string displayName) => new(displayName);
    }

    public class AppointmentStatusCollection : List<AppointmentStatus>
    {
        /// <summary>A new status, not yet added to the collection.</summary>
        public AppointmentStatus CreateNewStatus(string displayName) => new(displayName);
    }

    public class Appointment
    {
        private readonly object _sourceObject;
        /// <param name="sourceObject">The data object (a row of the storage's data source) the appointment shows.</param>
        public Appointment(object sourceObject = null) => _sourceObject = sourceObject;
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        /// <summary>For an occurrence of a recurring series: the series' pattern appointment, and its index in the series.</summary>
        public Appointment RecurrencePattern { get; set; }
        public int RecurrenceIndex { get; set; } = -1;
        /// <summary>The data object behind the appointment when it belongs to <paramref name="storage"/>, else null.</summary>
        public object GetSourceObject(ISchedulerStorageBase storage)
            => storage != null && (storage.Appointments.Items.Contains(this) || storage.Appointments.Items.Contains(RecurrencePattern ?? this)) ? _sourceObject : null;
    }
}

namespace DevExpress.XtraScheduler.UI
{
    /// <summary>Label (category) picker: lists the display names of its storage's labels.</summary>
    public class AppointmentLabelEdit : ComboBox
    {
        public ISchedulerStorageBase Storage { get; set; }
        public void RefreshData()
        {
            Items.Clear();
            if (Storage != null) Items.AddRange(Storage.Appointments.Labels.Select(l => (object)l.DisplayName).ToArray());
        }
    }

    /// <summary>Status (show time as) picker: lists the display names of its storage's statuses.</summary>
    public class AppointmentStatusEdit : ComboBox
    {
        public ISchedulerStorageBase Storage { get; set; }
        public void RefreshData()
        {
            Items.Clear();
            if (Storage != null) Items.AddRange(Storage.Appointments.Statuses.Select(s => (object)s.DisplayName).ToArray());
        }
    }
}

namespace DevExpress.XtraScheduler.Exchange { internal static class NamespaceMarker { } }

namespace DevExpress.XtraScheduler.iCalendar
{
    /// <summary>Writes the storage's appointments (or the ones given in Appointments) as an iCalendar VCALENDAR.</summary>
    public class iCalendarExporter
    {
        private readonly ISchedulerStorageBase _storage;
        public iCalendarExporter(ISchedulerStorageBase storage) { _storage = storage; Appointments = storage?.Appointments.Items; }

        public IList<Appointment> Appointments { get; set; }

        public void Export(string path) { using var stream = File.Create(path); Export(stream); }
        public void Export(Stream stream) => ExportCore(stream);

        protected virtual void ExportCore(Stream stream)
        {
            using var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, leaveOpen: true);
            ExportAppointments(writer);
        }

        protected void ExportAppointments(TextWriter writer)
        {
            writer.NewLine = "\r\n";
            void Line(string text)
            {
                // Lines longer than 75 octets are folded: CRLF and a space start each continuation.
                int bytes = 0, start = 0;
                for (int i = 0; i < text.Length; i++)
                {
                    int size = char.IsHighSurrogate(text[i]) ? 4 : char.IsLowSurrogate(text[i]) ? 0 : Encoding.UTF8.GetByteCount(text[i].ToString());
                    if (bytes + size > 75) { writer.WriteLine(text.Substring(start, i - start)); writer.Write(' '); start = i; bytes = 1; }
                    bytes += size;
                }
                writer.WriteLine(text.Substring(start));
            }
            Line("BEGIN:VCALENDAR");
            Line("VERSION:2.0");
            Line("PRODID:-//CircuitManager//DevExpress.XtraScheduler stand-in//PT");
            Line("CALSCALE:GREGORIAN");
            Line("METHOD:PUBLISH");
            foreach (var apt in Appointments ?? [])
            {
                var ev = PrepareEvent(apt);
                Line("BEGIN:VEVENT");
                if (ev.UniqueIdentifier?.Value is { } uid) Line("UID:" + Text(uid));
                Line("DTSTAMP:" + Utc(DateTime.Now));
                Line(ev.AllDay ? "DTSTART;VALUE=DATE:" + ev.Start.ToString("yyyyMMdd") : "DTSTART:" + Utc(ev.Start));
                // An all-day DTEND is the day after the last day (the one the end falls in; an end at midnight closes the day before).
                var dia = (ev.End > ev.Start ? ev.End.AddTicks(-1) : ev.Start).Date.AddDays(1);
                Line(ev.AllDay ? "DTEND;VALUE=DATE:" + dia.ToString("yyyyMMdd") : "DTEND:" + Utc(ev.End));
                if (!string.IsNullOrEmpty(ev.Summary)) Line("SUMMARY:" + Text(ev.Summary));
                if (!string.IsNullOrEmpty(ev.Description)) Line("DESCRIPTION:" + Text(ev.Description));
                if (!string.IsNullOrEmpty(ev.Location)) Line("LOCATION:" + Text(ev.Location));
                foreach (var p in ev.CustomProperties) Line(p.Name + ":" + Text(p.Value));
                Line("END:VEVENT");
            }
            Line("END:VCALENDAR");
            writer.Flush();
        }

        private static string Utc(DateTime time) => time.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", System.Globalization.CultureInfo.InvariantCulture);
        private static string Text(string value) => (value ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

        /// <summary>The event written for an appointment; its UID is new for each export.</summary>
        protected virtual VEvent PrepareEvent(Appointment apt) => new()
        {
            UniqueIdentifier = new UniqueIdentifierProperty { Value = Guid.NewGuid().ToString() },
            Start = apt.Start, End = apt.End, AllDay = apt.AllDay,
            Summary = apt.Subject, Description = apt.Description, Location = apt.Location
        };
    }
}

namespace DevExpress.XtraScheduler.iCalendar.Components
{
    public class UniqueIdentifierProperty
    {
        public string Value { get; set; }
    }

    public class CustomProperty
    {
        public CustomProperty(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
    }

    public class VEvent
    {
        public UniqueIdentifierProperty UniqueIdentifier { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool AllDay { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public List<CustomProperty> CustomProperties { get; } = new();
    }
}
