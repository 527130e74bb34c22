// What an app embedding Drademex.Launcher.Client does at start-up (see README.md).
// Usage: dotnet run --project example -- <app slug> <current version> <download server URL>
using Drademex.Launcher.Client;

// Any argument count other than exactly three prints the usage line and ends with exit code 1
// before a client is created.
if (args.Length != 3)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- <app slug> <current version> <download server URL>");
    return 1;
}

// The using declaration disposes the client when the top-level program returns, after every call
// below has finished.
using var client = new LauncherClient(args[0], new LauncherClientOptions { CurrentVersion = args[1], DownloadBaseUrl = args[2] });

Console.WriteLine($"Launcher available: {await client.RefreshLauncherStatusAsync()}");
Console.WriteLine($"Channel: {await client.GetChannelAsync()}");

var status = await client.CheckAsync();
// MandatoryVersion and SkippedVersion are nullable, so a missing value prints as "none" rather
// than as an empty gap.
Console.WriteLine($"Status: {status.State} (installed {status.InstalledVersion}, latest {status.LatestVersion}, " +
    $"mandatory {status.MandatoryVersion ?? "none"}, skipped {status.SkippedVersion ?? "none"}, source {status.Source})");

var versions = await client.GetAvailableVersionsAsync();
// Mandatory versions get a suffix, so the list shows which releases must be installed.
Console.WriteLine($"Available versions: {string.Join(", ", versions.Select(v => v.Mandatory ? $"{v.Version} (mandatory)" : v.Version))}");

var notes = await client.GetReleaseNotesPageAsync();
Console.WriteLine($"Release notes (page {notes.Page}, {notes.TotalCount} releases):");
foreach (var release in notes.Releases)
    Console.WriteLine($"  {release.Version}: {release.ReleaseNotes}");

Console.WriteLine($"About:{Environment.NewLine}{await client.GetAboutContentAsync()}");
foreach (var link in await client.GetLinksAsync())
    Console.WriteLine($"Link: {link.Title} <{link.Url}>");
Console.WriteLine($"Icon: {client.GetIconUrl()}");
foreach (var child in await client.GetInstalledChildAppsAsync())
    Console.WriteLine($"Child app: {child.AppId} {child.InstalledVersion} ({child.Channel}) in {child.InstallPath}");

// UpdateRequired is tested first, so a status flagged both required and available shows the dialog
// and not the notification. The status already fetched is passed along.
if (status.UpdateRequired)
    await client.ShowUpdateRequiredDialogAsync(status: status);
else if (status.UpdateAvailable)
    await client.ShowUpdateAvailableNotificationAsync(status: status);

// Exit code 0 is reached only after every call above completed without throwing.
return 0;
