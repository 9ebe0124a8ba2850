namespace UOLauncher.Shared.Services;

/// <summary>
/// The UI's folder and file pickers; null when the user cancels.
/// </summary>
public interface IFilePickerService
{
    Task<string?> PickFolderAsync(string title, string? startFolder);
    Task<string?> PickFileAsync(string title, string? startFolder, string fileName);
}
