/*
 * Backs the launcher settings screen: it loads the stored LauncherSettings into flat observable
 * properties, gives each path a status text and brush, and writes the values back. The browse
 * commands open WinForms dialogs, and each path change goes through a validator that sets the
 * matching status and colour. Saving takes two routes. SaveSettingsCommand persists the Settings
 * object through the async service, while SaveCommand copies the flat properties into a freshly
 * read settings object and raises CloseRequested. The reset and connection-test commands report
 * through StatusMessage, with IsLoading set for as long as they run.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using UOLauncher.Client.Models;
using UOLauncher.Client.Services;
using UOLauncher.Core.Interfaces;
using UOLauncher.Core.Models;

namespace UOLauncher.Client.ViewModels;

public partial class SettingsViewModel : ObservableObject
{
    /// <summary>
    /// Settings store: read once at construction and again by SaveSettings, and written by both
    /// save paths and by reset.
    /// </summary>
    private readonly ISettingsService _settingsService;
    private readonly ILanguageService _languageService;
    private readonly IApiService _apiService;

    /// <summary>
    /// Whole settings object. BackupPath and Language are kept only here, while the other values
    /// are mirrored by the flat properties below and copied across when loading and saving.
    /// </summary>
    [ObservableProperty]
    private LauncherSettings _settings;

    /// <summary>
    /// Languages offered for selection. Reset picks the entry flagged IsDefault from this list.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<LanguageInfo> _availableLanguages;

    [ObservableProperty]
    private LanguageInfo? _selectedLanguage;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _statusMessage = string.Empty;
    /// <summary>
    /// The flat properties start with defaults that LoadSettings also uses as fallbacks for null
    /// stored values, so an empty store and a fresh view model show the same text.
    /// </summary>
    [ObservableProperty]
    private string gamePath = string.Empty;

    [ObservableProperty]
    private string gamePathStatus = "Nenhum caminho selecionado";

    /// <summary>
    /// Status brushes follow one scheme across all paths: Orange for not set or incomplete, Red for
    /// missing, LimeGreen for found.
    /// </summary>
    [ObservableProperty]
    private Brush gamePathStatusColor = Brushes.Orange;

    [ObservableProperty]
    private string serverName = "Servidor UO";

    /// <summary>
    /// Base address that TestConnectionAsync prefixes to the version endpoint.
    /// </summary>
    [ObservableProperty]
    private string serverUrl = "http://localhost:5002";

    [ObservableProperty]
    private string connectionStatus = "Não testado";

    [ObservableProperty]
    private Brush connectionStatusColor = Brushes.Gray;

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
    private Brush classicUOStatusColor = Brushes.Orange;

    [ObservableProperty]
    private string tazUOPath = string.Empty;

    [ObservableProperty]
    private string tazUOStatus = "Não configurado";

    [ObservableProperty]
    private Brush tazUOStatusColor = Brushes.Orange;

    /// <summary>
    /// Raised with true after a successful SaveSettings and with false on Cancel; the view decides
    /// how to close.
    /// </summary>
    public event EventHandler<bool>? CloseRequested;

    public ICommand BrowseGamePathCommand { get; }
    public ICommand BrowseBackupPathCommand { get; }
    public ICommand BrowseClassicUOPathCommand { get; }
    public ICommand BrowseTazUOPathCommand { get; }
    /// <summary>
    /// SaveSettingsCommand runs the async route through the Settings object and SaveCommand runs
    /// the synchronous field-by-field route that also closes the screen.
    /// </summary>
    public ICommand SaveSettingsCommand { get; }
    public ICommand ResetSettingsCommand { get; }
    public ICommand TestConnectionCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand CancelCommand { get; }

    public SettingsViewModel(
        ISettingsService settingsService,
        ILanguageService languageService,
        IApiService apiService)
    {
        _settingsService = settingsService;
        _languageService = languageService;
        _apiService = apiService;
        // Gives Settings a non-null value before LoadSettings, so BrowseBackupPath and the save
        // routes still have an object if reading the store throws.
        _settings = new LauncherSettings();
        _availableLanguages = new ObservableCollection<LanguageInfo>();

        BrowseGamePathCommand = new RelayCommand(BrowseGamePath);
        BrowseBackupPathCommand = new RelayCommand(BrowseBackupPath);
        BrowseClassicUOPathCommand = new RelayCommand(BrowseClassicUOPath);
        BrowseTazUOPathCommand = new RelayCommand(BrowseTazUOPath);
        SaveSettingsCommand = new AsyncRelayCommand(SaveSettingsAsync);
        ResetSettingsCommand = new AsyncRelayCommand(ResetSettingsAsync);
        TestConnectionCommand = new AsyncRelayCommand(TestConnectionAsync);
        SaveCommand = new RelayCommand(SaveSettings);
        CancelCommand = new RelayCommand(Cancel);

        StatusMessage = "Configurações inicializadas";
        // Runs last, after every command exists, so a failure inside it only changes status text
        // and cannot leave a command unset.
        LoadSettings();
    }

    private void LoadSettings()
    {
        try
        {
            // Any exception from the store lands in the catch below and is shown in the game path
            // status, not thrown out of the constructor.
            var settings = _settingsService.GetSettings();
            Settings = settings;

            GamePath = settings.GamePath ?? string.Empty;
            ServerName = settings.ServerName ?? "Servidor UO";
            ServerUrl = settings.ServerUrl ?? "http://localhost:5002";
            AutoCheckUpdates = settings.AutoCheckUpdates;
            CloseAfterLaunch = settings.CloseAfterLaunch;
            MinimizeToTray = settings.MinimizeToTray;
            ClassicUOPath = settings.ClassicUOPath ?? string.Empty;
            TazUOPath = settings.TazUOPath ?? string.Empty;

            // The change hooks run only when a value actually changes, so these explicit calls
            // still set the status when a loaded path equals the current one.
            ValidateGamePath();
            ValidateClassicUOPath();
            ValidateTazUOPath();
        }
        catch (Exception ex)
        {
            // Load errors share the game path status line, so a failed read replaces the "no path"
            // text with the error message.
            GamePathStatus = $"Erro ao carregar configurações: {ex.Message}";
            GamePathStatusColor = Brushes.Red;
        }
    }

    /// <summary>
    /// Opens at the current game folder only when it still exists; otherwise the dialog chooses its
    /// own start folder.
    /// </summary>
    private void BrowseGamePath()
    {
        try
        {
            using (var folderBrowser = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderBrowser.Description = "Selecione a pasta onde o jogo UO está instalado";
                folderBrowser.UseDescriptionForTitle = true;

                if (!string.IsNullOrEmpty(GamePath) && Directory.Exists(GamePath))
                {
                    folderBrowser.SelectedPath = GamePath;
                }

                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    GamePath = folderBrowser.SelectedPath;
                    // Setting GamePath already validates through OnGamePathChanged, but that hook
                    // does not fire when the same folder is picked again, so the status is
                    // refreshed here as well.
                    ValidateGamePath();
                }
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Erro ao selecionar pasta: {ex.Message}", "Erro", 
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Writes straight into the Settings object because BackupPath has no flat property.
    /// ValidateSettings and both save routes read it from there.
    /// </summary>
    private void BrowseBackupPath()
    {
        try
        {
            using (var folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderDialog.Description = "Selecionar pasta para backups";
                folderDialog.UseDescriptionForTitle = true;
                folderDialog.ShowNewFolderButton = true;

                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Settings.BackupPath = folderDialog.SelectedPath;
                    // The Settings reference itself is unchanged, so the change notification is
                    // raised by hand for bindings that read Settings.BackupPath.
                    OnPropertyChanged(nameof(Settings));
                    StatusMessage = "Caminho de backup atualizado!";
                }
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Erro ao selecionar pasta: {ex.Message}";
        }
    }

    /// <summary>
    /// The file name is prefilled with ClassicUO.exe, and the filter also allows any file, so the
    /// chosen file is checked only for existence.
    /// </summary>
    private void BrowseClassicUOPath()
    {
        try
        {
            using var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Selecione o executável do ClassicUO",
                Filter = "Executáveis (*.exe)|*.exe|Todos os arquivos (*.*)|*.*",
                FileName = "ClassicUO.exe"
            };

            // Define diretório inicial baseado no caminho atual ou na pasta do jogo
            if (!string.IsNullOrEmpty(ClassicUOPath) && File.Exists(ClassicUOPath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(ClassicUOPath);
            }
            else if (!string.IsNullOrEmpty(GamePath) && Directory.Exists(GamePath))
            {
                // For example, GamePath C:\UO gives C:\UO\Game\ClassicUO, which is used only if
                // that folder exists.
                var classicUOPath = Path.Combine(GamePath, "Game", "ClassicUO");
                if (Directory.Exists(classicUOPath))
                {
                    openFileDialog.InitialDirectory = classicUOPath;
                }
            }

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ClassicUOPath = openFileDialog.FileName;
                ValidateClassicUOPath();
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Erro ao selecionar executável: {ex.Message}", "Erro", 
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Same flow as the ClassicUO browser, with its own path, status and prefilled TazUO.exe name.
    /// </summary>
    private void BrowseTazUOPath()
    {
        try
        {
            using var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Selecione o executável do TazUO",
                Filter = "Executáveis (*.exe)|*.exe|Todos os arquivos (*.*)|*.*",
                FileName = "TazUO.exe"
            };

            // Define diretório inicial baseado no caminho atual ou na pasta do jogo
            if (!string.IsNullOrEmpty(TazUOPath) && File.Exists(TazUOPath))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(TazUOPath);
            }
            else if (!string.IsNullOrEmpty(GamePath) && Directory.Exists(GamePath))
            {
                // The TazUO folder is nested twice, so GamePath C:\UO gives
                // C:\UO\Game\TazUO\TazUO.
                var tazUOPath = Path.Combine(GamePath, "Game", "TazUO", "TazUO");
                if (Directory.Exists(tazUOPath))
                {
                    openFileDialog.InitialDirectory = tazUOPath;
                }
            }

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TazUOPath = openFileDialog.FileName;
                ValidateTazUOPath();
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Erro ao selecionar executável: {ex.Message}", "Erro", 
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Persists the Settings object, with the chosen game folder, through the async service; the
    /// other per-field properties are written by SaveSettings instead.
    /// </summary>
    private async Task SaveSettingsAsync()
    {
        try
        {
            IsLoading = true;
            StatusMessage = "Salvando configurações...";
            // Copied before validation because ValidateSettings reads the path from Settings, not
            // from GamePath.
            Settings.GamePath = GamePath;

            // Validar configurações
            if (!ValidateSettings())
            {
                // Leaving here still runs the finally block, so IsLoading is cleared and the
                // validation message stays in StatusMessage.
                return;
            }

            // Salvar configurações principais
            if (SelectedLanguage != null && Settings.Language != SelectedLanguage.Code)
            {
                // Settings.Language is updated before the language service is called. If
                // ChangeLanguageAsync throws, the object already holds the new code in memory, but
                // the save below does not run.
                Settings.Language = SelectedLanguage.Code;
                await _languageService.ChangeLanguageAsync(SelectedLanguage.Code);
            }

            await _settingsService.SaveSettingsAsync(Settings);

            StatusMessage = "Configurações salvas com sucesso!";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Erro ao salvar configurações: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Replaces Settings with a fresh default object and saves it at once. The language falls back
    /// to the entry flagged IsDefault, or to null if no entry has that flag.
    /// </summary>
    private async Task ResetSettingsAsync()
    {
        try
        {
            IsLoading = true;
            StatusMessage = "Restaurando configurações padrão...";

            // Reset para configurações padrão
            Settings = new LauncherSettings();
            // Persisted before the language is reset, so a failing save skips the language change
            // and reports the error through StatusMessage.
            await _settingsService.SaveSettingsAsync(Settings);

            // Reset idioma para padrão
            SelectedLanguage = AvailableLanguages.FirstOrDefault(l => l.IsDefault);

            StatusMessage = "Configurações restauradas para o padrão!";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Erro ao restaurar configurações: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Probes the server with a single GET and mirrors the outcome in StatusMessage and
    /// ConnectionStatus. Only a success status code counts as connected.
    /// </summary>
    private async Task TestConnectionAsync()
    {
        try
        {
            IsLoading = true;
            StatusMessage = "Testando conexão com o servidor...";

            // A short-lived client with a 10-second limit; when the timeout expires, GetAsync
            // fails with TaskCanceledException, which the first catch handles.
            using var httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(10);

            var response = await httpClient.GetAsync($"{ServerUrl}/api/version/latest");

            if (response.IsSuccessStatusCode)
            {
                StatusMessage = "✅ Conexão bem-sucedida";
                ConnectionStatus = "✅ Conexão bem-sucedida";
                ConnectionStatusColor = Brushes.LimeGreen;
            }
            else
            {
                StatusMessage = $"❌ Erro HTTP: {response.StatusCode}";
                ConnectionStatus = $"❌ Erro HTTP: {response.StatusCode}";
                ConnectionStatusColor = Brushes.Red;
            }
        }
        catch (TaskCanceledException)
        {
            // Any other failure, such as a refused connection, reaches the general catch below and
            // shows the exception message.
            StatusMessage = "❌ Timeout - Servidor não responde";
            ConnectionStatus = "❌ Timeout - Servidor não responde";
            ConnectionStatusColor = Brushes.Red;
        }
        catch (Exception ex)
        {
            StatusMessage = $"❌ Erro: {ex.Message}";
            ConnectionStatus = $"❌ Erro: {ex.Message}";
            ConnectionStatusColor = Brushes.Red;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure, writing its message to StatusMessage. The
    /// game folder must be set and must exist. The backup folder is checked only when one is set.
    /// </summary>
    private bool ValidateSettings()
    {
        if (string.IsNullOrWhiteSpace(Settings.GamePath))
        {
            StatusMessage = "Por favor, selecione a pasta do jogo.";
            return false;
        }

        if (!Directory.Exists(Settings.GamePath))
        {
            StatusMessage = "A pasta do jogo não existe.";
            return false;
        }

        // An empty or whitespace BackupPath passes, so a backup folder is optional.
        if (!string.IsNullOrWhiteSpace(Settings.BackupPath) && !Directory.Exists(Settings.BackupPath))
        {
            StatusMessage = "A pasta de backup não existe.";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Maps GamePath to one of four states: empty, missing folder, folder containing client.exe, or
    /// an existing folder without client.exe, which is only a warning.
    /// </summary>
    private void ValidateGamePath()
    {
        if (string.IsNullOrEmpty(GamePath))
        {
            GamePathStatus = "Nenhum caminho selecionado";
            GamePathStatusColor = Brushes.Orange;
        }
        else if (!Directory.Exists(GamePath))
        {
            GamePathStatus = "❌ Pasta não existe";
            GamePathStatusColor = Brushes.Red;
        }
        else if (File.Exists(Path.Combine(GamePath, "client.exe")))
        {
            // Only the presence of client.exe directly inside the folder counts as valid.
            // Subfolders are not searched.
            GamePathStatus = "✅ Caminho válido - client.exe encontrado";
            GamePathStatusColor = Brushes.LimeGreen;
        }
        else
        {
            GamePathStatus = "⚠️ client.exe não encontrado nesta pasta";
            GamePathStatusColor = Brushes.Orange;
        }
    }

    /// <summary>
    /// Three states: empty, a path with no file behind it, or an existing file. The file's name and
    /// contents are not checked.
    /// </summary>
    private void ValidateClassicUOPath()
    {
        if (string.IsNullOrEmpty(ClassicUOPath))
        {
            ClassicUOStatus = "Não configurado";
            ClassicUOStatusColor = Brushes.Orange;
        }
        else if (!File.Exists(ClassicUOPath))
        {
            ClassicUOStatus = "❌ Executável não encontrado";
            ClassicUOStatusColor = Brushes.Red;
        }
        else
        {
            ClassicUOStatus = "✅ ClassicUO.exe encontrado";
            ClassicUOStatusColor = Brushes.LimeGreen;
        }
    }

    private void ValidateTazUOPath()
    {
        if (string.IsNullOrEmpty(TazUOPath))
        {
            TazUOStatus = "Não configurado";
            TazUOStatusColor = Brushes.Orange;
        }
        else if (!File.Exists(TazUOPath))
        {
            TazUOStatus = "❌ Executável não encontrado";
            TazUOStatusColor = Brushes.Red;
        }
        else
        {
            TazUOStatus = "✅ TazUO.exe encontrado";
            TazUOStatusColor = Brushes.LimeGreen;
        }
    }

    /// <summary>
    /// Used by SaveCommand. Unlike SaveSettingsAsync it runs no ValidateSettings and no language
    /// change, and writes every flat property.
    /// </summary>
    private void SaveSettings()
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
            // BackupPath has no flat property, so it is taken from the Settings object that
            // BrowseBackupPath edits.
            settings.BackupPath = Settings.BackupPath;

            _settingsService.SaveSettings(settings);

            System.Windows.MessageBox.Show("Configurações salvas com sucesso!", "Sucesso", 
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            
            // MessageBox.Show blocks until the box is dismissed, so the close request follows the
            // user's acknowledgement. On an exception the catch shows an error and the screen
            // stays open.
            CloseRequested?.Invoke(this, true);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show($"Erro ao salvar configurações: {ex.Message}", "Erro", 
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Closes without writing anything; edits made on the screen stay only in this view model.
    /// </summary>
    private void Cancel()
    {
        CloseRequested?.Invoke(this, false);
    }

    /// <summary>
    /// Generated-property hooks: each path re-validates whenever its value changes, whether it is
    /// typed into a bound field or set by a browse dialog.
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
