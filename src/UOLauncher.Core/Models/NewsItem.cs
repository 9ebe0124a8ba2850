using System.Text.Json.Serialization;

namespace UOLauncher.Core.Models;

/// <summary>
/// A news entry of the shard. LinkUrl is the name the WPF client reads for Link.
/// </summary>
public class NewsItem
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public string? ImageUrl { get; set; }
    public string? Link { get; set; }
    public DateTime PublishedAt { get; set; }

    [JsonIgnore]
    public string? LinkUrl => Link;
}
