// Stand-in for the shard's launcher server: serves the launcher's API (news and its hub, versions, patches, files, languages, game clients) from a data folder.
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.FileProviders;
using UOLauncher.Core.Models;
using UOLauncher.Core.Models.Clients;

namespace LauncherServer;

public class NewsHub : Hub;

public static class LauncherServerApp
{
    public static WebApplication Build(string[] args, string? dataFolder = null, string? token = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSignalR();
        var app = builder.Build();

        var data = Path.GetFullPath(dataFolder ?? app.Configuration["LauncherServer:DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
        var files = Path.Combine(data, "files");
        var jwt = token ?? app.Configuration["Authentication:JwtToken"];
        T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(data, name)), JsonSerializerOptions.Web)!;

        var news = Read<List<NewsItem>>("news.json");
        var latest = Read<GameVersion>("version.json");
        var patches = Read<List<PatchFile>>("patches.json");
        var languages = Read<List<LanguageInfo>>("languages.json");
        var clients = Read<GameClientCatalog>("clients.json");
        List<ClientFile> ReadManifest() => Directory.EnumerateFiles(files, "*", SearchOption.AllDirectories).Order().Select(f => new ClientFile
        {
            RelativePath = Path.GetRelativePath(files, f).Replace('\\', '/'),
            Size = new FileInfo(f).Length,
            Hash = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(f)))
        }).ToList();
        var manifest = ReadManifest();

        bool Authorized(HttpRequest r) => jwt != null && r.Headers.Authorization.ToString() == $"Bearer {jwt}";
        // Image URLs stored as "/images/..." are served by this stand-in; answer them as absolute URLs.
        NewsItem Absolute(NewsItem n, HttpRequest r) => n.ImageUrl?.StartsWith('/') != true ? n : new NewsItem
        {
            Id = n.Id, Title = n.Title, Summary = n.Summary, Content = n.Content, Link = n.Link, PublishedAt = n.PublishedAt,
            ImageUrl = $"{r.Scheme}://{r.Host}{n.ImageUrl}"
        };

        if (Directory.Exists(Path.Combine(data, "images")))
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.Combine(data, "images")), RequestPath = "/images" });
        app.MapHub<NewsHub>("/hubs/news");

        app.MapGet("api/news", (HttpRequest r) => news.Select(n => Absolute(n, r)));
        app.MapGet("api/news/{id}", (string id, HttpRequest r) => news.FirstOrDefault(n => n.Id == id) is { } n ? Results.Ok(Absolute(n, r)) : Results.NotFound());
        app.MapPost("api/news", async (NewsItem item, IHubContext<NewsHub> hub) =>
        {
            if (string.IsNullOrEmpty(item.Id)) item.Id = Guid.NewGuid().ToString("N");
            if (item.PublishedAt == default) item.PublishedAt = DateTime.UtcNow;
            news.Insert(0, item);
            Console.WriteLine($"[NEWS] Notícia adicionada: {item.Title}");
            await hub.Clients.All.SendAsync("NewsUpdated");
            return Results.Ok(item);
        });

        app.MapGet("api/version/latest", () => latest);
        app.MapGet("api/version/check", (string currentVersion) => new UpdateCheckResult
        {
            UpdateAvailable = Version.Parse(latest.Version) > Version.Parse(currentVersion),
            LatestVersion = latest.Version,
            Patches = patches.Where(p => Version.Parse(p.Version) > Version.Parse(currentVersion)).ToList()
        });
        app.MapGet("api/patches", (string? fromVersion) =>
            fromVersion == null ? patches : patches.Where(p => Version.Parse(p.Version) > Version.Parse(fromVersion)));

        app.MapGet("api/files/manifest", (HttpRequest r) => Authorized(r) ? Results.Ok(manifest) : Results.Unauthorized());
        app.MapGet("api/files/download/{**path}", (string path, HttpRequest r) =>
        {
            if (!Authorized(r)) return Results.Unauthorized();
            var full = Path.GetFullPath(Path.Combine(files, path));
            return full.StartsWith(files + Path.DirectorySeparatorChar) && File.Exists(full)
                ? Results.File(full, "application/octet-stream") : Results.NotFound();
        });
        app.MapPost("api/files/refresh", (HttpRequest r) =>
        {
            if (!Authorized(r)) return Results.Unauthorized();
            manifest = ReadManifest();
            Console.WriteLine($"[FILES] Manifesto relido: {manifest.Count} arquivos");
            return Results.Ok();
        });

        app.MapGet("api/languages", () => languages);
        app.MapGet("api/languages/{code}", (string code) => languages.FirstOrDefault(l => l.Code == code) is { } l ? Results.Ok(l) : Results.NotFound());
        app.MapGet("api/clients", () => clients);

        return app;
    }
}
