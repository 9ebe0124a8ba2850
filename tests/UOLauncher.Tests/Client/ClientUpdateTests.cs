/*
 * Runs the client's auth, API, update and download services against the local server through a
 * Probe handler. Probe can slow, count and corrupt downloads. The tests cover a full download into
 * an empty folder (with progress events, the two-thread limit and detection by content), repair of
 * a corrupted download, and refusal without a token. Join wires the services on one HttpClient for
 * each scenario.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using UOLauncher.Client.Models;
using UOLauncher.Client.Services;
using UOLauncher.Tests.Support;

namespace UOLauncher.Tests.Client;

/// <summary>
/// The WPF client's verify path (its WPF-free files, linked into this project) against the stand-in server.
/// </summary>
public class ClientUpdateTests
{
    /// <summary>
    /// Settings that are never persisted. The update service always sees the same game path and
    /// thread count.
    /// </summary>
    private sealed class TestSettings(LauncherSettings settings) : ISettingsService
    {
        public LauncherSettings GetSettings() => settings;
        public Task<LauncherSettings> LoadSettingsAsync() => Task.FromResult(settings);
        public void SaveSettings(LauncherSettings s) { }
        public Task SaveSettingsAsync(LauncherSettings s) => Task.CompletedTask;
    }

    /// <summary>Slows each download a little (so parallel ones overlap), counts the most at once, and flips
    /// the first byte of the first <c>times</c> downloads of <c>path</c>.</summary>
    private sealed class Probe(string? path = null, int times = 0) : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// _running counts downloads in flight; _corrupted counts downloads of the target path seen
        /// so far.
        /// </summary>
        private int _running, _corrupted;
        public int MaxAtOnce;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var url = request.RequestUri!.AbsolutePath;
            // Non-download requests pass through without delay or counting.
            if (!url.Contains("/api/files/download/")) return await base.SendAsync(request, ct);
            // Locked because parallel downloads update the counters from different threads.
            lock (this) MaxAtOnce = Math.Max(MaxAtOnce, ++_running);
            // The delay keeps two downloads in flight together, so MaxAtOnce can reach the thread
            // limit.
            await Task.Delay(100, ct);
            var response = await base.SendAsync(request, ct);
            lock (this) _running--;
            // Other paths return before the counter moves. With times = 1, the first match makes
            // the counter 1, which is not greater than 1, so it is corrupted. The second match
            // makes it 2 and passes through unchanged.
            if (path == null || !url.EndsWith("/" + path) || Interlocked.Increment(ref _corrupted) > times) return response;
            var bytes = await response.Content.ReadAsByteArrayAsync(ct);
            // Flipping the first byte keeps the size, so only a content check can notice it.
            bytes[0] ^= 0xFF;
            response.Content = new ByteArrayContent(bytes);
            return response;
        }
    }

    // Joined as the WPF client's MainWindow joins them: one HttpClient with BaseAddress, which AuthService configures.
    private static (AuthService Auth, ApiService Api, UpdateService Updates) Join(StubServer server, string gamePath, string? token, Probe probe)
    {
        // Probe is the only handler. BaseAddress lets the services use relative API paths.
        var http = new HttpClient(probe) { BaseAddress = new Uri(server.Url) };
        // A null token still creates the key, with no value.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Authentication:JwtToken"] = token }).Build();
        var api = new ApiService(http);
        // Two download threads: the limit that MaxAtOnce is checked against.
        var settings = new TestSettings(new LauncherSettings { GamePath = gamePath, MaxDownloadThreads = 2 });
        return (new AuthService(http, config, NullLogger<AuthService>.Instance), api,
            new UpdateService(api, settings, new LanguageService(), new DownloadService(http)));
    }

    /// <summary>
    /// Checks only files present on the server; extra files in gamePath are ignored.
    /// </summary>
    private static void AssertSameFiles(string expectedFolder, string gamePath)
    {
        foreach (var file in Directory.GetFiles(expectedFolder, "*", SearchOption.AllDirectories))
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(gamePath, Path.GetRelativePath(expectedFolder, file))));
    }

    [Fact]
    public async Task EmptyGameFolderGetsEveryFileInParallelAndIsThenUpToDate()
    {
        using var home = new TempHome();
        await using var server = await StubServer.StartAsync();
        var game = Path.Combine(home.Path, "game");
        var probe = new Probe();
        var (auth, _, updates) = Join(server, game, StubServer.Token, probe);
        // n counts every file in the server tree, version.txt included.
        var n = Directory.GetFiles(server.FilesFolder, "*", SearchOption.AllDirectories).Length;
        var texts = new List<string>();
        int started = 0, completed = 0;
        long lastDone = -1;
        updates.OnVerificationProgress += (_, text) => texts.Add(text);
        updates.OnDownloadStarted += (_, files) => started = files;
        // Interlocked because completions can fire from parallel downloads.
        updates.OnFileCompleted += (_, _) => Interlocked.Increment(ref completed);
        // Records done minus total at the event reporting nothing remaining. 0 means the last
        // report had done equal to total.
        updates.OnDownloadStats += (done, total, _, remaining) => { if (remaining == 0) lastDone = done - total; };
        updates.OnPostDownloadVerification += (percent, text) => { if (percent == 100) texts.Add(text); };

        Assert.True(await auth.ConfigureAuthenticationAsync());
        // An empty game folder has no installed version.
        Assert.Null(await updates.GetCurrentVersionAsync());
        Assert.True(await updates.CheckForUpdatesAsync());
        Assert.Equal(n, (await updates.GetFilesToDownloadAsync()).Count);
        Assert.Equal($"Verificando arquivos... {n}/{n}", texts.Last());
        Assert.True(await updates.DownloadFilesAsync());

        AssertSameFiles(server.FilesFolder, game);
        Assert.Equal((n, n, 0L), (started, completed, lastDone));
        // Exactly 2 shows the limit was both reached and never exceeded.
        Assert.Equal(2, probe.MaxAtOnce);
        Assert.StartsWith("Verificação concluída", texts.Last());
        // After the download, the installed version is the server's version.txt content, trimmed.
        Assert.Equal(File.ReadAllText(Path.Combine(server.FilesFolder, "version.txt")).Trim(), await updates.GetCurrentVersionAsync());
        Assert.False(await updates.CheckForUpdatesAsync());

        // Same size, other content: found by its SHA-256.
        var map = Path.Combine(game, "Data", "map0.txt");
        var bytes = File.ReadAllBytes(map);
        bytes[0] ^= 0xFF;
        File.WriteAllBytes(map, bytes);
        Assert.True(await updates.CheckForUpdatesAsync());
        Assert.Equal("Data/map0.txt", Assert.Single(await updates.GetFilesToDownloadAsync()).RelativePath);
    }

    [Fact]
    public async Task CorruptedDownloadIsFetchedOnceMore()
    {
        await using var server = await StubServer.StartAsync();
        // Corrupted once: the repair pass mends it. Corrupted twice: the file still mismatches and the download fails.
        foreach (var (times, expected) in new[] { (1, true), (2, false) })
        {
            // A new home each round, so the second round also starts from an empty folder. The
            // server is shared between rounds.
            using var home = new TempHome();
            var game = Path.Combine(home.Path, "game");
            // A new Probe each round resets the corruption counter.
            var (auth, _, updates) = Join(server, game, StubServer.Token, new Probe("Data/map0.txt", times));
            var finals = new List<string>();
            updates.OnPostDownloadVerification += (percent, text) => { if (percent == 100) finals.Add(text); };

            await auth.ConfigureAuthenticationAsync();
            await updates.CheckForUpdatesAsync();
            Assert.Equal(expected, await updates.DownloadFilesAsync());

            // Two final messages: the first verification finds the one corrupted file, the second
            // follows the repair pass.
            Assert.Equal(2, finals.Count);
            Assert.StartsWith("1 arquivos corrompidos", finals[0]);
            if (expected)
            {
                Assert.StartsWith("Correção concluída", finals[1]);
                AssertSameFiles(server.FilesFolder, game);
            }
            else
            {
                Assert.Contains("corrompidos", finals[1]);
                // After the failed repair, the file is still the only one listed for download.
                Assert.Equal("Data/map0.txt", Assert.Single(await updates.GetFilesToDownloadAsync()).RelativePath);
            }
        }
    }

    [Fact]
    public async Task NoTokenConfiguredIsRefused()
    {
        using var home = new TempHome();
        await using var server = await StubServer.StartAsync();
        var (auth, api, updates) = Join(server, Path.Combine(home.Path, "game"), null, new Probe());

        Assert.False(await auth.ConfigureAuthenticationAsync());
        Assert.Null(await api.GetClientManifestAsync());
        // Passed as a method group; the refused manifest must raise an exception, not report no
        // updates.
        await Assert.ThrowsAsync<InvalidOperationException>(updates.CheckForUpdatesAsync);
    }
}
