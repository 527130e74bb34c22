/*
 * Each test instance gets its own temporary state directory and points PlatformPaths at it. It
 * copies the sample state.json from the output folder there, then starts the download server. The
 * launcher is started and stopped on demand by the tests. DisposeAsync tears all of this down. The
 * override is one static value shared by every client, so test parallelization is disabled for the
 * assembly.
 */
using Drademex.Launcher.Client.Internal;
using Drademex.Launcher.Client.Stubs;
using Microsoft.AspNetCore.Builder;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drademex.Launcher.Client.Tests;

/// <summary>
/// Gives each test a temporary state directory holding the sample state.json, and the stand-ins on free ports.
/// </summary>
public abstract class StandInTestBase : IAsyncLifetime
{
    /// <summary>
    /// Created in a field initializer, so each test class instance (one per test in xUnit) gets its
    /// own directory.
    /// </summary>
    private readonly string _stateDirectory = Directory.CreateTempSubdirectory("drademex-tests-").FullName;
    private WebApplication? _launcher;

    protected WebApplication DownloadServer { get; private set; } = null!;

    /// <summary>
    /// Reads the port from the running app, so clients must be created after InitializeAsync.
    /// </summary>
    protected string DownloadBaseUrl => $"http://127.0.0.1:{DownloadServer.GetPort()}/";

    protected string StateFile => Path.Combine(_stateDirectory, "state.json");

    public async Task InitializeAsync()
    {
        PlatformPaths.StateDirectoryOverride = _stateDirectory;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "state.json"), StateFile);
        DownloadServer = await DownloadServerStandIn.StartAsync(DownloadServerStandIn.DefaultFolder);
    }

    protected LauncherClient CreateClient(string? currentVersion = null, string appId = "demo-app")
    {
        // The first request of a cold test process can take longer than the default 1 s health check.
        return new LauncherClient(appId, new LauncherClientOptions
        {
            CurrentVersion = currentVersion,
            DownloadBaseUrl = DownloadBaseUrl,
            LauncherHealthCheckTimeoutMs = 10_000
        });
    }

    protected async Task StartLauncherAsync()
    {
        _launcher = await LauncherStandIn.StartAsync(DownloadBaseUrl);
    }

    protected async Task StopLauncherAsync()
    {
        // Does nothing when no launcher runs, so tests and DisposeAsync can call it freely.
        if (_launcher == null)
            return;
        await _launcher.StopAsync();
        await _launcher.DisposeAsync();
        _launcher = null;
    }

    public async Task DisposeAsync()
    {
        await StopLauncherAsync();
        await DownloadServer.StopAsync();
        await DownloadServer.DisposeAsync();
        // The override is reset before the directory and all its contents are deleted.
        PlatformPaths.StateDirectoryOverride = null;
        Directory.Delete(_stateDirectory, true);
    }
}
