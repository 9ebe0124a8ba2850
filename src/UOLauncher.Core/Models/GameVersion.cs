namespace UOLauncher.Core.Models;

/// <summary>
/// The game version the server publishes as the latest one.
/// </summary>
public class GameVersion
{
    public string Version { get; set; } = string.Empty;
    public DateTime ReleaseDate { get; set; }
    public string? Notes { get; set; }
}
