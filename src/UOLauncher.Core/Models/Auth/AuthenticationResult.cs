namespace UOLauncher.Core.Models.Auth;

/// <summary>
/// The outcome of a sign-in or token refresh: the tokens on success, an error otherwise.
/// </summary>
public class AuthenticationResult
{
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public TokenData? Token { get; set; }
    public string? RefreshToken { get; set; }
    public UserInfo? User { get; set; }
}
