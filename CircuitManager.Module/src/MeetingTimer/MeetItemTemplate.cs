/*
 * Lists the five template kinds an IMeetItem reports through its Template property.
 */
namespace CircuitManager.Module.MeetingTimer;

public enum MeetItemTemplate {
    MeetTemplate,
    HeaderTemplate,
    ItemTemplate,
    TopTemplate,
    BottomTemplate
}
