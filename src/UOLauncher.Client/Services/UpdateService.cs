/*
 * Keeps one piece of shared state, _filesToDownload. CheckForUpdatesAsync fills it by comparing
 * the manifest with GamePath, and DownloadFilesAsync reads it, so the check has to run first or
 * the download has nothing to do. Files are downloaded through DownloadService in parallel,
 * re-hashed by VerifyDownloadedAsync, and given a single retry pass. Progress reaches callers only
 * through the events, several of which are raised from inside the parallel download loop. The
 * patch and missing-file methods instead download one file at a time and report a percentage
 * through IProgress.
 */
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using UOLauncher.Core.Enums;
using UOLauncher.Core.Interfaces;
using UOLauncher.Core.Models;

namespace UOLauncher.Client.Services;

/// <summary>
/// Compares the game folder with the server's manifest (missing, size, SHA-256), downloads what differs with at
/// most MaxDownloadThreads files at once, then hashes the downloaded files again and downloads the corrupted
/// ones once more. MainWindow sorts the final post-download text by its words ("Verificação concluída",
/// "corrompidos", "Correção concluída").
/// </summary>
public class UpdateService : IUpdateService
{
    private readonly IApiService _apiService;
    private readonly ISettingsService _settingsService;
    private readonly DownloadService _downloadService;
    private List<ClientFile> _filesToDownload = new();

    public event Action<int, string>? OnVerificationProgress;
    public event Action<int, string, string>? OnDownloadProgress;
    public event Action<long, long, int, int>? OnDownloadStats;
    public event Action<string, long>? OnFileCompleted;
    public event Action<long, int>? OnDownloadStarted;
    public event Action<int, string>? OnPostDownloadVerification;

    /// <summary>
    /// The language service is taken as MainWindow passes it; no update rule reads it.
    /// </summary>
    public UpdateService(IApiService apiService, ISettingsService settingsService, ILanguageService languageService, DownloadService downloadService)
    {
        _apiService = apiService;
        _settingsService = settingsService;
        _downloadService = downloadService;
    }

    public async Task<bool> CheckForUpdatesAsync()
    {
        var settings = await _settingsService.LoadSettingsAsync();
        // Replaces the previous list, so a new check discards any earlier result.
        _filesToDownload = await GetMissingFilesAsync(settings.GamePath);
        Console.WriteLine($"[UPDATE] {_filesToDownload.Count} arquivos precisam ser baixados");
        return _filesToDownload.Count > 0;
    }

    /// <summary>
    /// Hands out the held list itself; DownloadFilesAsync later assigns a new list rather than
    /// changing this one.
    /// </summary>
    public Task<List<ClientFile>> GetFilesToDownloadAsync() => Task.FromResult(_filesToDownload);

    public async Task<List<ClientFile>> GetMissingFilesAsync(string gamePath)
    {
        // ApiService turns failures into null, which is raised as an exception here so a failed
        // fetch is not read as a folder with nothing missing.
        var manifest = await _apiService.GetClientManifestAsync()
            ?? throw new InvalidOperationException("Não foi possível obter a lista de arquivos do servidor");
        var missing = new List<ClientFile>();
        for (var i = 0; i < manifest.Count; i++)
        {
            if (!await MatchesAsync(manifest[i], gamePath))
            {
                missing.Add(manifest[i]);
            }
            // Reports the percent after each file: with 3 entries it reports 33, 66, 100. An empty
            // manifest skips the loop and reports nothing.
            OnVerificationProgress?.Invoke((i + 1) * 100 / manifest.Count, $"Verificando arquivos... {i + 1}/{manifest.Count}");
        }
        return missing;
    }

    public async Task<bool> DownloadFilesAsync()
    {
        var settings = await _settingsService.LoadSettingsAsync();
        // A setting of 0 or less still runs one download at a time.
        var threads = Math.Max(1, settings.MaxDownloadThreads);

        await DownloadInParallelAsync(_filesToDownload, settings.GamePath, threads);
        // Re-hashes every file in the batch, including those whose download failed and was only
        // logged.
        var corrupted = await VerifyDownloadedAsync(_filesToDownload, settings.GamePath);
        if (corrupted.Count == 0)
        {
            // Clearing the list means a following DownloadFilesAsync call has nothing to fetch.
            _filesToDownload = new();
            OnPostDownloadVerification?.Invoke(100, "Verificação concluída - todos os arquivos estão íntegros");
            return true;
        }

        OnPostDownloadVerification?.Invoke(100, $"{corrupted.Count} arquivos corrompidos - baixando novamente...");
        await DownloadInParallelAsync(corrupted, settings.GamePath, threads);
        // Only the files that failed the first check are fetched again, once. Any still bad stay
        // held for the next call and make the result false.
        _filesToDownload = await VerifyDownloadedAsync(corrupted, settings.GamePath);
        OnPostDownloadVerification?.Invoke(100, _filesToDownload.Count == 0
            ? $"Correção concluída - {corrupted.Count} arquivos baixados novamente"
            : $"{_filesToDownload.Count} arquivos continuam corrompidos após a correção");
        return _filesToDownload.Count == 0;
    }

    public async Task<string?> GetCurrentVersionAsync()
    {
        var settings = await _settingsService.LoadSettingsAsync();
        var versionFile = Path.Combine(settings.GamePath, "version.txt");
        // Trim drops surrounding whitespace such as a trailing newline; a missing version.txt
        // gives null.
        return File.Exists(versionFile) ? (await File.ReadAllTextAsync(versionFile)).Trim() : null;
    }

    public async Task<string?> GetServerVersionAsync() => (await _apiService.GetLatestVersionAsync())?.Version;

    public async Task<bool> CheckForUpdatesAsync(string currentVersion) =>
        (await _apiService.CheckForUpdatesAsync(currentVersion))?.UpdateAvailable ?? false;

    public async Task<List<PatchFile>> GetAvailablePatchesAsync() => await _apiService.GetAvailablePatchesAsync() ?? new List<PatchFile>();

    public async Task DownloadAndApplyUpdatesAsync(List<PatchFile> patchFiles, string gamePath, IProgress<int>? progress = null)
    {
        for (var i = 0; i < patchFiles.Count; i++)
        {
            var patch = patchFiles[i];
            var localPath = Path.Combine(gamePath, patch.RelativePath);
            // Delete removes the file only when it exists; every other action downloads the file
            // over any existing copy.
            if (patch.Action == PatchAction.Delete)
            {
                if (File.Exists(localPath)) File.Delete(localPath);
            }
            else
            {
                await _downloadService.DownloadFileAsync(patch.RelativePath, localPath);
            }
            Console.WriteLine($"[PATCH] {patch.Action}: {patch.RelativePath}");
            // Reports the percent after each patch, using the same integer division as the
            // manifest check.
            progress?.Report((i + 1) * 100 / patchFiles.Count);
        }
    }

    public async Task<bool> ValidateGameFilesAsync(string gamePath) => (await GetMissingFilesAsync(gamePath)).Count == 0;

    public async Task DownloadMissingFilesAsync(List<ClientFile> missingFiles, string gamePath, IProgress<int>? progress = null)
    {
        for (var i = 0; i < missingFiles.Count; i++)
        {
            await _downloadService.DownloadFileAsync(missingFiles[i].RelativePath, Path.Combine(gamePath, missingFiles[i].RelativePath));
            progress?.Report((i + 1) * 100 / missingFiles.Count);
        }
    }

    /// <summary>
    /// A file that fails is only logged: the check after the download finds it and it is fetched again.
    /// Progress and stats are raised at most every 100 ms while bytes arrive, and after each file.
    /// </summary>
    private async Task DownloadInParallelAsync(List<ClientFile> files, string gamePath, int threads)
    {
        // The base for the percentage. Bytes are counted as they arrive, including those of a file
        // that later fails, so the done count can exceed this total; Report caps the percentage at
        // 100.
        var totalBytes = files.Sum(f => f.Size);
        long bytesDone = 0, lastReport = 0;
        var filesDone = 0;
        var stopwatch = Stopwatch.StartNew();
        OnDownloadStarted?.Invoke(totalBytes, files.Count);

        void Report(string fileName)
        {
            var done = Interlocked.Read(ref bytesDone);
            // Megabytes per second since the batch began: 10485760 bytes after 2 s gives 5.0. The
            // 1 ms floor avoids dividing by zero on an early report.
            var speed = done / 1048576.0 / Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001);
            OnDownloadProgress?.Invoke(totalBytes > 0 ? (int)Math.Min(100, done * 100 / totalBytes) : 100, fileName, $"{speed:F1} MB/s");
            // The last value is the number of files not yet finished; files whose download failed
            // stay counted as remaining.
            OnDownloadStats?.Invoke(done, totalBytes, (int)speed, files.Count - Volatile.Read(ref filesDone));
        }

        await Parallel.ForEachAsync(files, new ParallelOptions { MaxDegreeOfParallelism = threads }, async (file, ct) =>
        {
            var fileName = Path.GetFileName(file.RelativePath);
            try
            {
                await _downloadService.DownloadFileAsync(file.RelativePath, Path.Combine(gamePath, file.RelativePath), new ChunkProgress(bytes =>
                {
                    Interlocked.Add(ref bytesDone, bytes);
                    var now = stopwatch.ElapsedMilliseconds;
                    var last = Interlocked.Read(ref lastReport);
                    // A chunk reports only if 100 ms have passed since the last report and this
                    // thread wins the compare-exchange. For example, with last at 200 and now at
                    // 305, lastReport moves to 305, so chunks arriving together raise only one
                    // report.
                    if (now - last >= 100 && Interlocked.CompareExchange(ref lastReport, now, last) == last) Report(fileName);
                }), ct);
                // A file is counted only after DownloadService has written and moved it. The
                // Report that follows ignores the 100 ms throttle.
                Interlocked.Increment(ref filesDone);
                OnFileCompleted?.Invoke(fileName, file.Size);
                Report(fileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[DOWNLOAD] ❌ Erro ao baixar {file.RelativePath}: {ex.Message}");
            }
        });
        Console.WriteLine($"[DOWNLOAD] {filesDone}/{files.Count} arquivos baixados em {stopwatch.Elapsed.TotalSeconds:F1}s");
    }

    private async Task<List<ClientFile>> VerifyDownloadedAsync(List<ClientFile> files, string gamePath)
    {
        var corrupted = new List<ClientFile>();
        for (var i = 0; i < files.Count; i++)
        {
            // Reports the percent before each file, so the first file reports 0 and the last
            // (n-1)*100/n; the message in DownloadFilesAsync then brings it to 100.
            OnPostDownloadVerification?.Invoke(i * 100 / files.Count, files[i].RelativePath);
            if (!await MatchesAsync(files[i], gamePath))
            {
                Console.WriteLine($"[VERIFY] ❌ Arquivo corrompido: {files[i].RelativePath}");
                corrupted.Add(files[i]);
            }
        }
        return corrupted;
    }

    private static async Task<bool> MatchesAsync(ClientFile file, string gamePath)
    {
        var path = Path.Combine(gamePath, file.RelativePath);
        // A missing file or a wrong size fails at once, without reading the file to hash it.
        if (!File.Exists(path) || new FileInfo(path).Length != file.Size) return false;
        await using var stream = File.OpenRead(path);
        // The lowercase hex is compared case-insensitively, so an uppercase Hash in the manifest
        // also matches.
        return string.Equals(Convert.ToHexStringLower(await SHA256.HashDataAsync(stream)), file.Hash, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reports on the downloading thread; Progress&lt;T&gt; would post to the UI thread and count late.
    /// </summary>
    private sealed class ChunkProgress(Action<long> report) : IProgress<long>
    {
        public void Report(long value) => report(value);
    }
}
