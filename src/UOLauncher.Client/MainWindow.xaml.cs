/*
 * Drives the launcher's main window. The constructor builds one shared HttpClient and the auth,
 * API, download, news and update services, then wires the update service's progress events to
 * handlers that switch to the UI thread and update the status text, the progress bar and the
 * verification and download panels. The verify flow authenticates, checks for updates, downloads
 * them, auto-detects client executables and then decides again whether Play may be enabled. The
 * selected client (ClassicUO or TazUO) is held in _selectedClient and saved to settings, and it
 * decides which executable is resolved and launched. News loads at startup, on a DispatcherTimer,
 * on SignalR pushes and on manual refresh, and failed loads shorten the timer for retries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using UOLauncher.Client.Services;
using UOLauncher.Client.ViewModels;
using UOLauncher.Client.Models;
using UOLauncher.Client.Views;
using UOLauncher.Core.Models;

namespace UOLauncher.Client
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built after the update service exists, because it takes that service; its
        /// PropertyChanged is routed to ViewModel_PropertyChanged.
        /// </summary>
        private readonly MainViewModel _viewModel;
        /// <summary>
        /// Exposed through the NewsViewModel property so XAML bindings can reach it once
        /// DataContext is the window itself.
        /// </summary>
        private readonly NewsViewModel _newsViewModel;
        /// <summary>
        /// One HttpClient is passed to every service, so its base address, timeout and default
        /// headers apply to all their requests.
        /// </summary>
        private readonly HttpClient _httpClient;
        private readonly ApiService _apiService;
        private readonly UpdateService _updateService;
        private readonly SettingsService _settingsService;
        private readonly LanguageService _languageService;
        private readonly AuthService _authService;
        private readonly NewsService _newsService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Typed for AuthService because it is only handed to the AuthService constructor.
        /// </summary>
        private readonly ILogger<AuthService> _logger;
        /// <summary>
        /// Drives periodic news reloads. LoadNewsAsync changes its interval: it shortens it after
        /// failures and sets it back to five minutes after a success.
        /// </summary>
        private readonly DispatcherTimer _newsRefreshTimer;
        /// <summary>
        /// Retry delays in seconds, indexed by _newsRetryCount. The first three values are used
        /// once each, and the last one repeats once those are used up.
        /// </summary>
        private readonly int[] _retryIntervals = { 10, 30, 60, 300 }; // 10s, 30s, 1min, 5min
        private HubConnection? _newsHubConnection;
        /// <summary>
        /// Number of consecutive failed news loads. It selects the next retry delay and goes back
        /// to zero on any successful load.
        /// </summary>
        private int _newsRetryCount = 0;
        
        /// <summary>
        /// Lets XAML bind to the news list, since the window is its own DataContext.
        /// </summary>
        public NewsViewModel NewsViewModel => _newsViewModel;

        // Download tracking
        private DateTime _downloadStartTime;
        /// <summary>
        /// Download counters are written by StartDownload, UpdateDownloadInfo and
        /// ResetDownloadInfo; the first two hold _downloadLock while writing.
        /// </summary>
        private long _totalBytesToDownload = 0;
        private long _bytesDownloadedTotal = 0;
        private int _filesDownloaded = 0;
        private int _totalFiles = 0;
        /// <summary>
        /// Guards the download counters and _downloadStartTime in StartDownload and
        /// UpdateDownloadInfo.
        /// </summary>
        private readonly object _downloadLock = new object();
        
        // Client selection
        private string _selectedClient = "ClassicUO";

        /// <summary>
        /// Builds everything in a fixed order. Named controls exist only after InitializeComponent.
        /// Services must exist before the view model and the event wiring. The status, news, hub
        /// and client-selection calls come last because they use those services and controls.
        /// </summary>
        public MainWindow()
        {
            Console.WriteLine("[DEBUG] MainWindow - Iniciando construtor");
            // Creates the XAML-named controls (StatusText, PlayButton and so on); nothing above
            // this line may touch them.
            InitializeComponent();
            
            // Inicializar ViewModels
            _newsViewModel = new NewsViewModel();
            this.DataContext = this; // Definir DataContext para que o XAML possa acessar as propriedades
            
            // Configurar timer para atualização de notícias
            _newsRefreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMinutes(5) // Atualizar a cada 5 minutos
            };
            // Each tick starts another LoadNewsAsync. The handler does not wait for it, so a slow
            // load does not block the dispatcher.
            _newsRefreshTimer.Tick += (s, e) => { LoadNewsAsync(); };
            _newsRefreshTimer.Start();
            Console.WriteLine("[NEWS] ⏱️ Timer de atualização configurado (5 minutos)");
            
            // Check administrator status
            CheckAdministratorStatus();
            
            // Habilitar arraste da janela
            MouseLeftButtonDown += (sender, e) =>
            {
                // DragMove works only while the left button is held down, so the window is moved
                // only on a real left-button press.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    DragMove();
                }
            };
            
            Console.WriteLine("[DEBUG] MainWindow - Inicializando serviços");
            
            // Inicializar serviços de configuração e idioma
            _settingsService = new SettingsService();
            // Settings and language services come first because the server URL and the update
            // service depend on them.
            _languageService = new LanguageService();
            
            // Criar configuração
            var configurationBuilder = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
                .AddEnvironmentVariables();
                
            // appsettings.json is optional, so a missing file leaves only environment variables.
            // reloadOnChange lets edits to the file show up in later reads.
            _configuration = configurationBuilder.Build();
            
            // Criar logger
            var serviceProvider = new ServiceCollection()
                .AddLogging(builder => builder.AddConsole())
                .BuildServiceProvider();
                
            // A small private service provider exists only to get a console-backed logger for
            // AuthService.
            _logger = serviceProvider.GetRequiredService<ILogger<AuthService>>();
            
            // Obter URL do servidor correto para cada usuário
            var serverUrl = _settingsService.GetSettings().ServerUrl;
            // The URL is read through GetSettings here, while the async paths later use
            // LoadSettingsAsync.
            Console.WriteLine($"[DEBUG] MainWindow - Usando servidor: {serverUrl}");
            
            // Criar HTTP client
            _httpClient = new HttpClient();
            // A trailing slash makes relative request paths resolve under the server path. Without
            // it, a base ending in a path segment would have that last segment replaced by the
            // relative path.
            _httpClient.BaseAddress = new Uri(serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/");
            // HttpClient.Timeout covers each whole request, so large file downloads get up to 30
            // minutes before they are cancelled.
            _httpClient.Timeout = TimeSpan.FromMinutes(30); // Timeout para arquivos grandes
            
            // Configurar Keep-Alive para conexões persistentes
            _httpClient.DefaultRequestHeaders.Connection.Add("keep-alive");
            // Default headers are sent with every request from every service that shares this
            // client.
            _httpClient.DefaultRequestHeaders.Add("User-Agent", "UOLauncher/1.0");
            
            // Configurações de performance (máxima velocidade)
            System.Net.ServicePointManager.DefaultConnectionLimit = 100;
            // These ServicePointManager settings are static, so they apply process-wide and not
            // only to this client.
            System.Net.ServicePointManager.Expect100Continue = false; // Reduz latência
            System.Net.ServicePointManager.UseNagleAlgorithm = false; // Reduz latência
            
            // Raising the minimum lets the pool create up to 200 threads at once, without its
            // gradual ramp-up, when many downloads or verifications run in parallel.
            System.Threading.ThreadPool.SetMinThreads(200, 200);
            // The maximum is also process-wide; the log line below reads it back to show what was
            // applied.
            System.Threading.ThreadPool.SetMaxThreads(1000, 1000);
            
            Console.WriteLine($"[INIT] 🚀 Configurações de performance ILIMITADA aplicadas:");
            Console.WriteLine($"[INIT] - DefaultConnectionLimit: {System.Net.ServicePointManager.DefaultConnectionLimit}");
            System.Threading.ThreadPool.GetMaxThreads(out var maxWorkerThreads, out var maxIoThreads);
            Console.WriteLine($"[INIT] - Max ThreadPool: {maxWorkerThreads} worker, {maxIoThreads} I/O");

            // Inicializar serviços com dependências corretas
            _authService = new AuthService(_httpClient, _configuration, _logger);
            // ApiService is shared with UpdateService; DownloadService is local because only
            // UpdateService keeps it.
            _apiService = new ApiService(_httpClient);
            var downloadService = new DownloadService(_httpClient);
            _newsService = new NewsService(_httpClient);
            // UpdateService raises the progress events wired below; it must exist before the
            // MainViewModel that wraps it.
            _updateService = new UpdateService(_apiService, _settingsService, _languageService, downloadService);
            
            // Configurar eventos de progresso
            _updateService.OnVerificationProgress += OnVerificationProgress;
            // Handlers are attached before any verification can start, so no early progress event
            // is missed.
            _updateService.OnDownloadProgress += OnDownloadProgress;
            _updateService.OnPostDownloadVerification += OnPostDownloadVerification;
            // StartDownload resets the counters and the start time, so the stats handler below
            // measures from the real start of the download.
            _updateService.OnDownloadStarted += StartDownload;
            // Converts "files remaining" into "files completed" using _totalFiles from
            // StartDownload; e.g. 40 files with 15 remaining shows 25 / 40. The speed value passed
            // in is ignored, because UpdateDownloadInfo computes its own average speed.
            _updateService.OnDownloadStats += (bytes, total, speed, remaining) => UpdateDownloadInfo(bytes, total, _totalFiles - remaining, _totalFiles);

            // The view model is created after the services because it wraps the update, settings
            // and language services.
            Console.WriteLine("[DEBUG] MainWindow - Inicializando ViewModel");
            
            // Its property changes are mirrored onto named controls by ViewModel_PropertyChanged,
            // not by XAML bindings.
            _viewModel = new MainViewModel(_updateService, _settingsService, _languageService);
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Status inicial - será atualizado baseado na verificação
            StatusText.Text = "🔍 Verificando status do jogo...";
            // This first check runs with the default "ClassicUO" selection; LoadClientSelection
            // below runs it again once the saved choice is loaded.
            Console.WriteLine("[DEBUG] MainWindow - Verificando se pode jogar");
            // This is async void, so the constructor goes on before the settings have loaded.
            CheckIfCanPlay();
            
            // Configurar autenticação antes de qualquer coisa
            ConfigureAuthenticationAsync();
            
            // Carregar notícias
            LoadNewsAsync();
            
            // Conectar ao SignalR hub de notícias
            ConnectToNewsHubAsync();
            
            // Carregar seleção de cliente
            LoadClientSelection();
            
            // Verificar arquivos uma vez ao iniciar, como o botão Verificar, quando configurado
            if (_settingsService.GetSettings().AutoCheckUpdates) Loaded += (s, e) => VerifyButton_Click(VerifyButton, e);
            
            // The async calls above (auth, news, hub, client selection) are still running when the
            // constructor returns.
            Console.WriteLine("[DEBUG] MainWindow - Construtor finalizado");
        }

        /// <summary>
        /// Opens a SignalR connection to the news hub and reloads the news whenever the server
        /// pushes "NewsUpdated". Errors while building or starting the connection are only logged,
        /// and this method makes no further start attempt.
        /// </summary>
        private async void ConnectToNewsHubAsync()
        {
            try
            {
                // Settings are loaded again here instead of reusing the constructor's value; this
                // method only needs the server URL from them.
                var settings = await _settingsService.LoadSettingsAsync();
                // The trailing slash is trimmed so the hub path is added with exactly one slash.
                var serverUrl = settings.ServerUrl.TrimEnd('/');
                var hubUrl = $"{serverUrl}/hubs/news";
                
                // Automatic reconnect covers drops after a successful start; the three handlers
                // below only log those transitions.
                _newsHubConnection = new HubConnectionBuilder()
                    .WithUrl(hubUrl)
                    .WithAutomaticReconnect()
                    .Build();
                
                // The handler runs on a SignalR thread, so it uses the dispatcher before touching
                // the news view model.
                _newsHubConnection.On("NewsUpdated", () =>
                {
                    Console.WriteLine("[NEWS-HUB] 📢 Recebida notificação de atualização de notícias");
                    Dispatcher.Invoke(() =>
                    {
                        LoadNewsAsync();
                    });
                });
                
                // Reconnecting, Reconnected and Closed need a Task back, so each one logs and
                // returns an already-completed task.
                _newsHubConnection.Reconnecting += (error) =>
                {
                    Console.WriteLine($"[NEWS-HUB] 🔄 Reconectando... {error?.Message}");
                    return Task.CompletedTask;
                };
                
                _newsHubConnection.Reconnected += (connectionId) =>
                {
                    Console.WriteLine($"[NEWS-HUB] ✅ Reconectado: {connectionId}");
                    return Task.CompletedTask;
                };
                
                _newsHubConnection.Closed += (error) =>
                {
                    Console.WriteLine($"[NEWS-HUB] ❌ Conexão fechada: {error?.Message}");
                    return Task.CompletedTask;
                };
                
                // If this throws, the catch below logs it and _newsHubConnection stays built but
                // not started.
                await _newsHubConnection.StartAsync();
                Console.WriteLine("[NEWS-HUB] 🟢 Conectado ao hub de notícias");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[NEWS-HUB] ❌ Erro ao conectar: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Public entry point for a manual refresh; it goes through the same load and retry path as
        /// the timer.
        /// </summary>
        public void RefreshNews()
        {
            Console.WriteLine("[NEWS] 🔄 Atualização manual solicitada");
            LoadNewsAsync();
        }

        /// <summary>
        /// Copies view-model property changes onto named controls. The event may be raised off the
        /// UI thread, so the whole switch runs through Dispatcher.Invoke; property names not listed
        /// here are ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                switch (e.PropertyName)
                {
                    case nameof(MainViewModel.Status):
                        StatusText.Text = _viewModel.Status;
                        break;
                    case nameof(MainViewModel.ProgressValue):
                        ProgressBar.Value = _viewModel.ProgressValue;
                        break;
                    case nameof(MainViewModel.CanPlay):
                        // CheckIfCanPlay also sets PlayButton.IsEnabled, so whichever one runs
                        // last decides the button's state.
                        PlayButton.IsEnabled = _viewModel.CanPlay;
                        break;
                    case nameof(MainViewModel.IsUpdating):
                        // The verify button is disabled while an update runs, so a second
                        // verification cannot start during it.
                        VerifyButton.IsEnabled = !_viewModel.IsUpdating;
                        if (_viewModel.IsUpdating)
                        {
                            DownloadInfoPanel.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // When updating ends, the panel is hidden, the counters are cleared
                            // and Play is re-evaluated, because a download may have just installed
                            // the executable.
                            DownloadInfoPanel.Visibility = Visibility.Collapsed;
                            ResetDownloadInfo();
                            // Verificar se pode jogar após verificação/download
                            CheckIfCanPlay();
                        }
                        break;
                }
            });
        }

        /// <summary>
        /// Enables Play only if GamePath is an existing folder and the selected client's executable
        /// exists. It first uses the configured path if that file exists, otherwise the default
        /// location under GamePath. It is async void, so callers do not wait for it.
        /// </summary>
        private async void CheckIfCanPlay()
        {
            // Verificar se o jogo está instalado e se o cliente selecionado pode ser executado
            var settings = await _settingsService.LoadSettingsAsync();
            // An empty or missing game folder skips path resolution entirely and only shows the
            // configure prompt.
            if (!string.IsNullOrEmpty(settings.GamePath) && Directory.Exists(settings.GamePath))
            {
                // Stays null for any _selectedClient value other than the two handled below, which
                // leaves Play disabled.
                string? executablePath = null;
                
                if (_selectedClient == "ClassicUO")
                {
                    // Example: if ClassicUOPath is empty or its file is gone, the candidate
                    // becomes GamePath\Game\ClassicUO\ClassicUO.exe, and Play is enabled only if
                    // that file exists.
                    executablePath = !string.IsNullOrEmpty(settings.ClassicUOPath) && File.Exists(settings.ClassicUOPath)
                        ? settings.ClassicUOPath 
                        : Path.Combine(settings.GamePath, "Game", "ClassicUO", "ClassicUO.exe");
                }
                else if (_selectedClient == "TazUO")
                {
                    // TazUO's default location has one more nested "TazUO" folder than
                    // ClassicUO's.
                    executablePath = !string.IsNullOrEmpty(settings.TazUOPath) && File.Exists(settings.TazUOPath)
                        ? settings.TazUOPath 
                        : Path.Combine(settings.GamePath, "Game", "TazUO", "TazUO", "TazUO.exe");
                }
                
                // A null path, an unknown client or a missing file all disable Play.
                PlayButton.IsEnabled = !string.IsNullOrEmpty(executablePath) && File.Exists(executablePath);
                
                if (PlayButton.IsEnabled)
                {
                    StatusText.Text = $"✅ {_selectedClient} pronto para jogar!";
                }
                else
                {
                    StatusText.Text = $"⚠️ {_selectedClient} não encontrado. Configure nas opções.";
                }
            }
            else
            {
                StatusText.Text = "⚠️ Configure o caminho do jogo primeiro.";
            }
        }

        /// <summary>
        /// Runs authentication at startup without waiting for it. The boolean result is ignored
        /// here; only an exception changes the status text.
        /// </summary>
        private async void ConfigureAuthenticationAsync()
        {
            try
            {
                Console.WriteLine("[AUTH] 🔐 Configurando token JWT fixo...");
                // VerifyButton_Click calls this again and does check the result before verifying.
                await _authService.ConfigureAuthenticationAsync();
            }
            catch (Exception)
            {
                Console.WriteLine($"[AUTH] ❌ Erro de autenticação");
                // The exception detail is not shown; the status line only reports a configuration
                // error.
                StatusText.Text = "❌ Erro de configuração";
            }
        }

        #region Event Handlers

        /// <summary>
        /// Handler for the custom title bar; it repeats the window-wide drag handler added in the
        /// constructor.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Opens the settings dialog modally. Only a true dialog result clears the settings cache
        /// and re-checks Play; cancelling or closing leaves everything as it was.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var settingsWindow = new SettingsView
            {
                Owner = this
            };
            
            // ShowDialog blocks here until the dialog closes; Owner keeps it centred and on top of
            // this window.
            var result = settingsWindow.ShowDialog();
            
            if (result == true)
            {
                // Settings were saved, invalidate cache and refresh game path status
                _settingsService.InvalidateCache();
                // Runs after InvalidateCache so it reads the newly saved paths and not cached
                // ones.
                CheckIfCanPlay();
            }
        }

        /// <summary>
        /// Launches the selected client's executable with the same path resolution as
        /// CheckIfCanPlay, re-checked at click time because files may have changed since the button
        /// was enabled. Every failure is shown in a message box, and the launcher closes afterwards
        /// only if CloseAfterLaunch is set.
        /// </summary>
        private async void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                
                // Without GamePath there is no default location to fall back to, so the launch
                // stops here.
                if (string.IsNullOrEmpty(settings.GamePath))
                {
                    MessageBox.Show("Configure o caminho do jogo primeiro.", "Erro", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Determine which client to launch based on selection
                string? executablePath = null;
                
                if (_selectedClient == "ClassicUO")
                {
                    // Try to find ClassicUO
                    executablePath = !string.IsNullOrEmpty(settings.ClassicUOPath) && File.Exists(settings.ClassicUOPath)
                        ? settings.ClassicUOPath 
                        : Path.Combine(settings.GamePath, "Game", "ClassicUO", "ClassicUO.exe");
                }
                else if (_selectedClient == "TazUO")
                {
                    // Try to find TazUO
                    executablePath = !string.IsNullOrEmpty(settings.TazUOPath) && File.Exists(settings.TazUOPath)
                        ? settings.TazUOPath 
                        : Path.Combine(settings.GamePath, "Game", "TazUO", "TazUO", "TazUO.exe");
                }
                
                // Also covers an unknown _selectedClient, where executablePath stays null.
                if (string.IsNullOrEmpty(executablePath) || !File.Exists(executablePath))
                {
                    MessageBox.Show($"{_selectedClient}.exe não encontrado. Configure o caminho nas configurações.", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The working directory is the executable's own folder, so the client's relative
                // paths resolve next to it, whatever the launcher's current directory is.
                var startInfo = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = executablePath,
                    WorkingDirectory = Path.GetDirectoryName(executablePath),
                    UseShellExecute = true
                };

                // Start can return null; Dispose only releases this process handle and leaves the
                // game running.
                System.Diagnostics.Process.Start(startInfo)?.Dispose();
                Console.WriteLine($"[GAME] Started {_selectedClient} from {executablePath}");
                
                // Check if launcher should close after game starts
                if (settings.CloseAfterLaunch)
                {
                    // Closes only this window, after the game process has been started.
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Erro ao iniciar o jogo: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs the whole verify/update pass: authenticate, check for updates, download if needed,
        /// auto-detect client paths and re-check Play. It is also used for the automatic check
        /// after the window loads. The finally block re-enables the button and hides both panels on
        /// every path, including the early return on failed authentication.
        /// </summary>
        private async void VerifyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Console.WriteLine("[DEBUG] VerifyButton_Click - Iniciando");
                // Disabled first so repeated clicks cannot start overlapping passes while the
                // awaits below are running.
                VerifyButton.IsEnabled = false;
                ResetDownloadInfo();
                StatusText.Text = "🔐 Configurando autenticação...";

                // Configurar autenticação primeiro
                var authSuccess = await _authService.ConfigureAuthenticationAsync();
                // A false result ends the pass here. The finally block still runs, so the button
                // comes back.
                if (!authSuccess)
                {
                    StatusText.Text = "❌ Falha na autenticação";
                    return;
                }

                // Show spinning circle and verification details
                VerificationInfoPanel.Visibility = Visibility.Visible;
                DownloadInfoPanel.Visibility = Visibility.Collapsed;
                StatusText.Text = "🔍 Iniciando verificação...";
                ProgressBar.Value = 0;

                // Set initial verification state
                VerificationDetailsText.Text = "Conectando ao servidor...";
                VerificationProgressText.Text = "Preparando verificação...";

                // Start time for the ETA in OnDownloadProgress; StartDownload sets it again if the
                // update service reports a download start.
                _downloadStartTime = DateTime.Now;

                // Progress during this check arrives through OnVerificationProgress.
                var hasUpdates = await _updateService.CheckForUpdatesAsync();
                
                if (hasUpdates)
                {
                    StatusText.Text = "📥 Iniciando downloads...";
                    // Download progress and stats arrive through OnDownloadProgress, StartDownload
                    // and the OnDownloadStats lambda, and post-download checks through
                    // OnPostDownloadVerification.
                    var downloadOk = await _updateService.DownloadFilesAsync();
                    
                    if (downloadOk)
                    {
                        StatusText.Text = "✅ Atualização concluída com sucesso!";
                        ProgressBar.Value = 100;
                        
                        // Auto-detect client paths after successful download
                        await AutoDetectAndUpdateClientPaths();
                        CheckIfCanPlay();
                    }
                    else
                    {
                        StatusText.Text = "❌ Erro durante o download";
                        ProgressBar.Value = 0;
                    }
                }
                else
                {
                    StatusText.Text = "✅ Todos os arquivos estão atualizados!";
                    ProgressBar.Value = 100;
                    
                    // Auto-detect client paths even when files are updated
                    await AutoDetectAndUpdateClientPaths();
                    CheckIfCanPlay();
                }
            }
            catch (Exception ex)
            {
                // Any exception from auth, check, download or detection ends up here as the status
                // text.
                StatusText.Text = $"❌ Erro: {ex.Message}";
                ProgressBar.Value = 0;
            }
            finally
            {
                VerifyButton.IsEnabled = true;
                // Hide download info panel after process completes
                VerificationInfoPanel.Visibility = Visibility.Collapsed;
                DownloadInfoPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Auto-detect client executable paths and update settings if found
        /// </summary>
        private async Task AutoDetectAndUpdateClientPaths()
        {
            try
            {
                Console.WriteLine("[AUTO-DETECT] 🔍 Procurando executáveis dos clientes...");
                
                // Assumed to save any paths it finds; the cache is cleared afterwards so later
                // loads read them.
                var detected = await _settingsService.AutoDetectClientPathsAsync();
                if (detected)
                {
                    Console.WriteLine("[AUTO-DETECT] ✅ Clientes detectados e configurados automaticamente");
                    // Invalidate settings cache to reflect the changes
                    _settingsService.InvalidateCache();
                    // Update client status in UI
                    UpdateClientStatus();
                }
                else
                {
                    Console.WriteLine("[AUTO-DETECT] ⚠️ Nenhum cliente foi detectado automaticamente");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[AUTO-DETECT] ❌ Erro ao detectar clientes: {ex.Message}");
            }
        }

        #endregion

        #region Download Info Methods

        /// <summary>
        /// Shows the average speed, the ETA and the file count for the running download. The fields
        /// are written under _downloadLock on the UI thread because the stats event may come from a
        /// worker thread.
        /// </summary>
        public void UpdateDownloadInfo(long bytesDownloaded, long totalBytes, int filesCompleted, int totalFiles)
        {
            Dispatcher.Invoke(() =>
            {
                lock (_downloadLock)
                {
                    _bytesDownloadedTotal = bytesDownloaded;
                    _totalBytesToDownload = totalBytes;
                    _filesDownloaded = filesCompleted;
                    _totalFiles = totalFiles;

                    // Calcular velocidade baseada no total baixado
                    var elapsed = DateTime.Now - _downloadStartTime;
                    // Within the first second the elapsed time is too small for a meaningful rate,
                    // so placeholders are shown instead.
                    if (elapsed.TotalSeconds > 1)
                    {
                        // Velocidade total baseada no tempo decorrido
                        var speedBytesPerSecond = _bytesDownloadedTotal / elapsed.TotalSeconds;
                        SpeedText.Text = FormatSpeed(speedBytesPerSecond);

                        // Calcular ETA baseado na velocidade atual
                        var remainingBytes = _totalBytesToDownload - _bytesDownloadedTotal;
                        if (speedBytesPerSecond > 0)
                        {
                            // Example: 100 MB left at 5 MB/s gives 20 s, shown as "00:20".
                            var remainingSeconds = remainingBytes / speedBytesPerSecond;
                            ETAText.Text = FormatTime(TimeSpan.FromSeconds(remainingSeconds));
                        }
                        else
                        {
                            ETAText.Text = "Calculando...";
                        }
                    }
                    else
                    {
                        // Início do download
                        SpeedText.Text = "0 MB/s";
                        ETAText.Text = "Calculando...";
                    }

                    // Atualizar progresso dos arquivos
                    ProgressText.Text = $"{_filesDownloaded} / {_totalFiles} arquivos";
                }
            });
        }

        /// <summary>
        /// Has an empty dispatcher body, so calling it changes nothing on screen.
        /// </summary>
        public void OnFileDownloadCompleted(string fileName, long fileSize)
        {
            Dispatcher.Invoke(() =>
            {
            });
        }

        /// <summary>
        /// Handler for OnDownloadStarted. It resets the counters and the start time under the lock
        /// and shows the download panel with placeholders, so later stats are measured from this
        /// moment.
        /// </summary>
        public void StartDownload(long totalBytes, int totalFiles)
        {
            Dispatcher.Invoke(() =>
            {
                lock (_downloadLock)
                {
                    _downloadStartTime = DateTime.Now;
                    _totalBytesToDownload = totalBytes;
                    _totalFiles = totalFiles;
                    _bytesDownloadedTotal = 0;
                    _filesDownloaded = 0;

                    DownloadInfoPanel.Visibility = Visibility.Visible;
                    SpeedText.Text = "0 MB/s";
                    ETAText.Text = "Calculando...";
                    ProgressText.Text = $"0 / {totalFiles} arquivos";
                }
            });
        }

        /// <summary>
        /// Picks the largest unit the rate reaches, using 1024-based steps; e.g. 2,621,440 B/s
        /// gives "2.5 MB/s" and 1,536 B/s gives "1.5 KB/s".
        /// </summary>
        private string FormatSpeed(double bytesPerSecond)
        {
            if (bytesPerSecond >= 1048576) // >= 1 MB/s
            {
                return $"{bytesPerSecond / 1048576:F1} MB/s";
            }
            else if (bytesPerSecond >= 1024) // >= 1 KB/s
            {
                return $"{bytesPerSecond / 1024:F1} KB/s";
            }
            else
            {
                return $"{bytesPerSecond:F0} B/s";
            }
        }

        /// <summary>
        /// Uses HH:MM:SS from one hour up and MM:SS below; e.g. 3,903 s gives "01:05:03" and 90 s
        /// gives "01:30".
        /// </summary>
        private string FormatTime(TimeSpan timeSpan)
        {
            if (timeSpan.TotalHours >= 1)
            {
                // Hours is the hour component of the TimeSpan, not TotalHours.
                return $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
            }
            else
            {
                return $"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
            }
        }

        /// <summary>
        /// Divides by 1024 until the value is under 1024 or GB is reached, with up to two decimals;
        /// e.g. 1,536 gives "1.5 KB", and very large values stay in GB.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes == 0) return "0 B";
            
            string[] sizes = { "B", "KB", "MB", "GB" };
            int order = 0;
            double len = bytes;
            
            // The order check stops at GB, so the index never passes the end of sizes.
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len /= 1024;
            }
            
            return $"{len:0.##} {sizes[order]}";
        }

        /// <summary>
        /// Clears the counters and the download labels before a new verification and after an
        /// update ends. It does not change _downloadStartTime.
        /// </summary>
        private void ResetDownloadInfo()
        {
            _bytesDownloadedTotal = 0;
            _totalBytesToDownload = 0;
            _filesDownloaded = 0;
            _totalFiles = 0;
            
            SpeedText.Text = "0 MB/s";
            ETAText.Text = "Calculando...";
            // _totalFiles is already zero at this point, so the label reads "0 / 0 arquivos".
            ProgressText.Text = $"0 / {_totalFiles} arquivos";
        }

        #endregion

        #region Progress Event Handlers

        /// <summary>
        /// Mirrors verification progress onto the bar and status line. Between 0 and 100 exclusive
        /// it shows the spinner panel with details; at exactly 100 it hides it; at 0 only the bar
        /// and the status change.
        /// </summary>
        private void OnVerificationProgress(int progress, string status)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = progress;
                StatusText.Text = status;
                
                // Show spinner panel during verification
                if (progress > 0 && progress < 100)
                {
                    VerificationInfoPanel.Visibility = Visibility.Visible;
                    DownloadInfoPanel.Visibility = Visibility.Collapsed;
                    
                    // For the file-count message, the last space-separated word is taken as the
                    // count; e.g. "Verificando arquivos... 120" gives "120 arquivos verificados".
                    if (status.Contains("Verificando arquivos..."))
                    {
                        // Parse file count from status message
                        var parts = status.Split(' ');
                        // Fewer than three words leaves the previous detail text in place.
                        if (parts.Length >= 3)
                        {
                            var fileCount = parts[parts.Length - 1];
                            VerificationProgressText.Text = $"{fileCount} arquivos verificados";
                            VerificationDetailsText.Text = "🔍 Verificando integridade e comparando hashes...";
                        }
                    }
                    else
                    {
                        VerificationProgressText.Text = $"{progress}% concluído";
                        VerificationDetailsText.Text = status;
                    }
                }
                else if (progress == 100)
                {
                    // Hide spinner when verification completes
                    VerificationInfoPanel.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Shows per-file download progress and the speed string supplied by the service. The ETA
        /// is projected from elapsed time and the percentage.
        /// </summary>
        private void OnDownloadProgress(int progress, string fileName, string speed)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = progress;
                StatusText.Text = $"📥 Baixando: {fileName}";
                
                // Show download panel during downloads
                DownloadInfoPanel.Visibility = Visibility.Visible;
                SpeedText.Text = speed;
                
                if (progress > 0)
                {
                    var elapsed = DateTime.Now - _downloadStartTime;
                    // Assumes a steady rate: 30 s elapsed at 25% gives an estimated total of 120
                    // s, so 90 s remain ("01:30").
                    var estimatedTotal = TimeSpan.FromMilliseconds(elapsed.TotalMilliseconds * 100 / progress);
                    var remaining = estimatedTotal - elapsed;
                    
                    // At 100% the remaining time is zero, so the placeholder is shown instead of
                    // "00:00".
                    if (remaining.TotalSeconds > 0)
                    {
                        ETAText.Text = FormatTime(remaining);
                    }
                    else
                    {
                        ETAText.Text = "Calculando...";
                    }
                }
                else
                {
                    ETAText.Text = "Calculando...";
                }
            });
        }

        /// <summary>
        /// Shows integrity-check progress after downloads. At 100 it hides the spinner and chooses
        /// the final status from keywords in the service's message, falling back to the raw
        /// message.
        /// </summary>
        private void OnPostDownloadVerification(int progress, string status)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Value = progress;
                StatusText.Text = "🔍 Verificando integridade dos arquivos...";
                
                if (progress > 0 && progress < 100)
                {
                    VerificationInfoPanel.Visibility = Visibility.Visible;
                    DownloadInfoPanel.Visibility = Visibility.Collapsed;
                    VerificationProgressText.Text = $"{progress}% verificado";
                    VerificationDetailsText.Text = status;
                }
                else if (progress == 100)
                {
                    VerificationInfoPanel.Visibility = Visibility.Collapsed;
                    
                    // The order of these checks matters: a message mentioning corrupted files is
                    // shown as-is with a repair icon, even if it also contains one of the later
                    // phrases.
                    if (status.Contains("corrompidos"))
                    {
                        StatusText.Text = $"🔧 {status}";
                    }
                    else if (status.Contains("Verificação concluída"))
                    {
                        StatusText.Text = "✅ Verificação concluída com sucesso!";
                    }
                    else if (status.Contains("Correção concluída"))
                    {
                        StatusText.Text = "✅ Correção de arquivos concluída!";
                    }
                    else
                    {
                        StatusText.Text = status;
                    }
                }
            });
        }
        #endregion
        
        /// <summary>
        /// Marks the window title when running elevated. Otherwise it only logs whether the app's
        /// AppData folder is writable. Any exception is logged and startup goes on.
        /// </summary>
        private void CheckAdministratorStatus()
        {
            try
            {
                var permissionService = new PermissionService();
                
                if (permissionService.IsRunningAsAdministrator())
                {
                    // Running with admin - show indicator
                    Title = "NorveRio Launcher (Administrador)";
                    Console.WriteLine("[SECURITY] Executando como Administrador");
                }
                else
                {
                    Console.WriteLine("[SECURITY] Executando como usuário padrão");
                    
                    // Check if we can at least write to our app directory
                    var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NorveRioLauncher");
                    // The result only produces a console warning; nothing in the window changes.
                    if (!permissionService.CanWriteToDirectory(appDataPath))
                    {
                        Console.WriteLine("[WARNING] Sem permissões de escrita em AppData - pode precisar de elevação");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[ERROR] Erro ao verificar status de administrador: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Loads the news into the view model, keeping at most the first five items. It is started
        /// from the constructor, the timer, hub pushes and RefreshNews. On failure it keeps any
        /// items already shown and moves the timer to the next retry delay.
        /// </summary>
        private async void LoadNewsAsync()
        {
            try
            {
                Console.WriteLine("[NEWS] 🔄 Carregando notícias do servidor...");
                
                // Mostrar indicador de sync se já tem notícias
                if (_newsViewModel.NewsItems.Count > 0)
                {
                    _newsViewModel.IsSyncing = true;
                }
                else
                {
                    _newsViewModel.IsLoading = true;
                    _newsViewModel.HasNews = false;
                }
                
                // Called from the UI thread, so the code after this await resumes there and the
                // Dispatcher.Invoke below runs inline.
                var newsList = await _newsService.GetNewsAsync();
                System.Console.WriteLine($"[NEWS] ✅ Recebidos {newsList.Count} itens de notícias");
                
                // Reset retry counter on success
                _newsRetryCount = 0;
                // Any success puts the timer back on the normal five-minute cycle, whatever retry
                // delay was in use.
                _newsRefreshTimer.Interval = TimeSpan.FromMinutes(5); // Voltar para intervalo normal
                System.Console.WriteLine("[NEWS] ⏱️ Timer resetado para intervalo normal (5 minutos)");
                
                Dispatcher.Invoke(() =>
                {
                    // The list is cleared and refilled in one dispatcher call, so bindings never
                    // see it half-filled.
                    _newsViewModel.NewsItems.Clear();
                    var firstNews = newsList.Take(5).ToList(); // Mostrar apenas as 5 primeiras notícias
                    foreach (var news in firstNews)
                    {
                        _newsViewModel.NewsItems.Add(news);
                    }
                    _newsViewModel.IsLoading = false;
                    _newsViewModel.IsSyncing = false;
                    // An empty response leaves HasNews false, so the "no news" state shows.
                    _newsViewModel.HasNews = _newsViewModel.NewsItems.Count > 0;
                    System.Console.WriteLine($"[NEWS] 📰 {_newsViewModel.NewsItems.Count} notícias carregadas na UI");
                });
            }
            catch (Exception ex)
            {
                System.Console.WriteLine($"[NEWS] ❌ Erro ao carregar notícias: {ex.Message}");
                Dispatcher.Invoke(() =>
                {
                    _newsViewModel.IsLoading = false;
                    _newsViewModel.IsSyncing = false;
                    // Se não tem notícias e houve erro, mostrar estado sem notícias
                    if (_newsViewModel.NewsItems.Count == 0)
                    {
                        _newsViewModel.HasNews = false;
                    }
                    
                    // Implement retry logic
                    if (_newsRetryCount < _retryIntervals.Length - 1)
                    {
                        var retryInterval = _retryIntervals[_newsRetryCount];
                        _newsRetryCount++;
                        _newsRefreshTimer.Interval = TimeSpan.FromSeconds(retryInterval);
                        System.Console.WriteLine($"[NEWS] 🔁 Retry {_newsRetryCount}/{_retryIntervals.Length - 1} - próxima tentativa em {retryInterval}s");
                    }
                    else
                    {
                        // Max retries reached, try again at max interval
                        var maxInterval = _retryIntervals[_retryIntervals.Length - 1];
                        _newsRefreshTimer.Interval = TimeSpan.FromSeconds(maxInterval);
                        System.Console.WriteLine($"[NEWS] ⚠️ Max retries atingido - tentando novamente a cada {maxInterval}s");
                    }
                });
            }
        }

        /// <summary>
        /// Opens a clicked news item's link in the default browser. The element's Tag must hold the
        /// NewsItem, and only absolute http or https URLs are opened. Any other link is ignored
        /// without a message, and launch errors are only logged.
        /// </summary>
        private void NewsItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement element && 
                element.Tag is NewsItem newsItem && 
                !string.IsNullOrEmpty(newsItem.LinkUrl) &&
                Uri.TryCreate(newsItem.LinkUrl, UriKind.Absolute, out var linkUri) &&
                (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = newsItem.LinkUrl,
                        UseShellExecute = true
                    });
                    Console.WriteLine($"[NEWS] Opened link: {newsItem.LinkUrl}");
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[NEWS] Error opening link: {ex.Message}");
                }
            }
        }
        
        #region Client Selection Methods
        
        /// <summary>
        /// Restores the saved client choice, defaulting to ClassicUO when none is stored, then
        /// refreshes the button highlight, the status labels and Play. Errors are only logged,
        /// leaving the default selection in place.
        /// </summary>
        private async void LoadClientSelection()
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                _selectedClient = settings.SelectedClientType ?? "ClassicUO";
                
                // Update UI to show selected client
                UpdateClientSelectionUI();
                UpdateClientStatus();
                CheckIfCanPlay();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[CLIENT] Error loading client selection: {ex.Message}");
            }
        }
        
        /// <summary>
        /// Highlights the selected client's button. Any value other than "ClassicUO" highlights
        /// TazUO. FindResource throws if one of the four brushes is not defined in the window's
        /// resources.
        /// </summary>
        private void UpdateClientSelectionUI()
        {
            Dispatcher.Invoke(() =>
            {
                // Update button appearance based on selection
                var defaultBrush = (System.Windows.Media.Brush)FindResource("ClassicUOButtonBrush");
                var selectedBrush = (System.Windows.Media.Brush)FindResource("ClassicUOButtonSelectedBrush");
                var tazuoBrush = (System.Windows.Media.Brush)FindResource("TazUOButtonBrush");
                var tazuoSelectedBrush = (System.Windows.Media.Brush)FindResource("TazUOButtonSelectedBrush");
                
                if (_selectedClient == "ClassicUO")
                {
                    ClassicUOButton.Background = selectedBrush;
                    TazUOButton.Background = tazuoBrush;
                }
                else
                {
                    ClassicUOButton.Background = defaultBrush;
                    TazUOButton.Background = tazuoSelectedBrush;
                }
            });
        }
        
        /// <summary>
        /// Sets each client's label to configured or not configured. It uses the same path order as
        /// CheckIfCanPlay, but returns null when GamePath is empty, so that case counts as not
        /// configured.
        /// </summary>
        private async void UpdateClientStatus()
        {
            try
            {
                var settings = await _settingsService.LoadSettingsAsync();
                
                Dispatcher.Invoke(() =>
                {
                    // Check ClassicUO status
                    var classicUOPath = !string.IsNullOrEmpty(settings.ClassicUOPath) && File.Exists(settings.ClassicUOPath)
                        ? settings.ClassicUOPath
                        : (!string.IsNullOrEmpty(settings.GamePath) 
                            ? Path.Combine(settings.GamePath, "Game", "ClassicUO", "ClassicUO.exe")
                            : null);
                    
                    // Only the file's existence is checked; a null or empty path counts as not
                    // configured.
                    if (!string.IsNullOrEmpty(classicUOPath) && File.Exists(classicUOPath))
                    {
                        ClassicUOStatus.Text = "Configurado ✓";
                        ClassicUOStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(144, 238, 144)); // Light green
                    }
                    else
                    {
                        ClassicUOStatus.Text = "Não configurado";
                        ClassicUOStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(255, 107, 107)); // Red/orange
                    }
                    
                    // Check TazUO status
                    var tazuoPath = !string.IsNullOrEmpty(settings.TazUOPath) && File.Exists(settings.TazUOPath)
                        ? settings.TazUOPath
                        : (!string.IsNullOrEmpty(settings.GamePath) 
                            ? Path.Combine(settings.GamePath, "Game", "TazUO", "TazUO", "TazUO.exe")
                            : null);
                    
                    if (!string.IsNullOrEmpty(tazuoPath) && File.Exists(tazuoPath))
                    {
                        TazUOStatus.Text = "Configurado ✓";
                        TazUOStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(144, 238, 144)); // Light green
                    }
                    else
                    {
                        TazUOStatus.Text = "Não configurado";
                        TazUOStatus.Foreground = new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(255, 107, 107)); // Red/orange
                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[CLIENT] Error updating client status: {ex.Message}");
            }
        }
        
        /// <summary>
        /// The field and highlight change before the settings write, so the UI responds at once.
        /// The whole settings object is loaded, changed and saved back, and then Play is re-checked
        /// for the new client.
        /// </summary>
        private async void ClassicUOButton_Click(object sender, RoutedEventArgs e)
        {
            _selectedClient = "ClassicUO";
            UpdateClientSelectionUI();
            
            // Save selection
            var settings = await _settingsService.LoadSettingsAsync();
            settings.SelectedClientType = "ClassicUO";
            await _settingsService.SaveSettingsAsync(settings);
            
            Console.WriteLine("[CLIENT] Selected ClassicUO");
            
            // Check if can play with selected client
            CheckIfCanPlay();
        }
        
        /// <summary>
        /// Same sequence as the ClassicUO handler: set the field, highlight, save the selection,
        /// then re-check Play.
        /// </summary>
        private async void TazUOButton_Click(object sender, RoutedEventArgs e)
        {
            _selectedClient = "TazUO";
            UpdateClientSelectionUI();
            
            // Save selection
            var settings = await _settingsService.LoadSettingsAsync();
            settings.SelectedClientType = "TazUO";
            await _settingsService.SaveSettingsAsync(settings);
            
            Console.WriteLine("[CLIENT] Selected TazUO");
            
            // Check if can play with selected client
            CheckIfCanPlay();
        }
        
        /// <summary>
        /// Hover feedback that slightly dims the client button; MouseLeave restores full opacity.
        /// </summary>
        private void ClientButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is Button button)
            {
                button.Opacity = 0.9;
            }
        }
        
        private void ClientButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is Button button)
            {
                button.Opacity = 1.0;
            }
        }

        /// <summary>
        /// Opens a hyperlink's target in the default handler. Handled is set whether or not the
        /// launch succeeds, which stops any further handling of the navigation.
        /// </summary>
        private void ExternalLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[LINK] Falha ao abrir {e.Uri}: {ex.Message}");
            }
            e.Handled = true;
        }
        #endregion
    }
}
