namespace UOLauncher.Shared.Services;

/// <summary>
/// Runs view-model changes made on background threads on the UI thread.
/// </summary>
public interface IUiDispatcher
{
    void Post(Action action);
}
