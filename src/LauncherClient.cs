using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Drademex.Launcher.Client;
using Drademex.Launcher.Client.Internal;
using Drademex.Launcher.Client.Models;
using Drademex.Launcher.Client.UI;
using Drademex.Launcher.Client.VersionContracts;

namespace Drademex.Launcher.Client;

/// <summary>
/// Provides functionality for interacting with the Drademex.Launcher service,
/// enabling applications to query version information, manage update channels, skip versions,
/// and perform version-related operations or status checks. This class supports both launcher-based
/// and direct state access scenarios for flexibility in integration and testing.
/// </summary>
/// <remarks>Use this class to check for application updates, retrieve available versions, manage update
/// channels (such as alpha or stable), and control update behavior as needed. When the launcher service is not
/// available, the client falls back to direct state file access, allowing continued operation in degraded mode. This
/// is useful for applications that require integration with external update management or need to query version status
/// without direct user interaction.</remarks>
public sealed class LauncherClient : IDisposable
{
    private readonly string _appId;
    private readonly LauncherClientOptions _options;
    private readonly LauncherApiClient _launcherApi;
    private readonly DirectVersionClient _directClient;

    /// <summary>
    /// Null means no health check has run yet, so IsLauncherAvailable reports false until the first
    /// refresh.
    /// </summary>
    private bool? _launcherAvailable;
    private bool _disposed;
    /// <summary>
    /// Only statuses whose State is not Unknown are stored here. This is the copy the offline catch
    /// falls back on.
    /// </summary>
    private AppStatus? _lastKnownStatus;

    /// <summary>
    /// Initializes a new instance of the LauncherClient class for checking and managing updates for the specified
    /// application.
    /// </summary>
    /// <param name="appId">The unique identifier of the application to be managed. Cannot be null or empty.</param>
    /// <param name="options">Optional configuration settings that control the behavior of the LauncherClient. If not specified,
    /// default options are used.</param>
    /// <exception cref="ArgumentException">Thrown if appId is null, empty, or consists only of white-space characters.</exception>
    public LauncherClient(string appId, LauncherClientOptions? options = null)
    {
        // Whitespace-only IDs are rejected as well as null and empty ones.
        if (string.IsNullOrWhiteSpace(appId))
            throw new ArgumentException("App ID cannot be null or empty.", nameof(appId));

        _appId = appId;
        _options = options ?? new LauncherClientOptions();
        _launcherApi = new LauncherApiClient(_options);
        _directClient = new DirectVersionClient(_options);
    }

    /// <summary>
    /// Gets a value indicating whether the launcher is available.
    /// Returns false if availability hasn't been checked yet.
    /// Use CheckAsync() or other methods to trigger a lazy check.
    /// </summary>
    public bool IsLauncherAvailable => _launcherAvailable.GetValueOrDefault();

    /// <summary>
    /// Gets the update channel configured for this application.
    /// </summary>
    public async Task<string> GetChannelAsync(CancellationToken ct = default)
    {
        return await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Sets the update channel for this application.
    /// </summary>
    /// <param name="channel">The channel to set (stable, beta, or alpha).</param>
    public async Task SetChannelAsync(string channel, CancellationToken ct = default)
    {
        if (!ReleaseChannelExtensions.TryParse(channel, out _))
        {
            throw new ArgumentException($"Invalid channel: {channel}. Must be 'stable', 'beta', or 'alpha'.", nameof(channel));
        }

        // Availability is checked again on every call, so a launcher that stopped or started since
        // the last call is seen here.
        await RefreshLauncherStatusAsync(ct).ConfigureAwait(false);

        if (_launcherAvailable == true)
        {
            // If the launcher is down or does not acknowledge the change, the channel is written
            // straight to the state file, so the set still takes effect.
            var success = await _launcherApi.SetChannelAsync(_appId, channel, ct).ConfigureAwait(false);
            if (success)
            {
                return; // Ack-based set via launcher API
            }
        }

        await DirectVersionClient.SetChannelInStateAsync(_appId, channel, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks the launcher status for an application.
    /// </summary>
    /// <remarks>If <see cref="LauncherClientOptions.EnableOfflineMode"/> is enabled and the check
    /// fails, returns the cached status from a previous successful check.</remarks>
    /// <returns>An AppStatus object containing version information and update state.</returns>
    public async Task<AppStatus> CheckAsync(CancellationToken ct = default)
    {
        // The catch filter only matches when offline mode is on and an earlier check succeeded.
        // Otherwise the exception reaches the caller, and that includes cancellation.
        try
        {
            // Refresh launcher availability on public API calls
            await RefreshLauncherStatusAsync(ct).ConfigureAwait(false);

            AppStatus status;
            if (_launcherAvailable == true)
            {
                // Use launcher API (preferred)
                status = await _launcherApi.GetAppStatusAsync(_appId, _options.CurrentVersion, ct).ConfigureAwait(false);

                // If launcher returned valid status, use it
                if (status != null && status.State != AppState.Unknown)
                {
                    // Apply skipped version filter before returning
                    status = await ApplySkippedVersionFilterAsync(status, ct).ConfigureAwait(false);
                    _lastKnownStatus = status;
                    return status;
                }
            }

            // Fallback to direct access
            var effectiveChannel = await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
            // This path runs when the launcher is unavailable or gave no usable status (null or
            // Unknown).
            status = await _directClient.GetAppStatusAsync(_appId, _options.CurrentVersion, effectiveChannel, ct).ConfigureAwait(false);
            // An Unknown result is returned but not cached, so a failed direct read does not
            // overwrite the last good status.
            if (status.State != AppState.Unknown)
            {
                _lastKnownStatus = status;
            }
            return status;
        }
        catch (Exception) when (_options.EnableOfflineMode && _lastKnownStatus != null)
        {
            // Pass through cached status if offline mode is enabled
            return new AppStatus
            {
                AppId = _lastKnownStatus.AppId,
                InstalledVersion = _lastKnownStatus.InstalledVersion ?? _options.CurrentVersion,
                LatestVersion = _lastKnownStatus.LatestVersion,
                MandatoryVersion = _lastKnownStatus.MandatoryVersion,
                SkippedVersion = _lastKnownStatus.SkippedVersion,
                Channel = _lastKnownStatus.Channel,
                InstalledVersionChannel = _lastKnownStatus.InstalledVersionChannel,
                LatestVersionChannel = _lastKnownStatus.LatestVersionChannel,
                UpdateAvailable = _lastKnownStatus.UpdateAvailable,
                UpdateRequired = _lastKnownStatus.UpdateRequired,
                ReleaseNotes = _lastKnownStatus.ReleaseNotes,
                State = _lastKnownStatus.State,
                Source = UpdateSource.Cached,
                ErrorMessage = "Offline - using cached status"
            };
        }
    }

    /// <summary>
    /// Checks the status directly from the state file without using the launcher.
    /// Use this if you need to bypass the launcher.
    /// </summary>
    public async Task<AppStatus> CheckDirectAsync(CancellationToken ct = default)
    {
        var effectiveChannel = await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
        return await _directClient.GetAppStatusAsync(_appId, _options.CurrentVersion, effectiveChannel, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets available versions for this application.
    /// </summary>
    /// <param name="channel">Optional: Filter by channel (null = user's channel, "all" = all versions).</param>
    /// <returns>List of available versions, newest first.</returns>
    public async Task<IReadOnlyList<VersionInfo>> GetAvailableVersionsAsync(string? channel = null, CancellationToken ct = default)
    {
        // A null channel means the user's effective channel. "all" becomes null, which asks the
        // direct client for every channel.
        if (channel == null)
        {
            channel = await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
        }
        else if (channel == "all")
        {
            channel = null;
        }

        return await _directClient.GetVersionsAsync(_appId, channel, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets the About tab content (markdown) for this app.
    /// </summary>
    /// <returns>Markdown content, or null if unavailable.</returns>
    public Task<string?> GetAboutContentAsync(CancellationToken ct = default)
    {
        return _directClient.GetAboutContentAsync(_appId, ct);
    }

    /// <summary>
    /// Gets the list of links for this app.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>List of app links.</returns>
    public Task<List<AppLink>> GetLinksAsync(CancellationToken ct = default)
    {
        return _directClient.GetLinksAsync(_appId, ct);
    }

    /// <summary>
    /// Gets a paginated list of release notes for this app.
    /// </summary>
    /// <param name="channel">Optional channel filter. If null, uses current update channel.</param>
    /// <param name="page">Page number (1-indexed).</param>
    /// <param name="pageSize">Number of releases per page.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>Paginated release notes.</returns>
    public async Task<ReleaseNotesPage> GetReleaseNotesPageAsync(
        string? channel = null,
        int page = 1,
        int pageSize = 10,
        CancellationToken ct = default)
    {
        // Get effective channel if not specified
        if (channel == null)
        {
            channel = await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
        }

        // Clamp page size to 50 max
        page = Math.Max(1, page);
        // For example, page 0 becomes 1, pageSize 200 becomes 50, and pageSize 0 becomes 1.
        pageSize = Math.Max(1, Math.Min(pageSize, 50));

        // Try launcher API first for paginated release notes
        await RefreshLauncherStatusAsync(ct).ConfigureAwait(false);
        if (_launcherAvailable == true)
        {
            var pageResult = await _launcherApi.GetReleaseNotesPageAsync(_appId, channel, page, pageSize, ct).ConfigureAwait(false);
            // A null page from the launcher falls through to the direct source rather than being
            // returned.
            if (pageResult != null)
            {
                return pageResult;
            }
        }

        // Fallback to direct access
        return await _directClient.GetReleaseNotesPageAsync(_appId, channel, page, pageSize, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets release notes for a specific version.
    /// </summary>
    /// <param name="version">The version to get notes for.</param>
    public Task<string?> GetReleaseNotesAsync(string version, CancellationToken ct = default)
    {
        // Only null and empty are rejected here. A whitespace version is passed on.
        if (string.IsNullOrEmpty(version))
            throw new ArgumentException("Version cannot be null or empty.", nameof(version));

        return _directClient.GetReleaseNotesAsync(_appId, version, ct);
    }

    /// <summary>
    /// Gets the direct download URL for this app's icon hosted on the download server.
    /// </summary>
    /// <returns>Icon URL.</returns>
    public string GetIconUrl()
    {
        return _directClient.GetIconUrl(_appId);
    }

    /// <summary>
    /// Gets information about all installed child apps.
    /// </summary>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>List of installed child apps.</returns>
    public Task<IReadOnlyList<InstalledChildApp>> GetInstalledChildAppsAsync(CancellationToken ct = default)
    {
        return _directClient.GetInstalledChildAppsAsync(_appId, ct);
    }

    /// <summary>
    /// Gets the version entries for this app.
    /// </summary>
    public async Task<IReadOnlyList<VersionEntry>> GetVersionEntriesAsync(
        string? channel = null, CancellationToken ct = default)
    {
        if (channel == null)
        {
            channel = await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
        }

        return await _directClient.GetVersionEntriesAsync(_appId, channel, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Requests the launcher to start downloading and installing an update.
    /// </summary>
    /// <returns>True if the launcher accepted the request.</returns>
    public async Task<bool> RequestUpdateAsync(int delay = 0, bool showWindow = false, bool autoStart = false, string? shortcutName = null, CancellationToken ct = default)
    {
        // Refresh launcher availability on public API calls
        await RefreshLauncherStatusAsync(ct).ConfigureAwait(false);

        // The update request is only sent once a health check passes. If the launcher cannot be
        // started or never answers, the result is false.
        if (_launcherAvailable != true)
        {
            if (!await EnsureLauncherStartedAsync(ct).ConfigureAwait(false))
            {
                return false;
            }
        }

        return await _launcherApi.RequestUpdateAsync(_appId, delay, showWindow, autoStart, shortcutName, ct).ConfigureAwait(false);
    }

    private async Task<bool> EnsureLauncherStartedAsync(CancellationToken ct)
    {
        if (!await OpenLauncherAsync(ct).ConfigureAwait(false))
        {
            return false;
        }

        // Polls every 500 ms for up to 30000 ms of delay, at most 60 health checks. The time each
        // check takes is not counted, so the real wait can be longer.
        var elapsed = 0;
        while (elapsed < 30000)
        {
            // Cancelling the token throws here instead of returning false.
            await Task.Delay(500, ct).ConfigureAwait(false);
            elapsed += 500;

            if (await RefreshLauncherStatusAsync(ct).ConfigureAwait(false))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Shows a dialog asking the user to update (mandatory update).
    /// </summary>
    public async Task ShowUpdateRequiredDialogAsync(string? appName = null, AppStatus? status = null, CancellationToken ct = default)
    {
        // A status passed in by the caller is used as given. Only a null status triggers a fresh
        // check.
        status ??= await CheckAsync(ct).ConfigureAwait(false);

        // Only MandatoryVersion decides whether the dialog shows. UpdateRequired is not consulted.
        if (status.MandatoryVersion != null)
        {
            UpdateDialogs.ShowUpdateRequiredDialog(
                appName ?? _appId,
                status.InstalledVersion,
                status.MandatoryVersion
            );
        }
    }

    /// <summary>
    /// Shows a notification that an update is available.
    /// </summary>
    public async Task ShowUpdateAvailableNotificationAsync(string? appName = null, AppStatus? status = null, CancellationToken ct = default)
    {
        status ??= await CheckAsync(ct).ConfigureAwait(false);

        if (status.UpdateAvailable && status.LatestVersion != null)
        {
            UpdateDialogs.ShowUpdateAvailableNotification(
                appName ?? _appId,
                status.InstalledVersion,
                status.LatestVersion
            );
        }
    }

    /// <summary>
    /// Opens the launcher application.
    /// </summary>
    public Task<bool> OpenLauncherAsync(CancellationToken ct = default)
    {
        return UpdateDialogs.OpenLauncherAsync(ct);
    }

    /// <summary>
    /// Refreshes the cached launcher availability flag by performing a health check.
    /// </summary>
    public async Task<bool> RefreshLauncherStatusAsync(CancellationToken ct = default)
    {
        // InvalidateBaseUrl runs before every health check. A failed check overwrites the flag
        // with false, so later calls take the fallback paths.
        _launcherApi.InvalidateBaseUrl();
        _launcherAvailable = await _launcherApi.IsLauncherAvailableAsync(ct).ConfigureAwait(false);
        return _launcherAvailable.Value;
    }

    /// <summary>
    /// Marks a version to be skipped for optional updates.
    /// Future update checks will ignore this version if it's not mandatory.
    /// </summary>
    public async Task<bool> SkipVersionAsync(string version, CancellationToken ct = default)
    {
        // Version.TryParse needs two to four numeric parts. "1.2" passes, while "1" and "1.2-beta"
        // throw.
        if (!Version.TryParse(version, out _))
            throw new ArgumentException("Invalid version format", nameof(version));

        // Verify the version isn't mandatory
        var channel = await GetEffectiveChannelAsync(ct).ConfigureAwait(false);
        // The mandatory check only sees versions in the effective channel. A version not listed
        // there gives null, and skipping it is allowed.
        var versions = await _directClient.GetVersionsAsync(_appId, channel, ct).ConfigureAwait(false);
        // The match is by exact string, so "1.2" does not match a listed "1.2.0".
        var versionInfo = versions.FirstOrDefault(v => v.Version == version);

        if (versionInfo?.Mandatory == true)
        {
            throw new InvalidOperationException($"Cannot skip mandatory version {version}. This version is required for security or compatibility.");
        }

        await _directClient.SetSkippedVersionAsync(_appId, version, ct).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Clears a previously skipped version for this application.
    /// </summary>
    public async Task<bool> ClearSkippedVersionAsync(CancellationToken ct = default)
    {
        await _directClient.ClearSkippedVersionAsync(_appId, ct).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Gets the version that was skipped for this application.
    /// </summary>
    public async Task<string?> GetSkippedVersionAsync(CancellationToken ct = default)
    {
        return await _directClient.GetSkippedVersionAsync(_appId, ct).ConfigureAwait(false);
    }

    private async Task<string> GetEffectiveChannelAsync(CancellationToken ct)
    {
        var channel = await _directClient.GetEffectiveChannelAsync(_appId, ct).ConfigureAwait(false);
        // A channel stored in the state wins over the option. The option value is used only when
        // the state has none.
        return channel ?? _options.Channel;
    }

    /// <summary>
    /// Returns a copy. UpdateAvailable, UpdateRequired and the other fields are copied unchanged.
    /// Only SkippedVersion is set from the stored value, and a null InstalledVersion falls back to
    /// the configured current version.
    /// </summary>
    private async Task<AppStatus> ApplySkippedVersionFilterAsync(AppStatus status, CancellationToken ct)
    {
        // Get state to check for skipped version
        var skipped = await _directClient.GetSkippedVersionAsync(_appId, ct).ConfigureAwait(false);
        // With nothing stored, SkippedVersion is forced to null even if the launcher's status
        // carried one.
        if (skipped == null)
        {
            // No skipped version, return as-is
            return new AppStatus
            {
                AppId = status.AppId,
                InstalledVersion = status.InstalledVersion ?? _options.CurrentVersion,
                LatestVersion = status.LatestVersion,
                MandatoryVersion = status.MandatoryVersion,
                SkippedVersion = null,
                Channel = status.Channel,
                InstalledVersionChannel = status.InstalledVersionChannel,
                LatestVersionChannel = status.LatestVersionChannel,
                UpdateAvailable = status.UpdateAvailable,
                UpdateRequired = status.UpdateRequired,
                ReleaseNotes = status.ReleaseNotes,
                State = status.State,
                Source = status.Source,
                ErrorMessage = status.ErrorMessage
            };
        }

        // Always include skippedVersion in result, even if not the installed version
        return new AppStatus
        {
            AppId = status.AppId,
            InstalledVersion = status.InstalledVersion ?? _options.CurrentVersion,
            LatestVersion = status.LatestVersion,
            MandatoryVersion = status.MandatoryVersion,
            SkippedVersion = skipped,
            Channel = status.Channel,
            InstalledVersionChannel = status.InstalledVersionChannel,
            LatestVersionChannel = status.LatestVersionChannel,
            UpdateAvailable = status.UpdateAvailable,
            UpdateRequired = status.UpdateRequired,
            ReleaseNotes = status.ReleaseNotes,
            State = status.State,
            Source = status.Source,
            ErrorMessage = status.ErrorMessage
        };
    }

    /// <summary>
    /// Disposes the client and releases resources.
    /// </summary>
    public void Dispose()
    {
        // A second Dispose does nothing, so both inner clients are disposed only once.
        if (_disposed) return;
        _disposed = true;
        _lastKnownStatus = null;
        _launcherApi.Dispose();
        _directClient.Dispose();
    }
}
