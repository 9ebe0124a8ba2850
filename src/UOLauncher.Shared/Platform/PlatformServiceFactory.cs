using System.Diagnostics;

namespace UOLauncher.Shared.Platform;

/// <summary>
/// Picks the platform behaviour for the operating system the launcher runs on.
/// </summary>
public static class PlatformServiceFactory
{
    public static IPlatformService Create() => new PlatformService(
        OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "osx" : "linux");

    private sealed class PlatformService(string platformId) : IPlatformService
    {
        public string PlatformId => platformId;

        // The tray has no host to show in on Linux desktops in general.
        public bool IsTraySupported => platformId != "linux";

        public bool IsRunningAsAdministrator() => Environment.IsPrivilegedProcess;

        // The shell opens it: the default browser on Windows, open on macOS, xdg-open on Linux.
        public void OpenUrl(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

        public void EnsureExecutable(string path)
        {
            if (OperatingSystem.IsWindows())
                return;
            File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute);
        }
    }
}
