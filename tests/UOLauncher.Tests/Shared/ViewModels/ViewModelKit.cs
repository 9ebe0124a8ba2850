/*
 * Builds the test doubles and wiring used by the view-model tests. InlineDispatcher runs posted
 * work at once. Recorder implements the notifier, file picker, settings dialog and platform
 * service, logging messages, picker requests and opened links. ViewModelKit creates a settings
 * service, optionally with a saved file, and a MainViewModel wired to services that share one
 * HttpClient. Raise fires the update service's private event fields by reflection, so tests can
 * feed events without a download.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using UOLauncher.Shared.Clients;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.News;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;
using UOLauncher.Shared.ViewModels;

namespace UOLauncher.Tests.Shared.ViewModels;

/// <summary>Runs posted work at once.</summary>
internal sealed class InlineDispatcher : IUiDispatcher
{
    /// <summary>
    /// Runs the action on the calling thread, so the view model's state is already updated when
    /// Raise returns.
    /// </summary>
    public void Post(Action action) => action();
}

/// <summary>Records messages, links opened and pickers asked; pickers answer with Answer.</summary>
internal sealed class Recorder : IUserNotifier, IFilePickerService, ISettingsDialog, IPlatformService
{
    public List<string> Log { get; } = [];
    /// <summary>
    /// Both pickers return this value unchanged; it is null unless a test sets it.
    /// </summary>
    public string? Answer;

    public Task ShowInfoAsync(string title, string message) => Add($"info: {message}");
    public Task ShowWarningAsync(string title, string message) => Add($"warning: {message}");
    public Task ShowErrorAsync(string title, string message) => Add($"error: {message}");
    public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(false);
    public Task<string?> PickFolderAsync(string title, string? startFolder) { Log.Add($"folder: {startFolder}"); return Task.FromResult(Answer); }
    public Task<string?> PickFileAsync(string title, string? startFolder, string fileName) { Log.Add($"file: {startFolder} {fileName}"); return Task.FromResult(Answer); }
    public Task<bool> ShowAsync() => Task.FromResult(false);
    /// <summary>
    /// Reports "linux" whatever OS runs the tests.
    /// </summary>
    public string PlatformId => "linux";
    public bool IsTraySupported => false;
    public bool IsRunningAsAdministrator() => false;
    public void OpenUrl(string url) => Log.Add($"open: {url}");
    /// <summary>
    /// Does nothing, so no file permissions change during tests.
    /// </summary>
    public void EnsureExecutable(string path) { }

    private Task Add(string entry)
    {
        Log.Add(entry);
        return Task.CompletedTask;
    }
}

internal static class ViewModelKit
{
    public static async Task<SettingsService> SettingsAsync(Recorder recorder, LauncherSettings? saved = null)
    {
        // An empty configuration leaves only defaults and the saved file. Recorder serves as both
        // platform and notifier.
        var settings = new SettingsService(recorder, new NoOpPermissionService(), recorder, new ConfigurationBuilder().Build());
        if (saved != null)
            await settings.SaveSettingsAsync(saved);
        return settings;
    }

    public static (MainViewModel ViewModel, UpdateService Update) CreateMain(string serverUrl, ISettingsService settings, Recorder recorder)
    {
        // This one client is shared by the API, download, news and auth services, so they all talk
        // to serverUrl.
        var http = new HttpClient { BaseAddress = new Uri(serverUrl) };
        var dispatcher = new InlineDispatcher();
        var api = new ApiService(http);
        var update = new UpdateService(api, settings, new LanguageService(), new DownloadService(http, new NoOpPermissionService()), recorder);
        var news = new NewsViewModel(new NewsService(http), new SignalRNewsHub(serverUrl), dispatcher, recorder);
        var viewModel = new MainViewModel(update, settings, new AuthService(http, new ConfigurationBuilder().Build(), NullLogger<AuthService>.Instance),
            recorder, new NoOpPermissionService(), recorder, dispatcher, recorder, new ClientCatalogService(api, recorder), new ClientLauncher(recorder), news);
        // The update service is returned as well, so tests can raise its events on the same
        // instance the view model listens to.
        return (viewModel, update);
    }

    /// <summary>Raises one of the update service's events as the service itself would.</summary>
    public static void Raise(UpdateService update, string eventName, params object[] args) =>
        ((Delegate)typeof(UpdateService).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(update)!).DynamicInvoke(args);
}
