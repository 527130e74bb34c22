// Stand-in for the download server: it serves a folder of per-app files ({slug}/versions.json, about.md,
// links.json, icon.png) as static files, as the real server publishes them.
using Microsoft.Extensions.FileProviders;

namespace Drademex.Launcher.Client.Stubs;

/// <summary>
/// Stand-in for the download server.
/// </summary>
public static class DownloadServerStandIn
{
    /// <summary>
    /// The sample folder copied beside the program: stubs/downloads.
    /// </summary>
    public static string DefaultFolder => Path.Combine(AppContext.BaseDirectory, "downloads");

    /// <summary>
    /// Serves <paramref name="folder"/> on 127.0.0.1 at the port (0 = a free one).
    /// </summary>
    public static Task<WebApplication> StartAsync(string folder, int port = 0, CancellationToken ct = default)
    {
        return StandInHost.StartAsync(port, app => app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new PhysicalFileProvider(Path.GetFullPath(folder))
        }), ct);
    }
}
