// Stand-in for System.TimeOnly (.NET 6), which net48 lacks: a time of day kept as ticks since midnight.
namespace System
{
    /// <summary>
    /// Out-of-range parts are folded by TimeSpan, so (0, 90) gives 01:30, where .NET's TimeOnly
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public readonly struct TimeOnly : IComparable<TimeOnly>, IEquatable<TimeOnly>, IComparable
    {
        private readonly long ticks;

        public TimeOnly(long ticks)
        {
            if (ticks < 0 || ticks >= TimeSpan.TicksPerDay)
            {
                throw new ArgumentOutOfRangeException(nameof(ticks));
            }
            this.ticks = ticks;
        }

        public TimeOnly(int hour, int minute) : this(hour, minute, 0) { }
        /// <summary>
        /// Any object that is not a TimeOnly gives 1 here, where .NET's TimeOnly throws
        /// ArgumentException for anything other than null.
        /// </summary>
        public TimeOnly(int hour, int minute, int second) : this(new TimeSpan(hour, minute, second).Ticks) { }

        public static TimeOnly MinValue => new(0);
        public static TimeOnly MaxValue => new(TimeSpan.TicksPerDay - 1);
        public long Ticks => ticks;
        public int Hour => new TimeSpan(ticks).Hours;
        public int Minute => new TimeSpan(ticks).Minutes;
        public int Second => new TimeSpan(ticks).Seconds;

        public static TimeOnly FromTimeSpan(TimeSpan timeSpan) => new(timeSpan.Ticks);
        public static TimeOnly FromDateTime(DateTime dateTime) => new(dateTime.TimeOfDay.Ticks);
        public TimeSpan ToTimeSpan() => new(ticks);
        public TimeOnly Add(TimeSpan value) => new(((ticks + value.Ticks) % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay);
        public TimeOnly AddHours(double value) => Add(TimeSpan.FromHours(value));
        public TimeOnly AddMinutes(double value) => Add(TimeSpan.FromMinutes(value));
        public bool IsBetween(TimeOnly start, TimeOnly end) => start.ticks <= end.ticks ? ticks >= start.ticks && ticks < end.ticks : ticks >= start.ticks || ticks < end.ticks;

        public int CompareTo(TimeOnly other) => ticks.CompareTo(other.ticks);
        public int CompareTo(object obj) => obj is TimeOnly t ? CompareTo(t) : 1;
        public bool Equals(TimeOnly other) => ticks == other.ticks;
        public override bool Equals(object obj) => obj is TimeOnly t && Equals(t);
        public override int GetHashCode() => ticks.GetHashCode();
        /// <summary>
        /// Always HH:mm, where .NET's TimeOnly uses the current culture's short time pattern.
        /// </summary>
        public override string ToString() => ToString("HH:mm");
        public string ToString(string format) => DateTime.MinValue.AddTicks(ticks).ToString(format == "t" ? "HH:mm" : format);
        public string ToString(string format, IFormatProvider provider) => DateTime.MinValue.AddTicks(ticks).ToString(format, provider);

        /// <summary>
        /// Reads TimeSpan text only, so "14:30" works and "2:30 PM" throws, unlike .NET's
        /// TimeOnly.Parse.
        /// </summary>
        public static TimeOnly Parse(string s) => FromTimeSpan(TimeSpan.Parse(s));

        public static bool operator ==(TimeOnly left, TimeOnly right) => left.ticks == right.ticks;
        public static bool operator !=(TimeOnly left, TimeOnly right) => left.ticks != right.ticks;
        public static bool operator <(TimeOnly left, TimeOnly right) => left.ticks < right.ticks;
        public static bool operator >(TimeOnly left, TimeOnly right) => left.ticks > right.ticks;
        public static bool operator <=(TimeOnly left, TimeOnly right) => left.ticks <= right.ticks;
        public static bool operator >=(TimeOnly left, TimeOnly right) => left.ticks >= right.ticks;
        public static TimeSpan operator -(TimeOnly left, TimeOnly right) => new(((left.ticks - right.ticks) % TimeSpan.TicksPerDay + TimeSpan.TicksPerDay) % TimeSpan.TicksPerDay);
    }
}

namespace System.Collections.Generic
{
    /// <summary>Stand-in for IReadOnlySet (.NET 5).</summary>
    public interface IReadOnlySet<T> : IReadOnlyCollection<T>
    {
        bool Contains(T item);
    }

    /// <summary>A HashSet that is also an IReadOnlySet.</summary>
    public class ReadOnlyHashSet<T> : HashSet<T>, IReadOnlySet<T>
    {
        public ReadOnlyHashSet() { }
        public ReadOnlyHashSet(IEnumerable<T> items) : base(items) { }
    }
}
