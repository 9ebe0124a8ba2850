using System.IO;

namespace UOLauncher.Client.Services;

/// <summary>
/// Streams one file of the server's files tree to disk: first to a temporary file, then moved into place.
/// </summary>
public class DownloadService
{
    private readonly HttpClient _httpClient;

    public DownloadService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>
    /// Reports the bytes of each chunk written as it arrives.
    /// </summary>
    public async Task DownloadFileAsync(string relativePath, string destinationPath, IProgress<long>? progress = null, CancellationToken ct = default)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destinationPath))!);
        var tempPath = destinationPath + ".download";

        using (var response = await _httpClient.GetAsync($"api/files/download/{relativePath}", HttpCompletionOption.ResponseHeadersRead, ct))
        {
            response.EnsureSuccessStatusCode();
            await using var source = await response.Content.ReadAsStreamAsync(ct);
            await using var target = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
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
