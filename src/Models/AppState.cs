namespace Drademex.Launcher.Client.Models;

/// <summary>
/// Represents the installation/update state of an application.
/// </summary>
public enum AppState
{
    /// <summary>Application is up to date.</summary>
    UpToDate,

    /// <summary>An update is available but not required.</summary>
    UpdateAvailable,

    /// <summary>An update is required to continue.</summary>
    UpdateRequired,

    /// <summary>Update is in progress.</summary>
    Updating,

    /// <summary>Application is not installed.</summary>
    NotInstalled,

    /// <summary>State could not be determined.</summary>
    Unknown
}
