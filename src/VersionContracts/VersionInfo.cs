namespace Drademex.Launcher.Client.VersionContracts;

/// <summary>
/// Represents an available version of an application.
/// </summary>
public sealed class VersionInfo
{
    /// <summary>
    /// Semantic version string.
    /// </summary>
    public string Version { get; init; } = string.Empty;

    /// <summary>
    /// Release channel of the version.
    /// </summary>
    public string Channel { get; init; } = string.Empty;

    /// <summary>
    /// True if the version must be installed.
    /// </summary>
    public bool Mandatory { get; init; }
}
