/*
 * Tests the shared client catalog and launcher on services from ServiceHarness. The catalog is
 * filtered to the platform and falls back to the built-in list. Path resolution prefers a
 * configured file that exists, otherwise joins the game folder with the profile path. Launching
 * sets the execute bit and runs the client from its own folder.
 */
using System.Runtime.Versioning;
using UOLauncher.Shared.Clients;
using UOLauncher.Shared.GameClients;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.Platform;

namespace UOLauncher.Tests.Shared.Services;

public class ClientServicesTests
{
    /// <summary>
    /// Fake platform reporting osx, with every action a no-op.
    /// </summary>
    private sealed class OsxPlatform : IPlatformService
    {
        public string PlatformId => "osx";
        public bool IsTraySupported => true;
        public bool IsRunningAsAdministrator() => false;
        public void OpenUrl(string url) { }
        public void EnsureExecutable(string path) { }
    }

    [Fact]
    public async Task CatalogIsNarrowedToThePlatformWithKnownClientsAsFallback()
    {
        await using var h = await ServiceHarness.StartAsync();

        var linux = await new ClientCatalogService(h.Api, h.Platform).GetClientsAsync();
        // The test expects the running platform to be linux, with the server catalog giving these
        // two entries in this order.
        Assert.Equal(["ClassicUO:Game/ClassicUO/ClassicUO", "TazUO:Game/TazUO/TazUO/TazUO"],
            linux.Select(c => $"{c.Id}:{c.ExecutablePath}"));
        Assert.All(linux, c => Assert.Equal("linux", c.Platform));

        var osx = await new ClientCatalogService(h.Api, new OsxPlatform()).GetClientsAsync();
        // For osx the result must equal the built-in KnownGameClients list.
        Assert.Equivalent(KnownGameClients.ForPlatform("osx"), osx);
    }

    [Fact]
    public async Task ConfiguredPathWinsWhenItExistsElseGameFolderPlusProfilePath()
    {
        await using var h = await ServiceHarness.StartAsync();
        var catalog = new ClientCatalogService(h.Api, h.Platform);
        var configured = Path.Combine(h.GamePath, "elsewhere", "ClassicUO");
        Directory.CreateDirectory(Path.GetDirectoryName(configured)!);
        File.WriteAllText(configured, "");
        // ClassicUOPath points to an existing file; TazUOPath points to nothing.
        var settings = new LauncherSettings { GamePath = h.GamePath, ClassicUOPath = configured, TazUOPath = Path.Combine(h.GamePath, "missing") };

        Assert.Equal(configured, await catalog.ResolveExecutablePathAsync("ClassicUO", settings));
        // The missing TazUOPath falls back to the game folder plus the profile's executable path.
        Assert.Equal(Path.Combine(h.GamePath, "Game", "TazUO", "TazUO", "TazUO"), await catalog.ResolveExecutablePathAsync("TazUO", settings));
        Assert.Null(await catalog.ResolveExecutablePathAsync("Other", settings));
        // With no game folder and a missing configured path, there is nothing to resolve, so the
        // result is null.
        Assert.Null(await catalog.ResolveExecutablePathAsync("TazUO", new LauncherSettings { TazUOPath = settings.TazUOPath }));
    }

    [Fact, UnsupportedOSPlatform("windows")]
    public async Task LauncherRunsADownloadedClientInItsOwnFolder()
    {
        await using var h = await ServiceHarness.StartAsync();
        var executable = Path.Combine(h.GamePath, "Game", "ClassicUO", "ClassicUO");
        await h.Download.DownloadFileAsync("Game/ClassicUO/ClassicUO", executable);
        // A freshly downloaded file has no user execute bit.
        Assert.False(File.GetUnixFileMode(executable).HasFlag(UnixFileMode.UserExecute));

        new ClientLauncher(h.Platform).Launch(executable);

        Assert.True(File.GetUnixFileMode(executable).HasFlag(UnixFileMode.UserExecute));
        var log = Path.Combine(h.GamePath, "Game", "ClassicUO", "launched.log");
        // Polls up to 100 times at 100 ms, about 10 seconds, for the log in the executable's own
        // folder.
        for (var i = 0; i < 100 && !File.Exists(log); i++)
            await Task.Delay(100);
        Assert.StartsWith("ClassicUO", File.ReadAllText(log));
    }
}
