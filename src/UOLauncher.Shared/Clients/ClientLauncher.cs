using System.Diagnostics;
using UOLauncher.Shared.Platform;

namespace UOLauncher.Shared.Clients;

/// <summary>
/// Starts a game client in its own folder. Port of the start in the WPF client's MainWindow.PlayButton_Click.
/// </summary>
public class ClientLauncher
{
    private readonly IPlatformService _platform;

    public ClientLauncher(IPlatformService platform)
    {
        _platform = platform;
    }

    public void Launch(string executablePath)
    {
        _platform.EnsureExecutable(executablePath);
        var startInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            WorkingDirectory = Path.GetDirectoryName(executablePath),
            // Off Windows the file is run directly, so a script starts through its own interpreter line.
            UseShellExecute = _platform.PlatformId == "windows"
        };

        Process.Start(startInfo)?.Dispose();
    }
}
