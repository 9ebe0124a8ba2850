namespace UOLauncher.Shared.Services;

// SKELETON (issue 6 fills it): signatures only.
public class DownloadService
{
    public DownloadService(HttpClient httpClient, IPermissionService permissionService) { }
    public Task DownloadFileAsync(string relativePath, string destinationPath, IProgress<long>? progress = null, CancellationToken ct = default) => throw new NotImplementedException();
}
