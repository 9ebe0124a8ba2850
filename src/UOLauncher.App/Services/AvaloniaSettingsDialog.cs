using Avalonia.Controls;
using UOLauncher.App.Views;
using UOLauncher.Shared.Services;
using UOLauncher.Shared.ViewModels;

namespace UOLauncher.App.Services;

/// <summary>
/// Shows SettingsWindow as a dialog over the owner, with a new SettingsViewModel each time.
/// </summary>
public sealed class AvaloniaSettingsDialog(Func<Window?> ownerProvider, Func<SettingsViewModel> viewModelFactory) : ISettingsDialog
{
    public async Task<bool> ShowAsync()
    {
        if (ownerProvider() is not { } owner)
            return false;

        var window = new SettingsWindow { DataContext = viewModelFactory() };
        return await window.ShowDialog<bool>(owner);
    }
}
