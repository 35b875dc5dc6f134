/*
 * Models a person read from a page of JSON, plus three slots (overview, spiritual-status detail
 * and photo bytes) that JSON does not fill. Most visible properties of PersonImport are read-only
 * views computed from those nested objects, so they return null until the objects are assigned.
 * PersonOverviewImport chooses one email of each kind and one address from its lists. Category and
 * DisplayName group and label each property for display, and Browsable(false) hides the raw fields
 * that the computed properties are built from.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports;

public class PersonImport
{
    [Browsable(false), JsonPropertyName("personGuid")]
    public Guid PersonGuid { get; set; }

    [Browsable(false), JsonPropertyName("gender")]
    public string Gender { get; set; }

    [Category("1 - Dados"), DisplayName("Nome"), JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    [Category("2 - Situação Espiritual"), DisplayName("Pioneiro Regular"), JsonPropertyName("isRegularPioneer")]
    public bool IsRegularPioneer { get; set; }

    [Category("2 - Situação Espiritual"), DisplayName("Pioneiro Especial"), JsonPropertyName("isSpecialPioneer")]
    public bool IsSpecialPioneer { get; set; }

    [Category("2 - Situação Espiritual"), DisplayName("Serviço Especial"), JsonPropertyName("isSpecialService")]
    public bool IsSpecialService { get; set; }

    [Browsable(false), JsonPropertyName("spiritualStatus")]
    public string SpiritualStatus { get; set; }

    [Category("2 - Situação Espiritual"), DisplayName("Situação Espiritual")]
    public string SpiritualStatusName
    {
        get
        {
            // Translates the two known status codes into Portuguese labels and passes any other
            // value through unchanged, so "elder" shows as "Ancião" and a null status stays null.
            return SpiritualStatus switch
            {
                "elder" => "Ancião",
                "ministerialServant" => "Servo Ministerial",
                _ => SpiritualStatus
            };
        }
    }

    [Browsable(false), JsonPropertyName("congregationGuid")]
    public Guid CongregationGuid { get; set; }

    /// <summary>
    /// Shows only the formatted number, and null while Phone is null; EmailAddress below works the
    /// same way for Email.
    /// </summary>
    [Category("3 - Dados de Contato"), DisplayName("Telefone")]
    public string PhoneNumber { get { return Phone?.FormattedPhoneNumber; } }

    [Browsable(false), JsonPropertyName("phone")]
    public PhoneImport Phone { get; set; }

    [Category("3 - Dados de Contato"), DisplayName("Email")]
    public string EmailAddress { get { return Email?.EmailAddress; } }

    [Browsable(false), JsonPropertyName("email")]
    public EmailImport Email { get; set; }

    /// <summary>
    /// These three are not read from JSON and stay null until they are assigned after
    /// deserialization; every computed property built on them returns null until then.
    /// </summary>
    [Browsable(false), JsonIgnore]
    public PersonOverviewImport Overview { get; set; }

    [Browsable(false), JsonIgnore]
    public PersonSpiritualStatusImport SpiritualStatusDetail { get; set; }

    [Browsable(false), JsonIgnore]
    public byte[] PhotoBytes { get; set; }

    /// <summary>
    /// Each date is passed straight through from SpiritualStatusDetail, so it is null both when the
    /// detail is missing and when the date itself was absent.
    /// </summary>
    [Category("4 - Detalhes"), DisplayName("Nascimento")]
    public DateTime? BirthDate { get { return SpiritualStatusDetail?.BirthDate; } }

    [Category("4 - Detalhes"), DisplayName("Batismo")]
    public DateTime? BaptismDate { get { return SpiritualStatusDetail?.BaptismDate; } }

    [Category("4 - Detalhes"), DisplayName("Designação")]
    public DateTime? AppointmentDate { get { return SpiritualStatusDetail?.AppointmentDate; } }

    [Category("4 - Detalhes"), DisplayName("Pioneiro desde")]
    public DateTime? RegularPioneerSinceDate { get { return SpiritualStatusDetail?.RegularPioneerSinceDate; } }

    [Category("4 - Detalhes"), DisplayName("Ungido")]
    public bool? IsAnointed
    {
        get
        {
            // The detail's hope wins, and the overview's hope is used only when the detail or its
            // hope is null; an empty string does not fall back.
            string hope = SpiritualStatusDetail?.Hope ?? Overview?.Hope;

            // Three-state result: "anointed" gives true, no hope at all gives null for unknown,
            // and any other text, including an empty string, gives false.
            return hope switch
            {
                "anointed" => true,
                null => null,
                _ => false
            };
        }
    }

    [Category("4 - Detalhes"), DisplayName("Cônjuge")]
    public string SpouseName { get { return Overview?.Spouse?.DisplayName; } }

    [Category("4 - Detalhes"), DisplayName("Endereço")]
    public string PhysicalAddress { get { return Overview?.PhysicalAddress; } }

    [Category("4 - Detalhes"), DisplayName("Foto")]
    public Image Photo
    {
        get
        {
            if (PhotoBytes == null)
                return null;

            // A new Image is decoded on every read, so a caller that keeps one owns it; bytes that
            // are not a readable image are caught and give null instead of an exception.
            try
            {
                return Image.FromStream(
                    new MemoryStream(PhotoBytes)
                );
            }
            catch
            {
                return null;
            }
        }
    }

    public override string ToString() => DisplayName;
}

/// <summary>
/// Holds one page of people. TotalCount and HasNextPage come from the JSON, while DetailsLoaded
/// lives only in memory and is false after each read.
/// </summary>
public class PersonsImportRoot
{
    [JsonPropertyName("totalCount")]
    public int TotalCount { get; set; }

    [JsonPropertyName("hasNextPage")]
    public bool HasNextPage { get; set; }

    [JsonIgnore]
    public bool DetailsLoaded { get; set; }

    [JsonPropertyName("items")]
    public List<PersonImport> Persons { get; set; } = [];
}

public class PersonSpouseImport
{
    [JsonPropertyName("personGuid")]
    public Guid PersonGuid { get; set; }

    [JsonPropertyName("congregationGuid")]
    public Guid? CongregationGuid { get; set; }

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    [JsonPropertyName("gender")]
    public string Gender { get; set; }
}

public class PersonAddressImport
{
    [JsonPropertyName("addressType")]
    public string AddressType { get; set; }
    
    [JsonPropertyName("formattedAddress")]
    public string FormattedAddress { get; set; }
}

public class PersonOverviewImport
{
    [JsonPropertyName("personGuid")]
    public Guid PersonGuid { get; set; }

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    [JsonPropertyName("gender")]
    public string Gender { get; set; }

    [JsonPropertyName("spouse")]
    public PersonSpouseImport Spouse { get; set; }

    [JsonPropertyName("isCoordinator")]
    public bool IsCoordinator { get; set; }

    [JsonPropertyName("isSecretary")]
    public bool IsSecretary { get; set; }

    [JsonPropertyName("spiritualStatus")]
    public string SpiritualStatus { get; set; }

    [JsonPropertyName("hope")]
    public string Hope { get; set; }

    /// <summary>
    /// The four lists start empty, so absent keys leave empty lists; an explicit JSON null would
    /// still set them to null, which the getters below handle with ?.
    /// </summary>
    [JsonPropertyName("mobiles")]
    public List<string> Mobiles { get; set; } = new();

    [JsonPropertyName("phones")]
    public List<string> Phones { get; set; } = new();

    [JsonPropertyName("emails")]
    public List<EmailImport> Emails { get; set; } = new();

    [JsonPropertyName("addresses")]
    public List<PersonAddressImport> Addresses { get; set; } = new();

    [JsonPropertyName("primaryPhotoUrl")]
    public string PrimaryPhotoUrl { get; set; }

    public string JwpubEmail
    {
        get
        {
            // Takes the first email whose type is "jwpubEmailAddress" or whose address ends with
            // the fixed domain, ignoring case; "== true" keeps a null address from matching, and
            // no match or no list gives null.
            return
                Emails?
                .FirstOrDefault(f =>
                    f.EmailType == "jwpubEmailAddress" ||
                    (f.EmailAddress?
                        .EndsWith("@jwpub.org",
                            StringComparison.OrdinalIgnoreCase) == true))
                ?.EmailAddress;
        }
    }
    public string ExternalEmail
    {
        get
        {
            return
                Emails?
                .FirstOrDefault(f =>
                    f.EmailType != "jwpubEmailAddress" &&
                    f.EmailAddress?
                        .EndsWith("@jwpub.org",
                            StringComparison.OrdinalIgnoreCase) == false)
                ?.EmailAddress;
        }
    }
    
    public string PhysicalAddress
    {
        get
        {
            // Prefers the first entry typed "physical" and falls back to the first entry of any
            // type, so a list with only another type still yields its text; an empty or null list
            // gives null.
            return
                (Addresses?.FirstOrDefault(f => f.AddressType == "physical")
                 ?? Addresses?.FirstOrDefault())
                ?.FormattedAddress;
        }
    }
}

public class PersonSpiritualStatusImport
{
    [JsonPropertyName("personGuid")]
    public Guid PersonGuid { get; set; }

    [JsonPropertyName("birthDate")]
    public DateTime? BirthDate { get; set; }

    [JsonPropertyName("baptismDate")]
    public DateTime? BaptismDate { get; set; }

    [JsonPropertyName("appointmentDate")]
    public DateTime? AppointmentDate { get; set; }

    [JsonPropertyName("regularPioneerSinceDate")]
    public DateTime? RegularPioneerSinceDate { get; set; }

    [JsonPropertyName("hope")]
    public string Hope { get; set; }

    [JsonPropertyName("spiritualStatus")]
    public string SpiritualStatus { get; set; }

    [JsonPropertyName("identificationNumber")]
    public long? IdentificationNumber { get; set; }
}

public class PhoneImport
{
    [DisplayName("Telefone Formatado")]
    [JsonPropertyName("formattedPhoneNumber")]
    public string FormattedPhoneNumber { get; set; }

    [DisplayName("WhatsApp Habilitado")]
    [JsonPropertyName("isWhatsAppEnabled")]
    public bool IsWhatsAppEnabled { get; set; }

    public override string ToString() => FormattedPhoneNumber;
}
