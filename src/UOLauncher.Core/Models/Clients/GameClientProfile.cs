namespace UOLauncher.Core.Models.Clients;

/// <summary>
/// A game client for one platform ("windows", "linux" or "osx"); ExecutablePath is relative to the game folder.
/// </summary>
public class GameClientProfile
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string ExecutablePath { get; set; } = string.Empty;
}
