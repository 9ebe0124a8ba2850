/*
 * Wraps each server endpoint in a typed call. The GET methods share GetAsync, which returns the
 * deserialized JSON on a success status; otherwise it logs the status or exception and returns
 * default. Query and path values are escaped with Uri.EscapeDataString, so a value like "1.0 beta"
 * is sent as "1.0%20beta". The helper methods built on top turn a null into an empty list or
 * catalog.
 */
using System.Net.Http.Json;
using UOLauncher.Core.Interfaces;
using UOLauncher.Core.Models;
using UOLauncher.Core.Models.Clients;

namespace UOLauncher.Client.Services;

/// <summary>
/// The launcher server's API, relative to the HttpClient's BaseAddress. Failures are logged and give null
/// (or an empty result where the interface has no null); only DownloadFileAsync throws.
/// </summary>
public class ApiService : IApiService
{
    private readonly HttpClient _httpClient;

    public ApiService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public Task<GameVersion?> GetLatestVersionAsync() => GetAsync<GameVersion>("api/version/latest");

    public Task<UpdateCheckResult?> CheckForUpdatesAsync(string currentVersion) =>
        GetAsync<UpdateCheckResult>($"api/version/check?currentVersion={Uri.EscapeDataString(currentVersion)}");

    public Task<List<PatchFile>?> GetPatchesAsync(string fromVersion) =>
        GetAsync<List<PatchFile>>($"api/patches?fromVersion={Uri.EscapeDataString(fromVersion)}");

    public Task<List<PatchFile>?> GetAvailablePatchesAsync() => GetAsync<List<PatchFile>>("api/patches");

    public Task<List<ClientFile>?> GetClientManifestAsync() => GetAsync<List<ClientFile>>("api/files/manifest");

    public Task<List<ClientFile>?> GetClientManifestAsync(string platform) =>
        GetAsync<List<ClientFile>>($"api/files/manifest?platform={Uri.EscapeDataString(platform)}");

    public Task<List<LanguageInfo>?> GetLanguagesAsync() => GetAsync<List<LanguageInfo>>("api/languages");

    public Task<LanguageInfo?> GetLanguageInfoAsync(string languageCode) =>
        GetAsync<LanguageInfo>($"api/languages/{Uri.EscapeDataString(languageCode)}");

    /// <summary>
    /// The result is null both when the language lookup fails and when the language has no cliloc
    /// file.
    /// </summary>
    public async Task<string?> GetClilocUrlAsync(string languageCode) => (await GetLanguageInfoAsync(languageCode))?.ClilocUrl;

    public async Task<List<ClientFile>> GetClientFilesAsync() => await GetClientManifestAsync() ?? new List<ClientFile>();

    /// <summary>
    /// relativePath is inserted as given, so its '/' separators become URL segments. HTTP error
    /// statuses and network failures reach the caller as exceptions.
    /// </summary>
    public Task<byte[]> DownloadFileAsync(string relativePath) => _httpClient.GetByteArrayAsync($"api/files/download/{relativePath}");

    public async Task<bool> RefreshServerCacheAsync()
    {
        try
        {
            // Posts with no body; a non-success status returns false, the same as an exception.
            var response = await _httpClient.PostAsync("api/files/refresh", null);
            Console.WriteLine($"[API] Refresh do cache do servidor: {response.StatusCode}");
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[API] ❌ Erro ao atualizar o cache do servidor: {ex.Message}");
            return false;
        }
    }

    public async Task<GameClientCatalog> GetGameClientsAsync() => await GetAsync<GameClientCatalog>("api/clients") ?? new GameClientCatalog();

    private async Task<T?> GetAsync<T>(string url)
    {
        try
        {
            var response = await _httpClient.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                // A success response whose body is JSON null also yields null here.
                return await response.Content.ReadFromJsonAsync<T>();
            }
            Console.WriteLine($"[API] ❌ {url}: {response.StatusCode}");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[API] ❌ {url}: {ex.Message}");
        }
        return default;
    }
}
