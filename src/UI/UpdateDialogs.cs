using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Drademex.Launcher.Client.UI
{
    /// <summary>
    /// Provides methods to show update-related UI communications to the user.
    /// </summary>
    public static class UpdateDialogs
    {
        /// <summary>
        /// Shows a dialog indicating that a mandatory update is required before the app can start.
        /// </summary>
        /// <param name="appName">Name of the application that needs updating.</param>
        /// <param name="currentVersion">The currently installed version.</param>
        /// <param name="requiredVersion">The mandatory version that must be installed.</param>
        public static void ShowUpdateRequiredDialog(string appName, string? currentVersion, string requiredVersion)
        {
            var title = "Update Required";
            var message = $"{appName} requires an update to version {requiredVersion} before it can be launched.";
            
            // A null current version leaves the line out, for example when nothing is installed
            // yet.
            if (currentVersion != null)
            {
                message += $"\n\nCurrent version: {currentVersion}";
            }
            
            message += "\n\nPlease update using the Drademex Launcher.";
            
            // This call blocks until the user closes the dialog or presses a key on the console.
            ShowMessageBox(title, message);
        }

        /// <summary>
        /// Shows a non-blocking notification that an update is available.
        /// </summary>
        /// <param name="appName">Name of the application with an available update.</param>
        /// <param name="currentVersion">The currently installed version.</param>
        /// <param name="latestVersion">The latest available version.</param>
        public static void ShowUpdateAvailableNotification(string appName, string? currentVersion, string latestVersion)
        {
            var title = "Update Available";
            var message = $"A new version of {appName} is available: {latestVersion}";
            
            if (currentVersion != null)
            {
                message += $"\n\nCurrent version: {currentVersion}";
            }
            
            message += "\n\nYou can update using the Drademex Launcher.";
            
            // For non-blocking notifications, we use Console.WriteLine
            Console.WriteLine($"[{title}] {message.Replace("\n\n", " ")}");
        }

        /// <summary>
        /// Attempts to open the Drademex Launcher application.
        /// </summary>
        /// <returns>True if the launcher was opened successfully; false otherwise.</returns>
        public static bool OpenLauncher()
        {
            // All failures, including a failed process start, end up as false with a console line,
            // so callers never see an exception.
            try
            {
                var launcherPath = GetLauncherPath();
                
                if (launcherPath == null)
                {
                    Console.WriteLine("[Warning] Could not find Drademex Launcher installation.");
                    return false;
                }

                // Shell execute is needed on macOS, where the path is an .app bundle directory
                // rather than an executable file.
                var startInfo = new ProcessStartInfo
                {
                    FileName = launcherPath,
                    UseShellExecute = true
                };

                Process.Start(startInfo)?.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Error] Failed to open launcher: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Attempts to open the Drademex Launcher application (async variant).
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>True if the launcher was opened successfully; false otherwise.</returns>
        public static Task<bool> OpenLauncherAsync(CancellationToken ct = default)
        {
            // For consistency with async API patterns, but synchronous operation
            return Task.FromResult(OpenLauncher());
        }

        /// <summary>
        /// The native dialog tools run as child processes and are awaited, so this returns only
        /// after the user dismisses the dialog. If a tool cannot start, the text goes to the
        /// console instead.
        /// </summary>
        private static void ShowMessageBox(string title, string message)
        {
            // Platform-specific dialog implementation
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Use PowerShell for Windows message box - escape quotes in title and message
                try
                {
                    // Inside a PowerShell single-quoted string, a quote is written by doubling it.
                    // This is the only escaping that kind of string needs.
                    var escapedTitle = title.Replace("'", "''");
                    var escapedMessage = message.Replace("'", "''");
                    var psScript = $"Add-Type -AssemblyName System.Windows.Forms;[System.Windows.Forms.MessageBox]::Show('{escapedMessage}', '{escapedTitle}')";
                    // EncodedCommand expects Base64 of UTF-16LE, which is what Encoding.Unicode
                    // produces. Passing the script this way avoids having to quote it for the
                    // command line.
                    var encodedScript = Convert.ToBase64String(Encoding.Unicode.GetBytes(psScript));
                    var psi = new ProcessStartInfo
                    {
                        FileName = "powershell",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    psi.ArgumentList.Add("-EncodedCommand");
                    psi.ArgumentList.Add(encodedScript);
                    // If Process.Start returns null, there is nothing to wait on, and the method
                    // returns at once.
                    using var process = Process.Start(psi);
                    process?.WaitForExit();
                }
                catch
                {
                    ShowConsoleMessage(title, message);
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Use osascript for macOS
                try
                {
                    // Backslashes are escaped first, so the backslashes added for quotes and
                    // newlines are not doubled a second time. Newlines become \n for the
                    // AppleScript string literal.
                    var escapedMessage = message.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n");
                    var escapedTitle = title.Replace("\\", "\\\\").Replace("\"", "\\\"");
                    // In an interpolated string, the doubled braces produce literal braces, giving
                    // the AppleScript list {"OK"}.
                    var script = $"display dialog \"{escapedMessage}\" with title \"{escapedTitle}\" buttons {{\"OK\"}} default button \"OK\"";
                    var psi = new ProcessStartInfo
                    {
                        FileName = "osascript",
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    // ArgumentList passes the script as one argument, so its spaces and quotes
                    // need no shell quoting.
                    psi.ArgumentList.Add("-e");
                    psi.ArgumentList.Add(script);
                    using var process = Process.Start(psi);
                    process?.WaitForExit();
                }
                catch
                {
                    ShowConsoleMessage(title, message);
                }
            }
            else
            {
                // Fallback to console for other platforms
                ShowConsoleMessage(title, message);
            }
        }

        private static void ShowConsoleMessage(string title, string message)
        {
            Console.WriteLine();
            Console.WriteLine($"=== {title} ===");
            Console.WriteLine(message);
            Console.WriteLine();
            Console.WriteLine("Press any key to continue...");
            try
            {
                // ReadKey throws when input is redirected or there is no console. That case is
                // ignored, so the method does not wait.
                Console.ReadKey(true);
            }
            catch
            {
                // Console might not be available
            }
        }

        /// <summary>
        /// Returns null when nothing exists at the expected location, so callers can report a
        /// missing install instead of starting a path that is not there.
        /// </summary>
        private static string? GetLauncherPath()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Windows: LOCALAPPDATA\launcher\current\Drademex.Launcher.exe
                var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var launcherPath = Path.Combine(localAppData, "launcher", "current", "Drademex.Launcher.exe");
                
                // Returning null here keeps OpenLauncher from relying on an exception from
                // Process.Start.
                if (!File.Exists(launcherPath))
                    return null;
                
                return launcherPath;
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // macOS: /Applications/Drademex Launcher.app or ~/Applications/Drademex Launcher.app
                var possiblePaths = new[]
                {
                    "/Applications/Drademex Launcher.app",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Applications", "Drademex Launcher.app")
                };

                // The system-wide folder is checked before the per-user one, so it wins if both
                // exist.
                foreach (var path in possiblePaths)
                {
                    // The macOS app is a bundle, so it is checked with Directory.Exists, not
                    // File.Exists.
                    if (Directory.Exists(path))
                        return path;
                }
                
                return null;
            }
            else
            {
                // Linux: ~/.local/share/Drademex/Launcher/drademex-launcher
                var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                // Every platform that is neither Windows nor macOS falls into this branch, with
                // the same fixed location under the user's home.
                var launcherPath = Path.Combine(userProfile, ".local", "share", "Drademex", "Launcher", "drademex-launcher");

                if (!File.Exists(launcherPath))
                    return null;

                return launcherPath;
            }
        }
    }
}
