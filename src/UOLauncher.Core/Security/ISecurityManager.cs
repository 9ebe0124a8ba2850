/*
 * Declares file checks: hashing a file, validating a path against a base path, sanitizing names
 * and filtering extensions.
 */
namespace UOLauncher.Core.Security;

public interface ISecurityManager
{
    Task<string> CalculateFileHashAsync(string filePath);
    bool ValidateFilePath(string filePath, string basePath);
    string SanitizeFileName(string fileName);
    bool IsAllowedFileExtension(string extension, string[] allowedExtensions);
}
