// Starts the stand-ins for the Drademex Launcher's local API and the download server (see README.md).
// Options: --downloads-only, --downloads DIR, --download-port N (5180), --state-dir DIR, --port N (free).
using Drademex.Launcher.Client.Internal;
using Drademex.Launcher.Client.Stubs;

string? Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

if (Option("--state-dir") is { } stateDirectory)
    PlatformPaths.StateDirectoryOverride = Path.GetFullPath(stateDirectory);

var downloads = await DownloadServerStandIn.StartAsync(
    Option("--downloads") ?? DownloadServerStandIn.DefaultFolder, int.Parse(Option("--download-port") ?? "5180"));
var downloadBaseUrl = $"http://127.0.0.1:{downloads.GetPort()}/";
Console.WriteLine($"Download server stand-in: {downloadBaseUrl}");

var running = new List<Task> { downloads.WaitForShutdownAsync() };
if (!args.Contains("--downloads-only"))
{
    var launcher = await LauncherStandIn.StartAsync(downloadBaseUrl, int.Parse(Option("--port") ?? "0"));
    Console.WriteLine($"Launcher stand-in: http://127.0.0.1:{launcher.GetPort()}/ (port file {PortFileHelper.GetPortFilePath()})");
    running.Add(launcher.WaitForShutdownAsync());
}

Console.WriteLine("Press Ctrl+C to stop.");
await Task.WhenAll(running);
