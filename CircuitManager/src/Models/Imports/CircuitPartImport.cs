/*
 * Holds a circuit part's guid, name and statistics totals for display, and ToString returns the
 * name, so a part shown as text appears by its name.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports;

public class CircuitPartImport
{
    [Browsable(false)]
    [JsonPropertyName("circuitPartGuid")]
    public Guid CircuitPartGuid { get; set; }

    [Category("1 - Dados")]
    [JsonPropertyName("name")]
    [DisplayName("Nome")]
    public string Name { get; set; }

    [Category("2 - Estatísticas")]
    [JsonPropertyName("imageIndex")]
    [DisplayName("Congregações")]
    public int Congregations { get; set; }

    /// <summary>
    /// This count and the next two have no JSON name, so they bind only to a key that matches the
    /// property name itself.
    /// </summary>
    [Category("2 - Estatísticas")]
    [DisplayName("Pessoas")]
    public int Persons { get; set; }

    [Category("2 - Estatísticas")]
    [DisplayName("Anciãos")]
    public int Elders { get; set; }

    [Category("2 - Estatísticas")]
    [DisplayName("Servos")]
    public int Servants { get; set; }

    public override string ToString() => Name;
}
