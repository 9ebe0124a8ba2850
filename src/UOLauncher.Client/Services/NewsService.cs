/*
 * Fetches news items from the launcher's HTTP API through an injected HttpClient, which resolves
 * the relative "api/news" routes against its base address. Both methods read the response body as
 * JSON with case-insensitive property matching. They turn every failure into a console line: a
 * non-success status or any exception becomes an empty list or null, so no exception reaches the
 * caller from here.
 */
using System.Text.Json;
using UOLauncher.Core.Models;

namespace UOLauncher.Client.Services
{
    public class NewsService : INewsService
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
                var response = await _httpClient.GetAsync("api/news");
                if (response.IsSuccessStatusCode)
                {
                    // A body of JSON null deserializes to null, which is replaced with an empty
                    // list, so this branch never returns null.
                    return await JsonSerializer.DeserializeAsync<List<NewsItem>>(
                        await response.Content.ReadAsStreamAsync(),
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? new List<NewsItem>();
                }
                else
                {
                    Console.WriteLine($"[NEWS] Failed to fetch news: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[NEWS] Error fetching news: {ex.Message}");
            }
            // This is reached on a non-success status and on any exception, so an empty list can
            // mean either that there is no news or that the request failed.
            return new List<NewsItem>();
        }

        public async Task<NewsItem?> GetNewsByIdAsync(string id)
        {
            try
            {
                var response = await _httpClient.GetAsync($"api/news/{id}");
                if (response.IsSuccessStatusCode)
                {
                    return await JsonSerializer.DeserializeAsync<NewsItem>(
                        await response.Content.ReadAsStreamAsync(),
                        new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                }
                else
                {
                    Console.WriteLine($"[NEWS] Failed to fetch news by ID: {response.StatusCode}");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[NEWS] Error fetching news by ID: {ex.Message}");
            }
            return null;
        }
    }
}
