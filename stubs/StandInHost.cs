// Shared start-up of the stand-ins in this folder (see LauncherStandIn.cs and DownloadServerStandIn.cs).
namespace Drademex.Launcher.Client.Stubs;

/// <summary>
/// Starts a small web application bound to 127.0.0.1.
/// </summary>
public static class StandInHost
{
    /// <summary>
    /// Builds the application, lets <paramref name="map"/> add its endpoints, and starts it on the port (0 = a free one).
    /// </summary>
    public static async Task<WebApplication> StartAsync(int port, Action<WebApplication> map, CancellationToken ct = default)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        map(app);
        app.Urls.Add($"http://127.0.0.1:{port}");
        await app.StartAsync(ct).ConfigureAwait(false);
        return app;
    }

    /// <summary>
    /// Gets the port the application listens on.
    /// </summary>
    public static int GetPort(this WebApplication app) => new Uri(app.Urls.First()).Port;
}
