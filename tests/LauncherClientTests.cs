/*
 * Runs each public job of the client against local servers set up by the base class. Tests start
 * and stop the launcher mid-test with StartLauncherAsync and StopLauncherAsync. This sends a call
 * either through the launcher or down the direct path, which reads state.json and the download
 * server. Every test works on a fresh copy of the sample state.json, so a skipped version or a
 * changed channel stays within that test. Expected values come from the sample data, including
 * 1.3.0-beta.1 on beta and 1.4.0-alpha.1 on alpha.
 */
using Drademex.Launcher.Client.ErrorCodes;
using Drademex.Launcher.Client.Models;

namespace Drademex.Launcher.Client.Tests;

/// <summary>
/// Each job of <see cref="LauncherClient"/>, run against the stand-ins and the sample data
/// (demo-app 1.0.0 installed on stable; 1.1.0 mandatory, 1.2.0 latest stable).
/// </summary>
public sealed class LauncherClientTests : StandInTestBase
{
    [Fact]
    public async Task LauncherAvailabilityFollowsTheLauncher()
    {
        using var client = CreateClient();
        // No launcher runs yet, so the first refresh reports false. One client object is reused
        // throughout, which shows its availability flag follows each start and stop instead of
        // being fixed when the client is built.
        Assert.False(await client.RefreshLauncherStatusAsync());

        await StartLauncherAsync();
        Assert.True(await client.RefreshLauncherStatusAsync());
        Assert.True(client.IsLauncherAvailable);

        await StopLauncherAsync();
        Assert.False(await client.RefreshLauncherStatusAsync());
        Assert.False(client.IsLauncherAvailable);

        // A restarted launcher listens on another port, which the client reads again from port.txt.
        await StartLauncherAsync();
        Assert.True(await client.RefreshLauncherStatusAsync());
    }

    [Fact]
    public async Task ChannelIsSetThroughTheLauncherOrStateFile()
    {
        using var client = CreateClient();
        // With no launcher running, the channel is read from the sample state.json, where demo-app
        // is on stable.
        Assert.Equal("stable", await client.GetChannelAsync());

        await StartLauncherAsync();
        await client.SetChannelAsync("beta");
        Assert.Equal("beta", await client.GetChannelAsync());

        await StopLauncherAsync();
        // The launcher is stopped, so the client writes the state file itself. The check on the
        // child app's id shows that rewriting demo-app's channel leaves the file's other entries
        // in place.
        await client.SetChannelAsync("alpha");
        Assert.Equal("alpha", await client.GetChannelAsync());
        Assert.Contains("demo-app/sample-plugin", await File.ReadAllTextAsync(StateFile));

        // A channel name the client does not know is rejected with ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => client.SetChannelAsync("nightly"));
    }

    [Fact]
    public async Task CheckUsesTheLauncherThenDirectThenTheCachedStatus()
    {
        using var client = CreateClient();
        // The skip is recorded before any launcher runs, yet the launcher-sourced status below
        // still reports 1.2.0 as skipped.
        await client.SkipVersionAsync("1.2.0");

        await StartLauncherAsync();
        var status = await client.CheckAsync();
        Assert.Equal(UpdateSource.Launcher, status.Source);
        // The state stays UpdateRequired despite the skip, because installed 1.0.0 is below
        // mandatory 1.1.0.
        Assert.Equal(AppState.UpdateRequired, status.State);
        Assert.Equal(("1.0.0", "1.2.0", "1.1.0", "1.2.0"), (status.InstalledVersion, status.LatestVersion, status.MandatoryVersion, status.SkippedVersion));

        await StopLauncherAsync();
        status = await client.CheckAsync();
        Assert.Equal(UpdateSource.Direct, status.Source);
        Assert.Equal(AppState.UpdateRequired, status.State);

        // With both the launcher and the download server down, the client falls back to a cached
        // status. It still carries the state and mandatory version seen in the earlier checks.
        await DownloadServer.StopAsync();
        status = await client.CheckAsync();
        Assert.Equal(UpdateSource.Cached, status.Source);
        Assert.Equal(AppState.UpdateRequired, status.State);
        Assert.Equal("1.1.0", status.MandatoryVersion);
    }

    [Fact]
    public async Task CheckDirectComputesEachState()
    {
        // The currentVersion passed to CreateClient takes the place of the installed version from
        // state.json. At 1.2.0 nothing newer is on stable, so the result is UpToDate.
        using (var upToDate = CreateClient("1.2.0"))
        {
            var status = await upToDate.CheckDirectAsync();
            Assert.Equal(AppState.UpToDate, status.State);
            Assert.False(status.UpdateAvailable);
        }

        // At 1.1.0 the mandatory release is already met, so MandatoryVersion is null and the state
        // is only UpdateAvailable toward 1.2.0.
        using (var updateAvailable = CreateClient("1.1.0"))
        {
            var status = await updateAvailable.CheckDirectAsync();
            Assert.Equal(AppState.UpdateAvailable, status.State);
            Assert.Null(status.MandatoryVersion);
            Assert.Equal(("stable", "Faster start-up."), (status.LatestVersionChannel, status.ReleaseNotes));
        }

        using var client = CreateClient();
        var required = await client.CheckDirectAsync();
        Assert.Equal(AppState.UpdateRequired, required.State);
        Assert.Equal(("1.0.0", "1.1.0", UpdateSource.Direct), (required.InstalledVersion, required.MandatoryVersion, required.Source));

        // Without state.json there is no installed version, so the result is NotInstalled. The
        // latest version is still read from the download server.
        File.Delete(StateFile);
        var notInstalled = await client.CheckDirectAsync();
        Assert.Equal(AppState.NotInstalled, notInstalled.State);
        Assert.Equal("1.2.0", notInstalled.LatestVersion);
    }

    [Fact]
    public async Task AvailableVersionsFollowTheChannel()
    {
        using var client = CreateClient();

        // Lists come newest first, on the installed stable channel by default. beta adds
        // 1.3.0-beta.1 but not 1.4.0-alpha.1, while all adds both.
        var stable = await client.GetAvailableVersionsAsync();
        Assert.Equal(["1.2.0", "1.1.0", "1.0.0"], stable.Select(v => v.Version));
        // Index 1 of the stable list is 1.1.0, the mandatory release.
        Assert.True(stable[1].Mandatory);
        Assert.Equal(["1.3.0-beta.1", "1.2.0", "1.1.0", "1.0.0"], (await client.GetAvailableVersionsAsync("beta")).Select(v => v.Version));
        Assert.Equal(["1.4.0-alpha.1", "1.3.0-beta.1", "1.2.0", "1.1.0", "1.0.0"], (await client.GetAvailableVersionsAsync("all")).Select(v => v.Version));
    }

    [Fact]
    public async Task VersionEntriesCarryTheirNotes()
    {
        using var client = CreateClient();
        // Full entries come in the same newest-first order, so index 2 is 1.0.0. Asset URLs are
        // looked up by platform key.
        var entries = await client.GetVersionEntriesAsync();
        Assert.Equal(["1.2.0", "1.1.0", "1.0.0"], entries.Select(v => v.Version));
        Assert.Equal("First release.", entries[2].ReleaseNotes);
        Assert.EndsWith("demo-app-linux-x64.tar.gz", entries[0].Assets["linux-x64"].Url);
    }

    [Fact]
    public async Task AboutContentIsReadOrNull()
    {
        using var client = CreateClient();
        // An unknown app id gives null instead of an exception.
        Assert.StartsWith("# Demo App", await client.GetAboutContentAsync());

        using var unknown = CreateClient(appId: "no-such-app");
        Assert.Null(await unknown.GetAboutContentAsync());
    }

    [Fact]
    public async Task LinksAreReadOrEmpty()
    {
        using var client = CreateClient();
        // Links keep their order from the server. An unknown app gives an empty list, not null.
        var links = await client.GetLinksAsync();
        Assert.Equal(["Website", "Support"], links.Select(l => l.Title));
        Assert.Equal("https://demo-app.example/", links[0].Url);

        using var unknown = CreateClient(appId: "no-such-app");
        Assert.Empty(await unknown.GetLinksAsync());
    }

    [Fact]
    public async Task ReleaseNotesArePagedThroughTheLauncherAndDirect()
    {
        using var client = CreateClient();
        await StartLauncherAsync();
        // Alpha has five releases, newest first. With page size 2, page 1 holds 1.4.0-alpha.1 and
        // 1.3.0-beta.1, so page 2 holds 1.2.0 and 1.1.0. Both paths must return that same page.
        var throughLauncher = await client.GetReleaseNotesPageAsync("alpha", page: 2, pageSize: 2);
        await StopLauncherAsync();
        var direct = await client.GetReleaseNotesPageAsync("alpha", page: 2, pageSize: 2);

        foreach (var page in new[] { throughLauncher, direct })
        {
            Assert.Equal(["1.2.0", "1.1.0"], page.Releases.Select(r => r.Version));
            Assert.Equal((2, 2, 5), (page.Page, page.PageSize, page.TotalCount));
            Assert.Equal("Faster start-up.", page.Releases[0].ReleaseNotes);
        }
    }

    [Fact]
    public async Task ReleaseNotesOfOneVersion()
    {
        using var client = CreateClient();
        // A version the server does not list gives null.
        Assert.Equal("Security fix: everyone must update.", await client.GetReleaseNotesAsync("1.1.0"));
        Assert.Null(await client.GetReleaseNotesAsync("9.9.9"));
    }

    [Fact]
    public async Task IconUrlPointsAtTheDownloadServer()
    {
        using var client = CreateClient();
        // The URL is built without a request. The GET then checks that the download server really
        // serves it as image/png.
        var url = client.GetIconUrl();
        Assert.Equal($"{DownloadBaseUrl}demo-app/icon.png", url);

        using var http = new HttpClient();
        using var response = await http.GetAsync(url);
        Assert.Equal("image/png", response.EnsureSuccessStatusCode().Content.Headers.ContentType?.MediaType);
    }

    [Fact]
    public async Task InstalledChildAppsComeFromTheStateFile()
    {
        using var client = CreateClient();
        // Child apps are read from state.json. Assert.Single also checks that the sample holds
        // exactly one child.
        var child = Assert.Single(await client.GetInstalledChildAppsAsync());
        Assert.Equal(("demo-app/sample-plugin", "0.3.0", "beta"), (child.AppId, child.InstalledVersion, child.Channel));
        Assert.EndsWith("plugins/sample-plugin", child.InstallPath);
    }

    [Fact]
    public async Task UpdateRequestNeedsTheLauncher()
    {
        // An update request succeeds only through a running launcher. Without one it returns false
        // instead of throwing.
        using var client = CreateClient();
        await StartLauncherAsync();
        Assert.True(await client.RequestUpdateAsync(shortcutName: "Demo"));

        await StopLauncherAsync();
        Assert.False(await client.RequestUpdateAsync());
    }

    [Fact]
    public async Task DialogsShowOnTheConsole()
    {
        // The dialogs write to Console.Out, so output is captured in a StringWriter. The finally
        // block restores the process-wide writer even if a call throws.
        var output = new StringWriter();
        var original = Console.Out;
        Console.SetOut(output);
        try
        {
            using var client = CreateClient();
            await client.ShowUpdateRequiredDialogAsync("Demo App");
            using var available = CreateClient("1.1.0");
            await available.ShowUpdateAvailableNotificationAsync();
            // A status with UpdateAvailable false prints nothing. That is why the check below
            // finds exactly one "[Update Available]" line, the one from the 1.1.0 client.
            await client.ShowUpdateAvailableNotificationAsync(status: new AppStatus { UpdateAvailable = false, LatestVersion = "1.2.0" });
        }
        finally
        {
            Console.SetOut(original);
        }

        var text = output.ToString();
        Assert.Contains("=== Update Required ===", text);
        Assert.Contains("Demo App requires an update to version 1.1.0 before it can be launched.", text);
        Assert.Contains("Current version: 1.0.0", text);
        Assert.Single(text.Split('\n'), line => line.StartsWith("[Update Available]"));
        Assert.Contains("[Update Available] A new version of demo-app is available: 1.2.0 Current version: 1.1.0", text);
    }

    [Fact]
    public async Task SkippedVersionHidesOnlyAnOptionalUpdate()
    {
        using var client = CreateClient("1.1.0");
        await client.SkipVersionAsync("1.2.0");
        Assert.Equal("1.2.0", await client.GetSkippedVersionAsync());
        // At 1.1.0 the only newer stable release is the skipped 1.2.0, so the state becomes
        // UpToDate.
        Assert.Equal(AppState.UpToDate, (await client.CheckDirectAsync()).State);

        // This client uses the same state directory, so it sees the same skip. It is still
        // UpdateRequired because 1.0.0 is below mandatory 1.1.0.
        using (var behind = CreateClient("1.0.0"))
        {
            var status = await behind.CheckDirectAsync();
            Assert.True(status.UpdateAvailable);
            Assert.Equal(AppState.UpdateRequired, status.State);
        }

        // Skipping 1.1.0 is refused with InvalidOperationException, unlike skipping 1.2.0.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.SkipVersionAsync("1.1.0"));

        await client.ClearSkippedVersionAsync();
        Assert.Null(await client.GetSkippedVersionAsync());
        // Once the skip is cleared, 1.2.0 counts as an optional update again.
        Assert.Equal(AppState.UpdateAvailable, (await client.CheckDirectAsync()).State);
    }

    [Fact]
    public async Task DirectPathReportsMissingAppsAndBadState()
    {
        using var unknown = CreateClient(appId: "no-such-app");
        await StartLauncherAsync();
        // With the launcher running, an unknown app is reported as AppNotFound.
        var notFound = await Assert.ThrowsAsync<LauncherException>(() => unknown.CheckAsync());
        Assert.Equal(LauncherErrorCode.AppNotFound, notFound.ErrorCode);
        await StopLauncherAsync();

        // Without the launcher, the app is missing from state.json, which gives AppNotInstalled.
        var notInstalled = await Assert.ThrowsAsync<LauncherException>(() => unknown.SetChannelAsync("beta"));
        Assert.Equal(LauncherErrorCode.AppNotInstalled, notInstalled.ErrorCode);

        await File.WriteAllTextAsync(StateFile, "{ not json");
        // Broken JSON gives StateCorrupted even for an app that the file could not contain, so the
        // file is parsed before the app is looked up.
        var corrupted = await Assert.ThrowsAsync<LauncherException>(() => unknown.GetChannelAsync());
        Assert.Equal(LauncherErrorCode.StateCorrupted, corrupted.ErrorCode);
    }
}
