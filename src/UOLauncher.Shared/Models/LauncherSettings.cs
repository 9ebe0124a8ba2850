namespace UOLauncher.Shared.Models;

/// <summary>
/// The user's launcher settings, stored as settings.json.
/// </summary>
public class LauncherSettings
{
    public string GamePath { get; set; } = string.Empty;
    public string Language { get; set; } = string.Empty;
    public string ServerName { get; set; } = string.Empty;
    public string ServerUrl { get; set; } = string.Empty;
    public bool AutoCheckUpdates { get; set; }
    public bool CloseAfterLaunch { get; set; }
    public int MaxDownloadThreads { get; set; }
    public bool AutoUpdate { get; set; }
    public bool MinimizeToTray { get; set; }
    public string? ClassicUOPath { get; set; }
    public string? TazUOPath { get; set; }
    public string? SelectedClientType { get; set; }
}
