namespace UOLauncher.Core.Interfaces.Auth;

/// <summary>
/// Throttles sign-in attempts keyed by the username and IP address pair.
/// </summary>
public interface IAuthenticationRateLimitService
{
    /// <summary>
    /// Verifica si un usuario/IP está rate-limitado
    /// </summary>
    Task<bool> IsRateLimitedAsync(string username, string ipAddress);
    
    /// <summary>
    /// Registra un intento de autenticación
    /// </summary>
    Task RecordAuthenticationAttemptAsync(string username, string ipAddress);
    
    /// <summary>
    /// Resetea el contador de rate limit para un usuario/IP
    /// </summary>
    Task ResetRateLimitAsync(string username, string ipAddress);
}
