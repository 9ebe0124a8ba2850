using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using UOLauncher.Shared.Clients;
using UOLauncher.Shared.GameClients;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;

namespace UOLauncher.Shared.ViewModels;

/// <summary>
/// The launcher's main window: client choice, play, verify/download with its progress, settings and news.
/// Port of the WPF client's MainWindow; panels shown or hidden there are IsVerifying/IsDownloading here.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    private const string ConfiguredBrush = "#90EE90"; // Light green
    private const string NotConfiguredBrush = "#FF6B6B"; // Red/orange

    private readonly UpdateService _updateService;
    private readonly ISettingsService _settingsService;
    private readonly AuthService _authService;
    private readonly IPlatformService _platform;
    private readonly IPermissionService _permissionService;
    private readonly IUserNotifier _notifier;
    private readonly IUiDispatcher _dispatcher;
    private readonly ISettingsDialog _settingsDialog;
    private readonly ClientCatalogService _clientCatalog;
    private readonly ClientLauncher _clientLauncher;

    // Download tracking
    private DateTime _downloadStartTime;
    private long _totalBytesToDownload = 0;
    private long _bytesDownloadedTotal = 0;
    private int _filesDownloaded = 0;
    private int _totalFiles = 0;
    private readonly object _downloadLock = new object();

    // Client selection
    private string _selectedClient = KnownGameClients.ClassicUO;

    // Play starts disabled, as the WPF client's PlayButton does, until CheckIfCanPlayAsync finds the client.
    private bool _canPlay;

    [ObservableProperty]
    private string _title = "NorveRio Launcher";

    [ObservableProperty]
    private string _classicUOStatus = "Não configurado";

    [ObservableProperty]
    private string _classicUOStatusBrush = "White";

    [ObservableProperty]
    private string _tazUOStatus = "Não configurado";

    [ObservableProperty]
    private string _tazUOStatusBrush = "White";

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private string _statusText = "🔍 Verificando status do jogo...";

    [ObservableProperty]
    private bool _isVerifying;

    [ObservableProperty]
    private string _verificationDetails = string.Empty;

    [ObservableProperty]
    private string _verificationProgress = string.Empty;

    [ObservableProperty]
    private bool _isDownloading;

    [ObservableProperty]
    private string _downloadSpeed = "0 MB/s";

    [ObservableProperty]
    private string _downloadEta = "Calculando...";

    [ObservableProperty]
    private string _progressText = "0 / 0 arquivos";

    public NewsViewModel News { get; }

    // Anything other than "ClassicUO" is shown as TazUO selected.
    public bool IsClassicUOSelected => _selectedClient == KnownGameClients.ClassicUO;
    public bool IsTazUOSelected => _selectedClient != KnownGameClients.ClassicUO;

    /// <summary>Raised when the game was started and the settings ask to close the launcher.</summary>
    public event Action? CloseRequested;

    /// <summary>Raised after the settings dialog saved the settings.</summary>
    public event Action? SettingsSaved;

    public MainViewModel(
        UpdateService updateService,
        ISettingsService settingsService,
        AuthService authService,
        IPlatformService platform,
        IPermissionService permissionService,
        IUserNotifier notifier,
        IUiDispatcher dispatcher,
        ISettingsDialog settingsDialog,
        ClientCatalogService clientCatalog,
        ClientLauncher clientLauncher,
        NewsViewModel news)
    {
        _updateService = updateService;
        _settingsService = settingsService;
        _authService = authService;
        _platform = platform;
        _permissionService = permissionService;
        _notifier = notifier;
        _dispatcher = dispatcher;
        _settingsDialog = settingsDialog;
        _clientCatalog = clientCatalog;
        _clientLauncher = clientLauncher;
        News = news;

        // Configurar eventos de progresso; they come on background threads.
        _updateService.OnVerificationProgress += (progress, status) => _dispatcher.Post(() => OnVerificationProgress(progress, status));
        _updateService.OnDownloadStarted += (totalBytes, totalFiles) => _dispatcher.Post(() => StartDownload(totalBytes, totalFiles));
        _updateService.OnDownloadProgress += (progress, fileName, speed) => _dispatcher.Post(() => OnDownloadProgress(progress, fileName, speed));
        _updateService.OnDownloadStats += (bytesDone, bytesTotal, _, filesRemaining) =>
            _dispatcher.Post(() => UpdateDownloadInfo(bytesDone, bytesTotal, _totalFiles - filesRemaining, _totalFiles));
        _updateService.OnPostDownloadVerification += (progress, status) => _dispatcher.Post(() => OnPostDownloadVerification(progress, status));
    }

    /// <summary>
    /// What the WPF client's window did when it opened: admin check, authentication, client choice and status,
    /// whether the game can start, the news, and the verification when AutoCheckUpdates is set.
    /// Runs once; the window raises Opened again when it comes back from the tray.
    /// </summary>
    public Task InitializeAsync() => _initialization ??= InitializeOnceAsync();

    private Task? _initialization;

    private async Task InitializeOnceAsync()
    {
        CheckAdministratorStatus();

        // Configurar autenticação antes de qualquer coisa
        await ConfigureAuthenticationAsync();

        // Carregar seleção de cliente
        await LoadClientSelectionAsync();

        Console.WriteLine("[DEBUG] MainWindow - Verificando se pode jogar");
        await CheckIfCanPlayAsync();

        // Carregar notícias e conectar ao hub de notícias, sem esperar por elas para verificar
        var news = News.StartAsync();

        var settings = await _settingsService.LoadSettingsAsync();
        if (settings.AutoCheckUpdates)
        {
            await VerifyCommand.ExecuteAsync(null);
        }
        await news;
    }

    private async Task CheckIfCanPlayAsync()
    {
        // Verificar se o jogo está instalado e se o cliente selecionado pode ser executado
        var settings = await _settingsService.LoadSettingsAsync();
        if (!string.IsNullOrEmpty(settings.GamePath) && Directory.Exists(settings.GamePath))
        {
            // Null for a client the catalog does not know, which keeps Play disabled.
            var executablePath = await _clientCatalog.ResolveExecutablePathAsync(_selectedClient, settings);

            SetCanPlay(!string.IsNullOrEmpty(executablePath) && File.Exists(executablePath));

            if (_canPlay)
            {
                StatusText = $"✅ {_selectedClient} pronto para jogar!";
            }
            else
            {
                StatusText = $"⚠️ {_selectedClient} não encontrado. Configure nas opções.";
            }
        }
        else
        {
            StatusText = "⚠️ Configure o caminho do jogo primeiro.";
        }
    }

    private void SetCanPlay(bool canPlay)
    {
        _canPlay = canPlay;
        PlayCommand.NotifyCanExecuteChanged();
    }

    private bool CanPlay() => _canPlay;

    private async Task ConfigureAuthenticationAsync()
    {
        try
        {
            Console.WriteLine("[AUTH] 🔐 Configurando token JWT fixo...");
            await _authService.ConfigureAuthenticationAsync();
        }
        catch (Exception)
        {
            Console.WriteLine($"[AUTH] ❌ Erro de autenticação");
            StatusText = "❌ Erro de configuração";
        }
    }

    [RelayCommand]
    private async Task OpenSettingsAsync()
    {
        if (await _settingsDialog.ShowAsync())
        {
            // Settings were saved, invalidate cache and refresh game path status
            _settingsService.InvalidateCache();
            await CheckIfCanPlayAsync();
            SettingsSaved?.Invoke();
        }
    }

    [RelayCommand(CanExecute = nameof(CanPlay))]
    private async Task PlayAsync()
    {
        try
        {
            var settings = await _settingsService.LoadSettingsAsync();

            // Existence is checked again at click time because the files may have changed since
            // CheckIfCanPlayAsync ran.
            if (string.IsNullOrEmpty(settings.GamePath))
            {
                await _notifier.ShowWarningAsync("Erro", "Configure o caminho do jogo primeiro.");
                return;
            }

            // Determine which client to launch based on selection
            var executablePath = await _clientCatalog.ResolveExecutablePathAsync(_selectedClient, settings);

            if (string.IsNullOrEmpty(executablePath) || !File.Exists(executablePath))
            {
                await _notifier.ShowErrorAsync("Erro", $"{_selectedClient}.exe não encontrado. Configure o caminho nas configurações.");
                return;
            }

            _clientLauncher.Launch(executablePath);
            Console.WriteLine($"[GAME] Started {_selectedClient} from {executablePath}");

            // Check if launcher should close after game starts
            if (settings.CloseAfterLaunch)
            {
                // Close is asked only after the start has returned. If the start throws, the
                // launcher stays open and shows the error.
                CloseRequested?.Invoke();
            }
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync("Erro", $"Erro ao iniciar o jogo: {ex.Message}");
        }
    }

    /// <summary>
    /// The command is disabled while it runs, as the WPF client disabled the Verify button.
    /// </summary>
    [RelayCommand]
    private async Task VerifyAsync()
    {
        try
        {
            Console.WriteLine("[DEBUG] VerifyButton_Click - Iniciando");
            ResetDownloadInfo();
            StatusText = "🔐 Configurando autenticação...";

            // Configurar autenticação primeiro
            var authSuccess = await _authService.ConfigureAuthenticationAsync();
            if (!authSuccess)
            {
                StatusText = "❌ Falha na autenticação";
                return;
            }

            // Show spinning circle and verification details
            IsVerifying = true;
            IsDownloading = false;
            StatusText = "🔍 Iniciando verificação...";
            Progress = 0;

            // Set initial verification state
            VerificationDetails = "Conectando ao servidor...";
            VerificationProgress = "Preparando verificação...";

            // This start time drives the ETA in OnDownloadProgress for the whole
            // verify-and-download run. StartDownload may reset it.
            _downloadStartTime = DateTime.Now;

            var hasUpdates = await _updateService.CheckForUpdatesAsync();

            if (hasUpdates)
            {
                StatusText = "📥 Iniciando downloads...";
                var downloadOk = await _updateService.DownloadFilesAsync();

                if (downloadOk)
                {
                    StatusText = "✅ Atualização concluída com sucesso!";
                    Progress = 100;

                    // Auto-detect client paths after successful download
                    await AutoDetectAndUpdateClientPaths();
                    await CheckIfCanPlayAsync();
                }
                else
                {
                    StatusText = "❌ Erro durante o download";
                    Progress = 0;
                }
            }
            else
            {
                StatusText = "✅ Todos os arquivos estão atualizados!";
                Progress = 100;

                // Auto-detect client paths even when files are updated
                await AutoDetectAndUpdateClientPaths();
                await CheckIfCanPlayAsync();
            }
        }
        catch (Exception ex)
        {
            StatusText = $"❌ Erro: {ex.Message}";
            Progress = 0;
        }
        finally
        {
            // Hide download info panel after process completes
            IsVerifying = false;
            IsDownloading = false;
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

            var detected = await _settingsService.AutoDetectClientPathsAsync();
            if (detected)
            {
                Console.WriteLine("[AUTO-DETECT] ✅ Clientes detectados e configurados automaticamente");
                // Invalidate settings cache to reflect the changes
                _settingsService.InvalidateCache();
                // Update client status in UI
                await UpdateClientStatusAsync();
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

    private void UpdateDownloadInfo(long bytesDownloaded, long totalBytes, int filesCompleted, int totalFiles)
    {
        // The lock keeps the four counters consistent with StartDownload, which writes them under
        // the same lock.
        lock (_downloadLock)
        {
            _bytesDownloadedTotal = bytesDownloaded;
            _totalBytesToDownload = totalBytes;
            _filesDownloaded = filesCompleted;
            _totalFiles = totalFiles;

            // Calcular velocidade baseada no total baixado
            var elapsed = DateTime.Now - _downloadStartTime;
            // Speed is the average since _downloadStartTime, not an instant rate. The one-second
            // floor keeps a tiny elapsed time from giving a huge first reading.
            // Example: 50 MB after 20 s gives 2.5 MB/s; with 100 MB left the ETA is 100 / 2.5 = 40 s,
            // shown as "00:40".
            if (elapsed.TotalSeconds > 1)
            {
                // Velocidade total baseada no tempo decorrido
                var speedBytesPerSecond = _bytesDownloadedTotal / elapsed.TotalSeconds;
                DownloadSpeed = FormatSpeed(speedBytesPerSecond);

                // Calcular ETA baseado na velocidade atual
                var remainingBytes = _totalBytesToDownload - _bytesDownloadedTotal;
                if (speedBytesPerSecond > 0)
                {
                    var remainingSeconds = remainingBytes / speedBytesPerSecond;
                    DownloadEta = FormatTime(TimeSpan.FromSeconds(remainingSeconds));
                }
                else
                {
                    DownloadEta = "Calculando...";
                }
            }
            else
            {
                // Início do download
                DownloadSpeed = "0 MB/s";
                DownloadEta = "Calculando...";
            }

            // Atualizar progresso dos arquivos
            ProgressText = $"{_filesDownloaded} / {_totalFiles} arquivos";
        }
    }

    private void StartDownload(long totalBytes, int totalFiles)
    {
        lock (_downloadLock)
        {
            // This resets the baseline for the average-speed calculation in UpdateDownloadInfo.
            _downloadStartTime = DateTime.Now;
            _totalBytesToDownload = totalBytes;
            _totalFiles = totalFiles;
            _bytesDownloadedTotal = 0;
            _filesDownloaded = 0;

            IsDownloading = true;
            DownloadSpeed = "0 MB/s";
            DownloadEta = "Calculando...";
            ProgressText = $"0 / {totalFiles} arquivos";
        }
    }

    private static string FormatSpeed(double bytesPerSecond)
    {
        // 1048576 is 1024 × 1024. Example: 1572864 B/s shows as "1.5 MB/s", and 2048 B/s as
        // "2.0 KB/s".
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

    private static string FormatTime(TimeSpan timeSpan)
    {
        // Hours are shown only from one hour up. Example: 3725 s gives "01:02:05", and 125 s
        // gives "02:05".
        if (timeSpan.TotalHours >= 1)
        {
            return $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
        }
        else
        {
            return $"{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
        }
    }

    private void ResetDownloadInfo()
    {
        _bytesDownloadedTotal = 0;
        _totalBytesToDownload = 0;
        _filesDownloaded = 0;
        _totalFiles = 0;

        DownloadSpeed = "0 MB/s";
        DownloadEta = "Calculando...";
        // _totalFiles was just set to 0, so this always shows "0 / 0 arquivos".
        ProgressText = $"0 / {_totalFiles} arquivos";
    }

    private void OnVerificationProgress(int progress, string status)
    {
        Progress = progress;
        StatusText = status;

        // Show spinner panel during verification
        if (progress > 0 && progress < 100)
        {
            IsVerifying = true;
            IsDownloading = false;

            if (status.Contains("Verificando arquivos..."))
            {
                // Parse file count from status message
                var parts = status.Split(' ');
                if (parts.Length >= 3)
                {
                    // The file count is taken as the last space-separated word of the status
                    // text. If UpdateService changes the wording of that message, this shows the
                    // wrong word.
                    var fileCount = parts[parts.Length - 1];
                    VerificationProgress = $"{fileCount} arquivos verificados";
                    VerificationDetails = "🔍 Verificando integridade e comparando hashes...";
                }
            }
            else
            {
                VerificationProgress = $"{progress}% concluído";
                VerificationDetails = status;
            }
        }
        else if (progress == 100)
        {
            // Hide spinner when verification completes
            IsVerifying = false;
        }
    }

    private void OnDownloadProgress(int progress, string fileName, string speed)
    {
        Progress = progress;
        StatusText = $"📥 Baixando: {fileName}";

        // Show download panel during downloads
        IsDownloading = true;
        DownloadSpeed = speed;

        if (progress > 0)
        {
            var elapsed = DateTime.Now - _downloadStartTime;
            // Projects total time from the share done so far. Example: 40 s elapsed at 20% gives
            // 40 × 100 / 20 = 200 s in total, so 160 s remain and "02:40" is shown.
            var estimatedTotal = TimeSpan.FromMilliseconds(elapsed.TotalMilliseconds * 100 / progress);
            var remaining = estimatedTotal - elapsed;

            if (remaining.TotalSeconds > 0)
            {
                DownloadEta = FormatTime(remaining);
            }
            else
            {
                DownloadEta = "Calculando...";
            }
        }
        else
        {
            DownloadEta = "Calculando...";
        }
    }

    private void OnPostDownloadVerification(int progress, string status)
    {
        Progress = progress;
        StatusText = "🔍 Verificando integridade dos arquivos...";

        if (progress > 0 && progress < 100)
        {
            IsVerifying = true;
            IsDownloading = false;
            VerificationProgress = $"{progress}% verificado";
            VerificationDetails = status;
        }
        else if (progress == 100)
        {
            IsVerifying = false;

            // The final status text is sorted by its wording, so these substrings must match what
            // UpdateService sends.
            if (status.Contains("corrompidos"))
            {
                StatusText = $"🔧 {status}";
            }
            else if (status.Contains("Verificação concluída"))
            {
                StatusText = "✅ Verificação concluída com sucesso!";
            }
            else if (status.Contains("Correção concluída"))
            {
                StatusText = "✅ Correção de arquivos concluída!";
            }
            else
            {
                StatusText = status;
            }
        }
    }

    private void CheckAdministratorStatus()
    {
        try
        {
            // Elevation changes only the title and the log; the launcher runs either way.
            if (_platform.IsRunningAsAdministrator())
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
                if (!_permissionService.CanWriteToDirectory(appDataPath))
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

    private async Task LoadClientSelectionAsync()
    {
        try
        {
            var settings = await _settingsService.LoadSettingsAsync();
            // A missing stored choice falls back to ClassicUO, matching the field's initial value.
            _selectedClient = settings.SelectedClientType ?? KnownGameClients.ClassicUO;

            // Update UI to show selected client
            UpdateClientSelectionUI();
            await UpdateClientStatusAsync();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[CLIENT] Error loading client selection: {ex.Message}");
        }
    }

    private void UpdateClientSelectionUI()
    {
        OnPropertyChanged(nameof(IsClassicUOSelected));
        OnPropertyChanged(nameof(IsTazUOSelected));
    }

    private async Task UpdateClientStatusAsync()
    {
        try
        {
            var settings = await _settingsService.LoadSettingsAsync();

            // Check ClassicUO status
            var classicUOPath = await _clientCatalog.ResolveExecutablePathAsync(KnownGameClients.ClassicUO, settings);
            if (!string.IsNullOrEmpty(classicUOPath) && File.Exists(classicUOPath))
            {
                ClassicUOStatus = "Configurado ✓";
                ClassicUOStatusBrush = ConfiguredBrush;
            }
            else
            {
                ClassicUOStatus = "Não configurado";
                ClassicUOStatusBrush = NotConfiguredBrush;
            }

            // Check TazUO status
            var tazuoPath = await _clientCatalog.ResolveExecutablePathAsync(KnownGameClients.TazUO, settings);
            if (!string.IsNullOrEmpty(tazuoPath) && File.Exists(tazuoPath))
            {
                TazUOStatus = "Configurado ✓";
                TazUOStatusBrush = ConfiguredBrush;
            }
            else
            {
                TazUOStatus = "Não configurado";
                TazUOStatusBrush = NotConfiguredBrush;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[CLIENT] Error updating client status: {ex.Message}");
        }
    }

    [RelayCommand]
    private Task SelectClassicUOAsync() => SelectClientAsync(KnownGameClients.ClassicUO);

    [RelayCommand]
    private Task SelectTazUOAsync() => SelectClientAsync(KnownGameClients.TazUO);

    private async Task SelectClientAsync(string client)
    {
        // The field is set before the first await so that clicks and status checks in the
        // meantime already see the new choice.
        _selectedClient = client;
        UpdateClientSelectionUI();

        // Save selection
        var settings = await _settingsService.LoadSettingsAsync();
        settings.SelectedClientType = client;
        await _settingsService.SaveSettingsAsync(settings);

        Console.WriteLine($"[CLIENT] Selected {client}");

        // Check if can play with selected client
        await CheckIfCanPlayAsync();
    }

    [RelayCommand]
    private void OpenUrl(string url)
    {
        try
        {
            _platform.OpenUrl(url);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[LINK] Falha ao abrir {url}: {ex.Message}");
        }
    }
}
