/*
 * Polymorphic System.Text.Json contract: the discriminator MeetItem, MeetHeader or Meet picks the
 * concrete class when reading. Template has only a getter, so deserialization cannot set it
 * through this interface.
 */
using System.Text.Json.Serialization;

namespace CircuitManager.Module.MeetingTimer;

[JsonPolymorphic]
[JsonDerivedType(typeof(MeetItem), "MeetItem")]
[JsonDerivedType(typeof(MeetHeader), "MeetHeader")]
[JsonDerivedType(typeof(Meet), "Meet")]
public interface IMeetItem {
    Guid   Oid { get; set; }
    int    NotificationId { get; set; }
    string Label { get; set; }
    string LabelKey { get; set; }
    MeetItemTemplate Template { get; }
    bool   Show { get; set; }
    bool   LabelEnabled { get; set; }
    TimeSpan Gap { get; set; }
}
