using UOLauncher.Core.Models.Clients;

namespace UOLauncher.Shared.GameClients;

/// <summary>
/// The two game clients the launcher knows, with the paths they have under the game folder.
/// </summary>
public static class KnownGameClients
{
    public const string ClassicUO = "ClassicUO";
    public const string TazUO = "TazUO";

    /// <summary>The default profiles for a platform; only Windows executables end in ".exe".</summary>
    public static List<GameClientProfile> ForPlatform(string platformId)
    {
        var extension = platformId == "windows" ? ".exe" : string.Empty;
        return
        [
            new GameClientProfile { Id = ClassicUO, Name = ClassicUO, Platform = platformId, ExecutablePath = $"Game/ClassicUO/ClassicUO{extension}" },
            new GameClientProfile { Id = TazUO, Name = TazUO, Platform = platformId, ExecutablePath = $"Game/TazUO/TazUO/TazUO{extension}" }
        ];
    }
}
