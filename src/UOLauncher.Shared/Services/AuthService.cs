using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace UOLauncher.Shared.Services;

/// <summary>
/// Puts the launcher's fixed JWT on the shared HttpClient, so every later request carries it.
/// </summary>
public class AuthService
{
    private readonly HttpClient _httpClient;
    private readonly IConfiguration _configuration;
    private readonly ILogger<AuthService> _logger;

    public AuthService(HttpClient httpClient, IConfiguration configuration, ILogger<AuthService> logger)
    {
        _httpClient = httpClient;
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>False when no token is configured under Authentication:JwtToken.</summary>
    public Task<bool> ConfigureAuthenticationAsync()
    {
        var token = _configuration["Authentication:JwtToken"];
        if (string.IsNullOrEmpty(token))
        {
            _logger.LogError("[AUTH] Token JWT não configurado (Authentication:JwtToken)");
            return Task.FromResult(false);
        }

        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Console.WriteLine("[AUTH] ✅ Token JWT configurado");
        return Task.FromResult(true);
    }
}
