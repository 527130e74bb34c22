namespace Drademex.Launcher.Client;

/// <summary>
/// Configuration options for the launcher client.
/// </summary>
public sealed class LauncherClientOptions
{
    /// <summary>
    /// The port the launcher listens on.
    /// </summary>
    public int LauncherPort { get; set; } = 0;

    /// <summary>
    /// The current version of the application. Used for comparison with available updates.
    /// </summary>
    public string? CurrentVersion { get; set; }

    /// <summary>
    /// Base URL for the download server.
    /// </summary>
    public string DownloadBaseUrl { get; set; } = "https://download.updates.example/";

    /// <summary>
    /// Timeout for HTTP requests in milliseconds.
    /// </summary>
    public int TimeoutMs { get; set; } = 10_000;

    /// <summary>
    /// Timeout for launcher health checks in milliseconds.
    /// </summary>
    public int LauncherHealthCheckTimeoutMs { get; set; } = 1_000;

    /// <summary>
    /// The update channel to use (stable, beta, alpha).
    /// </summary>
    public string Channel { get; set; } = "stable";

    /// <summary>
    /// If true, returns cached status from the last successful check when a check fails.
    /// </summary>
    public bool EnableOfflineMode { get; set; } = true;
}
