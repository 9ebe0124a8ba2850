namespace UOLauncher.Shared.Services;

/// <summary>
/// Where the operating system's own file permissions apply as they are: every check passes and nothing is asked.
/// </summary>
public class NoOpPermissionService : IPermissionService
{
    public bool CanWriteToDirectory(string directoryPath) => true;
    public bool CanCreateDirectory(string parentPath) => true;
    public bool TestFileAccess(string filePath, FileAccess access) => true;
    public Task<bool> EnsureDirectoryPermissionsAsync(string directoryPath) => Task.FromResult(true);
    public Task<bool> EnsureFilePermissionsAsync(string filePath) => Task.FromResult(true);
}
