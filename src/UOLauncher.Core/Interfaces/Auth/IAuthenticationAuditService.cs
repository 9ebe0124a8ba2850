using UOLauncher.Core.Models.Auth;

namespace UOLauncher.Core.Interfaces.Auth;

/// <summary>
/// Keeps a record of sign-in events for history and review of suspicious activity.
/// </summary>
public interface IAuthenticationAuditService
{
    /// <summary>
    /// Registra un evento de autenticación
    /// </summary>
    Task LogAuthenticationEventAsync(AuthenticationEvent authEvent);
    
    /// <summary>
    /// Obtiene el historial de autenticaciones de un usuario
    /// </summary>
    Task<IEnumerable<AuthenticationEvent>> GetUserAuthenticationHistoryAsync(string userId, int limit = 10);
    
    /// <summary>
    /// Obtiene actividades sospechosas recientes
    /// </summary>
    Task<IEnumerable<AuthenticationEvent>> GetSuspiciousActivitiesAsync(DateTime since);
}
