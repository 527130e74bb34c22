namespace Drademex.Launcher.Client.Models;

/// <summary>
/// Identifies the source of the update.
/// </summary>
public enum UpdateSource
{
    /// <summary>Update was orchestrated by the Launcher.</summary>
    Launcher,

    /// <summary>Update was downloaded directly by the application.</summary>
    Direct,

    /// <summary>Update was loaded from local cache.</summary>
    Cached
}
