using System.Net;

namespace Drademex.Launcher.Client.Internal;

internal static class PortFileHelper
{
    private const string PortFileName = "port.txt";

    public static string GetPortFilePath()
    {
        return Path.Combine(PlatformPaths.GetStateDirectory(), PortFileName);
    }

    public static Task<int?> ReadPortAsync(CancellationToken ct = default)
    {
        return Task.Run(() =>
        {
            try
            {
                var path = GetPortFilePath();
                if (!File.Exists(path)) return (int?)null;

                var content = File.ReadAllText(path).Trim();
                if (int.TryParse(content, out var port) && port > 0 && port <= IPEndPoint.MaxPort)
                    return (int?)port;

                return (int?)null;
            }
            catch
            {
                return (int?)null;
            }
        }, ct);
    }

    public static void WritePort(int port)
    {
        var path = GetPortFilePath();
        var dir = Path.GetDirectoryName(path);
        if (dir != null && !Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        File.WriteAllText(path, port.ToString());
    }

    public static void DeletePortFile()
    {
        try
        {
            var path = GetPortFilePath();
            if (File.Exists(path))
                File.Delete(path);
        }
        catch
        {
            // Best-effort
        }
    }
}
