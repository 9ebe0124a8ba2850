/*
 * Opens the operating system's folder or file picker through the storage provider of whatever
 * window ownerProvider returns at the moment of the call, then turns the chosen item into a local
 * path. Both pickers use StartLocationAsync to turn an optional folder path into the suggested
 * start location.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using UOLauncher.Shared.Services;

namespace UOLauncher.App.Services;

/// <summary>
/// The owner window's folder and file pickers; null when the user cancels or there is no owner.
/// </summary>
public sealed class AvaloniaFilePickerService(Func<Window?> ownerProvider) : IFilePickerService
{
    public async Task<string?> PickFolderAsync(string title, string? startFolder)
    {
        if (ownerProvider() is not { } owner)
            return null;

        var storage = owner.StorageProvider;
        var folders = await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            SuggestedStartLocation = await StartLocationAsync(storage, startFolder)
        });
        // Only the first chosen folder counts. The result is also null when the user picks nothing
        // or the item has no local path.
        return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
    }

    public async Task<string?> PickFileAsync(string title, string? startFolder, string fileName)
    {
        if (ownerProvider() is not { } owner)
            return null;

        var storage = owner.StorageProvider;
        var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            SuggestedStartLocation = await StartLocationAsync(storage, startFolder),
            SuggestedFileName = fileName
        });
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// A null or empty folder suggests no start location, so the platform picks where the dialog
    /// opens.
    /// </summary>
    private static async Task<IStorageFolder?> StartLocationAsync(IStorageProvider storage, string? folder) =>
        string.IsNullOrEmpty(folder) ? null : await storage.TryGetFolderFromPathAsync(folder);
}
