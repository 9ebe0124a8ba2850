namespace UOLauncher.Shared.Services;

/// <summary>
/// Shows the settings window.
/// </summary>
public interface ISettingsDialog
{
    /// <summary>True when the settings were saved.</summary>
    Task<bool> ShowAsync();
}
