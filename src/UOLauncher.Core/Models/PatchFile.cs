using UOLauncher.Core.Enums;

namespace UOLauncher.Core.Models;

/// <summary>
/// One file change of a patch, relative to the game folder.
/// </summary>
public class PatchFile
{
    public string RelativePath { get; set; } = string.Empty;
    public PatchAction Action { get; set; }
    public string? Hash { get; set; }
    public long Size { get; set; }
    public string Version { get; set; } = string.Empty;
}
