/*
 * Settings dialog window that closes itself when its SettingsViewModel requests it.
 */
using Avalonia.Controls;
using UOLauncher.Shared.GameClients;
using UOLauncher.Shared.ViewModels;

namespace UOLauncher.App.Views;

public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
        // Hooked on DataContext change so the view model's result reaches Close and the ShowDialog
        // caller.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is SettingsViewModel vm)
                vm.CloseRequested += result => Close(result);
        };
    }
}
