using System.Runtime.InteropServices;

namespace Drademex.Launcher.Client.Internal;

internal static class PlatformPaths
{
    internal static string? StateDirectoryOverride { get; set; }

    public static string GetStateDirectory()
    {
        var stateOverride = StateDirectoryOverride;
        if (stateOverride is not null)
            return stateOverride;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Drademex", "Launcher");
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                "Library", "Application Support", "Drademex", "Launcher");
        }

        // Linux / other Unix
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".local", "share", "Drademex", "Launcher");
    }
}
