namespace Drademex.Launcher.Client.Internal;

internal sealed class SkippedVersionsState
{
    /// <summary>
    /// Key: app slug, Value: skipped version string.
    /// </summary>
    public Dictionary<string, string> SkippedVersions { get; set; } = new();
}
