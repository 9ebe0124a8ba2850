/*
 * Hosts the launcher's main window. A left-button press anywhere on it starts a window move, and
 * the window closes when its MainViewModel raises CloseRequested. The minimize button hides the
 * window to the tray only when a TrayIcon has been set and is visible.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using UOLauncher.Shared.ViewModels;
using UOLauncher.App.Services;

namespace UOLauncher.App.Views;

public partial class MainWindow : Window
{
    public LauncherTrayIcon? TrayIcon { get; set; }

    public MainWindow()
    {
        InitializeComponent();

        PointerPressed += (_, e) =>
        {
            // Only the left button starts a drag, so right or middle presses do nothing here.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            {
                BeginMoveDrag(e);
            }
        };
        DataContextChanged += MainWindowDataContextChanged;
    }

    private void MainWindowDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is MainViewModel viewModel)
        {
            // The handler is added whenever the DataContext changes to a MainViewModel, and it is
            // not removed anywhere in this class.
            viewModel.CloseRequested += Close;
        }
    }

    private void MinimizeButton_Click(object? sender, RoutedEventArgs e)
    {
        MinimizeOrHideToTray();
    }

    /// <summary>
    /// Hides the window to tray if the tray icon is actually visible;
    /// otherwise minimizes it to the taskbar so it stays accessible.
    /// </summary>
    public void MinimizeOrHideToTray()
    {
        if (TrayIcon is not null && TrayIcon.IsVisible)
        {
            Hide();
        }
        else
        {
            WindowState = WindowState.Minimized;
        }
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
