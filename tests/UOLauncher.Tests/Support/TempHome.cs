namespace UOLauncher.Tests.Support;

/// <summary>
/// Points HOME and XDG_CONFIG_HOME at a new temporary folder, so settings never touch the real profile;
/// Dispose puts them back and deletes the folder.
/// </summary>
public sealed class TempHome : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string? _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public string Path { get; } = Directory.CreateTempSubdirectory("uolauncher-home-").FullName;
    public string ConfigFolder => System.IO.Path.Combine(Path, ".config");
    public string SettingsFile => System.IO.Path.Combine(ConfigFolder, "NorveRioLauncher", "settings.json");

    public TempHome()
    {
        Directory.CreateDirectory(ConfigFolder);
        Environment.SetEnvironmentVariable("HOME", Path);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigFolder);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
        Directory.Delete(Path, recursive: true);
    }
}
