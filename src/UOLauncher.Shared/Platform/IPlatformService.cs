namespace UOLauncher.Shared.Platform;

/// <summary>
/// What the launcher does differently on each operating system.
/// </summary>
public interface IPlatformService
{
    /// <summary>"windows", "linux" or "osx", as the server's client profiles name them.</summary>
    string PlatformId { get; }
    bool IsTraySupported { get; }
    bool IsRunningAsAdministrator();
    void OpenUrl(string url);
    /// <summary>Makes a downloaded client runnable; off Windows this sets the user-execute bit.</summary>
    void EnsureExecutable(string path);
}
