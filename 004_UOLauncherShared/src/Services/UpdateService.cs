using UOLauncher.Core.Interfaces;
using UOLauncher.Shared.Platform;

namespace UOLauncher.Shared.Services;

// SKELETON (issue 6 fills it): signatures only.
public class UpdateService
{
    public UpdateService(ApiService apiService, ISettingsService settingsService, ILanguageService languageService, DownloadService downloadService, IPlatformService platform) { }
    public Task<bool> CheckForUpdatesAsync() => throw new NotImplementedException();
    public Task<bool> DownloadFilesAsync() => throw new NotImplementedException();
#pragma warning disable CS0067
    public event Action<int, string>? OnVerificationProgress;
    public event Action<int, string, string>? OnDownloadProgress;
    public event Action<long, long, int, int>? OnDownloadStats;
    public event Action<string, long>? OnFileCompleted;
    public event Action<long, int>? OnDownloadStarted;
    public event Action<int, string>? OnPostDownloadVerification;
#pragma warning restore CS0067
}
