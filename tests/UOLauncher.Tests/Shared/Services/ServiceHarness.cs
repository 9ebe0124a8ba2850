/*
 * Starts the server and saves settings with the game folder and server URL into a temp home. It
 * then builds the auth, API, download and update services on one HttpClient and configures
 * authentication before returning. Tests use the exposed services directly. Dispose releases the
 * HttpClient, then the server, then the temp home.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using UOLauncher.Shared.Models;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;
using UOLauncher.Tests.Support;

namespace UOLauncher.Tests.Shared.Services;

/// <summary>
/// The stand-in server, a temp home with saved settings (game folder inside it) and the services on one
/// HttpClient built as LauncherComposition builds it, optionally over a test handler.
/// </summary>
internal sealed class ServiceHarness : IAsyncDisposable
{
    /// <summary>
    /// Notifier that shows nothing and declines every confirmation, so no prompt can block a test.
    /// </summary>
    private sealed class SilentNotifier : IUserNotifier
    {
        public Task ShowInfoAsync(string title, string message) => Task.CompletedTask;
        public Task ShowWarningAsync(string title, string message) => Task.CompletedTask;
        public Task ShowErrorAsync(string title, string message) => Task.CompletedTask;
        public Task<bool> ConfirmAsync(string title, string message) => Task.FromResult(false);
    }

    private readonly TempHome _home = new();
    public StubServer Server { get; private set; } = null!;
    public string GamePath => Path.Combine(_home.Path, "game");
    /// <summary>
    /// The real platform service of the machine running the tests.
    /// </summary>
    public IPlatformService Platform { get; } = PlatformServiceFactory.Create();
    public HttpClient Http { get; private set; } = null!;
    public AuthService Auth { get; private set; } = null!;
    public ApiService Api { get; private set; } = null!;
    public DownloadService Download { get; private set; } = null!;
    public UpdateService Update { get; private set; } = null!;

    /// <summary>
    /// The token defaults to the server's own token; pass null to test refusal.
    /// </summary>
    public static async Task<ServiceHarness> StartAsync(DelegatingHandler? handler = null, string? token = StubServer.Token)
    {
        var harness = new ServiceHarness { Server = await StubServer.StartAsync() };
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection([new KeyValuePair<string, string?>("Authentication:JwtToken", token)])
            .Build();
        var settings = new SettingsService(harness.Platform, new NoOpPermissionService(), new SilentNotifier(), configuration);
        Directory.CreateDirectory(harness.GamePath);
        // Saved before the services are built, so UpdateService reads this game path and two
        // download threads.
        await settings.SaveSettingsAsync(new LauncherSettings { GamePath = harness.GamePath, ServerUrl = harness.Server.Url, MaxDownloadThreads = 2 });

        // A DelegatingHandler cannot send without an inner handler, so a real one is attached to
        // reach the server.
        if (handler != null)
            handler.InnerHandler = new HttpClientHandler();
        // The cast gives both sides of ?? a common type.
        harness.Http = new HttpClient((HttpMessageHandler?)handler ?? new HttpClientHandler())
        {
            BaseAddress = new Uri(harness.Server.Url),
            Timeout = TimeSpan.FromMinutes(30),
            DefaultRequestHeaders = { { "User-Agent", "UOLauncher/2.0" } }
        };
        harness.Auth = new AuthService(harness.Http, configuration, NullLogger<AuthService>.Instance);
        harness.Api = new ApiService(harness.Http);
        harness.Download = new DownloadService(harness.Http, new NoOpPermissionService());
        harness.Update = new UpdateService(harness.Api, settings, new LanguageService(), harness.Download, harness.Platform);
        // The result is ignored, so a harness is still returned when authentication is refused.
        await harness.Auth.ConfigureAuthenticationAsync();
        return harness;
    }

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        await Server.DisposeAsync();
        _home.Dispose();
    }
}
