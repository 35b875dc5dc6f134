/*
 * Base for every meeting entry: identity, notification id, label settings, parent link, visibility
 * and gap, with a virtual Template that subclasses override.
 */
using System;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.MeetingTimer
{
    public class MeetItemBase : IMeetItem
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; a deserializer that sets Oid replaces it.
        /// </summary>
        public MeetItemBase() => Oid = Guid.NewGuid();
        public Guid Oid { get; set; }
        public int NotificationId { get; set; }
        public String Label { get; set; }
        public String LabelKey { get; set; }
        public bool LabelEnabled { get; set; } = true;
        public Guid ParentOid { get; set; }
        public virtual MeetItemTemplate Template => MeetItemTemplate.ItemTemplate;
        public bool Show { get; set; }
        public TimeSpan Gap { get; set; }
    }
}
