namespace Drademex.Launcher.Client.VersionContracts;

/// <summary>
/// Semantic versioning compliant version (Semver 2.0).
/// Supports ordering by: major, minor, patch, and pre-release tags.
/// Examples: 1.2.3, 1.2.3-beta.1, 2.0.0-rc.2+build.123
/// </summary>
public sealed record SemanticVersion : IComparable<SemanticVersion>
{
    private readonly int _major;
    private readonly int _minor;
    private readonly int _patch;
    private readonly string? _prerelease;
    /// <summary>
    /// Record equality includes this field, so "1.2" and "1.2.0" compare as 0 yet are not Equal.
    /// </summary>
    private readonly string _originalString;

    public int Major => _major;

    public int Minor => _minor;

    public int Patch => _patch;

    public string? Prerelease => _prerelease;

    private SemanticVersion(int major, int minor, int patch, string? prerelease, string originalString)
    {
        _major = major;
        _minor = minor;
        _patch = patch;
        _prerelease = prerelease;
        _originalString = originalString;
    }

    /// <summary>
    /// Parse a version string like "1.2.3" or "1.2.3-beta.1".
    /// </summary>
    public static SemanticVersion Parse(string version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            throw new ArgumentException("Version cannot be null or empty.", nameof(version));
        }

        var originalString = version;
        string? prerelease = null;

        // Build metadata after '+' takes no part in ordering, so it is dropped before the rest is split.
        var buildIndex = version.IndexOf('+');
        if (buildIndex >= 0)
        {
            version = version[..buildIndex];
        }

        // Split pre-release from the core
        var prereleaseIndex = version.IndexOf('-');
        if (prereleaseIndex >= 0)
        {
            prerelease = version[(prereleaseIndex + 1)..];
            version = version[..prereleaseIndex];
        }

        var parts = version.Split('.');
        // Two parts are enough because patch defaults to 0, so "1.2" parses as 1.2.0.
        if (parts.Length < 2)
        {
            throw new ArgumentException($"Invalid version format: {originalString}", nameof(version));
        }

        // int.Parse throws on non-numeric or out-of-range parts, and any parts beyond the third
        // are ignored.
        var major = int.Parse(parts[0]);
        var minor = int.Parse(parts[1]);
        var patch = parts.Length > 2 ? int.Parse(parts[2]) : 0;

        return new SemanticVersion(major, minor, patch, prerelease, originalString);
    }

    /// <summary>
    /// Try to parse a version string. Returns false if the format is invalid.
    /// </summary>
    public static bool TryParse(string? version, out SemanticVersion? result)
    {
        try
        {
            // Every exception is caught, including the one for null input, so false always comes
            // with a null result.
            result = Parse(version!);
            return true;
        }
        catch
        {
            result = null;
            return false;
        }
    }

    /// <summary>
    /// Compare two versions using semantic versioning rules.
    /// Returns positive if left > right, negative if left < right, zero if equal.
    /// </summary>
    public int CompareTo(SemanticVersion? other)
    {
        // Null sorts below every version.
        if (other is null)
            return 1;

        // Compare major.minor.patch
        var result = Major.CompareTo(other.Major);
        if (result != 0)
            return result;

        result = Minor.CompareTo(other.Minor);
        if (result != 0)
            return result;

        result = Patch.CompareTo(other.Patch);
        if (result != 0)
            return result;

        // No prerelease is greater than a prerelease
        if (Prerelease is null && other.Prerelease is null)
            return 0;

        if (Prerelease is null)
            return 1; // Release > prerelease

        if (other.Prerelease is null)
            return -1; // prerelease < release

        // Compare prerelease identifiers in turn: numeric ones by value and below alphanumeric
        // ones, others as text; when all shared ones are equal, the shorter list is smaller.
        var identifiers = Prerelease.Split('.');
        var otherIdentifiers = other.Prerelease.Split('.');
        for (var i = 0; i < Math.Min(identifiers.Length, otherIdentifiers.Length); i++)
        {
            var isNumeric = identifiers[i].All(char.IsAsciiDigit);
            var otherIsNumeric = otherIdentifiers[i].All(char.IsAsciiDigit);
            result = isNumeric != otherIsNumeric ? (isNumeric ? -1 : 1)
                : isNumeric ? identifiers[i].Length.CompareTo(otherIdentifiers[i].Length) : 0;
            if (result == 0)
                result = string.Compare(identifiers[i], otherIdentifiers[i], StringComparison.Ordinal);
            if (result != 0)
                return result;
        }

        return identifiers.Length.CompareTo(otherIdentifiers.Length);
    }

    /// <summary>
    /// The left operand must not be null, and a null right operand counts as smaller.
    /// </summary>
    public static bool operator >(SemanticVersion left, SemanticVersion right)
        => left.CompareTo(right) > 0;

    public static bool operator <(SemanticVersion left, SemanticVersion right)
        => left.CompareTo(right) < 0;

    public static bool operator >=(SemanticVersion left, SemanticVersion right)
        => left.CompareTo(right) >= 0;

    public static bool operator <=(SemanticVersion left, SemanticVersion right)
        => left.CompareTo(right) <= 0;

    public override string ToString()
    {
        // This returns the text as given, so "1.2" prints as "1.2", not "1.2.0".
        return _originalString;
    }
}

public sealed record VersionEntry
{
    private readonly string _version = string.Empty;
    /// <summary>
    /// Entries default to the "stable" channel and to released.
    /// </summary>
    private readonly string _channel = "stable";
    private readonly bool _mandatory;
    private readonly bool _released = true;
    private readonly DateTimeOffset _releasedAt;
    private readonly string? _releaseNotes;
    /// <summary>
    /// With no initializer, Assets stays null unless it is set at creation.
    /// </summary>
    private readonly Dictionary<string, PlatformAssets> _assets;
    private readonly string? _artifact;

    /// <summary>
    /// Semantic version: "1.2.3", "1.2.3-beta.1", "2.0.0-rc.2"
    /// </summary>
    public string Version
    {
        get => _version;
        init => _version = value;
    }

    public string Channel
    {
        get => _channel;
        init => _channel = value;
    }

    public bool Mandatory
    {
        get => _mandatory;
        init => _mandatory = value;
    }

    public bool Released
    {
        get => _released;
        init => _released = value;
    }

    public DateTimeOffset ReleasedAt
    {
        get => _releasedAt;
        init => _releasedAt = value;
    }

    public string? ReleaseNotes
    {
        get => _releaseNotes;
        init => _releaseNotes = value;
    }

    public Dictionary<string, PlatformAssets> Assets
    {
        get => _assets;
        init => _assets = value;
    }

    public string? Artifact
    {
        get => _artifact;
        init => _artifact = value;
    }
}
