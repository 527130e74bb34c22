namespace Drademex.Launcher.Client.VersionContracts;

/// <summary>
/// Represents the downloadable assets of a version for one platform.
/// </summary>
public sealed class PlatformAssets
{
    /// <summary>
    /// Download URL of the asset.
    /// </summary>
    public string Url { get; init; } = string.Empty;
}
