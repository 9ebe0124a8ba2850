using UOLauncher.Core.Models.Auth;

namespace UOLauncher.Core.Interfaces.Auth;

/// <summary>
/// User lookup plus failed-attempt tracking used for account lockout.
/// </summary>
public interface IUserService
{
    /// <summary>
    /// Obtiene información de un usuario por su username
    /// </summary>
    Task<UserInfo?> GetUserByUsernameAsync(string username);
    
    /// <summary>
    /// Obtiene información de un usuario por su ID
    /// </summary>
    Task<UserInfo?> GetUserByIdAsync(string userId);
    
    /// <summary>
    /// Valida la contraseña de un usuario
    /// </summary>
    Task<bool> ValidatePasswordAsync(UserInfo user, string password);
    
    /// <summary>
    /// Verifica si un usuario está bloqueado por múltiples intentos fallidos
    /// </summary>
    Task<bool> IsAccountLockedAsync(string userId);
    
    /// <summary>
    /// Registra un intento de login fallido
    /// </summary>
    Task RecordFailedLoginAttemptAsync(string userId);
    
    /// <summary>
    /// Resetea los intentos fallidos después de un login exitoso
    /// </summary>
    Task RecordSuccessfulLoginAsync(string userId);
    
    /// <summary>
    /// Actualiza la última fecha de login del usuario
    /// </summary>
    Task UpdateLastLoginAsync(string userId);
}
