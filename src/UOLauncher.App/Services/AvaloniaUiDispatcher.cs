using Avalonia.Threading;
using UOLauncher.Shared.Services;

namespace UOLauncher.App.Services;

/// <summary>
/// Runs view-model changes on Avalonia's UI thread, in the order they were asked for, as the WPF client's
/// Dispatcher.Invoke did: at once on the UI thread itself, otherwise queued at Normal priority, the
/// priority awaited continuations resume at, so a change cannot land after the work that followed it.
/// </summary>
public sealed class AvaloniaUiDispatcher : IUiDispatcher
{
    public void Post(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action, DispatcherPriority.Normal);
    }
}
