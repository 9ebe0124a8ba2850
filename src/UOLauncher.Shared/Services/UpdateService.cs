/*
 * Brings a local game folder in line with the server's file manifest for the current platform.
 * CheckForUpdatesAsync compares every manifest entry with its local copy by size and SHA-256, and
 * stores the ones that differ in _filesToDownload. DownloadFilesAsync downloads those files in
 * parallel, hashes them again, and gives the corrupted ones one more download and check. Progress
 * reaches the caller only through the events, which may be raised from worker threads while
 * downloading. Call CheckForUpdatesAsync first; otherwise the list is empty and DownloadFilesAsync
 * succeeds without downloading anything.
 */
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using UOLauncher.Core.Interfaces;
using UOLauncher.Core.Models;
using UOLauncher.Shared.Platform;

namespace UOLauncher.Shared.Services;

/// <summary>
/// Compares the game folder with the server's manifest for this platform and downloads what differs,
/// reporting progress through the events.
/// </summary>
public class UpdateService
{
    private readonly ApiService _apiService;
    private readonly ISettingsService _settingsService;
    private readonly DownloadService _downloadService;
    private readonly IPlatformService _platform;
    /// <summary>
    /// Replaced by each CheckForUpdatesAsync call and read by DownloadFilesAsync.
    /// </summary>
    private List<ClientFile> _filesToDownload = new();

    public UpdateService(ApiService apiService, ISettingsService settingsService, ILanguageService languageService, DownloadService downloadService, IPlatformService platform)
    {
        _apiService = apiService;
        _settingsService = settingsService;
        _downloadService = downloadService;
        _platform = platform;
    }

    public event Action<int, string>? OnVerificationProgress;
    public event Action<int, string, string>? OnDownloadProgress;
    public event Action<long, long, int, int>? OnDownloadStats; // bytesDownloaded, totalBytes, speedMBps, filesRemaining
    public event Action<string, long>? OnFileCompleted; // fileName, fileSize
    public event Action<long, int>? OnDownloadStarted; // totalBytes, totalFiles
    public event Action<int, string>? OnPostDownloadVerification; // progress, currentFile

    /// <summary>
    /// True when a file of the manifest is missing under GamePath or differs in size or SHA-256;
    /// those files are kept for DownloadFilesAsync. Throws when the server gives no manifest.
    /// </summary>
    public async Task<bool> CheckForUpdatesAsync()
    {
        var gamePath = _settingsService.GetSettings().GamePath;
        var manifest = await _apiService.GetClientManifestAsync(_platform.PlatformId)
            ?? throw new InvalidOperationException("Não foi possível obter a lista de arquivos do servidor");
        // An empty manifest skips the loop, so there is no division by zero, and the method
        // returns false.
        Console.WriteLine($"[UPDATE] Verificando {manifest.Count} arquivos em {gamePath}");

        var filesToDownload = new List<ClientFile>();
        for (var i = 0; i < manifest.Count; i++)
        {
            if (!await MatchesAsync(gamePath, manifest[i]))
                filesToDownload.Add(manifest[i]);
            // Percent of entries checked so far. Example: the 3rd of 12 gives 3 × 100 / 12 = 25.
            OnVerificationProgress?.Invoke((i + 1) * 100 / manifest.Count, $"Verificando arquivos... {i + 1}/{manifest.Count}");
        }

        _filesToDownload = filesToDownload;
        Console.WriteLine($"[UPDATE] {filesToDownload.Count} arquivos para baixar");
        return filesToDownload.Count > 0;
    }

    /// <summary>
    /// Downloads the files the last check found, hashes them again and downloads the corrupted ones once more.
    /// False when a download failed or a file still does not match.
    /// </summary>
    public async Task<bool> DownloadFilesAsync()
    {
        var settings = _settingsService.GetSettings();
        var files = _filesToDownload;
        // A failed download returns before any hashing, so there is no corrected download in that
        // case.
        if (!await DownloadAsync(files, settings.GamePath, settings.MaxDownloadThreads))
            return false;

        var corrupted = await VerifyDownloadedAsync(files, settings.GamePath);
        if (corrupted.Count == 0)
        {
            OnPostDownloadVerification?.Invoke(100, "Verificação concluída: todos os arquivos estão íntegros");
            return true;
        }

        OnPostDownloadVerification?.Invoke(100, $"{corrupted.Count} arquivos corrompidos encontrados, baixando novamente...");
        // Only one retry. Its DownloadAsync computes totals from the corrupted files alone and
        // raises OnDownloadStarted again.
        if (!await DownloadAsync(corrupted, settings.GamePath, settings.MaxDownloadThreads))
            return false;

        var stillCorrupted = await VerifyDownloadedAsync(corrupted, settings.GamePath);
        if (stillCorrupted.Count > 0)
        {
            OnPostDownloadVerification?.Invoke(100, $"{stillCorrupted.Count} arquivos continuam corrompidos após nova tentativa");
            return false;
        }

        OnPostDownloadVerification?.Invoke(100, $"Correção concluída: {corrupted.Count} arquivos baixados novamente");
        return true;
    }

    private async Task<bool> DownloadAsync(List<ClientFile> files, string gamePath, int maxThreads)
    {
        // These counters are shared by all parallel downloads and change only inside lock (gate).
        var totalBytes = files.Sum(f => f.Size);
        long bytesDone = 0;
        var filesRemaining = files.Count;
        var failed = false;
        var stopwatch = Stopwatch.StartNew();
        var gate = new object();

        int SpeedMBps(out string text)
        {
            // Average since the start. Example: 52,428,800 bytes after 10 s gives 50 MB / 10 s =
            // 5.0 MB/s. The 0.001 floor keeps the division away from zero.
            var speed = bytesDone / 1048576.0 / Math.Max(stopwatch.Elapsed.TotalSeconds, 0.001);
            text = speed.ToString("F1", CultureInfo.InvariantCulture) + " MB/s";
            return (int)speed;
        }

        OnDownloadStarted?.Invoke(totalBytes, files.Count);
        var options = new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, maxThreads) };
        // Exceptions are caught per file, so one failure neither cancels the loop nor stops the
        // other downloads. It only marks the whole call as failed.
        await Parallel.ForEachAsync(files, options, async (file, ct) =>
        {
            var progress = new InlineProgress(bytes =>
            {
                lock (gate)
                {
                    // Each reported value is added here, so every report counts as new bytes, not
                    // as a running total for the file.
                    bytesDone += bytes;
                    var speed = SpeedMBps(out var speedText);
                    // Example: 50 of 200 bytes gives 25. An empty total shows 100.
                    OnDownloadProgress?.Invoke(totalBytes > 0 ? (int)(bytesDone * 100 / totalBytes) : 100, file.RelativePath, speedText);
                    OnDownloadStats?.Invoke(bytesDone, totalBytes, speed, filesRemaining);
                }
            });
            try
            {
                await _downloadService.DownloadFileAsync(file.RelativePath, LocalPath(gamePath, file), progress, ct);
                lock (gate)
                {
                    // The count goes down only after DownloadFileAsync returns. Failed files stay
                    // counted as remaining.
                    filesRemaining--;
                    OnFileCompleted?.Invoke(file.RelativePath, file.Size);
                    OnDownloadStats?.Invoke(bytesDone, totalBytes, SpeedMBps(out _), filesRemaining);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[DOWNLOAD] ❌ Erro ao baixar {file.RelativePath}: {ex.Message}");
                failed = true;
            }
        });
        return !failed;
    }

    private async Task<List<ClientFile>> VerifyDownloadedAsync(List<ClientFile> files, string gamePath)
    {
        var corrupted = new List<ClientFile>();
        for (var i = 0; i < files.Count; i++)
        {
            // Goes from 0 up to just under 100. DownloadFilesAsync sends the final 100 with its
            // summary text.
            OnPostDownloadVerification?.Invoke(i * 100 / files.Count, files[i].RelativePath);
            if (!await MatchesAsync(gamePath, files[i]))
            {
                Console.WriteLine($"[VERIFY] ❌ Arquivo corrompido: {files[i].RelativePath}");
                corrupted.Add(files[i]);
            }
        }
        return corrupted;
    }

    private static async Task<bool> MatchesAsync(string gamePath, ClientFile file)
    {
        var info = new FileInfo(LocalPath(gamePath, file));
        // Size is checked first, so missing or wrongly sized files are rejected without being read
        // and hashed.
        if (!info.Exists || info.Length != file.Size)
            return false;
        await using var stream = info.OpenRead();
        var hash = Convert.ToHexStringLower(await SHA256.HashDataAsync(stream));
        // Case is ignored, so a manifest hash in uppercase hex still matches the lowercase hex
        // computed here.
        return string.Equals(hash, file.Hash, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Manifest paths use '/', which is turned into the local separator before joining with the
    /// game folder.
    /// </summary>
    private static string LocalPath(string gamePath, ClientFile file) =>
        Path.Combine(gamePath, file.RelativePath.Replace('/', Path.DirectorySeparatorChar));

    // Progress<T> would post the reports to the thread pool, out of order with the other events.
    private sealed class InlineProgress(Action<long> report) : IProgress<long>
    {
        /// <summary>
        /// Runs the callback on the thread that reports, which is why the handler in DownloadAsync
        /// takes the lock itself.
        /// </summary>
        public void Report(long value) => report(value);
    }
}
