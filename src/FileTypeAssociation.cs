using System.Text.Json.Serialization;

namespace Drademex.Launcher.Client;

/// <summary>
/// Represents a file type association requested by the launcher.
/// </summary>
public sealed class FileTypeAssociation
{
    /// <summary>
    /// The file extension (e.g., ".myapp").
    /// </summary>
    [JsonPropertyName("fileType")]
    public string FileType { get; init; } = string.Empty;

    /// <summary>
    /// Path to the executable that handles this file type.
    /// </summary>
    [JsonPropertyName("executable")]
    public string Executable { get; init; } = string.Empty;

    /// <summary>
    /// Optional friendly name for this association.
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; init; }
}
