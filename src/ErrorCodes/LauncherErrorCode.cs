namespace Drademex.Launcher.Client.ErrorCodes;

/// <summary>
/// Standardized error codes for Launcher client operations.
/// </summary>
public enum LauncherErrorCode
{
    /// <summary>
    /// None is zero, so a default or unset code reads as no error.
    /// </summary>
    None = 0,

    // Network errors (1xxx)
    NetworkUnavailable = 1000,
    /// <summary>
    /// The leading digit gives the category, from 1 for network to 6 for process and 9 for general;
    /// keep new codes inside their category's thousand range.
    /// </summary>
    ServerUnreachable = 1001,
    Timeout = 1002,
    SslError = 1003,

    // Application errors (2xxx)
    AppNotFound = 2000,
    AppNotInstalled = 2001,
    AppRunning = 2002,
    NoVersionsAvailable = 2003,

    // Install errors (3xxx)
    InstallFailed = 3000,
    InsufficientDiskSpace = 3001,
    InstallerNotFound = 3002,
    InstallerFailed = 3003,

    // Update errors (4xxx)
    UpdateCheckFailed = 4000,
    UpdateDownloadFailed = 4001,
    UpdateApplyFailed = 4002,
    AlreadyUpToDate = 4003,

    // State errors (5xxx)
    StateReadFailed = 5000,
    StateWriteFailed = 5001,
    StateCorrupted = 5002,

    // Process errors (6xxx)
    ProcessStartFailed = 6000,
    ProcessFailed = 6001,
    ProcessTerminateFailed = 6002,

    // General errors (9xxx)
    Cancelled = 9000,
    /// <summary>
    /// Unknown sits at the top of the 9xxx range, away from Cancelled.
    /// </summary>
    Unknown = 9999
}
