namespace Drademex.Launcher.Client.Models;

/// <summary>
/// Represents an installed child app of an application.
/// </summary>
public sealed class InstalledChildApp
{
    /// <summary>
    /// The child app's identifier, as its key in the launcher's state.
    /// </summary>
    public string AppId { get; init; } = string.Empty;

    /// <summary>
    /// Current installed version.
    /// </summary>
    public string InstalledVersion { get; init; } = string.Empty;

    /// <summary>
    /// The child app's update channel.
    /// </summary>
    public string Channel { get; init; } = string.Empty;

    /// <summary>
    /// Folder the child app is installed in.
    /// </summary>
    public string InstallPath { get; init; } = string.Empty;
}
