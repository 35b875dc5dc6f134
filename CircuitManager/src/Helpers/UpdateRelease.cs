/*
 * Describes one release as System.Text.Json reads it. The property: target on each positional
 * parameter puts JsonPropertyName on the generated property, mapping snake_case keys such as
 * tag_name to PascalCase members. The assets array becomes a read-only list of UpdateAsset
 * records.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CircuitManager.Helpers;

/// <summary>
/// CreatedAt and PublishedAt are read from ISO 8601 strings; an id above Int32.MaxValue makes
/// deserialization throw.
/// </summary>
public record UpdateRelease(
    [property: JsonPropertyName("url")] string Url,
    [property: JsonPropertyName("assets_url")] string AssetsUrl,
    [property: JsonPropertyName("upload_url")] string UploadUrl,
    [property: JsonPropertyName("html_url")] string HtmlUrl,
    [property: JsonPropertyName("id")] int Id,
    [property: JsonPropertyName("node_id")] string NodeId,
    [property: JsonPropertyName("tag_name")] string TagName,
    [property: JsonPropertyName("target_commitish")] string TargetCommitish,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("draft")] bool Draft,
    [property: JsonPropertyName("prerelease")] bool Prerelease,
    [property: JsonPropertyName("created_at")] DateTime CreatedAt,
    [property: JsonPropertyName("published_at")] DateTime PublishedAt,
    [property: JsonPropertyName("assets")] IReadOnlyList<UpdateAsset> Assets,
    [property: JsonPropertyName("tarball_url")] string TarballUrl,
    [property: JsonPropertyName("zipball_url")] string ZipballUrl,
    [property: JsonPropertyName("body")] string Body
);
