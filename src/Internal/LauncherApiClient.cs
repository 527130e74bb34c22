using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Drademex.Launcher.Client.Models;
using ApiAppState = Drademex.Launcher.Client.ApiContracts.AppState;

namespace Drademex.Launcher.Client.Internal;

/// <summary>
/// Calls the launcher's local HTTP API. An unreachable or failing launcher never throws.
/// </summary>
internal sealed class LauncherApiClient : IDisposable
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Converters = { new AppStateConverter() }
    };

    private readonly LauncherClientOptions _options;
    private readonly HttpClient _httpClient = new();
    private Uri? _baseUrl;

    public LauncherApiClient(LauncherClientOptions options)
    {
        _options = options;
    }

    /// <summary>
    /// Forgets the launcher's address, so the next call reads the port again.
    /// </summary>
    public void InvalidateBaseUrl()
    {
        _baseUrl = null;
    }

    /// <summary>
    /// Returns true if the launcher answers its health check in time.
    /// </summary>
    public Task<bool> IsLauncherAvailableAsync(CancellationToken ct = default)
    {
        return SendAsync(HttpMethod.Get, "health", null, Accepted, _options.LauncherHealthCheckTimeoutMs, ct);
    }

    /// <summary>
    /// Gets the app's status from the launcher; State is Unknown when the launcher can't answer.
    /// </summary>
    public async Task<AppStatus> GetAppStatusAsync(string appId, string? currentVersion, CancellationToken ct = default)
    {
        var query = currentVersion == null ? string.Empty : $"?currentVersion={Uri.EscapeDataString(currentVersion)}";
        // Source is not on the wire: its default, UpdateSource.Launcher, marks the status as the launcher's.
        var status = await SendAsync(HttpMethod.Get, $"api/apps/{appId}/status{query}", null,
            (content, token) => content.ReadFromJsonAsync<AppStatus>(JsonOptions, token), _options.TimeoutMs, ct).ConfigureAwait(false);
        return status ?? new AppStatus { AppId = appId, State = AppState.Unknown, Source = UpdateSource.Launcher };
    }

    /// <summary>
    /// Asks the launcher to set the app's channel; true when it acknowledges.
    /// </summary>
    public Task<bool> SetChannelAsync(string appId, string channel, CancellationToken ct = default)
    {
        return SendAsync(HttpMethod.Put, $"api/apps/{appId}/channel", new { channel }, Accepted, _options.TimeoutMs, ct);
    }

    /// <summary>
    /// Gets one page of release notes from the launcher, or null when it can't answer.
    /// </summary>
    public Task<ReleaseNotesPage?> GetReleaseNotesPageAsync(string appId, string channel, int page, int pageSize, CancellationToken ct = default)
    {
        return SendAsync(HttpMethod.Get,
            $"api/apps/{appId}/release-notes?channel={Uri.EscapeDataString(channel)}&page={page}&pageSize={pageSize}", null,
            (content, token) => content.ReadFromJsonAsync<ReleaseNotesPage>(JsonOptions, token), _options.TimeoutMs, ct);
    }

    /// <summary>
    /// Asks the launcher to download and install an update; true when it accepts.
    /// </summary>
    public Task<bool> RequestUpdateAsync(string appId, int delay, bool showWindow, bool autoStart, string? shortcutName, CancellationToken ct = default)
    {
        return SendAsync(HttpMethod.Post, $"api/apps/{appId}/update", new { delay, showWindow, autoStart, shortcutName },
            Accepted, _options.TimeoutMs, ct);
    }

    private static Task<bool> Accepted(HttpContent content, CancellationToken ct) => Task.FromResult(true);

    private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body,
        Func<HttpContent, CancellationToken, Task<T?>> read, int timeoutMs, CancellationToken ct)
    {
        try
        {
            if (_baseUrl == null)
            {
                var port = _options.LauncherPort > 0 ? _options.LauncherPort : await PortFileHelper.ReadPortAsync(ct).ConfigureAwait(false);
                if (port == null)
                    return default;
                _baseUrl = new Uri($"http://127.0.0.1:{port}/");
            }

            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
            timeout.CancelAfter(timeoutMs);
            using var request = new HttpRequestMessage(method, new Uri(_baseUrl, path));
            if (body != null)
                request.Content = JsonContent.Create(body, options: JsonOptions);

            using var response = await _httpClient.SendAsync(request, timeout.Token).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await read(response.Content, timeout.Token).ConfigureAwait(false) : default;
        }
        catch (Exception ex) when (ex is HttpRequestException or JsonException
                                   || ex is OperationCanceledException && !ct.IsCancellationRequested)
        {
            return default;
        }
    }

    /// <summary>
    /// Disposes the HTTP client.
    /// </summary>
    public void Dispose()
    {
        _httpClient.Dispose();
    }

    /// <summary>
    /// Maps the launcher's state strings to <see cref="AppState"/>; any other string is Unknown.
    /// </summary>
    private sealed class AppStateConverter : JsonConverter<AppState>
    {
        private static readonly Dictionary<string, AppState> States = new()
        {
            [ApiAppState.UpToDate] = AppState.UpToDate,
            [ApiAppState.UpdateAvailable] = AppState.UpdateAvailable,
            [ApiAppState.UpdateRequired] = AppState.UpdateRequired,
            [ApiAppState.Updating] = AppState.Updating,
            [ApiAppState.NotInstalled] = AppState.NotInstalled,
        };

        public override AppState Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return States.GetValueOrDefault(reader.GetString() ?? string.Empty, AppState.Unknown);
        }

        public override void Write(Utf8JsonWriter writer, AppState value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(States.FirstOrDefault(pair => pair.Value == value).Key);
        }
    }
}
