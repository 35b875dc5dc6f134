/*
 * Pairs an email address with its type code as read from JSON; ToString shows the address, or null
 * when none was read.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports;

public class EmailImport
{
    [JsonPropertyName("emailAddress")]
    [DisplayName("Endereço de Email")]
    public string EmailAddress { get; set; }

    [JsonPropertyName("emailType")]
    [DisplayName("Tipo de Email")]
    public string EmailType { get; set; }

    public override string ToString() => EmailAddress;
}
