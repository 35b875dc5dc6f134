/*
 * Maps one asset entry of a release JSON object from the releases API onto a record.
 * System.Text.Json fills each property by the snake_case name in its attribute. UpdateChecker uses
 * the Name and BrowserDownloadUrl properties.
 */
using System.Text.Json.Serialization;

namespace CircuitManager.Helpers;

public record UpdateAsset(
    [property: JsonPropertyName("url")]
    string Url,

    [property: JsonPropertyName("id")]
    int Id,

    [property: JsonPropertyName("node_id")]
    string NodeId,

    [property: JsonPropertyName("name")]
    string Name,

    [property: JsonPropertyName("label")]
    object Label,

    [property: JsonPropertyName("content_type")]
    string ContentType,

    [property: JsonPropertyName("state")]
    string State,

    [property: JsonPropertyName("size")]
    int Size,

    [property: JsonPropertyName("download_count")]
    int DownloadCount,

    [property: JsonPropertyName("created_at")]
    DateTime CreatedAt,

    [property: JsonPropertyName("updated_at")]
    DateTime UpdatedAt,

    [property: JsonPropertyName("browser_download_url")]
    string BrowserDownloadUrl
);
