namespace Drademex.Launcher.Client.VersionContracts;

/// <summary>
/// Release channel for applications.
/// </summary>
public enum ReleaseChannel
{
    /// <summary>Stable release channel.</summary>
    Stable,

    /// <summary>Beta release channel.</summary>
    Beta,

    /// <summary>Alpha release channel.</summary>
    Alpha
}
