/*
 * Builds the desktop launcher at startup. It creates the main window, gets the view model and
 * services from LauncherComposition, and attaches a tray icon whose visibility follows the
 * MinimizeToTray setting, which is re-read after every settings save. The view model is
 * initialized once the window has opened. When the window closes, the news component and the tray
 * icon are disposed.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using UOLauncher.App.Services;
using UOLauncher.App.Views;

namespace UOLauncher.App;

public class App : Avalonia.Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var window = new MainWindow();
            // The window is passed as a delegate, not as a value, so composition can resolve it
            // later.
            var components = LauncherComposition.BuildMainViewModel(() => window);
            var viewModel = components.ViewModel;
            window.DataContext = viewModel;

            var trayIcon = new LauncherTrayIcon(
                window,
                components.Platform,
                onExitRequested: () => desktop.Shutdown());
            window.TrayIcon = trayIcon;
            trayIcon.UpdateVisibility(components.SettingsService.GetSettings().MinimizeToTray);
            viewModel.SettingsSaved += () => trayIcon.UpdateVisibility(components.SettingsService.GetSettings().MinimizeToTray);

            // Initialization runs only after the window is shown, inside an async event handler.
            window.Opened += async (_, _) =>
            {
                await viewModel.InitializeAsync();
            };

            window.Closed += async (_, _) =>
            {
                await viewModel.News.DisposeAsync();
                trayIcon.Dispose();
            };

            desktop.MainWindow = window;
        }

        base.OnFrameworkInitializationCompleted();
    }
}
