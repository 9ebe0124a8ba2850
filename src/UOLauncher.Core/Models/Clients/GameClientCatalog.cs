namespace UOLauncher.Core.Models.Clients;

/// <summary>
/// The game clients the server offers, for every platform.
/// </summary>
public class GameClientCatalog
{
    public List<GameClientProfile> Clients { get; set; } = new();
}
