namespace UOLauncher.Core.Models;

/// <summary>
/// A language the server offers, with the address of its cliloc file when it has one.
/// </summary>
public class LanguageInfo
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool IsDefault { get; set; }
    public string? ClilocUrl { get; set; }
}
