/*
 * Checks OptimizedHttpClientFactory against a minimal raw TCP server. Each client must keep its
 * own BaseAddress and defaults after a request, and both client kinds must decompress gzip
 * responses. ServeAsync answers a fixed number of connections with the same prepared bytes, and
 * each test awaits it to confirm every expected request arrived.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UOLauncher.Core.Http;

namespace UOLauncher.Tests.Core;

public class OptimizedHttpClientFactoryTests
{
    [Fact]
    public async Task EachClientKeepsItsOwnBaseAddressAfterARequest()
    {
        // Port 0 lets the OS choose a free port.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The response closes the connection, so one accepted connection serves the single
        // request.
        var serve = ServeAsync(listener, Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"), 1);

        var factory = new OptimizedHttpClientFactory();
        var first = factory.CreateClient($"http://127.0.0.1:{port}");
        Assert.Equal("ok", await first.GetStringAsync("ping"));
        await serve;

        // .invalid hosts are never contacted; only the clients' properties are read.
        var second = factory.CreateClient("http://other.invalid/api");
        var download = factory.CreateDownloadClient("http://files.invalid");

        Assert.Equal($"http://127.0.0.1:{port}/", first.BaseAddress!.ToString());
        // The expected trailing slash lets relative paths append to /api rather than replace its
        // last segment.
        Assert.Equal("http://other.invalid/api/", second.BaseAddress!.ToString());
        Assert.Equal("http://files.invalid/", download.BaseAddress!.ToString());
        Assert.Equal("UOLauncher-Downloader/1.0.1", download.DefaultRequestHeaders.UserAgent.ToString());
        Assert.Equal("*/*", download.DefaultRequestHeaders.Accept.ToString());
        Assert.Equal(TimeSpan.FromMinutes(30), download.Timeout);
        Assert.Equal(TimeSpan.FromMinutes(5), second.Timeout);
    }

    [Fact]
    public async Task GzipAnswersAreReadDecompressedByBothClients()
    {
        var body = new MemoryStream();
        // leaveOpen keeps body usable after the gzip stream writes its trailer on dispose.
        using (var gzip = new GZipStream(body, CompressionLevel.Fastest, leaveOpen: true))
            gzip.Write("""{"version":"1.0.0"}"""u8);
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        // Content-Length is the compressed length, the bytes actually sent.
        var head = $"HTTP/1.1 200 OK\r\nContent-Encoding: gzip\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
        // Two connections, one for each client kind.
        var serve = ServeAsync(listener, Encoding.ASCII.GetBytes(head).Concat(body.ToArray()).ToArray(), 2);

        var factory = new OptimizedHttpClientFactory();
        Assert.Equal("""{"version":"1.0.0"}""", await factory.CreateClient(url).GetStringAsync("api/version/latest"));
        Assert.Equal("""{"version":"1.0.0"}""", await factory.CreateDownloadClient(url).GetStringAsync("version.json"));
        await serve;
    }

    /// <summary>Answers each of the next connections with the same raw response, then closes it.</summary>
    private static Task ServeAsync(TcpListener listener, byte[] response, int connections) => Task.Run(async () =>
    {
        for (var i = 0; i < connections; i++)
        {
            using var socket = await listener.AcceptSocketAsync();
            // One read of up to 4096 bytes is taken as the request; its content is not inspected.
            await socket.ReceiveAsync(new byte[4096]);
            await socket.SendAsync(response);
        }
    });
}
