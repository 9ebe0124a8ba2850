namespace UOLauncher.Shared.Services;

/// <summary>
/// Downloads one game file from the server to a temporary file beside its target, then moves it into place.
/// </summary>
public class DownloadService
{
    private readonly HttpClient _httpClient;
    private readonly IPermissionService _permissionService;

    public DownloadService(HttpClient httpClient, IPermissionService permissionService)
    {
        _httpClient = httpClient;
        _permissionService = permissionService;
    }

    /// <summary>Throws when the download fails; progress receives the size of each chunk written.</summary>
    public async Task DownloadFileAsync(string relativePath, string destinationPath, IProgress<long>? progress = null, CancellationToken ct = default)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(destinationPath))!;
        await _permissionService.EnsureDirectoryPermissionsAsync(directory);
        Directory.CreateDirectory(directory);

        var tempPath = destinationPath + ".download";
        using (var response = await _httpClient.GetAsync($"api/files/download/{relativePath}", HttpCompletionOption.ResponseHeadersRead, ct))
        {
            response.EnsureSuccessStatusCode();
            await using var source = await response.Content.ReadAsStreamAsync(ct);
            await using var target = File.Create(tempPath);
            var buffer = new byte[81920];
            int read;
            while ((read = await source.ReadAsync(buffer, ct)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read), ct);
                progress?.Report(read);
            }
        }

        File.Move(tempPath, destinationPath, overwrite: true);
    }
}
