using Avalonia.Controls;
using Avalonia.Threading;
using UOLauncher.App.Views;
using UOLauncher.Shared.Services;

namespace UOLauncher.App.Services;

/// <summary>
/// Shows messages and questions as MessageDialog windows over the owner the provider returns, while that
/// owner is shown (a window hidden in the tray cannot own a dialog).
/// </summary>
public sealed class AvaloniaUserNotifier(Func<Window?> ownerProvider) : IUserNotifier
{
    public Task ShowInfoAsync(string title, string message) => ShowAsync(title, message, MessageDialogKind.Info);

    public Task ShowWarningAsync(string title, string message) => ShowAsync(title, message, MessageDialogKind.Warning);

    public Task ShowErrorAsync(string title, string message) => ShowAsync(title, message, MessageDialogKind.Error);

    public Task<bool> ConfirmAsync(string title, string message) =>
        Dispatcher.UIThread.InvokeAsync(() => MessageDialog.ConfirmAsync(VisibleOwner(), title, message));

    private Task ShowAsync(string title, string message, MessageDialogKind kind) =>
        Dispatcher.UIThread.InvokeAsync(() => MessageDialog.ShowAsync(VisibleOwner(), title, message, kind));

    private Window? VisibleOwner() => ownerProvider() is { IsVisible: true } owner ? owner : null;
}
