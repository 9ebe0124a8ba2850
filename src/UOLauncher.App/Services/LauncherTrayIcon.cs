using Avalonia.Controls;
using UOLauncher.Shared.Platform;

namespace UOLauncher.App.Services;

/// <summary>
/// The launcher's tray icon: shown only when the user asks for it and the platform has a tray; its menu
/// reopens the window or exits.
/// </summary>
public sealed class LauncherTrayIcon : IDisposable
{
    private readonly TrayIcon _trayIcon;
    private readonly IPlatformService _platform;

    public LauncherTrayIcon(Window window, IPlatformService platform, Action onExitRequested)
    {
        _platform = platform;

        var openItem = new NativeMenuItem("Abrir launcher");
        openItem.Click += (_, _) =>
        {
            window.Show();
            window.WindowState = WindowState.Normal;
            window.Activate();
        };
        var exitItem = new NativeMenuItem("Sair");
        exitItem.Click += (_, _) => onExitRequested();

        _trayIcon = new TrayIcon
        {
            Icon = window.Icon,
            ToolTipText = "NorveRio Launcher",
            Menu = new NativeMenu { Items = { openItem, exitItem } },
            IsVisible = false
        };
    }

    public bool IsVisible => _trayIcon.IsVisible;

    public void UpdateVisibility(bool minimizeToTray)
    {
        _trayIcon.IsVisible = minimizeToTray && _platform.IsTraySupported;
    }

    public void Dispose() => _trayIcon.Dispose();
}
