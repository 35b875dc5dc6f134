/*
 * Describes congregations and circuit parts that arrive in one JSON payload.
 * CongregationImportRoot holds both lists, and each congregation carries the guid of its circuit
 * part and, when present, the guids of its coordinator and secretary. Browsable(false) hides these
 * identity fields, while the numbered categories lay out the visible data in order.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports;

public class CongregationImport
{
    [Browsable(false), JsonPropertyName("congregationGuid")]
    public Guid CongregationGuid { get; set; }

    [Category("1 - Dados"), DisplayName("Nome"), JsonPropertyName("name")]
    public string Name { get; set; }

    [Category("1 - Dados"), DisplayName("Número"), JsonPropertyName("number")]
    public int Number { get; set; }

    [Browsable(false), JsonPropertyName("coordinatorPersonGuid")]
    public Guid? CoordinatorPersonGuid { get; set; }

    /// <summary>
    /// Unlike the guid fields beside it, this has no JSON name, so it binds only to a key that
    /// matches the property name and otherwise stays null; Secretary below works the same way.
    /// </summary>
    [Category("2 - Comissão"), DisplayName("Coordenador")]
    public string Coordinator { get; set; }

    [Browsable(false), JsonPropertyName("secretaryPersonGuid")]
    public Guid? SecretaryPersonGuid { get; set; }

    [Category("2 - Comissão"), DisplayName("Secreatário")]
    public string Secretary { get; set; }

    [Browsable(false), JsonPropertyName("circuitPartGuid")]
    public Guid CircuitPartGuid { get; set; }

    [Category("3 - Estatísticas"), DisplayName("Pessoas")]
    public int Persons { get; set; }

    [Category("3 - Estatísticas"), DisplayName("Anciãos")]
    public int Elders { get; set; }

    [Category("3 - Estatísticas"), DisplayName("Servos")]
    public int Servants { get; set; }

    public override string ToString() => Name;
}

public class CongregationImportRoot
{
    [JsonPropertyName("congregations")]
    public IReadOnlyList<CongregationImport> Congregations { get; set; }

    [JsonPropertyName("circuitParts")]
    public IReadOnlyList<CircuitPartImport> CircuitParts { get; set; }
}
