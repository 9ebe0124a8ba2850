/*
 * Tests how SettingsService combines three sources: values under the "LauncherSettings"
 * configuration section, a saved settings file, and built-in defaults. It also covers how the
 * service caches and re-reads that file, auto-detects client executables and probes folder
 * permissions. Every test creates a TempHome first, so the file is read and written inside a
 * throwaway folder. Create builds a fresh service from key/value pairs, which lets a test compare
 * what a new instance reads with what an existing one has cached.
 */
using Microsoft.Extensions.Configuration;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;
using UOLauncher.Tests.Support;

namespace UOLauncher.Tests.Shared.Settings;

public class SettingsServiceTests
{
    /// <summary>
    /// A loopback URL that differs from the built-in default, so a test can tell a configured value
    /// from a default one.
    /// </summary>
    private const string ServerUrl = "http://127.0.0.1:5000";

    private sealed class SilentNotifier : IUserNotifier
    {
        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        public Task ShowWarningAsync(string title, string message) => Task.CompletedTask;
        public Task ShowErrorAsync(string title, string message) => Task.CompletedTask;
        /// <summary>
        /// Declines any question the service might ask.
        /// </summary>
        public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(false);
    }

    /// <summary>
    /// Each pair becomes a configuration key; for example, ("Language", "en-US") becomes
    /// LauncherSettings:Language = en-US. Create() with no pairs yields an empty configuration, so
    /// only built-in defaults apply.
    /// </summary>
    private static SettingsService Create(params (string Key, string Value)[] config) => new(
        PlatformServiceFactory.Create(), new NoOpPermissionService(), new SilentNotifier(),
        new ConfigurationBuilder()
            .AddInMemoryCollection(config.Select(c => new KeyValuePair<string, string?>($"LauncherSettings:{c.Key}", c.Value)))
            .Build());

    [Fact]
    public void DefaultsComeFromConfigurationWithoutASettingsFile()
    {
        using var home = new TempHome();

        // The configuration key CheckUpdatesOnStartup lands in the AutoCheckUpdates property.
        var configured = Create(("ServerUrl", ServerUrl), ("MaxDownloadThreads", "3"), ("AutoUpdate", "false"),
            ("MinimizeToTray", "false"), ("CheckUpdatesOnStartup", "false"), ("Language", "en-US")).GetSettings();
        Assert.Equal(ServerUrl, configured.ServerUrl);
        Assert.Equal(3, configured.MaxDownloadThreads);
        Assert.False(configured.AutoUpdate);
        Assert.False(configured.MinimizeToTray);
        Assert.False(configured.AutoCheckUpdates);
        Assert.Equal("en-US", configured.Language);
        // Server name and game path are not configured here. The game path is derived under the
        // temporary home, and reading the settings creates that folder.
        Assert.Equal("NorveRio", configured.ServerName);
        Assert.Equal(Path.Combine(home.Path, "NorveRio Shard"), configured.GamePath);
        Assert.True(Directory.Exists(configured.GamePath));

        // With no configuration at all, the built-in defaults show: 8 threads, every flag true and
        // pt-BR.
        var unconfigured = Create().GetSettings();
        Assert.Equal("https://norverioshard.example:5002", unconfigured.ServerUrl);
        Assert.Equal(8, unconfigured.MaxDownloadThreads);
        Assert.True(unconfigured.AutoUpdate && unconfigured.MinimizeToTray && unconfigured.AutoCheckUpdates);
        Assert.Equal("pt-BR", unconfigured.Language);
        // Only reading the settings never writes a settings file.
        Assert.False(File.Exists(home.SettingsFile));
    }

    [Fact]
    public async Task SavedFileWinsOverConfigurationAndIsCachedUntilInvalidated()
    {
        using var home = new TempHome();
        Directory.Delete(home.ConfigFolder); // a new Linux profile has no config folder yet
        var service = Create(("ServerUrl", ServerUrl));
        // Reading the settings works even though the config folder is missing.
        Assert.Equal("pt-BR", service.GetSettings().Language);

        // Saving has to create the missing config folder before it can write the file.
        await service.SaveSettingsAsync(new LauncherSettings { GamePath = home.Path, Language = "en-US", ServerUrl = "", MaxDownloadThreads = 5 });

        // A new service reads the file; its empty ServerUrl falls back, and without the key its thread count stays.
        var loaded = await Create(("ServerUrl", ServerUrl)).LoadSettingsAsync();
        Assert.Equal("en-US", loaded.Language);
        Assert.Equal(home.Path, loaded.GamePath);
        Assert.Equal(ServerUrl, loaded.ServerUrl);
        Assert.Equal(5, loaded.MaxDownloadThreads);
        Assert.True(File.Exists(home.SettingsFile));
        // A configured thread count takes the place of the saved 5.
        Assert.Equal(2, Create(("MaxDownloadThreads", "2")).GetSettings().MaxDownloadThreads);

        // Rewrites the file behind the first service's back.
        File.WriteAllText(home.SettingsFile, """{ "Language": "es-ES", "ServerUrl": "http://127.0.0.1:6000" }""");
        // The first service still answers from its cached copy.
        Assert.Equal("en-US", service.GetSettings().Language);
        // Once the cache is dropped, the next read reloads the file, and a non-empty ServerUrl in
        // the file beats the configured one.
        service.InvalidateCache();
        Assert.Equal("es-ES", service.GetSettings().Language);
        Assert.Equal("http://127.0.0.1:6000", service.GetSettings().ServerUrl);
    }

    [Fact]
    public void CorruptFileGivesDefaultsAndIsLeftAsItIs()
    {
        using var home = new TempHome();
        Directory.CreateDirectory(Path.GetDirectoryName(home.SettingsFile)!);
        // Writes malformed JSON in place of the settings file.
        File.WriteAllText(home.SettingsFile, "{ not json");

        // Configuration and the derived game path still apply when the file cannot be parsed.
        var settings = Create(("Language", "en-US")).GetSettings();

        Assert.Equal("en-US", settings.Language);
        Assert.Equal(Path.Combine(home.Path, "NorveRio Shard"), settings.GamePath);
        // The unreadable file is neither rewritten nor deleted.
        Assert.Equal("{ not json", File.ReadAllText(home.SettingsFile));
    }

    [Fact]
    public async Task AutoDetectTriesDefaultFoldersFirstThenSearchesFiveLevelsAndSavesThePaths()
    {
        using var home = new TempHome();
        var service = Create();
        // Nothing exists on disk yet, so detection finds no client.
        Assert.False(await service.AutoDetectClientPathsAsync());

        var gamePath = service.GetSettings().GamePath;
        // Client executables carry ".exe" only on Windows.
        var suffix = OperatingSystem.IsWindows() ? ".exe" : "";
        var classicUO = Path.Combine(gamePath, "Game", "ClassicUO", "ClassicUO" + suffix);
        // The deeper search would take this one first: the default folder must win.
        var classicUOAtRoot = Path.Combine(gamePath, "ClassicUO" + suffix);
        // Six folders below the game folder, beyond the five levels searched, so TazUOPath stays
        // null after the first detection.
        var tazUOTooDeep = Path.Combine(gamePath, "A", "1", "2", "3", "4", "5", "TazUO" + suffix);
        // Three folders deep, so it is within reach of the search.
        var tazUO = Path.Combine(gamePath, "Clients", "v2", "Tools", "TazUO" + suffix);
        foreach (var file in new[] { classicUO, classicUOAtRoot, tazUOTooDeep })
            Touch(file);

        // Detection returns true when it finds a path and saves it. A new service, which reads the
        // file, sees the result.
        Assert.True(await service.AutoDetectClientPathsAsync());
        Assert.Equal(classicUO, Create().GetSettings().ClassicUOPath);
        Assert.Null(Create().GetSettings().TazUOPath);

        Touch(tazUO);
        Assert.True(await service.AutoDetectClientPathsAsync());
        var saved = Create().GetSettings();
        Assert.Equal(classicUO, saved.ClassicUOPath);
        Assert.Equal(tazUO, saved.TazUOPath);
        // Both paths are already saved, so a third run finds nothing new and returns false.
        Assert.False(await service.AutoDetectClientPathsAsync());
    }

    [Fact]
    public void PermissionProbesTryTheNearestExistingFolder()
    {
        // The Windows permission service is tested on whatever OS runs the tests.
        var permissions = new WindowsPermissionService(new SilentNotifier());

        // A relative path none of whose folders exist ends at the working directory.
        Assert.True(permissions.CanCreateDirectory(Path.Combine($"missing-{Guid.NewGuid()}", "Game")));
        // A game folder not made yet is probed where it would be made, not in the temp folder.
        Assert.False(permissions.CanWriteToDirectory("/proc/NorveRio Shard"));
        // The temp folder exists and is writable, so the missing subfolders do not matter.
        Assert.True(permissions.CanWriteToDirectory(Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid()}", "Game")));
    }

    /// <summary>
    /// Only the file's existence matters, so it is created empty after its parent folders.
    /// </summary>
    private static void Touch(string file)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, "");
    }
}
