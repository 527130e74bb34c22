using Drademex.Launcher.Client.VersionContracts;

namespace Drademex.Launcher.Client.Models;

/// <summary>
/// Represents one page of an application's releases with their notes.
/// </summary>
public sealed class ReleaseNotesPage
{
    /// <summary>
    /// The releases on this page, newest first.
    /// </summary>
    public IReadOnlyList<VersionEntry> Releases { get; init; } = [];

    /// <summary>
    /// Page number (1-indexed).
    /// </summary>
    public int Page { get; init; }

    /// <summary>
    /// Number of releases per page.
    /// </summary>
    public int PageSize { get; init; }

    /// <summary>
    /// Number of releases on the channel across all pages.
    /// </summary>
    public int TotalCount { get; init; }
}
