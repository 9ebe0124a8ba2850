using System.Text.Json;
using UOLauncher.Core.Models;

namespace UOLauncher.Shared.News;

/// <summary>
/// Reads the server's news. Network and HTTP failures are logged to the console and thrown, so the
/// news view model can retry sooner.
/// </summary>
public class NewsService
{
    private readonly HttpClient _httpClient;

    public NewsService(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public async Task<List<NewsItem>> GetNewsAsync()
    {
        try
        {
            // Relative path, so the HttpClient must have a BaseAddress set or this call throws
            // and ends up in the catch below.
            var response = await _httpClient.GetAsync("api/news");
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"[NEWS] Failed to fetch news: {response.StatusCode}");
            }
            response.EnsureSuccessStatusCode();
            // A JSON body of literal null deserializes to null and is turned into an empty
            // list, so this method never returns null.
            return await JsonSerializer.DeserializeAsync<List<NewsItem>>(
                await response.Content.ReadAsStreamAsync(),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<NewsItem>();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[NEWS] Error fetching news: {ex.Message}");
            throw;
        }
    }
}
