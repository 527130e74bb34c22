namespace Drademex.Launcher.Client.Models;

/// <summary>
/// Represents the update status of an application, as reported by the launcher or computed directly.
/// </summary>
public sealed class AppStatus
{
    /// <summary>
    /// The application's identifier (slug).
    /// </summary>
    public string AppId { get; init; } = string.Empty;

    /// <summary>
    /// The installed version, or null if the application is not installed.
    /// </summary>
    public string? InstalledVersion { get; init; }

    /// <summary>
    /// The latest released version on the channel.
    /// </summary>
    public string? LatestVersion { get; init; }

    /// <summary>
    /// The mandatory version that must be installed; set only when an update is required.
    /// </summary>
    public string? MandatoryVersion { get; init; }

    /// <summary>
    /// The version the user chose to skip, if any.
    /// </summary>
    public string? SkippedVersion { get; init; }

    /// <summary>
    /// The update channel the status was computed for.
    /// </summary>
    public string? Channel { get; init; }

    /// <summary>
    /// The channel of the installed version.
    /// </summary>
    public string? InstalledVersionChannel { get; init; }

    /// <summary>
    /// The channel of the latest version.
    /// </summary>
    public string? LatestVersionChannel { get; init; }

    /// <summary>
    /// True if an update is available.
    /// </summary>
    public bool UpdateAvailable { get; init; }

    /// <summary>
    /// True if an update is required to continue.
    /// </summary>
    public bool UpdateRequired { get; init; }

    /// <summary>
    /// Release notes of the latest version.
    /// </summary>
    public string? ReleaseNotes { get; init; }

    /// <summary>
    /// The installation/update state.
    /// </summary>
    public AppState State { get; init; }

    /// <summary>
    /// Where the status came from.
    /// </summary>
    public UpdateSource Source { get; init; }

    /// <summary>
    /// Why the state could not be determined, if it could not.
    /// </summary>
    public string? ErrorMessage { get; init; }
}
