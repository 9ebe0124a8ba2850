namespace UOLauncher.Core.Models.Auth;

/// <summary>
/// Asks for new tokens with a refresh token.
/// </summary>
public class RefreshTokenRequest
{
    public string RefreshToken { get; set; } = string.Empty;
}
