namespace Drademex.Launcher.Client.Models;

/// <summary>
/// Represents a link published for an application.
/// </summary>
public sealed class AppLink
{
    /// <summary>
    /// Title of the link.
    /// </summary>
    public string Title { get; init; } = string.Empty;

    /// <summary>
    /// Target URL of the link.
    /// </summary>
    public string Url { get; init; } = string.Empty;
}
