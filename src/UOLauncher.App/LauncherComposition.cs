/*
 * Composes the launcher's object graph for one main window. The platform service and the
 * OS-dependent permission service come first, then configuration from appsettings.json and
 * environment variables, which the settings service reads. The configured server URL then becomes
 * the base address of one HttpClient shared by the auth, API, download and news services. Avalonia
 * UI adapters and view models are built last and passed into MainViewModel, which is returned with
 * the platform and settings services.
 */
using Avalonia.Controls;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using UOLauncher.App.Services;
using UOLauncher.Core.Interfaces;
using UOLauncher.Shared.Clients;
using UOLauncher.Shared.News;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;
using UOLauncher.Shared.ViewModels;

namespace UOLauncher.App;

/// <summary>
/// Builds the main launcher window viewmodel - the same object graph the desktop
/// shell uses at startup.
/// </summary>
public static class LauncherComposition
{
    /// <summary>
    /// Static, so every call to BuildMainViewModel shares one console logger factory; only
    /// AuthService receives a logger from it here.
    /// </summary>
    private static readonly ILoggerFactory _loggerFactory = LoggerFactory.Create(b => b.AddConsole());

    public readonly record struct MainAppComponents(
        MainViewModel ViewModel,
        IPlatformService Platform,
        ISettingsService SettingsService);

    public static MainAppComponents BuildMainViewModel(Func<Window?> ownerProvider)
    {
        // Platform-specific functionality (for example admin-rights checks) lives
        // in Shared behind IPlatformService; the app shell only chooses the OS.
        IPlatformService platform = PlatformServiceFactory.Create();
        var notifier = new AvaloniaUserNotifier(ownerProvider);

        // Non-Windows systems get a permission service that does nothing.
        IPermissionService permService = OperatingSystem.IsWindows()
            ? new WindowsPermissionService(notifier)
            : new NoOpPermissionService();

        // Environment variables are added after the JSON file, so they override keys of the same
        // name. A missing file does not throw.
        var configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .AddEnvironmentVariables()
            .Build();

        var settingsService = new SettingsService(platform, permService, notifier, configuration);
        var settings = settingsService.GetSettings();

        string baseUrl = settings.ServerUrl.EndsWith('/')
            ? settings.ServerUrl
            : settings.ServerUrl + "/";
        // The 30-minute timeout applies to every request on this shared client, both API calls and
        // downloads. new Uri throws if ServerUrl is not an absolute URL.
        var httpClient = new HttpClient
        {
            BaseAddress = new Uri(baseUrl),
            Timeout = TimeSpan.FromMinutes(30),
            DefaultRequestHeaders = { { "User-Agent", "UOLauncher/2.0" } }
        };

        var authService = new AuthService(
            httpClient,
            configuration,
            _loggerFactory.CreateLogger<AuthService>());
        var apiService = new ApiService(httpClient);
        var downloadService = new DownloadService(httpClient, permService);
        var newsService = new NewsService(httpClient);
        var languageService = new LanguageService();
        var updateService = new UpdateService(
            apiService,
            settingsService,
            languageService,
            downloadService,
            platform);

        var dispatcher = new AvaloniaUiDispatcher();
        var filePicker = new AvaloniaFilePickerService(ownerProvider);
        var settingsDialog = new AvaloniaSettingsDialog(
            ownerProvider,
            () => new SettingsViewModel(settingsService, filePicker, notifier, platform, null));

        var newsViewModel = new NewsViewModel(
            newsService,
            new SignalRNewsHub(settings.ServerUrl),
            dispatcher,
            platform);

        // The launcher enumerates and starts clients through UOLauncher.Shared.Clients.
        var clientCatalog = new ClientCatalogService(apiService, platform);
        var clientLauncher = new ClientLauncher(platform);

        var viewModel = new MainViewModel(
            updateService,
            settingsService,
            authService,
            platform,
            permService,
            notifier,
            dispatcher,
            settingsDialog,
            clientCatalog,
            clientLauncher,
            newsViewModel);

        return new MainAppComponents(viewModel, platform, settingsService);
    }
}
