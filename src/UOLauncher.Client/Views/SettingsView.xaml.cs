/*
 * Builds the settings window's services and view model directly instead of receiving them, and
 * configures the HTTP client from the stored server URL. The dialog result passed through
 * CloseRequested is what MainViewModel.OpenSettings checks when deciding whether to reload
 * settings.
 */
using System;
using System.Net.Http;
using System.Windows;
using UOLauncher.Client.ViewModels;
using UOLauncher.Client.Services;
using System.Windows.Controls;

namespace UOLauncher.Client.Views
{
    public partial class SettingsView : Window
    {
        public SettingsView()
        {
            InitializeComponent();
            
            try
            {
                var settingsService = new SettingsService();
                var languageService = new LanguageService();
                
                var settings = settingsService.GetSettings();
                var serverUrl = settings.ServerUrl;
                
                // The trailing slash keeps the last path segment when relative URIs are resolved.
                // With a base ending in /api, "news" replaces api, while a base ending in /api/
                // resolves it to /api/news.
                var httpClient = new HttpClient
                {
                    // ✅ Garantir que termina com "/"
                    BaseAddress = new Uri(serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/")
                };
                var apiService = new ApiService(httpClient);
                
                var viewModel = new SettingsViewModel(settingsService, languageService, apiService);
                DataContext = viewModel;
                
                // Subscrever ao evento para fechar a janela
                viewModel.CloseRequested += (sender, result) =>
                {
                    // Assigning DialogResult makes ShowDialog return this value to the caller.
                    DialogResult = result;
                    Close();
                };
            }
            catch (Exception ex)
            {
                // Any failure here, such as a null or malformed server URL, leaves the window open
                // with no DataContext after the message box.
                MessageBox.Show($"Erro ao inicializar configurações: {ex.Message}", "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
