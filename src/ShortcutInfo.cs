namespace Drademex.Launcher.Client;

/// <summary>
/// Represents a startup shortcut created by the launcher.
/// </summary>
public sealed class ShortcutInfo
{
    /// <summary>
    /// Name of the shortcut (without extension).
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Full path to the shortcut file.
    /// </summary>
    public string Path { get; init; } = string.Empty;
}
