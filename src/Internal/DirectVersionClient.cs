/*
 * Answers update questions without the launcher by combining JSON files in the platform state
 * directory (state.json for installed apps, skipped-versions.json for skipped versions) with
 * per-app files fetched from the download server (versions.json, about.md, links.json). Every
 * server request goes through GetAsync, which sends via the retry pipeline and turns network
 * failures and timeouts into LauncherException. Every state file goes through ReadJsonFileAsync or
 * WriteJsonFileAsync, which map JSON and IO errors to state error codes. Status, per-channel
 * version lists and release-notes pages are all derived from the full versions.json list, filtered
 * through VersionHelper. Writes read the whole file, change one entry and write the whole file
 * back.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Drademex.Launcher.Client.ErrorCodes;
using Drademex.Launcher.Client.Models;
using Drademex.Launcher.Client.StateContracts;
using Drademex.Launcher.Client.VersionContracts;
using Polly;

namespace Drademex.Launcher.Client.Internal;

/// <summary>
/// Reads the launcher's state files and the download server directly, without the launcher.
/// </summary>
internal sealed class DirectVersionClient : IDisposable
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching. The same options read
    /// server JSON and both read and write the state files, so files keep one shape.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient;
    /// <summary>
    /// One pipeline per instance; GetAsync wraps every download-server request in it.
    /// </summary>
    private readonly ResiliencePipeline<HttpResponseMessage> _retryPipeline = RetryPolicy.CreateHttpRetryPipeline();

    public DirectVersionClient(LauncherClientOptions options)
    {
        _httpClient = new HttpClient
        {
            BaseAddress = new Uri(options.DownloadBaseUrl),
            Timeout = TimeSpan.FromMilliseconds(options.TimeoutMs)
        };
    }

    /// <summary>
    /// Both paths are rebuilt from PlatformPaths on every access rather than cached.
    /// </summary>
    private static string StateFilePath => Path.Combine(PlatformPaths.GetStateDirectory(), "state.json");

    private static string SkippedVersionsFilePath => Path.Combine(PlatformPaths.GetStateDirectory(), "skipped-versions.json");

    /// <summary>
    /// Gets the app's channel from state.json, or null when the file or the entry is missing.
    /// </summary>
    public async Task<string?> GetEffectiveChannelAsync(string appId, CancellationToken ct = default)
    {
        var state = await ReadStateAsync(ct).ConfigureAwait(false);
        // A missing file gives a null dictionary and a missing key gives a null entry; either way
        // the result is null.
        return state?.GetValueOrDefault(appId)?.Channel;
    }

    /// <summary>
    /// Rewrites the app's channel in state.json.
    /// </summary>
    public static async Task SetChannelInStateAsync(string appId, string channel, CancellationToken ct = default)
    {
        var state = await ReadStateAsync(ct).ConfigureAwait(false);
        // A missing state.json or absent entry throws without creating or touching the file.
        if (state == null || !state.TryGetValue(appId, out var app))
            throw new LauncherException(LauncherErrorCode.AppNotInstalled, $"App '{appId}' is not installed.");

        // The with-expression copies the entry and changes only Channel. The whole dictionary is
        // written back, so other apps' entries are kept.
        state[appId] = app with { Channel = channel };
        await WriteJsonFileAsync(StateFilePath, state, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the released versions for the channel (all channels when null), newest first.
    /// </summary>
    public async Task<IReadOnlyList<VersionEntry>> GetVersionEntriesAsync(string appId, string? channel, CancellationToken ct = default)
    {
        var entries = await GetAllVersionEntriesAsync(appId, ct).ConfigureAwait(false);
        // With no channel, only Released entries from every channel are kept. A named channel is
        // parsed and filtered by VersionHelper's own rules.
        var applicable = channel == null
            ? entries.Where(v => v.Released)
            : VersionHelper.GetVersionsForChannel(entries, ReleaseChannelExtensions.Parse(channel));
        // Sorting uses the parsed SemanticVersion, not the string. String order would put "1.9.0"
        // above "1.10.0".
        return applicable.OrderByDescending(v => SemanticVersion.Parse(v.Version)).ToList();
    }

    /// <summary>
    /// Gets the released versions for the channel (all channels when null), newest first.
    /// </summary>
    public async Task<IReadOnlyList<VersionInfo>> GetVersionsAsync(string appId, string? channel, CancellationToken ct = default)
    {
        // Projects the same sorted list to VersionInfo, dropping release notes and other entry
        // data.
        var entries = await GetVersionEntriesAsync(appId, channel, ct).ConfigureAwait(false);
        return entries.Select(v => new VersionInfo { Version = v.Version, Channel = v.Channel, Mandatory = v.Mandatory }).ToList();
    }

    /// <summary>
    /// Computes the app's status from state.json, skipped-versions.json and the download server.
    /// </summary>
    public async Task<AppStatus> GetAppStatusAsync(string appId, string? currentVersion, string channel, CancellationToken ct = default)
    {
        // An explicit currentVersion wins, and state.json is read only when it is null or empty.
        var installed = currentVersion;
        if (string.IsNullOrEmpty(installed))
        {
            var state = await ReadStateAsync(ct).ConfigureAwait(false);
            installed = state?.GetValueOrDefault(appId)?.InstalledVersion;
            // An empty InstalledVersion is normalised to null, so every later `installed != null`
            // test treats it as not installed.
            if (string.IsNullOrEmpty(installed))
                installed = null;
        }

        // An unknown app makes this throw AppNotFound, so no status is built for it.
        var entries = await GetAllVersionEntriesAsync(appId, ct).ConfigureAwait(false);
        var releaseChannel = ReleaseChannelExtensions.Parse(channel);
        var latest = VersionHelper.GetLatestVersion(entries, releaseChannel);
        var mandatory = VersionHelper.GetMandatoryVersion(entries, releaseChannel);
        var skipped = await GetSkippedVersionAsync(appId, ct).ConfigureAwait(false);

        var updateRequired = installed != null && VersionHelper.IsUpdateRequired(installed, mandatory?.Version);
        // A skipped version hides the update only when it equals the latest version exactly, and
        // never when an update is required. Example: installed 1.0.0, latest 1.2.0, skipped 1.2.0,
        // nothing required: updateAvailable is false and the state is UpToDate. Skipping 1.1.0
        // would not hide 1.2.0.
        var updateAvailable = installed != null && latest != null
            && VersionHelper.IsUpdateAvailable(installed, latest.Version)
            && (updateRequired || latest.Version != skipped);

        // State is decided in order. No latest release gives Unknown plus an ErrorMessage, then no
        // installed version gives NotInstalled, then required, then available, otherwise UpToDate.
        // MandatoryVersion is reported only when required, and Source marks the result as computed
        // directly.
        return new AppStatus
        {
            AppId = appId,
            InstalledVersion = installed,
            LatestVersion = latest?.Version,
            MandatoryVersion = updateRequired ? mandatory!.Version : null,
            SkippedVersion = skipped,
            Channel = channel,
            InstalledVersionChannel = installed == null ? null : VersionHelper.FindVersion(entries, installed)?.Channel,
            LatestVersionChannel = latest?.Channel,
            UpdateAvailable = updateAvailable,
            UpdateRequired = updateRequired,
            ReleaseNotes = latest?.ReleaseNotes,
            State = latest == null ? AppState.Unknown
                : installed == null ? AppState.NotInstalled
                : updateRequired ? AppState.UpdateRequired
                : updateAvailable ? AppState.UpdateAvailable
                : AppState.UpToDate,
            Source = UpdateSource.Direct,
            ErrorMessage = latest == null ? $"No released version of '{appId}' on channel '{channel}'." : null
        };
    }

    /// <summary>
    /// Gets one page of the channel's releases, newest first.
    /// </summary>
    public async Task<ReleaseNotesPage> GetReleaseNotesPageAsync(string appId, string channel, int page, int pageSize, CancellationToken ct = default)
    {
        // Pages are 1-based. Page 2 of size 10 over 25 entries skips 10 and returns entries 11–20,
        // with TotalCount 25. Page 0 or less skips nothing and returns the first page, and a page
        // past the end returns an empty list.
        var entries = await GetVersionEntriesAsync(appId, channel, ct).ConfigureAwait(false);
        return new ReleaseNotesPage
        {
            Releases = entries.Skip((page - 1) * pageSize).Take(pageSize).ToList(),
            Page = page,
            PageSize = pageSize,
            TotalCount = entries.Count
        };
    }

    /// <summary>
    /// Gets the release notes of one version, or null if the version is not listed.
    /// </summary>
    public async Task<string?> GetReleaseNotesAsync(string appId, string version, CancellationToken ct = default)
    {
        // Searches every entry regardless of channel or Released, using FindVersion's matching
        // rule.
        var entries = await GetAllVersionEntriesAsync(appId, ct).ConfigureAwait(false);
        return VersionHelper.FindVersion(entries, version)?.ReleaseNotes;
    }

    /// <summary>
    /// Gets about.md, or null when it is missing or the server can't be reached.
    /// </summary>
    public async Task<string?> GetAboutContentAsync(string appId, CancellationToken ct = default)
    {
        // A 404 returns null directly. Other HTTP errors throw HttpRequestException from
        // EnsureSuccessStatusCode, which GetAsync wraps in LauncherException. That exception and
        // network failures also end as null here, while a Cancelled error still propagates.
        try
        {
            return await GetAsync($"{appId}/about.md", async (response, token) =>
                response.StatusCode == HttpStatusCode.NotFound
                    ? null
                    : await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync(token).ConfigureAwait(false), ct).ConfigureAwait(false);
        }
        catch (LauncherException ex) when (ex.ErrorCode != LauncherErrorCode.Cancelled)
        {
            return null;
        }
    }

    /// <summary>
    /// Gets links.json, or an empty list when it is missing.
    /// </summary>
    public Task<List<AppLink>> GetLinksAsync(string appId, CancellationToken ct = default)
    {
        // Unlike GetAboutContentAsync, only a 404 is softened. Other HTTP and network errors
        // propagate as LauncherException, and a JSON body of null gives an empty list.
        return GetAsync($"{appId}/links.json", async (response, token) =>
            response.StatusCode == HttpStatusCode.NotFound
                ? []
                : await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<List<AppLink>>(JsonOptions, token).ConfigureAwait(false) ?? [], ct);
    }

    /// <summary>
    /// Gets the absolute URL of the app's icon on the download server.
    /// </summary>
    public string GetIconUrl(string appId)
    {
        // No request is made. The URL is resolved against BaseAddress by the same rule as the HTTP
        // paths, and BaseAddress is always set by the constructor.
        return new Uri(_httpClient.BaseAddress!, $"{appId}/icon.png").ToString();
    }

    /// <summary>
    /// Gets the state.json entries whose key starts with "{appId}/".
    /// </summary>
    public async Task<IReadOnlyList<InstalledChildApp>> GetInstalledChildAppsAsync(string appId, CancellationToken ct = default)
    {
        // A missing state.json counts as empty. The ordinal prefix includes the slash, so for
        // "editor" the keys "editor/plugin" and "editor/a/b" match, but "editor" and
        // "editorx/tool" do not.
        var state = await ReadStateAsync(ct).ConfigureAwait(false) ?? [];
        return state
            .Where(pair => pair.Key.StartsWith(appId + "/", StringComparison.Ordinal))
            .Select(pair => new InstalledChildApp
            {
                AppId = pair.Key,
                InstalledVersion = pair.Value.InstalledVersion,
                Channel = pair.Value.Channel,
                InstallPath = pair.Value.InstallPath
            })
            .ToList();
    }

    /// <summary>
    /// Gets the app's skipped version from skipped-versions.json.
    /// </summary>
    public async Task<string?> GetSkippedVersionAsync(string appId, CancellationToken ct = default)
    {
        // A missing file or missing entry gives null.
        var state = await ReadJsonFileAsync<SkippedVersionsState>(SkippedVersionsFilePath, ct).ConfigureAwait(false);
        return state?.SkippedVersions.GetValueOrDefault(appId);
    }

    /// <summary>
    /// Records the app's skipped version in skipped-versions.json.
    /// </summary>
    public Task SetSkippedVersionAsync(string appId, string version, CancellationToken ct = default)
    {
        // Each app holds one skipped version, so setting replaces any earlier one.
        return UpdateSkippedVersionsAsync(versions => versions[appId] = version, ct);
    }

    /// <summary>
    /// Removes the app's skipped version from skipped-versions.json.
    /// </summary>
    public Task ClearSkippedVersionAsync(string appId, CancellationToken ct = default)
    {
        // Removing an absent key changes nothing, but the file is still written and created if
        // missing.
        return UpdateSkippedVersionsAsync(versions => versions.Remove(appId), ct);
    }

    /// <summary>
    /// A missing file starts from a new SkippedVersionsState. Only the given app's entry is changed
    /// before the whole file is rewritten.
    /// </summary>
    private static async Task UpdateSkippedVersionsAsync(Action<Dictionary<string, string>> update, CancellationToken ct)
    {
        var state = await ReadJsonFileAsync<SkippedVersionsState>(SkippedVersionsFilePath, ct).ConfigureAwait(false) ?? new SkippedVersionsState();
        update(state.SkippedVersions);
        await WriteJsonFileAsync(SkippedVersionsFilePath, state, ct).ConfigureAwait(false);
    }

    private static Task<Dictionary<string, InstalledApp>?> ReadStateAsync(CancellationToken ct)
    {
        return ReadJsonFileAsync<Dictionary<string, InstalledApp>>(StateFilePath, ct);
    }

    private Task<List<VersionEntry>> GetAllVersionEntriesAsync(string appId, CancellationToken ct)
    {
        // A 404 throws AppNotFound rather than returning an empty list, so an unknown app is not
        // mistaken for one with no releases. A JSON body of null gives an empty list. A
        // JsonException is not among GetAsync's caught types and reaches the caller unchanged.
        return GetAsync($"{appId}/versions.json", async (response, token) =>
        {
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new LauncherException(LauncherErrorCode.AppNotFound, $"App '{appId}' was not found on the download server.");

            return await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<List<VersionEntry>>(JsonOptions, token).ConfigureAwait(false) ?? [];
        }, ct);
    }

    /// <summary>
    /// The read callback runs inside the try, so HttpRequestException from EnsureSuccessStatusCode
    /// is wrapped too. LauncherException thrown by a callback passes through unwrapped. The
    /// response is disposed only after the callback's awaited read completes.
    /// </summary>
    private async Task<T> GetAsync<T>(string path, Func<HttpResponseMessage, CancellationToken, Task<T>> read, CancellationToken ct)
    {
        try
        {
            // Only the send is run through the retry pipeline; reading the body is not retried.
            using var response = await _retryPipeline.ExecuteAsync(
                async token => await _httpClient.GetAsync(path, token).ConfigureAwait(false), ct).ConfigureAwait(false);
            return await read(response, ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or OperationCanceledException or TimeoutException)
        {
            throw LauncherException.FromNetworkException(ex);
        }
    }

    private static async Task<T?> ReadJsonFileAsync<T>(string path, CancellationToken ct)
    {
        try
        {
            // A missing file returns default, which is null for the reference types used here, and
            // callers read that as nothing recorded.
            if (!File.Exists(path))
                return default;

            await using var stream = File.OpenRead(path);
            // A file holding the JSON literal null also yields null.
            return await JsonSerializer.DeserializeAsync<T>(stream, JsonOptions, ct).ConfigureAwait(false);
        }
        catch (JsonException ex)
        {
            // A malformed file becomes StateCorrupted and IO or permission errors become
            // StateReadFailed, both keeping the original as inner exception. Cancellation is not
            // caught.
            throw new LauncherException(LauncherErrorCode.StateCorrupted, $"State file is corrupted: {path}", ex);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new LauncherException(LauncherErrorCode.StateReadFailed, $"Could not read state file: {path}", ex);
        }
    }

    private static async Task WriteJsonFileAsync<T>(string path, T value, CancellationToken ct)
    {
        try
        {
            // The state directory is created first, so the first write on a fresh machine
            // succeeds; an existing directory is left as it is. The file is overwritten whole.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            await File.WriteAllTextAsync(path, JsonSerializer.Serialize(value, JsonOptions), ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new LauncherException(LauncherErrorCode.StateWriteFailed, $"Could not write state file: {path}", ex);
        }
    }

    /// <summary>
    /// Disposes the HTTP client.
    /// </summary>
    public void Dispose()
    {
        // Only the HTTP client is disposed; the static state-file methods need no instance.
        _httpClient.Dispose();
    }
}
