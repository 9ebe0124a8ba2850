using UOLauncher.Core.Models;

namespace UOLauncher.Core.Interfaces;

/// <summary>
/// Nullable results let a failed or empty server response be told apart from a list.
/// </summary>
public interface IApiService
{
    Task<GameVersion?> GetLatestVersionAsync();
    Task<UpdateCheckResult?> CheckForUpdatesAsync(string currentVersion);
    Task<List<PatchFile>?> GetPatchesAsync(string fromVersion);
    Task<List<PatchFile>?> GetAvailablePatchesAsync();
    Task<List<ClientFile>?> GetClientManifestAsync();
    /// <summary>
    /// Overload that narrows the manifest to one platform.
    /// </summary>
    Task<List<ClientFile>?> GetClientManifestAsync(string platform);
    Task<List<LanguageInfo>?> GetLanguagesAsync();
    Task<LanguageInfo?> GetLanguageInfoAsync(string languageCode);
    /// <summary>
    /// Returns null when no URL is available for the language.
    /// </summary>
    Task<string?> GetClilocUrlAsync(string languageCode);
    /// <summary>
    /// Unlike the manifest calls, this returns a non-nullable list.
    /// </summary>
    Task<List<ClientFile>> GetClientFilesAsync();
    
    /// <summary>
    /// Descarga el contenido de un archivo específico
    /// </summary>
    Task<byte[]> DownloadFileAsync(string relativePath);
    
    /// <summary>
    /// Fuerza el refresco del cache del servidor de archivos
    /// </summary>
    Task<bool> RefreshServerCacheAsync();
    
    /// <summary>
    /// Obtiene el catálogo de perfiles de cliente disponible
    /// </summary>
    Task<UOLauncher.Core.Models.Clients.GameClientCatalog> GetGameClientsAsync();
}
