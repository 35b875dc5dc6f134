/*
 * Mirrors convention JSON in plain classes whose lower-case property names match the JSON keys, so
 * no attributes are needed. Dates, years and guids are kept as strings and are not parsed.
 * ConventionList carries the people and the person-responsibility pairs, and each pair holds
 * personGuid and responsibilityGuid strings named like the fields of ConventionPerson and
 * ConventionResponsibility.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CircuitManager.Models.Imports;

public class Convention
{
    public string? conventionGuid { get; set; }
    public string? name { get; set; }
    public string startDate { get; set; }
    public string endDate { get; set; }
    public string distributionList { get; set; }
    public string serviceYear { get; set; }
    public string venueName { get; set; }
    public string seriesName { get; set; }
    public bool isPostConventionReportSubmittable { get; set; }
}

public class ConventionResponsibility
{
    public string responsibilityGuid { get; set; }
    public bool isAssignedByConventionCommittee { get; set; }
    public bool isConventionCommittee { get; set; }
    public bool isConventionCommitteeAssistant { get; set; }
    public bool isUnique { get; set; }
    public string description { get; set; }
}

public class ConventionPerson
{
    public string personGuid { get; set; }
    public string displayName { get; set; }
}

public class ConventionPersonResponsibility
{
    public string personResponsibilityGuid { get; set; } 
    public string personGuid { get; set; }
    public string responsibilityGuid { get; set; }
}

public class ConventionList
{
    /// <summary>
    /// Both lists start empty, so a payload without either key still gives an empty list rather
    /// than null.
    /// </summary>
    public List<ConventionPersonResponsibility> personResponsibilities { get; set; } = new();
    public List<ConventionPerson> persons { get; set; } = new();
}
