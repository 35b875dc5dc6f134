/*
 * Header entry grouping child parts; System.Text.Json ignores Parts, so only Splitter, StyleId and
 * base fields travel.
 */
using System;
using System.Text.Json.Serialization;

namespace CircuitManager.Module.MeetingTimer
{
    public class MeetHeader : MeetItemBase, IMeetHeader
    {
        [JsonIgnore]
        public IMeetItem[] Parts { get; set; }
        public Boolean Splitter { get; set; }
        public Guid StyleId { get; set; }
        public override MeetItemTemplate Template => MeetItemTemplate.HeaderTemplate;
    }
}
