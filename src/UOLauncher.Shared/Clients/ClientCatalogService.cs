using UOLauncher.Core.Models.Clients;
using UOLauncher.Shared.GameClients;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;

namespace UOLauncher.Shared.Clients;

/// <summary>
/// The game clients offered for this platform and where their executables are.
/// </summary>
public class ClientCatalogService
{
    private readonly ApiService _apiService;
    private readonly IPlatformService _platform;
    // The server's profiles for this platform, once it has given some; every status check resolves paths.
    private List<GameClientProfile>? _serverClients;

    public ClientCatalogService(ApiService apiService, IPlatformService platform)
    {
        _apiService = apiService;
        _platform = platform;
    }

    /// <summary>The server's profiles for this platform; KnownGameClients for it when the server has none.</summary>
    public async Task<List<GameClientProfile>> GetClientsAsync()
    {
        if (_serverClients != null)
            return _serverClients;

        var catalog = await _apiService.GetGameClientsAsync();
        var clients = catalog.Clients.Where(c => c.Platform == _platform.PlatformId).ToList();
        if (clients.Count == 0)
            return KnownGameClients.ForPlatform(_platform.PlatformId);
        return _serverClients = clients;
    }

    /// <summary>
    /// The WPF client's path rule: the configured path (ClassicUOPath/TazUOPath) when that file exists, else GamePath +
    /// the profile's ExecutablePath; null when neither can be formed (no game folder, unknown client).
    /// The caller checks that the returned file exists.
    /// </summary>
    public async Task<string?> ResolveExecutablePathAsync(string clientId, LauncherSettings settings)
    {
        var configuredPath = clientId switch
        {
            KnownGameClients.ClassicUO => settings.ClassicUOPath,
            KnownGameClients.TazUO => settings.TazUOPath,
            _ => null
        };
        if (!string.IsNullOrEmpty(configuredPath) && File.Exists(configuredPath))
            return configuredPath;
        if (string.IsNullOrEmpty(settings.GamePath))
            return null;

        var profile = (await GetClientsAsync()).FirstOrDefault(c => c.Id == clientId);
        return profile == null
            ? null
            : Path.Combine(settings.GamePath, profile.ExecutablePath.Replace('/', Path.DirectorySeparatorChar));
    }
}
