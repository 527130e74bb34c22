/*
 * Unit tests with no servers. They check how SemanticVersion orders and parses versions, how
 * VersionHelper filters channels and picks the latest and mandatory entries, its update
 * comparisons, and how LauncherException maps network exceptions to error codes.
 */
using Drademex.Launcher.Client.ErrorCodes;
using Drademex.Launcher.Client.VersionContracts;

namespace Drademex.Launcher.Client.Tests;

/// <summary>
/// The version, channel and error-mapping rules that the jobs rest on.
/// </summary>
public sealed class RulesTests
{
    private static SemanticVersion V(string version) => SemanticVersion.Parse(version);

    [Fact]
    public void SemanticVersionsOrderByNumbersThenPrerelease()
    {
        // Parts compare as numbers, not text, so 1.10.0 beats 1.9.0 and beta.10 beats beta.2. A
        // release outranks its own prerelease.
        Assert.True(V("1.10.0") > V("1.9.0"));
        Assert.True(V("2.0.0") > V("1.99.99"));
        Assert.True(V("1.2.4") > V("1.2.3"));
        Assert.True(V("1.2.3") > V("1.2.3-beta.1"));
        Assert.True(V("1.2.3-beta.2") > V("1.2.3-beta.1"));
        Assert.True(V("1.2.3-beta.10") > V("1.2.3-beta.2"));
        // Build metadata after "+" is ignored. A two-part version equals its ".0" form, and any
        // version is greater than null.
        Assert.Equal(0, V("1.2.3+build.5").CompareTo(V("1.2.3")));
        Assert.Equal(0, V("1.2.3-rc.1+build.9").CompareTo(V("1.2.3-rc.1+build.10")));
        Assert.Equal(0, V("1.2").CompareTo(V("1.2.0")));
        Assert.True(V("0.0.1").CompareTo(null) > 0);
        // A single part or non-numeric text fails to parse and leaves the result null.
        Assert.False(SemanticVersion.TryParse("1", out _));
        Assert.False(SemanticVersion.TryParse("one.two", out var result));
        Assert.Null(result);
    }

    [Fact]
    public void ChannelsIncludeReleasedEntriesOfLowerChannels()
    {
        // Entries without a Channel are treated as stable. The unreleased 1.3.0 and the nightly
        // 1.4.0 appear in neither list below.
        VersionEntry[] entries =
        [
            new() { Version = "1.0.0" },
            new() { Version = "1.1.0", Mandatory = true },
            new() { Version = "1.2.0-beta.1", Channel = "beta", Mandatory = true },
            new() { Version = "1.3.0", Mandatory = true, Released = false },
            new() { Version = "1.4.0", Channel = "nightly" },
        ];

        Assert.Equal(["1.0.0", "1.1.0"], VersionHelper.GetVersionsForChannel(entries, ReleaseChannel.Stable).Select(v => v.Version));
        // Alpha takes in the stable and beta entries below it.
        Assert.Equal(["1.0.0", "1.1.0", "1.2.0-beta.1"], VersionHelper.GetVersionsForChannel(entries, ReleaseChannel.Alpha).Select(v => v.Version));
        // The latest stable entry is 1.1.0 because 1.3.0 is not released. On beta, the mandatory
        // pick is 1.2.0-beta.1 rather than stable's 1.1.0.
        Assert.Equal("1.1.0", VersionHelper.GetLatestVersion(entries, ReleaseChannel.Stable)?.Version);
        Assert.Equal("1.1.0", VersionHelper.GetMandatoryVersion(entries, ReleaseChannel.Stable)?.Version);
        Assert.Equal("1.2.0-beta.1", VersionHelper.GetMandatoryVersion(entries, ReleaseChannel.Beta)?.Version);
        Assert.Null(VersionHelper.GetLatestVersion([], ReleaseChannel.Stable));
        // Channel names parse without regard to case, and an empty name fails.
        Assert.True(ReleaseChannelExtensions.TryParse("BETA", out var beta) && beta == ReleaseChannel.Beta);
        Assert.False(ReleaseChannelExtensions.TryParse("", out _));
    }

    [Fact]
    public void UpdateRulesCompareInstalledWithLatestAndMandatory()
    {
        // An update is required only when the installed version is below the mandatory one; a null
        // mandatory never requires one. 1.2 and 1.2.0 compare equal, so no update is available
        // between them.
        Assert.True(VersionHelper.IsUpdateRequired("1.0.0", "1.1.0"));
        Assert.False(VersionHelper.IsUpdateRequired("1.1.0", "1.1.0"));
        Assert.False(VersionHelper.IsUpdateRequired("1.0.0", null));
        Assert.True(VersionHelper.IsUpdateAvailable("1.0.0", "1.2.0"));
        Assert.False(VersionHelper.IsUpdateAvailable("1.2", "1.2.0"));
        Assert.True(VersionHelper.IsDowngrade("2.0.0", "1.2.0"));
        // The lookup ignores case and returns the entry as stored, here "1.0.0-RC".
        Assert.Equal("1.0.0-RC", VersionHelper.FindVersion([new VersionEntry { Version = "1.0.0-RC" }], "1.0.0-rc")?.Version);
    }

    [Fact]
    public void NetworkExceptionsMapToErrorCodes()
    {
        using var cancelled = new CancellationTokenSource();
        cancelled.Cancel();

        // HttpRequestException is mapped by its message: SSL wording gives SslError, other wording
        // gives ServerUnreachable. A TaskCanceledException counts as Timeout unless its token is
        // cancelled, which gives Cancelled. Anything else becomes Unknown and keeps its message.
        Assert.Equal(LauncherErrorCode.SslError, LauncherException.FromNetworkException(new HttpRequestException("The SSL connection could not be established")).ErrorCode);
        Assert.Equal(LauncherErrorCode.ServerUnreachable, LauncherException.FromNetworkException(new HttpRequestException("Connection refused")).ErrorCode);
        Assert.Equal(LauncherErrorCode.Timeout, LauncherException.FromNetworkException(new TaskCanceledException()).ErrorCode);
        Assert.Equal(LauncherErrorCode.Cancelled, LauncherException.FromNetworkException(new TaskCanceledException(null, null, cancelled.Token)).ErrorCode);
        Assert.Equal(LauncherErrorCode.Timeout, LauncherException.FromNetworkException(new TimeoutException()).ErrorCode);
        var other = LauncherException.FromNetworkException(new InvalidDataException("bad"));
        Assert.Equal((LauncherErrorCode.Unknown, "bad"), (other.ErrorCode, other.Message));
    }
}
