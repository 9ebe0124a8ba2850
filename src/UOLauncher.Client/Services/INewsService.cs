using UOLauncher.Core.Models;

namespace UOLauncher.Client.Services;

/// <summary>
/// The news of the shard, from the server.
/// </summary>
public interface INewsService
{
    Task<List<NewsItem>> GetNewsAsync();
}
