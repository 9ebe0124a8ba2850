namespace UOLauncher.App.Views;

/// <summary>
/// Which icon a message dialog shows.
/// </summary>
public enum MessageDialogKind
{
    Info,
    Warning,
    Error
}
