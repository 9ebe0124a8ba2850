/*
 * Tests the update service end to end against the server that ServiceHarness starts. A check
 * followed by a download fills an empty game folder, and afterwards only files whose bytes differ
 * are fetched again. Record subscribes to every progress event and turns each one into a short
 * string, so the tests can assert both the order and the content of events. CorruptingHandler sits
 * in the HTTP pipeline and flips one file's first byte a set number of times, which drives the
 * post-download verification and its single retry. Each test calls CheckForUpdatesAsync before
 * DownloadFilesAsync.
 */
using System.Text.RegularExpressions;
using UOLauncher.Shared.Services;

namespace UOLauncher.Tests.Shared.Services;

public class UpdateServiceTests
{
    /// <summary>Flips the first byte of a file's download, the given number of times.</summary>
    private sealed class CorruptingHandler(string relativePath, int times) : DelegatingHandler
    {
        /// <summary>
        /// Counts down the corruptions still to make. With times 1, the first matching request
        /// decrements to 0 and is corrupted, and the second gets -1 and passes through. Interlocked
        /// keeps the count right if downloads run in parallel.
        /// </summary>
        private int _left = times;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            // The real response is fetched first, and only its body is swapped afterwards.
            var response = await base.SendAsync(request, ct);
            // The && short-circuits, so the count drops only for downloads of the chosen file and
            // not for other requests.
            if (request.RequestUri!.AbsolutePath.EndsWith("/api/files/download/" + relativePath) && Interlocked.Decrement(ref _left) >= 0)
            {
                // Reads the whole body into memory. The replacement has the same length, so only a
                // hash check can tell it apart.
                var bytes = await response.Content.ReadAsByteArrayAsync(ct);
                bytes[0] ^= 0xFF;
                response.Content = new ByteArrayContent(bytes);
            }
            return response;
        }
    }

    /// <summary>
    /// Each handler keeps only the arguments the tests assert on: percent and status for checks,
    /// file count at start, speed text, files left in stats, and the file name on completion.
    /// Everything goes into one list in the order the events are raised.
    /// </summary>
    private static List<string> Record(UpdateService update)
    {
        var events = new List<string>();
        update.OnVerificationProgress += (p, s) => events.Add($"check {p} {s}");
        update.OnDownloadStarted += (bytes, files) => events.Add($"started {files}");
        update.OnDownloadProgress += (p, f, speed) => events.Add($"progress {speed}");
        update.OnDownloadStats += (done, total, speed, left) => events.Add($"stats {left}");
        update.OnFileCompleted += (f, size) => events.Add($"completed {f}");
        update.OnPostDownloadVerification += (p, s) => events.Add($"verify {p} {s}");
        return events;
    }

    /// <summary>
    /// Paths are made relative, use '/' and are sorted, so the list compares equal to the names in
    /// "completed" events on any OS.
    /// </summary>
    private static string[] ServerFiles(ServiceHarness h) => Directory
        .EnumerateFiles(h.Server.FilesFolder, "*", SearchOption.AllDirectories)
        .Select(f => Path.GetRelativePath(h.Server.FilesFolder, f).Replace('\\', '/')).Order().ToArray();

    private static void AssertSameAsServer(ServiceHarness h, string relativePath) => Assert.Equal(
        File.ReadAllBytes(Path.Combine(h.Server.FilesFolder, relativePath)), File.ReadAllBytes(Path.Combine(h.GamePath, relativePath)));

    [Fact]
    public async Task EmptyGameFolderIsFilledThenOnlyFilesWithOtherBytesAreFetched()
    {
        await using var h = await ServiceHarness.StartAsync();
        var files = ServerFiles(h);
        var events = Record(h.Update);

        Assert.True(await h.Update.CheckForUpdatesAsync());
        // The last check event reports 100 and n/n, so every server file was checked.
        Assert.Equal($"check 100 Verificando arquivos... {files.Length}/{files.Length}", events[^1]);
        events.Clear();
        Assert.True(await h.Update.DownloadFilesAsync());

        Assert.Equal($"started {files.Length}", events[0]);
        // The regex demands a dot and one decimal, as in "2.5 MB/s".
        Assert.Matches(new Regex(@"^progress \d+\.\d MB/s$"), events[1]);
        Assert.StartsWith("stats", events[2]);
        // e[10..] drops the 10 characters of "completed ". Sorting makes the completion order
        // irrelevant.
        Assert.Equal(files, events.Where(e => e.StartsWith("completed ")).Select(e => e[10..]).Order());
        // The final stats event reports 0 files left.
        Assert.Equal("stats 0", events.FindLast(e => e.StartsWith("stats")));
        var firstVerify = events.FindIndex(e => e.StartsWith("verify"));
        // Verification starts only after the last file has completed.
        Assert.True(firstVerify > events.FindLastIndex(e => e.StartsWith("completed")));
        Assert.StartsWith("verify 100 Verificação concluída", events[^1]);
        // A clean download ends with exactly one final verification event, while a repaired one
        // has two.
        Assert.Single(events, e => e.StartsWith("verify 100"));
        foreach (var file in files)
            AssertSameAsServer(h, file);

        // Right after a full download nothing differs, so the check reports no update.
        Assert.False(await h.Update.CheckForUpdatesAsync());

        // Same size, other bytes: only the hash tells.
        var local = Path.Combine(h.GamePath, "Data", "map0.txt");
        // Flipping the first byte keeps the file length unchanged.
        var bytes = File.ReadAllBytes(local);
        bytes[0] ^= 0xFF;
        File.WriteAllBytes(local, bytes);
        Assert.True(await h.Update.CheckForUpdatesAsync());
        events.Clear();
        Assert.True(await h.Update.DownloadFilesAsync());
        // Only the altered file is downloaded again.
        Assert.Equal(["completed Data/map0.txt"], events.Where(e => e.StartsWith("completed")));
        AssertSameAsServer(h, "Data/map0.txt");
    }

    [Fact]
    public async Task CorruptedDownloadIsFetchedOnceMoreAndFailsWhenItStaysCorrupted()
    {
        // With one corruption, the first copy fails verification and the second download of the
        // same file repairs it.
        await using (var h = await ServiceHarness.StartAsync(new CorruptingHandler("Data/map1.txt", 1)))
        {
            var events = Record(h.Update);
            Assert.True(await h.Update.CheckForUpdatesAsync());
            Assert.True(await h.Update.DownloadFilesAsync());

            var finals = events.Where(e => e.StartsWith("verify 100")).ToList();
            // The first final event reports the corrupt file, and the second reports the repair.
            Assert.Equal(2, finals.Count);
            Assert.StartsWith("verify 100 1 arquivos corrompidos", finals[0]);
            Assert.StartsWith("verify 100 Correção concluída", finals[1]);
            Assert.Equal(2, events.Count(e => e == "completed Data/map1.txt"));
            AssertSameAsServer(h, "Data/map1.txt");
        }

        // The corruption never runs out, so the download reports failure and the file stays out of
        // date for the next check.
        await using (var h = await ServiceHarness.StartAsync(new CorruptingHandler("Data/map1.txt", int.MaxValue)))
        {
            Assert.True(await h.Update.CheckForUpdatesAsync());
            Assert.False(await h.Update.DownloadFilesAsync());
            Assert.True(await h.Update.CheckForUpdatesAsync());
        }
    }
}
