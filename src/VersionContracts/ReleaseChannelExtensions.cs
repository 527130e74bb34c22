namespace Drademex.Launcher.Client.VersionContracts;

/// <summary>
/// Extensions for ReleaseChannel enum.
/// </summary>
public static class ReleaseChannelExtensions
{
    /// <summary>
    /// Parses a string to ReleaseChannel (case-insensitive).
    /// </summary>
    public static ReleaseChannel Parse(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new System.ArgumentException("Channel cannot be null or empty.", nameof(value));
        }

        // ToLowerInvariant makes the match ignore case without depending on the current culture,
        // so "BETA" gives Beta.
        return value.ToLowerInvariant() switch
        {
            "stable" => ReleaseChannel.Stable,
            "beta" => ReleaseChannel.Beta,
            "alpha" => ReleaseChannel.Alpha,
            _ => throw new System.ArgumentException($"Unknown channel: {value}", nameof(value)),
        };
    }

    /// <summary>
    /// Tries to parse a string to ReleaseChannel.
    /// </summary>
    public static bool TryParse(string value, out ReleaseChannel channel)
    {
        // Every exception from Parse is caught, so null, whitespace and unknown names all return
        // false instead of throwing.
        try
        {
            channel = Parse(value);
            return true;
        }
        catch
        {
            // On failure the out value is Stable, so callers must check the return value before
            // using it.
            channel = ReleaseChannel.Stable;
            return false;
        }
    }

    /// <summary>
    /// Checks if a release is available to this user channel.
    /// </summary>
    public static bool Includes(this ReleaseChannel userChannel, ReleaseChannel versionChannel)
    {
        // User channel encompasses all preceding channels
        // Stable -> Stable only
        // Beta -> Stable + Beta
        // Alpha -> All channels
        return versionChannel <= userChannel;
    }
}
