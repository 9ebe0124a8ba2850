namespace UOLauncher.Core.Models.Auth;

/// <summary>
/// One recorded sign-in attempt, kept for history and review of suspicious activity.
/// </summary>
public class AuthenticationEvent
{
    public string UserId { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string IpAddress { get; set; } = string.Empty;
    public string UserAgent { get; set; } = string.Empty;
    public bool Success { get; set; }
    public bool IsSuspicious { get; set; }
    public DateTime Timestamp { get; set; }
}
