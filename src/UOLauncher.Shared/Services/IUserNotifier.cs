namespace UOLauncher.Shared.Services;

/// <summary>
/// Messages and questions for the user, shown by the UI the launcher runs in.
/// </summary>
public interface IUserNotifier
{
    Task ShowInfoAsync(string title, string message);
    Task ShowWarningAsync(string title, string message);
    Task ShowErrorAsync(string title, string message);
    /// <summary>A yes/no question; true when the user says yes.</summary>
    Task<bool> ConfirmAsync(string title, string message);
}
