/*
 * Meeting entry that links back to its MeetRoot, kept out of JSON, and picks MeetTemplate.
 */
using System.Text.Json.Serialization;

namespace CircuitManager.Module.MeetingTimer
{
    public class Meet : MeetItemBase, IMeet
    {
        [JsonIgnore]
        public MeetRoot MeetRoot { get; set; }
        public override MeetItemTemplate Template => MeetItemTemplate.MeetTemplate;
    }
}
