using UOLauncher.Core.Models;

namespace UOLauncher.Core.Interfaces;

/// <summary>
/// Covers version checks, patching, file verification and downloads, with progress reported through
/// events.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Compares against the locally known version; the overload below takes the version explicitly.
    /// </summary>
    Task<bool> CheckForUpdatesAsync();
    Task<bool> DownloadFilesAsync();
    Task<List<ClientFile>> GetFilesToDownloadAsync();
    Task<string?> GetCurrentVersionAsync();
    Task<string?> GetServerVersionAsync();
    
    Task<bool> CheckForUpdatesAsync(string currentVersion);
    /// <summary>
    /// Progress is reported as an int; the optional reporter may be null.
    /// </summary>
    Task DownloadAndApplyUpdatesAsync(List<PatchFile> patchFiles, string gamePath, IProgress<int>? progress = null);
    Task<List<PatchFile>> GetAvailablePatchesAsync();
    
    /// <summary>
    /// Checks the files under gamePath against what the server expects.
    /// </summary>
    Task<bool> ValidateGameFilesAsync(string gamePath);
    /// <summary>
    /// Returns the files that need downloading; an empty list means nothing is missing.
    /// </summary>
    Task<List<ClientFile>> GetMissingFilesAsync(string gamePath);
    /// <summary>
    /// Takes the list returned by GetMissingFilesAsync.
    /// </summary>
    Task DownloadMissingFilesAsync(List<ClientFile> missingFiles, string gamePath, IProgress<int>? progress = null);
    
    /// <summary>
    /// Evento para reportar progreso de verificación de archivos
    /// </summary>
    event Action<int, string>? OnVerificationProgress;
    
    /// <summary>
    /// Evento para reportar progreso de descarga
    /// </summary>
    event Action<int, string, string>? OnDownloadProgress;
    
    /// <summary>
    /// Evento para reportar estadísticas de descarga
    /// </summary>
    event Action<long, long, int, int>? OnDownloadStats; // totalBytesDownloaded, totalBytesToDownload, speedMBps, filesRemaining
    
    /// <summary>
    /// Evento para reportar finalización de un archivo
    /// </summary>
    event Action<string, long>? OnFileCompleted; // fileName, fileSize
    
    /// <summary>
    /// Evento para reportar inicio de descargas
    /// </summary>
    event Action<long, int>? OnDownloadStarted; // totalBytes, totalFiles
    
    /// <summary>
    /// Evento para reportar progreso de verificación post-descarga
    /// </summary>
    event Action<int, string>? OnPostDownloadVerification; // progress, currentFile
}
