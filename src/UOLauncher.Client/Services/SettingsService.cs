/*
 * Loads, caches and saves the launcher's user settings. They are kept as indented JSON in a
 * NorveRioLauncher folder under the roaming ApplicationData directory, with defaults and some
 * overrides taken from an optional appsettings.json beside the executable. GetSettings reads the
 * file once and caches the result. Later reads, saves and the auto-detection all share that cache
 * until InvalidateCache or ForceResetSettings clears it. Saving goes through PermissionService,
 * which may prompt for elevation and relaunch the application. AutoDetectClientPathsAsync fills in
 * missing client executable paths by probing known subfolders and then searching the game folder,
 * and saves only when something was found.
 */
using System.IO;
using System.Text.Json;
using System.Windows;
using Microsoft.Extensions.Configuration;
using UOLauncher.Client.Models;

namespace UOLauncher.Client.Services;

public class SettingsService : ISettingsService
{
    private readonly string _settingsPath;
    /// <summary>
    /// This stays null until the first GetSettings or successful save. While it is set, the
    /// settings file is not read again and GetSettings hands out this same instance, so callers
    /// that change the returned object change the cache too.
    /// </summary>
    private LauncherSettings? _cachedSettings;
    private readonly IConfiguration _configuration;
    private readonly IPermissionService _permissionService;

    public string ServerAddress => "norverioshard.example"; // Hardcoded server address
    public int ServerPort => 2593; // Standard UO port

    public SettingsService()
    {
        // The PermissionService is created directly rather than injected, so this service always
        // uses the real Windows permission checks.
        _permissionService = new PermissionService();
        
        // Carrega configurações do appsettings.json
        var configBuilder = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
            
        // Because the file is optional, a missing appsettings.json gives an empty configuration.
        // Every lookup then falls back to the defaults written in GetDefaultSettings and
        // GetServerUrlFromConfig.
        _configuration = configBuilder.Build();
        
        var launcherFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "NorveRioLauncher"
        );

        // EnsureSettingsDirectory is async void, so the constructor does not wait for any
        // elevation prompt it starts.
        EnsureSettingsDirectory(launcherFolder);
        _settingsPath = Path.Combine(launcherFolder, "settings.json");
    }

    private async void EnsureSettingsDirectory(string launcherFolder)
    {
        try
        {
            if (!Directory.Exists(launcherFolder))
            {
                // The test is made on the parent of the launcher folder, the ApplicationData
                // folder, because the launcher folder itself does not exist yet. An empty string
                // is passed when there is no parent.
                if (!_permissionService.CanCreateDirectory(Path.GetDirectoryName(launcherFolder) ?? string.Empty))
                {
                    // Tenta elevar privilégios
                    await _permissionService.EnsureDirectoryPermissionsAsync(launcherFolder);
                    // On this path this method does not create the folder itself.
                    // EnsureDirectoryPermissionsAsync creates it only when the process is already
                    // elevated.
                    return;
                }
                Directory.CreateDirectory(launcherFolder);
            }
        }
        catch (Exception ex)
        {
            // Se falhar, mostra uma mensagem orientando o usuário
            System.Windows.MessageBox.Show(
                "Erro ao criar diretório de configurações: " + ex.Message + Environment.NewLine +
                "O launcher pode não funcionar corretamente.",
                "Aviso de Permissão",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }
    }

    public async Task<LauncherSettings> LoadSettingsAsync()
    {
        return await Task.FromResult(GetSettings());
    }

    public LauncherSettings GetSettings()
    {
        if (_cachedSettings != null) 
        {
            Console.WriteLine($"[DEBUG SETTINGS] Retornando cache: MaxDownloadThreads={_cachedSettings.MaxDownloadThreads}");
            return _cachedSettings;
        }

        try
        {
            if (File.Exists(_settingsPath))
            {
                var json = File.ReadAllText(_settingsPath);
                // A file holding JSON null gives the defaults. Malformed JSON throws and is
                // handled by the catch below, which also falls back to defaults.
                _cachedSettings = JsonSerializer.Deserialize<LauncherSettings>(json) ?? GetDefaultSettings();
                Console.WriteLine($"[DEBUG SETTINGS] Carregado do arquivo usuário: MaxDownloadThreads={_cachedSettings.MaxDownloadThreads}");
                
                // appsettings.json wins for MaxDownloadThreads. With the file at 4 and the config
                // key at 8, the cached value becomes 8. Without the key, GetValue returns its
                // default argument, the file's 4, so that value is kept.
                var configValue = _configuration.GetValue<int>("LauncherSettings:MaxDownloadThreads", _cachedSettings.MaxDownloadThreads);
                Console.WriteLine($"[DEBUG SETTINGS] Valor do appsettings.json: MaxDownloadThreads={configValue}");
                
                _cachedSettings.MaxDownloadThreads = configValue;
                
                // Garante que a URL do servidor esteja correta
                if (string.IsNullOrEmpty(_cachedSettings.ServerUrl))
                {
                    // Only an empty ServerUrl is replaced. A URL stored in the file is kept even
                    // if appsettings.json names another.
                    _cachedSettings.ServerUrl = GetServerUrlFromConfig();
                }
                
                Console.WriteLine($"[DEBUG SETTINGS] Valor FINAL: MaxDownloadThreads={_cachedSettings.MaxDownloadThreads}");
            }
            else
            {
                // Defaults are cached but not written to disk, so the file first appears on a
                // save.
                _cachedSettings = GetDefaultSettings();
                Console.WriteLine($"[DEBUG SETTINGS] Usando configurações padrão: MaxDownloadThreads={_cachedSettings.MaxDownloadThreads}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[DEBUG SETTINGS] Erro ao carregar configurações: {ex.Message}");
            _cachedSettings = GetDefaultSettings();
        }

        return _cachedSettings;
    }

    /// <summary>
    /// A synchronous save that never prompts for elevation. When the write probe fails and the
    /// process is not elevated, the user is told and nothing is written. When the process is
    /// elevated, the write is attempted anyway.
    /// </summary>
    public void SaveSettings(LauncherSettings settings)
    {
        try
        {
            // Verifica se podemos escrever no arquivo
            if (!_permissionService.TestFileAccess(_settingsPath, FileAccess.Write))
            {
                if (!_permissionService.IsRunningAsAdministrator())
                {
                    System.Windows.MessageBox.Show(
                        "O launcher precisa de permissões para salvar as configurações." + Environment.NewLine +
                        "Execute como Administrador ou verifique as permissões da pasta AppData.",
                        "Permissões Necessárias",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                    return;
                }
            }

            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_settingsPath, json);
            // The cache is replaced only after the write succeeds, so a failed save leaves
            // GetSettings returning the previous values.
            _cachedSettings = settings;
        }
        catch (UnauthorizedAccessException)
        {
            // Access denial is reported to the user and swallowed. Every other exception is
            // wrapped and rethrown to the caller.
            System.Windows.MessageBox.Show(
                "Acesso negado ao salvar configurações." + Environment.NewLine +
                "Execute o launcher como Administrador.",
                "Erro de Permissão",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            throw new Exception($"Erro ao salvar configurações: {ex.Message}", ex);
        }
    }

    public async Task SaveSettingsAsync(LauncherSettings settings)
    {
        try
        {
            // Verifica e solicita permissões se necessário
            if (!await _permissionService.EnsureFilePermissionsAsync(_settingsPath))
            {
                // This exception is caught just below, so a refused permission ends in the same
                // message box as a denied write instead of reaching the caller.
                throw new UnauthorizedAccessException("Não foi possível obter permissões para salvar configurações");
            }

            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(_settingsPath, json);
            _cachedSettings = settings;
        }
        catch (UnauthorizedAccessException)
        {
            System.Windows.MessageBox.Show(
                "Acesso negado ao salvar configurações." + Environment.NewLine +
                "Execute o launcher como Administrador.",
                "Erro de Permissão",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
            throw new Exception($"Erro ao salvar configurações: {ex.Message}", ex);
        }
    }

    public void InvalidateCache()
    {
        // The next GetSettings rereads the file and applies the appsettings.json overrides again.
        _cachedSettings = null;
        Console.WriteLine($"[DEBUG SETTINGS] Cache de configurações invalidado");
    }

    public void ForceResetSettings()
    {
        try
        {
            // Força a exclusão do arquivo de configurações do usuário
            if (File.Exists(_settingsPath))
            {
                // With the file gone, the next GetSettings builds defaults from configuration
                // instead.
                File.Delete(_settingsPath);
                Console.WriteLine($"[DEBUG SETTINGS] Arquivo de configurações do usuário deletado: {_settingsPath}");
            }
            
            // Invalida o cache
            _cachedSettings = null;
            Console.WriteLine($"[DEBUG SETTINGS] Reset forçado das configurações concluído");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[DEBUG SETTINGS] Erro ao resetar configurações: {ex.Message}");
            // The exception is rethrown after logging. If the delete fails, the cache is left as
            // it was, because the line that clears it is skipped.
            throw;
        }
    }

    private string GetServerUrlFromConfig()
    {
        // Used when the settings file has no ServerUrl and when building defaults. The built-in
        // URL applies only when appsettings.json lacks the key.
        return _configuration["LauncherSettings:ServerUrl"] ?? "https://norverioshard.example:5002";
    }

    private string GetDefaultGamePath()
    {
        var defaultPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "NorveRio Shard"
        );
        // Building defaults creates this folder as a side effect each time. CreateDirectory does
        // nothing when the folder already exists.
        Directory.CreateDirectory(defaultPath);
        return defaultPath;
    }

    private LauncherSettings GetDefaultSettings()
    {
        // Busca valores das configurações ou usa padrões internos
        var defaultThreads = _configuration.GetValue<int>("LauncherSettings:MaxDownloadThreads", 8);
        var defaultAutoUpdate = _configuration.GetValue<bool>("LauncherSettings:AutoUpdate", true);
        var defaultMinimizeToTray = _configuration.GetValue<bool>("LauncherSettings:MinimizeToTray", true);
        var defaultCheckUpdates = _configuration.GetValue<bool>("LauncherSettings:CheckUpdatesOnStartup", true);
        var defaultLanguage = _configuration.GetValue<string>("LauncherSettings:Language", "pt-BR");

        // CloseAfterLaunch and ServerName are fixed here and cannot be set from appsettings.json,
        // unlike the other values.
        return new LauncherSettings
        {
            GamePath = GetDefaultGamePath(),
            Language = defaultLanguage!,
            ServerName = "NorveRio",
            ServerUrl = GetServerUrlFromConfig(),
            AutoCheckUpdates = defaultCheckUpdates,
            CloseAfterLaunch = false,
            MaxDownloadThreads = defaultThreads,
            AutoUpdate = defaultAutoUpdate,
            MinimizeToTray = defaultMinimizeToTray
        };
    }

    // Busca automática dos executáveis dos clientes
    public async Task<bool> AutoDetectClientPathsAsync()
    {
        // The method works on the cached settings instance, so paths found here are visible to
        // other readers even if the save below fails. It returns true only when at least one path
        // was filled in and SaveSettingsAsync returned without throwing. A missing or nonexistent
        // GamePath ends detection at once with false.
        try
        {
            var settings = await LoadSettingsAsync();
            
            if (string.IsNullOrEmpty(settings.GamePath) || !Directory.Exists(settings.GamePath))
            {
                Console.WriteLine($"[AUTO-DETECT] Caminho do jogo não configurado ou não existe");
                return false;
            }

            bool pathsUpdated = false;
            
            // Busca ClassicUO.exe se não estiver configurado ou se o caminho estiver incorreto
            if (string.IsNullOrEmpty(settings.ClassicUOPath) || !File.Exists(settings.ClassicUOPath))
            {
                // Example: with GamePath D:\NR, the probes are D:\NR\Game\ClassicUO\ClassicUO.exe,
                // then D:\NR\ClassicUO\ClassicUO.exe, and only after those the recursive search.
                var classicPath = FindClientExecutable(settings.GamePath, "ClassicUO.exe", 
                    new[] { 
                        Path.Combine("Game", "ClassicUO"),
                        "ClassicUO"
                    });
                
                if (!string.IsNullOrEmpty(classicPath))
                {
                    settings.ClassicUOPath = classicPath;
                    pathsUpdated = true;
                    Console.WriteLine($"[AUTO-DETECT] ✅ ClassicUO encontrado: {classicPath}");
                }
                else
                {
                    Console.WriteLine($"[AUTO-DETECT] ⚠️ ClassicUO não encontrado");
                }
            }

            // Busca TazUO.exe se não estiver configurado ou se o caminho estiver incorreto
            if (string.IsNullOrEmpty(settings.TazUOPath) || !File.Exists(settings.TazUOPath))
            {
                // TazUO gets three fixed locations, including a doubled TazUO\TazUO folder, tried
                // in the order listed.
                var tazuoPath = FindClientExecutable(settings.GamePath, "TazUO.exe", 
                    new[] { 
                        Path.Combine("Game", "TazUO", "TazUO"),
                        Path.Combine("TazUO", "TazUO"),
                        "TazUO"
                    });
                
                if (!string.IsNullOrEmpty(tazuoPath))
                {
                    settings.TazUOPath = tazuoPath;
                    pathsUpdated = true;
                    Console.WriteLine($"[AUTO-DETECT] ✅ TazUO encontrado: {tazuoPath}");
                }
                else
                {
                    Console.WriteLine($"[AUTO-DETECT] ⚠️ TazUO não encontrado");
                }
            }

            // Salva as configurações se algum caminho foi atualizado
            if (pathsUpdated)
            {
                // SaveSettingsAsync may prompt for elevation and relaunch the application.
                await SaveSettingsAsync(settings);
                Console.WriteLine($"[AUTO-DETECT] Configurações atualizadas com caminhos detectados");
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AUTO-DETECT] Erro ao detectar clientes: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Fixed locations are checked before the recursive search, so a file there is preferred over a
    /// copy found elsewhere in the tree. Returns null when neither step finds the file.
    /// </summary>
    private string? FindClientExecutable(string gamePath, string executableName, string[] defaultPaths)
    {
        // Tenta caminhos padrão primeiro
        foreach (var defaultPath in defaultPaths)
        {
            var fullPath = Path.Combine(gamePath, defaultPath, executableName);
            if (File.Exists(fullPath))
            {
                Console.WriteLine($"[AUTO-DETECT] Encontrado em caminho padrão: {fullPath}");
                return fullPath;
            }
        }
        
        // Busca recursiva em todo o diretório do jogo
        try
        {
            // Depth 0 is gamePath itself, so folders down to five levels below it are searched.
            var foundFile = SearchForExecutable(gamePath, executableName, 0, 5); // Máximo 5 níveis
            if (!string.IsNullOrEmpty(foundFile))
            {
                Console.WriteLine($"[AUTO-DETECT] Encontrado após busca: {foundFile}");
                return foundFile;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AUTO-DETECT] Erro na busca recursiva: {ex.Message}");
        }
        
        return null;
    }

    /// <summary>
    /// A depth-first search that checks each folder's own file before descending. It returns the
    /// first match in the order Directory.GetDirectories lists subfolders. An exception while
    /// listing a folder abandons that folder's remaining subtree, but the caller continues with its
    /// siblings.
    /// </summary>
    private string? SearchForExecutable(string directory, string fileName, int currentDepth, int maxDepth)
    {
        if (currentDepth > maxDepth)
            return null;
            
        try
        {
            // Verifica se o arquivo existe no diretório atual
            var filePath = Path.Combine(directory, fileName);
            if (File.Exists(filePath))
                return filePath;
                
            // Busca em subdiretórios
            foreach (var subDir in Directory.GetDirectories(directory))
            {
                var result = SearchForExecutable(subDir, fileName, currentDepth + 1, maxDepth);
                if (!string.IsNullOrEmpty(result))
                    return result;
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Ignora diretórios sem permissão de acesso
        }
        catch (Exception)
        {
            // Ignora outros erros de acesso
        }
        
        return null;
    }
}
