using Microsoft.Extensions.Configuration;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.Platform;

namespace UOLauncher.Shared.Services;

// SKELETON (issue 5 fills it): signatures only.
public class SettingsService : ISettingsService
{
    public SettingsService(IPlatformService platform, IPermissionService permissionService, IUserNotifier notifier, IConfiguration configuration) { }
    public LauncherSettings GetSettings() => throw new NotImplementedException();
    public Task<LauncherSettings> LoadSettingsAsync() => throw new NotImplementedException();
    public Task SaveSettingsAsync(LauncherSettings settings) => throw new NotImplementedException();
    public void InvalidateCache() => throw new NotImplementedException();
    public Task<bool> AutoDetectClientPathsAsync() => throw new NotImplementedException();
}
