// Stand-in for the Drademex Launcher's local HTTP API (the launcher is a desktop program that this machine lacks).
// It writes its port to port.txt in the state directory and answers the five endpoints the client calls,
// computing them from that directory's state.json and the download server's versions.json.
using System.Text.Json;
using Drademex.Launcher.Client.Internal;
using Drademex.Launcher.Client.Models;
using Drademex.Launcher.Client.StateContracts;
using Drademex.Launcher.Client.VersionContracts;
using ApiAppState = Drademex.Launcher.Client.ApiContracts.AppState;

namespace Drademex.Launcher.Client.Stubs;

/// <summary>
/// Stand-in for the Drademex Launcher's local API.
/// </summary>
public static class LauncherStandIn
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private sealed record ChannelRequest(string Channel);

    private sealed record UpdateRequest(int Delay, bool ShowWindow, bool AutoStart, string? ShortcutName);

    /// <summary>
    /// Starts the stand-in on 127.0.0.1 at the port (0 = a free one) and writes port.txt; port.txt is deleted when it stops.
    /// </summary>
    public static async Task<WebApplication> StartAsync(string downloadBaseUrl, int port = 0, CancellationToken ct = default)
    {
        var downloads = new HttpClient { BaseAddress = new Uri(downloadBaseUrl) };
        var app = await StandInHost.StartAsync(port, app => Map(app, downloads), ct).ConfigureAwait(false);
        PortFileHelper.WritePort(app.GetPort());
        app.Lifetime.ApplicationStopping.Register(PortFileHelper.DeletePortFile);
        app.Lifetime.ApplicationStopped.Register(downloads.Dispose);
        return app;
    }

    private static void Map(WebApplication app, HttpClient downloads)
    {
        app.MapGet("/health", () => Results.Ok());

        app.MapGet("/api/apps/{slug}/status", async (string slug, string? currentVersion) =>
        {
            var installedApp = (await ReadStateAsync().ConfigureAwait(false)).GetValueOrDefault(slug);
            var versions = await GetVersionsAsync(downloads, slug).ConfigureAwait(false);
            if (versions == null)
                return Results.NotFound();

            var installed = currentVersion ?? installedApp?.InstalledVersion;
            var channel = installedApp?.Channel ?? "stable";
            var releaseChannel = ReleaseChannelExtensions.Parse(channel);
            var latest = VersionHelper.GetLatestVersion(versions, releaseChannel);
            var mandatory = VersionHelper.GetMandatoryVersion(versions, releaseChannel);
            var required = installed != null && VersionHelper.IsUpdateRequired(installed, mandatory?.Version);
            var available = installed != null && latest != null && VersionHelper.IsUpdateAvailable(installed, latest.Version);
            return Results.Json(new
            {
                appId = slug,
                installedVersion = installed,
                latestVersion = latest?.Version,
                mandatoryVersion = required ? mandatory?.Version : null,
                channel,
                installedVersionChannel = installed == null ? null : VersionHelper.FindVersion(versions, installed)?.Channel,
                latestVersionChannel = latest?.Channel,
                updateAvailable = available,
                updateRequired = required,
                releaseNotes = latest?.ReleaseNotes,
                state = latest == null ? "unknown"
                    : installed == null ? ApiAppState.NotInstalled
                    : required ? ApiAppState.UpdateRequired
                    : available ? ApiAppState.UpdateAvailable
                    : ApiAppState.UpToDate
            });
        });

        app.MapPut("/api/apps/{slug}/channel", async (string slug, ChannelRequest request) =>
        {
            if (!ReleaseChannelExtensions.TryParse(request.Channel, out _))
                return Results.BadRequest();

            var state = await ReadStateAsync().ConfigureAwait(false);
            if (!state.TryGetValue(slug, out var installedApp))
                return Results.NotFound();

            state[slug] = installedApp with { Channel = request.Channel };
            await File.WriteAllTextAsync(StateFilePath, JsonSerializer.Serialize(state, JsonOptions)).ConfigureAwait(false);
            return Results.Ok();
        });

        app.MapGet("/api/apps/{slug}/release-notes", async (string slug, string channel, int page, int pageSize) =>
        {
            var versions = await GetVersionsAsync(downloads, slug).ConfigureAwait(false);
            if (versions == null || !ReleaseChannelExtensions.TryParse(channel, out var releaseChannel))
                return Results.NotFound();

            var releases = VersionHelper.GetVersionsForChannel(versions, releaseChannel)
                .OrderByDescending(v => SemanticVersion.Parse(v.Version))
                .ToList();
            return Results.Json(new ReleaseNotesPage
            {
                Releases = releases.Skip((page - 1) * pageSize).Take(pageSize).ToList(),
                Page = page,
                PageSize = pageSize,
                TotalCount = releases.Count
            }, JsonOptions);
        });

        app.MapPost("/api/apps/{slug}/update", async (string slug, UpdateRequest request) =>
        {
            Console.WriteLine($"Launcher stand-in: update requested for {slug}: {request}");
            var versions = await GetVersionsAsync(downloads, slug).ConfigureAwait(false);
            return versions is { Count: > 0 } ? Results.Accepted() : Results.NotFound();
        });
    }

    private static string StateFilePath => Path.Combine(PlatformPaths.GetStateDirectory(), "state.json");

    private static async Task<Dictionary<string, InstalledApp>> ReadStateAsync()
    {
        if (!File.Exists(StateFilePath))
            return [];

        var json = await File.ReadAllTextAsync(StateFilePath).ConfigureAwait(false);
        return JsonSerializer.Deserialize<Dictionary<string, InstalledApp>>(json, JsonOptions) ?? [];
    }

    private static async Task<List<VersionEntry>?> GetVersionsAsync(HttpClient downloads, string slug)
    {
        using var response = await downloads.GetAsync($"{slug}/versions.json").ConfigureAwait(false);
        return response.IsSuccessStatusCode
            ? await response.Content.ReadFromJsonAsync<List<VersionEntry>>(JsonOptions).ConfigureAwait(false)
            : null;
    }
}
