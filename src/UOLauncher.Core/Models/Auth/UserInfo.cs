namespace UOLauncher.Core.Models.Auth;

/// <summary>
/// A user account as the sign-in services see it.
/// </summary>
public class UserInfo
{
    public string Id { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public DateTime? LastLoginAt { get; set; }
}
