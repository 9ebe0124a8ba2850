using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using UOLauncher.Shared.GameClients;
using UOLauncher.Shared.Platform;
using UOLauncher.Shared.Services;

namespace UOLauncher.Shared.ViewModels;

/// <summary>
/// The settings window, field by field. Port of the per-field part of the WPF client's
/// SettingsViewModel; dialogs go through IFilePickerService and IUserNotifier, colours are colour names.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
    private readonly ISettingsService _settingsService;
    private readonly IFilePickerService _filePicker;
    private readonly IUserNotifier _notifier;
    private readonly IPlatformService _platform;
    private readonly HttpClient? _connectionTestClient;

    [ObservableProperty]
    private bool _isTestingConnection;

    [ObservableProperty]
    private string gamePath = string.Empty;

    [ObservableProperty]
    private string gamePathStatus = "Nenhum caminho selecionado";

    [ObservableProperty]
    private string gamePathStatusColor = "Orange";

    [ObservableProperty]
    private string serverName = "Servidor UO";

    [ObservableProperty]
    private string serverUrl = "http://localhost:5002";

    [ObservableProperty]
    private string connectionStatus = "Não testado";

    [ObservableProperty]
    private string connectionStatusColor = "Gray";

    [ObservableProperty]
    private bool autoCheckUpdates = true;

    [ObservableProperty]
    private bool closeAfterLaunch = true;

    [ObservableProperty]
    private bool minimizeToTray;

    [ObservableProperty]
    private string classicUOPath = string.Empty;

    [ObservableProperty]
    private string classicUOStatus = "Não configurado";

    [ObservableProperty]
    private string classicUOStatusColor = "Orange";

    [ObservableProperty]
    private string tazUOPath = string.Empty;

    [ObservableProperty]
    private string tazUOStatus = "Não configurado";

    [ObservableProperty]
    private string tazUOStatusColor = "Orange";

    public bool IsTraySupported => _platform.IsTraySupported;

    /// <summary>
    /// The argument is true after a successful save and false on cancel.
    /// </summary>
    public event Action<bool>? CloseRequested;

    /// <summary>
    /// connectionTestClient is null in the program: the connection test then makes its own client.
    /// </summary>
    public SettingsViewModel(
        ISettingsService settingsService,
        IFilePickerService filePicker,
        IUserNotifier notifier,
        IPlatformService platform,
        HttpClient? connectionTestClient)
    {
        _settingsService = settingsService;
        _filePicker = filePicker;
        _notifier = notifier;
        _platform = platform;
        _connectionTestClient = connectionTestClient;

        LoadSettings();
    }

    /// <summary>
    /// Copies the stored settings into the bound properties and refreshes all three status labels.
    /// </summary>
    private void LoadSettings()
    {
        try
        {
            var settings = _settingsService.GetSettings();

            // These null fallbacks match the field initializers, so a stored null shows the same
            // defaults as a fresh screen.
            GamePath = settings.GamePath ?? string.Empty;
            ServerName = settings.ServerName ?? "Servidor UO";
            ServerUrl = settings.ServerUrl ?? "http://localhost:5002";
            AutoCheckUpdates = settings.AutoCheckUpdates;
            CloseAfterLaunch = settings.CloseAfterLaunch;
            MinimizeToTray = settings.MinimizeToTray;
            ClassicUOPath = settings.ClassicUOPath ?? string.Empty;
            TazUOPath = settings.TazUOPath ?? string.Empty;

            ValidateGamePath();
            ValidateClassicUOPath();
            ValidateTazUOPath();
        }
        catch (Exception ex)
        {
            // A load failure is reported in the game path status because this runs from the
            // constructor, before any dialog or status bar is in use.
            GamePathStatus = $"Erro ao carregar configurações: {ex.Message}";
            GamePathStatusColor = "Red";
        }
    }

    [RelayCommand]
    private async Task BrowseGamePathAsync()
    {
        try
        {
            // Preselecting a folder that no longer exists is skipped, so the picker falls back to
            // its own start location.
            var startFolder = !string.IsNullOrEmpty(GamePath) && Directory.Exists(GamePath) ? GamePath : null;

            var selectedPath = await _filePicker.PickFolderAsync("Selecione a pasta onde o jogo UO está instalado", startFolder);
            if (selectedPath != null)
            {
                GamePath = selectedPath;
                ValidateGamePath();
            }
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync("Erro", $"Erro ao selecionar pasta: {ex.Message}");
        }
    }

    [RelayCommand]
    private async Task BrowseClassicUOAsync()
    {
        var selectedPath = await BrowseClientExecutableAsync(KnownGameClients.ClassicUO, ClassicUOPath);
        if (selectedPath != null)
        {
            ClassicUOPath = selectedPath;
            ValidateClassicUOPath();
        }
    }

    [RelayCommand]
    private async Task BrowseTazUOAsync()
    {
        var selectedPath = await BrowseClientExecutableAsync(KnownGameClients.TazUO, TazUOPath);
        if (selectedPath != null)
        {
            TazUOPath = selectedPath;
            ValidateTazUOPath();
        }
    }

    /// <summary>
    /// Opens the file picker for a client's executable; null when nothing was chosen.
    /// </summary>
    private async Task<string?> BrowseClientExecutableAsync(string clientId, string currentPath)
    {
        try
        {
            // Executable name and folder under the game folder, e.g. Game/ClassicUO/ClassicUO.exe
            // on Windows and Game/TazUO/TazUO/TazUO elsewhere.
            var profile = KnownGameClients.ForPlatform(_platform.PlatformId).First(c => c.Id == clientId);
            string? startFolder = null;

            // Define diretório inicial baseado no caminho atual ou na pasta do jogo
            if (!string.IsNullOrEmpty(currentPath) && File.Exists(currentPath))
            {
                // An existing executable takes priority over the game-folder guess, so browsing
                // again reopens where the last choice was.
                startFolder = Path.GetDirectoryName(currentPath);
            }
            else if (!string.IsNullOrEmpty(GamePath) && Directory.Exists(GamePath))
            {
                // The client's own folder under the game folder, and only if that folder exists;
                // otherwise the picker keeps its own default.
                var clientFolder = Path.Combine(GamePath, Path.GetDirectoryName(profile.ExecutablePath)!);
                if (Directory.Exists(clientFolder))
                {
                    startFolder = clientFolder;
                }
            }

            return await _filePicker.PickFileAsync($"Selecione o executável do {clientId}", startFolder, Path.GetFileName(profile.ExecutablePath));
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync("Erro", $"Erro ao selecionar executável: {ex.Message}");
            return null;
        }
    }

    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        // Without a given client, one of its own is made for this test, as the WPF client does.
        var ownClient = _connectionTestClient == null ? new HttpClient() : null;
        try
        {
            IsTestingConnection = true;

            var httpClient = _connectionTestClient ?? ownClient!;
            if (ownClient != null)
            {
                // A server that does not answer within 10 seconds is reported as a timeout rather
                // than leaving the busy state on indefinitely.
                ownClient.Timeout = TimeSpan.FromSeconds(10);
            }

            // Any HTTP response counts as reachable, but only a success status turns the label
            // green; e.g. a 404 shows "Erro HTTP: NotFound" in red.
            var response = await httpClient.GetAsync($"{ServerUrl}/api/version/latest");

            if (response.IsSuccessStatusCode)
            {
                ConnectionStatus = "✅ Conexão bem-sucedida";
                ConnectionStatusColor = "LimeGreen";
            }
            else
            {
                ConnectionStatus = $"❌ Erro HTTP: {response.StatusCode}";
                ConnectionStatusColor = "Red";
            }
        }
        catch (TaskCanceledException)
        {
            ConnectionStatus = "❌ Timeout - Servidor não responde";
            ConnectionStatusColor = "Red";
        }
        catch (Exception ex)
        {
            ConnectionStatus = $"❌ Erro: {ex.Message}";
            ConnectionStatusColor = "Red";
        }
        finally
        {
            ownClient?.Dispose();
            IsTestingConnection = false;
        }
    }

    /// <summary>
    /// Orange means nothing chosen or client.exe missing, red means the folder is gone, green means
    /// client.exe is present.
    /// </summary>
    private void ValidateGamePath()
    {
        if (string.IsNullOrEmpty(GamePath))
        {
            GamePathStatus = "Nenhum caminho selecionado";
            GamePathStatusColor = "Orange";
        }
        else if (!Directory.Exists(GamePath))
        {
            GamePathStatus = "❌ Pasta não existe";
            GamePathStatusColor = "Red";
        }
        else if (File.Exists(Path.Combine(GamePath, "client.exe")))
        {
            GamePathStatus = "✅ Caminho válido - client.exe encontrado";
            GamePathStatusColor = "LimeGreen";
        }
        else
        {
            GamePathStatus = "⚠️ client.exe não encontrado nesta pasta";
            GamePathStatusColor = "Orange";
        }
    }

    /// <summary>
    /// Only checks that the file exists, not its name, so any chosen file shows as found.
    /// </summary>
    private void ValidateClassicUOPath()
    {
        if (string.IsNullOrEmpty(ClassicUOPath))
        {
            ClassicUOStatus = "Não configurado";
            ClassicUOStatusColor = "Orange";
        }
        else if (!File.Exists(ClassicUOPath))
        {
            ClassicUOStatus = "❌ Executável não encontrado";
            ClassicUOStatusColor = "Red";
        }
        else
        {
            ClassicUOStatus = "✅ ClassicUO.exe encontrado";
            ClassicUOStatusColor = "LimeGreen";
        }
    }

    private void ValidateTazUOPath()
    {
        if (string.IsNullOrEmpty(TazUOPath))
        {
            TazUOStatus = "Não configurado";
            TazUOStatusColor = "Orange";
        }
        else if (!File.Exists(TazUOPath))
        {
            TazUOStatus = "❌ Executável não encontrado";
            TazUOStatusColor = "Red";
        }
        else
        {
            TazUOStatus = "✅ TazUO.exe encontrado";
            TazUOStatusColor = "LimeGreen";
        }
    }

    /// <summary>
    /// Writes the per-field properties, reports the result and then asks the view to close.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        try
        {
            // Starts from the stored settings rather than a new object, so values this screen does
            // not edit field by field (such as Language) are written back unchanged.
            var settings = _settingsService.GetSettings();

            settings.GamePath = GamePath;
            settings.ServerName = ServerName;
            settings.ServerUrl = ServerUrl;
            settings.AutoCheckUpdates = AutoCheckUpdates;
            settings.CloseAfterLaunch = CloseAfterLaunch;
            settings.MinimizeToTray = MinimizeToTray;
            settings.ClassicUOPath = ClassicUOPath;
            settings.TazUOPath = TazUOPath;

            await _settingsService.SaveSettingsAsync(settings);

            await _notifier.ShowInfoAsync("Sucesso", "Configurações salvas com sucesso!");

            // true tells the owner the settings were saved; Cancel sends false. Nothing is raised
            // when saving throws, so the window stays open.
            CloseRequested?.Invoke(true);
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync("Erro", $"Erro ao salvar configurações: {ex.Message}");
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Closes without writing anything; edits made on this screen are only kept in memory.
        CloseRequested?.Invoke(false);
    }

    /// <summary>
    /// The generated hooks run on every assignment to these properties, including those in
    /// LoadSettings and the browse methods, so each status label always follows its path.
    /// </summary>
    partial void OnGamePathChanged(string value)
    {
        ValidateGamePath();
    }

    partial void OnClassicUOPathChanged(string value)
    {
        ValidateClassicUOPath();
    }

    partial void OnTazUOPathChanged(string value)
    {
        ValidateTazUOPath();
    }
}
