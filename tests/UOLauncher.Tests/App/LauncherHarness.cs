/*
 * Configures the Avalonia headless platform for the tests and wraps one running launcher in
 * LauncherHarness. StartAsync starts the server and copies the requested client files into the
 * game folder. It then points the launcher at the server through environment variables, builds the
 * window and view model, and awaits initialization. Tests interact through Press, Find and
 * WaitFor. DisposeAsync tears everything down and restores each changed variable.
 */
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Automation.Provider;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using UOLauncher.App;
using UOLauncher.App.Services;
using UOLauncher.App.Views;
using UOLauncher.Shared.ViewModels;
using UOLauncher.Tests.Support;

[assembly: AvaloniaTestApplication(typeof(UOLauncher.Tests.App.TestAppBuilder))]

namespace UOLauncher.Tests.App;

public static class TestAppBuilder
{
    /// <summary>
    /// Skia draws instead of the headless stub drawing, so text and images are rendered for real in
    /// the visual tree the tests query.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<global::UOLauncher.App.App>()
        .UseSkia()
        .WithInterFont()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}

/// <summary>
/// The launcher as App.axaml.cs starts it (MainWindow, LauncherComposition, tray icon, InitializeAsync),
/// against the stand-in server, in a temporary home; environment variables it sets are put back on dispose.
/// </summary>
internal sealed class LauncherHarness : IAsyncDisposable
{
    /// <summary>
    /// Holds the first value seen for each variable. TryAdd keeps it when a test sets the same
    /// variable again, so dispose restores the original value, not an intermediate one.
    /// </summary>
    private readonly Dictionary<string, string?> _savedEnvironment = new();

    public TempHome Home { get; } = new();
    public StubServer Server { get; private set; } = null!;
    public MainWindow Window { get; private set; } = null!;
    public MainViewModel ViewModel { get; private set; } = null!;
    public LauncherTrayIcon TrayIcon { get; private set; } = null!;
    /// <summary>
    /// The game folder the tests check. Installed files are copied here before the launcher starts.
    /// </summary>
    public string GamePath => Path.Combine(Home.Path, "NorveRio Shard");

    /// <summary>installed: files of the server's files/ tree copied into the game folder before the start.</summary>
    public static async Task<LauncherHarness> StartAsync(bool autoCheckUpdates = false, params string[] installed)
    {
        var harness = new LauncherHarness();
        harness.Server = await StubServer.StartAsync();
        foreach (var file in installed)
        {
            var target = Path.Combine(harness.GamePath, file);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(Path.Combine(harness.Server.FilesFolder, file), target);
        }
        // The double underscore is .NET configuration's section separator in environment variable
        // names. These are set before the composition is built, so the launcher reads them.
        harness.SetEnvironment("LauncherSettings__ServerUrl", harness.Server.Url);
        harness.SetEnvironment("Authentication__JwtToken", StubServer.Token);
        harness.SetEnvironment("LauncherSettings__CheckUpdatesOnStartup", autoCheckUpdates.ToString());

        var window = new MainWindow();
        var components = LauncherComposition.BuildMainViewModel(() => window);
        window.DataContext = components.ViewModel;
        harness.TrayIcon = new LauncherTrayIcon(window, components.Platform, () => { });
        window.TrayIcon = harness.TrayIcon;
        harness.TrayIcon.UpdateVisibility(components.SettingsService.GetSettings().MinimizeToTray);
        harness.Window = window;
        harness.ViewModel = components.ViewModel;
        window.Show();
        // Awaited so that each test begins only after the view model has finished initializing.
        await components.ViewModel.InitializeAsync();
        return harness;
    }

    public void SetEnvironment(string name, string? value)
    {
        _savedEnvironment.TryAdd(name, Environment.GetEnvironmentVariable(name));
        Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>
    /// A wrong name gives null and fails at its first use.
    /// </summary>
    public T Find<T>(string name) where T : Control => Window.FindControl<T>(name)!;

    /// <summary>Presses a button as UI automation does, so its bound command runs.</summary>
    public static void Press(Button button) =>
        ((IInvokeProvider)ControlAutomationPeer.CreatePeerForElement(button)).Invoke();

    public bool Shows(string text) =>
        Window.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text && t.IsEffectivelyVisible);

    public string Status => Find<TextBlock>("StatusText").Text!;

    /// <summary>Runs the UI thread's work until the condition holds, for up to 15 seconds.</summary>
    public async Task WaitFor(Func<bool> condition)
    {
        // Up to 300 rounds of 50 ms, about 15 seconds. Each round first runs queued UI-thread jobs
        // and layout, so bindings and visibility are current before the check.
        for (var i = 0; i < 300; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Window.UpdateLayout();
            if (condition())
                return;
            await Task.Delay(50);
        }
        // The current status text is added to the failure message to show where the launcher
        // stopped.
        Assert.Fail("Condição não atingida; status: " + Status);
    }

    public async ValueTask DisposeAsync()
    {
        // Teardown runs from the window down to the server. The environment is restored before the
        // temp home is deleted.
        Window.Close();
        await ViewModel.News.DisposeAsync();
        TrayIcon.Dispose();
        await Server.DisposeAsync();
        foreach (var (name, value) in _savedEnvironment)
            Environment.SetEnvironmentVariable(name, value);
        Home.Dispose();
    }
}
