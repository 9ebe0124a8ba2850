using Microsoft.AspNetCore.SignalR.Client;

namespace UOLauncher.Shared.News;

/// <summary>
/// The server's news hub: raises NewsUpdated when the server says the news changed.
/// Port of the WPF client's MainWindow.ConnectToNewsHubAsync.
/// </summary>
public sealed class SignalRNewsHub : IAsyncDisposable
{
    private readonly string _serverUrl;
    private HubConnection? _connection;

    /// <summary>Raised on a SignalR thread.</summary>
    public event Action? NewsUpdated;

    public SignalRNewsHub(string serverUrl)
    {
        _serverUrl = serverUrl;
    }

    /// <summary>A failed start is logged, not thrown.</summary>
    public async Task StartAsync()
    {
        try
        {
            var hubUrl = $"{_serverUrl.TrimEnd('/')}/hubs/news";

            // WithAutomaticReconnect uses the client's default retry delays. The Closed event
            // fires only after the client has given up or the connection was stopped.
            _connection = new HubConnectionBuilder()
                .WithUrl(hubUrl)
                .WithAutomaticReconnect()
                .Build();

            _connection.On("NewsUpdated", () =>
            {
                Console.WriteLine("[NEWS-HUB] 📢 Recebida notificação de atualização de notícias");
                NewsUpdated?.Invoke();
            });

            _connection.Reconnecting += (error) =>
            {
                Console.WriteLine($"[NEWS-HUB] 🔄 Reconectando... {error?.Message}");
                return Task.CompletedTask;
            };

            _connection.Reconnected += (connectionId) =>
            {
                Console.WriteLine($"[NEWS-HUB] ✅ Reconectado: {connectionId}");
                return Task.CompletedTask;
            };

            _connection.Closed += (error) =>
            {
                Console.WriteLine($"[NEWS-HUB] ❌ Conexão fechada: {error?.Message}");
                return Task.CompletedTask;
            };

            await _connection.StartAsync();
            Console.WriteLine("[NEWS-HUB] 🟢 Conectado ao hub de notícias");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NEWS-HUB] ❌ Erro ao conectar: {ex.Message}");
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_connection != null)
        {
            await _connection.DisposeAsync();
        }
    }
}
