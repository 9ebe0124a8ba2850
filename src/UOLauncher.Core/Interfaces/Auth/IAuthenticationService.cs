using UOLauncher.Core.Models.Auth;

namespace UOLauncher.Core.Interfaces.Auth;

/// <summary>
/// Sign-in flow that issues access and refresh tokens and can revoke them.
/// </summary>
public interface IAuthenticationService
{
    /// <summary>
    /// Realiza el login de un usuario con credenciales completas
    /// </summary>
    /// <param name="request">Solicitud de login con usuario y contraseña</param>
    /// <param name="ipAddress">Dirección IP del cliente</param>
    /// <param name="userAgent">User agent del cliente</param>
    /// <returns>Resultado de la autenticación</returns>
    Task<AuthenticationResult> AuthenticateAsync(LoginRequest request, string ipAddress, string userAgent);
    
    /// <summary>
    /// Refresca un token de acceso usando un refresh token
    /// </summary>
    /// <param name="request">Solicitud de refresco de token</param>
    /// <returns>Nuevos tokens si el refresh es exitoso</returns>
    Task<AuthenticationResult> RefreshTokenAsync(RefreshTokenRequest request);
    
    /// <summary>
    /// Revoca un token de actualización
    /// </summary>
    /// <param name="refreshToken">Token a revocar</param>
    /// <returns>True si la revocación fue exitosa</returns>
    Task<bool> RevokeTokenAsync(string refreshToken);
    
    /// <summary>
    /// Valida un token de acceso
    /// </summary>
    /// <param name="accessToken">Token a validar</param>
    /// <returns>True si el token es válido</returns>
    Task<bool> ValidateTokenAsync(string accessToken);
    
    /// <summary>
    /// Realiza logout revocando todos los tokens del usuario
    /// </summary>
    /// <param name="userId">ID del usuario</param>
    /// <returns>Task</returns>
    Task LogoutAsync(string userId);
}
