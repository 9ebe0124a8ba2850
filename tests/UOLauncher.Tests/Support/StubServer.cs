using LauncherServer;
using Microsoft.AspNetCore.Builder;

namespace UOLauncher.Tests.Support;

/// <summary>
/// The stand-in launcher server (stubs/LauncherServer) running in-process on 127.0.0.1 on a free port,
/// over a fresh copy of its data folder. <c>await using var server = await StubServer.StartAsync();</c>
/// Members: <see cref="Token"/> ("test-token", the default bearer token for the files endpoints);
/// <see cref="StartAsync"/>(token) copies the data and starts the server with that token;
/// <see cref="Url"/> the base URL with a trailing '/'; <see cref="DataFolder"/> the temp copy of the data folder
/// (news.json, version.json, ...); <see cref="FilesFolder"/> its files/ tree, which the manifest is computed from
/// (POST api/files/refresh after changing it); DisposeAsync stops the server and deletes the copy.
/// </summary>
public sealed class StubServer : IAsyncDisposable
{
    public const string Token = "test-token";

    private readonly WebApplication _app;

    private StubServer(WebApplication app, string dataFolder)
    {
        _app = app;
        DataFolder = dataFolder;
    }

    public string Url => _app.Urls.First().TrimEnd('/') + "/";
    public string DataFolder { get; }
    public string FilesFolder => Path.Combine(DataFolder, "files");

    public static async Task<StubServer> StartAsync(string? token = Token)
    {
        var source = Path.Combine(AppContext.BaseDirectory, "data");
        var data = Directory.CreateTempSubdirectory("uolauncher-server-").FullName;
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(data, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        var app = LauncherServerApp.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"], data, token);
        await app.StartAsync();
        return new StubServer(app, data);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
        Directory.Delete(DataFolder, recursive: true);
    }
}
