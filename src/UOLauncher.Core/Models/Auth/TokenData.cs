namespace UOLauncher.Core.Models.Auth;

/// <summary>
/// An issued access token and when it expires.
/// </summary>
public class TokenData
{
    public string AccessToken { get; set; } = string.Empty;
    public DateTime ExpiresAt { get; set; }
}
