using System.IO;

namespace UOLauncher.Client.Services;

/// <summary>
/// Checks, by trying, that the launcher may write where it needs to, and asks for elevation where it can.
/// </summary>
public interface IPermissionService
{
    bool IsRunningAsAdministrator();
    bool CanCreateDirectory(string parentPath);
    bool TestFileAccess(string filePath, FileAccess access);
    Task<bool> EnsureDirectoryPermissionsAsync(string directoryPath);
    Task<bool> EnsureFilePermissionsAsync(string filePath);
}
