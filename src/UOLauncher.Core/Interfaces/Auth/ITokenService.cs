using UOLauncher.Core.Models.Auth;

namespace UOLauncher.Core.Interfaces.Auth;

/// <summary>
/// Issues and checks tokens; access and refresh tokens are validated separately.
/// </summary>
public interface ITokenService
{
    /// <summary>
    /// Genera un token de acceso JWT
    /// </summary>
    Task<TokenData> GenerateAccessTokenAsync(UserInfo user);
    
    /// <summary>
    /// Genera un refresh token
    /// </summary>
    Task<string> GenerateRefreshTokenAsync(UserInfo user);
    
    /// <summary>
    /// Valida un token de acceso
    /// </summary>
    Task<bool> ValidateAccessTokenAsync(string token);
    
    /// <summary>
    /// Valida un refresh token
    /// </summary>
    Task<bool> ValidateRefreshTokenAsync(string refreshToken);
    
    /// <summary>
    /// Obtiene información del usuario desde un token
    /// </summary>
    Task<UserInfo?> GetUserFromTokenAsync(string token);
    
    /// <summary>
    /// Revoca un refresh token
    /// </summary>
    Task RevokeRefreshTokenAsync(string refreshToken);
}
