/*
 * Reads the token from configuration and sets it as the Bearer default Authorization header on the
 * HttpClient, so every later request through that client carries it. The returned task is already
 * completed and only says whether a token was found.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace UOLauncher.Client.Services;

/// <summary>
/// Puts the launcher's fixed JWT (configuration key Authentication:JwtToken) on the shared HttpClient.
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

    public Task<bool> ConfigureAuthenticationAsync()
    {
        var token = _configuration["Authentication:JwtToken"];
        // With a missing or empty token, the header is left untouched and false is returned.
        if (string.IsNullOrEmpty(token))
        {
            _logger.LogError("[AUTH] ❌ Token JWT não configurado (Authentication:JwtToken)");
            return Task.FromResult(false);
        }

        _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Console.WriteLine("[AUTH] ✅ Token JWT configurado");
        return Task.FromResult(true);
    }
}
