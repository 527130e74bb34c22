/*
 * Holds the hyphenated lowercase string forms of five application states; unlike the Models enum,
 * it has no Unknown value.
 */
namespace Drademex.Launcher.Client.ApiContracts;

/// <summary>
/// Standard application state values.
/// </summary>
public static class AppState
{
    public const string UpToDate = "up-to-date";
    public const string UpdateAvailable = "update-available";
    public const string UpdateRequired = "update-required";
    public const string Updating = "updating";
    public const string NotInstalled = "not-installed";
}
