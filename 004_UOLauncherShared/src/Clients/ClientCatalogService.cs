using UOLauncher.Core.Models.Clients;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;

namespace UOLauncher.Shared.Clients;

// SKELETON (issue 6 fills it): signatures only.
public class ClientCatalogService
{
    public ClientCatalogService(ApiService apiService, IPlatformService platform) { }
    /// <summary>The server's profiles for this platform; KnownGameClients for it when the server has none.</summary>
    public Task<List<GameClientProfile>> GetClientsAsync() => throw new NotImplementedException();
    /// <summary>
    /// 001's path rule: the configured path (ClassicUOPath/TazUOPath) when that file exists, else GamePath +
    /// the profile's ExecutablePath; null when neither can be formed (no game folder, unknown client).
    /// The caller checks that the returned file exists.
    /// </summary>
    public Task<string?> ResolveExecutablePathAsync(string clientId, LauncherSettings settings) => throw new NotImplementedException();
}
