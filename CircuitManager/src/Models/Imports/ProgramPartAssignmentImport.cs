/*
 * Mirrors a program part assignment and its speaker using property names in the JSON's own casing,
 * so they bind without attributes. Only the time needs a converter, which reads and writes it as
 * text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports;

public class ProgramPartAssignment
{
    public string? programPartAssignmentKey { get; set; }

    public DateTime date { get; set; }

    [JsonConverter(typeof(TimeSpanConverter))]
    public TimeSpan time { get; set; }


    public string? dateAssigned { get; set; }

    public string presentationFormat { get; set; }

    public string speakerType { get; set; }

    public Speaker? speaker { get; set; }

    public string outlineNumber { get; set; }

    public string theme { get; set; }

    public bool isVisitor { get; set; }

    public bool isPartInDifferentLanguage { get; set; }
}

public class Speaker
{
    public string? emailAddress { get; set; }

    public string? mobilePhone { get; set; }

    public string? homePhone { get; set; }

    public bool isBethelite { get; set; }

    public string? circuitNumber { get; set; }

    public string? congregationName { get; set; }

    public string? personGuid { get; set; }

    public string displayName { get; set; }
}

public class TimeSpanConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Parses the JSON string with TimeSpan.Parse, so "19:30:00" gives 19 h 30 min; text that
        // Parse rejects throws and stops the deserialization.
        return TimeSpan.Parse(reader.GetString()!);
    }

    public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
    {
        // Writes only the hours, minutes and seconds components, so 19:30 is written as
        // "19:30:00".
        writer.WriteStringValue(value.ToString(@"hh\:mm\:ss"));
    }
}
