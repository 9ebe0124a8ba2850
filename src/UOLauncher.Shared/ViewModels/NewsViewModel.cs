using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using UOLauncher.Core.Models;
using UOLauncher.Shared.News;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;

namespace UOLauncher.Shared.ViewModels;

/// <summary>
/// The news list: loaded at start, every 5 minutes (sooner after failures) and whenever the hub
/// says the news changed. Port of the WPF client's MainWindow: LoadNewsAsync,
/// the hub hookup and NewsItem_MouseDown.
/// </summary>
public partial class NewsViewModel : ObservableObject, IAsyncDisposable
{
    private readonly NewsService _newsService;
    private readonly SignalRNewsHub _newsHub;
    private readonly IUiDispatcher _dispatcher;
    private readonly IPlatformService _platform;
    private readonly int[] _retryIntervals = { 10, 30, 60, 300 }; // 10s, 30s, 1min, 5min
    private Timer? _newsRefreshTimer;
    private int _newsRetryCount = 0;

    public ObservableCollection<NewsItem> Items { get; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEmpty))]
    private bool _isLoading;

    [ObservableProperty]
    private bool _isSyncing;

    /// <summary>No news to show and none on the way.</summary>
    public bool IsEmpty => Items.Count == 0 && !IsLoading;

    /// <summary>When the next refresh comes; 5 minutes, or the current retry interval after a failure.</summary>
    internal TimeSpan RefreshInterval { get; private set; } = TimeSpan.FromMinutes(5);

    public NewsViewModel(NewsService newsService, SignalRNewsHub newsHub, IUiDispatcher dispatcher, IPlatformService platform)
    {
        _newsService = newsService;
        _newsHub = newsHub;
        _dispatcher = dispatcher;
        _platform = platform;
    }

    /// <summary>Starts the refresh timer, loads the news and connects to the news hub.</summary>
    public async Task StartAsync()
    {
        // The timer fires on a pool thread; the load is started on the UI thread.
        _newsRefreshTimer = new Timer(_ => _dispatcher.Post(() => _ = LoadNewsAsync()), null, RefreshInterval, RefreshInterval);
        Console.WriteLine("[NEWS] ⏱️ Timer de atualização configurado (5 minutos)");

        // The callback arrives on a SignalR thread. LoadNewsAsync touches the view model and the
        // timer, so it is started on the UI thread.
        _newsHub.NewsUpdated += () => _dispatcher.Post(() => _ = LoadNewsAsync());

        await Task.WhenAll(LoadNewsAsync(), _newsHub.StartAsync());
    }

    internal async Task LoadNewsAsync()
    {
        try
        {
            Console.WriteLine("[NEWS] 🔄 Carregando notícias do servidor...");

            // Mostrar indicador de sync se já tem notícias
            if (Items.Count > 0)
            {
                IsSyncing = true;
            }
            else
            {
                IsLoading = true;
            }

            var newsList = await _newsService.GetNewsAsync();
            Console.WriteLine($"[NEWS] ✅ Recebidos {newsList.Count} itens de notícias");

            // Reset retry counter on success
            _newsRetryCount = 0;
            SetRefreshInterval(TimeSpan.FromMinutes(5)); // Voltar para intervalo normal
            Console.WriteLine("[NEWS] ⏱️ Timer resetado para intervalo normal (5 minutos)");

            _dispatcher.Post(() =>
            {
                Items.Clear();
                // Shows the first five items in the order the server returned them; no sorting
                // happens here.
                foreach (var news in newsList.Take(5)) // Mostrar apenas as 5 primeiras notícias
                {
                    Items.Add(news);
                }
                IsLoading = false;
                IsSyncing = false;
                OnPropertyChanged(nameof(IsEmpty));
                Console.WriteLine($"[NEWS] 📰 {Items.Count} notícias carregadas na UI");
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NEWS] ❌ Erro ao carregar notícias: {ex.Message}");
            _dispatcher.Post(() =>
            {
                IsLoading = false;
                IsSyncing = false;
                OnPropertyChanged(nameof(IsEmpty));

                // Implement retry logic
                if (_newsRetryCount < _retryIntervals.Length - 1)
                {
                    var retryInterval = _retryIntervals[_newsRetryCount];
                    _newsRetryCount++;
                    SetRefreshInterval(TimeSpan.FromSeconds(retryInterval));
                    Console.WriteLine($"[NEWS] 🔁 Retry {_newsRetryCount}/{_retryIntervals.Length - 1} - próxima tentativa em {retryInterval}s");
                }
                else
                {
                    // Max retries reached, try again at max interval
                    var maxInterval = _retryIntervals[_retryIntervals.Length - 1];
                    SetRefreshInterval(TimeSpan.FromSeconds(maxInterval));
                    Console.WriteLine($"[NEWS] ⚠️ Max retries atingido - tentando novamente a cada {maxInterval}s");
                }
            });
        }
    }

    private void SetRefreshInterval(TimeSpan interval)
    {
        // Like a DispatcherTimer whose Interval is set, the count starts again from now.
        RefreshInterval = interval;
        _newsRefreshTimer?.Change(interval, interval);
    }

    [RelayCommand]
    private void OpenNews(NewsItem? newsItem)
    {
        // Only absolute http or https links are handed to the shell, so other schemes in a news
        // item are never launched.
        if (newsItem != null &&
            !string.IsNullOrEmpty(newsItem.LinkUrl) &&
            Uri.TryCreate(newsItem.LinkUrl, UriKind.Absolute, out var linkUri) &&
            (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
        {
            try
            {
                _platform.OpenUrl(newsItem.LinkUrl);
                Console.WriteLine($"[NEWS] Opened link: {newsItem.LinkUrl}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[NEWS] Error opening link: {ex.Message}");
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        _newsRefreshTimer?.Dispose();
        await _newsHub.DisposeAsync();
    }
}
