namespace UOLauncher.Core.Models;

/// <summary>
/// The server's answer to a version check: whether a newer version exists and the patches that lead to it.
/// </summary>
public class UpdateCheckResult
{
    public bool UpdateAvailable { get; set; }
    public string? LatestVersion { get; set; }
    public List<PatchFile> Patches { get; set; } = new();
}
