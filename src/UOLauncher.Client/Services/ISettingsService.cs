using UOLauncher.Client.Models;

namespace UOLauncher.Client.Services;

/// <summary>
/// Reads and writes the user's launcher settings.
/// </summary>
public interface ISettingsService
{
    LauncherSettings GetSettings();
    Task<LauncherSettings> LoadSettingsAsync();
    void SaveSettings(LauncherSettings settings);
    Task SaveSettingsAsync(LauncherSettings settings);
}
