namespace UOLauncher.Core.Models;

/// <summary>
/// One entry of the server's file manifest. RelativePath uses '/'; Hash is SHA-256 in lowercase hex.
/// </summary>
public class ClientFile
{
    public string RelativePath { get; set; } = string.Empty;
    public long Size { get; set; }
    public string Hash { get; set; } = string.Empty;
}
