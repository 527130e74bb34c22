/*
 * Holds one installed application's state as an immutable record: each value sits in a private
 * readonly field behind a get/init property, so it can be set only in an object initializer or a
 * with expression.
 */
namespace Drademex.Launcher.Client.StateContracts;

/// <summary>Metadata about a single installed application.</summary>
public sealed record InstalledApp
{
    private readonly string _installedVersion = string.Empty;
    /// <summary>
    /// A new instance reports the stable channel unless Channel is given.
    /// </summary>
    private readonly string _channel = "stable";
    private readonly string _installPath = string.Empty;
    private readonly DateTimeOffset _installedAt;
    private readonly DateTimeOffset _updatedAt;
    private readonly bool _autoLaunchOnStartup;
    /// <summary>
    /// Auto-update is on unless AutoUpdate is explicitly set to false.
    /// </summary>
    private readonly bool _autoUpdate = true;
    private readonly string? _lockedVersion;
    /// <summary>
    /// Stays null unless Shortcuts is set at creation; the file type list below behaves the same.
    /// </summary>
    private readonly List<ShortcutInfo> _shortcuts;
    private readonly List<FileTypeAssociation> _fileTypes;

    /// <summary>Current installed version.</summary>
    public string InstalledVersion
    {
        get => _installedVersion;
        init => _installedVersion = value;
    }

    public string Channel
    {
        get => _channel;
        init => _channel = value;
    }

    public string InstallPath
    {
        get => _installPath;
        init => _installPath = value;
    }

    public DateTimeOffset InstalledAt
    {
        get => _installedAt;
        init => _installedAt = value;
    }

    public DateTimeOffset UpdatedAt
    {
        get => _updatedAt;
        init => _updatedAt = value;
    }

    public bool AutoLaunchOnStartup
    {
        get => _autoLaunchOnStartup;
        init => _autoLaunchOnStartup = value;
    }

    public bool AutoUpdate
    {
        get => _autoUpdate;
        init => _autoUpdate = value;
    }

    /// <summary>If set, block updates to this minor version.</summary>
    public string? LockedVersion
    {
        get => _lockedVersion;
        init => _lockedVersion = value;
    }

    /// <summary>Created shortcuts and their metadata.</summary>
    public List<ShortcutInfo> Shortcuts
    {
        // Returns the stored list itself, so its items can still change after creation, and record
        // equality compares it by reference.
        get => _shortcuts;
        init => _shortcuts = value;
    }

    /// <summary>File type associations.</summary>
    public List<FileTypeAssociation> FileTypes
    {
        get => _fileTypes;
        init => _fileTypes = value;
    }
}
