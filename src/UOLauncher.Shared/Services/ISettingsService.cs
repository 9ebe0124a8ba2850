using UOLauncher.Shared.Models;

namespace UOLauncher.Shared.Services;

public interface ISettingsService
{
    LauncherSettings GetSettings();
    Task<LauncherSettings> LoadSettingsAsync();
    Task SaveSettingsAsync(LauncherSettings settings);
    /// <summary>Makes the next read go to the disk again.</summary>
    void InvalidateCache();
    /// <summary>Looks for the client executables under the game folder and saves the paths found.</summary>
    Task<bool> AutoDetectClientPathsAsync();
}
