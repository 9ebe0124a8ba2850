namespace UOLauncher.Shared.Services;

// SKELETON (issue 5 fills it): signatures only.
public class WindowsPermissionService : IPermissionService
{
    public WindowsPermissionService(IUserNotifier notifier) { }
    public bool CanWriteToDirectory(string directoryPath) => throw new NotImplementedException();
    public bool CanCreateDirectory(string parentPath) => throw new NotImplementedException();
    public bool TestFileAccess(string filePath, FileAccess access) => throw new NotImplementedException();
    public Task<bool> EnsureDirectoryPermissionsAsync(string directoryPath) => throw new NotImplementedException();
    public Task<bool> EnsureFilePermissionsAsync(string filePath) => throw new NotImplementedException();
}
