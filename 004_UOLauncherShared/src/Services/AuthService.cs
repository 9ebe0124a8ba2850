using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace UOLauncher.Shared.Services;

// SKELETON (issue 6 fills it): signatures only.
public class AuthService
{
    public AuthService(HttpClient httpClient, IConfiguration configuration, ILogger<AuthService> logger) { }
    public Task<bool> ConfigureAuthenticationAsync() => throw new NotImplementedException();
}
