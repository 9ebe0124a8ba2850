/*
 * Drives the launcher's main window by exposing status text, progress, flags and three commands
 * for the view to bind to. The MVVM toolkit turns the ObservableProperty fields into
 * change-notifying properties. Play and update both turn CanPlay off while they run and turn it
 * back on in their finally blocks, so a run that fails or returns early still re-enables play.
 * Each play or check reads settings fresh from ISettingsService instead of caching them. The
 * settings dialog's result decides whether LoadSettingsAsync refreshes the settings and version.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using UOLauncher.Core.Interfaces;
using UOLauncher.Client.Services;
using UOLauncher.Client.Views;
using System.Diagnostics;
using System.Windows;
using System.IO;
using System.Windows.Input;

namespace UOLauncher.Client.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        private readonly IUpdateService _updateService;
        private readonly ISettingsService _settingsService;
        private readonly ILanguageService _languageService;
        
        /// <summary>
        /// Serves as the launcher's status line: each command reports success, early exits and
        /// caught exceptions here instead of rethrowing them.
        /// </summary>
        [ObservableProperty]
        private string _status = "Pronto para jogar";
        
        [ObservableProperty]
        private double _progressValue;
        
        [ObservableProperty]
        private bool _isUpdating;
        
        [ObservableProperty]
        private bool _canPlay = true;
        
        /// <summary>
        /// Stays at this default until LoadSettingsAsync runs, and that happens only after the
        /// settings dialog closes with a true result.
        /// </summary>
        [ObservableProperty]
        private string _currentVersion = "1.0.0";
        
        [ObservableProperty]
        private string _serverName = "Meu Servidor UO";
        
        public ICommand PlayCommand { get; }
        public ICommand CheckUpdateCommand { get; }
        public ICommand OpenSettingsCommand { get; }

        public MainViewModel(IUpdateService updateService, 
            ISettingsService settingsService, 
            ILanguageService languageService)
        {
            _updateService = updateService;
            _settingsService = settingsService;
            _languageService = languageService;
            
            // Each command wraps a method that catches its own exceptions, so failures show up in
            // Status instead of escaping the command.
            PlayCommand = new AsyncRelayCommand(PlayGameAsync);
            CheckUpdateCommand = new AsyncRelayCommand(CheckForUpdatesAsync);
            OpenSettingsCommand = new RelayCommand(OpenSettings);
            
            // Não carregar configurações automaticamente na inicialização
            Status = "Launcher carregado com sucesso!";
        }
        
        /// <summary>
        /// Reloads settings and the current version. If either call throws, CurrentVersion keeps
        /// its previous value and only Status receives the message.
        /// </summary>
        private async Task LoadSettingsAsync()
        {
            try
            {
                await _settingsService.LoadSettingsAsync();
                CurrentVersion = await _updateService.GetCurrentVersionAsync();
                Status = "Configurações carregadas!";
            }
            catch (Exception ex)
            {
                Status = $"Erro ao carregar configurações: {ex.Message}";
            }
        }
        
        private async Task PlayGameAsync()
        {
            try
            {
                // Play is disabled before any await so it cannot start twice at once; the finally
                // block re-enables it, including on the early returns below.
                CanPlay = false;
                Status = "Preparando para iniciar o jogo...";
                
                // Settings are read again on each play, so a path changed in the settings dialog
                // applies on the next click.
                var settings = await _settingsService.LoadSettingsAsync();
                
                if (string.IsNullOrWhiteSpace(settings.GamePath))
                {
                    Status = "Configure o caminho do jogo nas configurações!";
                    return;
                }
                
                // The client must be client.exe directly inside GamePath. A missing file stops
                // here with a status message instead of an exception from Process.Start.
                var clientPath = Path.Combine(settings.GamePath, "client.exe");
                if (!File.Exists(clientPath))
                {
                    Status = "Cliente não encontrado! Verifique o caminho do jogo.";
                    return;
                }
                
                // The working directory is the game folder, so the client resolves its relative
                // files from there and not from the launcher's directory.
                var startInfo = new ProcessStartInfo
                {
                    FileName = clientPath,
                    WorkingDirectory = settings.GamePath
                };
                
                // The launcher neither waits for nor tracks the game: the Process object is
                // disposed at once, and the null-conditional handles Process.Start returning null.
                Process.Start(startInfo)?.Dispose();
                Status = "Jogo iniciado com sucesso!";
                
                // Minimizar launcher se configurado
                if (settings.MinimizeToTray)
                {
                    // This only minimizes the main window; nothing here places it in the system
                    // tray.
                    Application.Current.MainWindow.WindowState = WindowState.Minimized;
                }
            }
            catch (Exception ex)
            {
                Status = $"Erro ao iniciar o jogo: {ex.Message}";
            }
            finally
            {
                CanPlay = true;
            }
        }
        
        public async Task CheckForUpdatesAsync()
        {
            try
            {
                // The finally block resets both IsUpdating and CanPlay, including on the early
                // return when no game path is set.
                IsUpdating = true;
                CanPlay = false;
                Status = "🔍 Verificando arquivos do jogo...";
                ProgressValue = 0;
                
                // Garante que o GamePath está definido
                var settings = await _settingsService.LoadSettingsAsync();
                if (string.IsNullOrEmpty(settings.GamePath))
                {
                    Status = "⚠️ Configure o caminho do jogo primeiro";
                    return;
                }
                
                // When the service reports no updates, the listing and download steps are skipped.
                bool hasUpdates = await _updateService.CheckForUpdatesAsync();
                
                if (!hasUpdates)
                {
                    Status = "✅ Jogo está atualizado! Todos os arquivos estão presentes.";
                    ProgressValue = 100;
                    return;
                }
                
                var filesToDownload = await _updateService.GetFilesToDownloadAsync();
                
                // The sizes are summed only for the status text. DownloadFilesAsync takes no
                // arguments, so the update service decides which files are downloaded.
                var totalSize = filesToDownload.Sum(f => f.Size);
                Status = $"📦 {filesToDownload.Count} arquivos precisam ser baixados ({FormatFileSize(totalSize)})";
                
                bool downloadSuccess = await _updateService.DownloadFilesAsync();
                
                // This method sets ProgressValue only to 0 or 100.
                if (downloadSuccess)
                {
                    Status = "✅ Todos os arquivos foram baixados com sucesso!";
                    ProgressValue = 100;
                }
                else
                {
                    Status = "❌ Erro durante o download";
                    ProgressValue = 0;
                }
            }
            catch (Exception ex)
            {
                // Unlike a false download result, an exception also shows a modal error box
                // besides the status text.
                Status = $"❌ Erro na verificação: {ex.Message}";
                MessageBox.Show($"Erro ao verificar arquivos: {ex.Message}", "Erro de Verificação", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                IsUpdating = false;
                CanPlay = true;
            }
        }
        
        /// <summary>
        /// Divides by 1024 until the value is below 1024 or the largest unit, GB, is reached. For
        /// example, 1536 gives 1.5 with order 1, shown as "1.5 KB", and 5 TB stays at "5120 GB".
        /// The 0.## format drops trailing zeros.
        /// </summary>
        private string FormatFileSize(long bytes)
        {
            if (bytes == 0)
                return "0 B";
            string[] sizes = { "B", "KB", "MB", "GB" };
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < sizes.Length - 1)
            {
                order++;
                len = len / 1024;
            }
            return $"{len:0.##} {sizes[order]}";
        }
        
        private void OpenSettings()
        {
            try
            {
                var settingsView = new SettingsView();
                var result = settingsView.ShowDialog();
                
                // ShowDialog blocks until the window closes and returns true only when
                // SettingsView sets DialogResult to true through the view model's CloseRequested
                // event. Only then are settings and the version reloaded, on a thread-pool task
                // that is not awaited.
                if (result == true)
                {
                    // Recarregar configurações se foram salvas
                    _ = Task.Run(async () => await LoadSettingsAsync());
                }
            }
            catch (Exception ex)
            {
                Status = $"❌ Erro ao abrir configurações: {ex.Message}";
                MessageBox.Show($"Erro ao abrir configurações: {ex.Message}", "Erro", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
