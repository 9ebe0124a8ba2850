using System.Net;

namespace UOLauncher.Core.Http;

/// <summary>
/// HTTP client factory optimizado para descargas de alta velocidad
/// </summary>
public class OptimizedHttpClientFactory : IHttpClientFactory
{
    /// <summary>
    /// The pooled handlers are shared by every client this factory hands out, so connections are
    /// reused; each call gets its own client bound to the URL it asked for.
    /// </summary>
    private static readonly SocketsHttpHandler _sharedHandler = CreateSharedHandler();
    private static readonly SocketsHttpHandler _downloadHandler = CreateDownloadHandler();
    
    /// <summary>
    /// Obtiene un HttpClient optimizado para API calls
    /// </summary>
    public HttpClient CreateClient(string baseUrl)
    {
        // Usar handler compartido para mejor pooling de conexiones
        var client = CreateSharedClient();
        client.BaseAddress = new Uri(EnsureTrailingSlash(baseUrl));
        return client;
    }
    
    /// <summary>
    /// Obtiene un HttpClient optimizado para descargas grandes
    /// </summary>
    public HttpClient CreateDownloadClient(string baseUrl)
    {
        var client = CreateDownloadClient();
        client.BaseAddress = new Uri(EnsureTrailingSlash(baseUrl));
        return client;
    }

    /// <summary>
    /// API handler: at most 50 connections per server, each recycled after 10 minutes so DNS changes
    /// are picked up.
    /// </summary>
    private static SocketsHttpHandler CreateSharedHandler()
    {
        return new SocketsHttpHandler
        {
            // === POOLING AVANZADO ===
            PooledConnectionLifetime = TimeSpan.FromMinutes(10),
            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(5),
            MaxConnectionsPerServer = 50, // Múltiples conexiones paralelas
            EnableMultipleHttp2Connections = true, // HTTP/2 multiplexing
            
            // === ALTA VELOCIDAD ===
            UseCookies = false, // No necesario para descargas
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate, // Descomprime lo que pide Accept-Encoding
        };
    }

    private static HttpClient CreateSharedClient()
    {
        // The 5-minute timeout applies to each request sent through this client.
        var client = new HttpClient(_sharedHandler, disposeHandler: false)
        {
            Timeout = TimeSpan.FromMinutes(5) // Timeout extendido para archivos grandes
        };

        ConfigureClientHeaders(client);
        return client;
    }

    /// <summary>
    /// Crea cliente HTTP específico y ultra-optimizado para descargas
    /// </summary>
    private static SocketsHttpHandler CreateDownloadHandler()
    {
        // Download handler: up to 100 connections per server, with a longer lifetime and idle time
        // than the API handler to keep parallel file transfers on warm connections.
        return new SocketsHttpHandler
        {
            // === SUPER AGGRESSIVE POOLING PARA ALTA VELOCIDAD ===
            PooledConnectionLifetime = TimeSpan.FromMinutes(15),
            PooledConnectionIdleTimeout = TimeSpan.FromMinutes(10),
            MaxConnectionsPerServer = 100, // Máximas conexiones paralelas
            EnableMultipleHttp2Connections = true, // HTTP/2 multiplexing para múltiples archivos
            
            // === OPTIMIZACIONES EXTREMAS ===
            UseCookies = false, // No necesario, reduce overhead
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate, // Descomprime lo que pide Accept-Encoding
        };
    }

    private static HttpClient CreateDownloadClient()
    {
        // The 30-minute limit applies per request, so one very large file must finish within it.
        var client = new HttpClient(_downloadHandler, disposeHandler: false)
        {
            Timeout = TimeSpan.FromMinutes(30), // Timeout muy largo para archivos grandes
        };

        ConfigureDownloadHeaders(client);
        return client;
    }

    /// <summary>
    /// Configura headers optimizados para descargas HTTP/1.1 y HTTP/2
    /// </summary>
    private static void ConfigureClientHeaders(HttpClient client)
    {
        // Clearing first means these are the only default headers sent on every request.
        client.DefaultRequestHeaders.Clear();
        
        // User-Agent compatible con HTTP/1.1 y HTTP/2
        client.DefaultRequestHeaders.Add("User-Agent", "UOLauncher/1.0.1");
        
        // Headers comunes HTTP/1.1 y HTTP/2
        client.DefaultRequestHeaders.Add("Accept", "application/json");
        client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
        
        // Connection header para HTTP/1.1 (ignorado en HTTP/2)
        client.DefaultRequestHeaders.Connection.Add("keep-alive");
    }
    
    /// <summary>
    /// Configura headers ultra-optimizados para descargas rápidas
    /// </summary>
    private static void ConfigureDownloadHeaders(HttpClient client)
    {
        // Clearing first means these are the only default headers on every download request.
        client.DefaultRequestHeaders.Clear();
        
        // User-Agent optimizado para descargas
        client.DefaultRequestHeaders.Add("User-Agent", "UOLauncher-Downloader/1.0.1");
        
        // Headers específicos para descargas rápidas HTTP/1.1 y HTTP/2
        client.DefaultRequestHeaders.Add("Accept", "*/*");
        client.DefaultRequestHeaders.Add("Accept-Encoding", "gzip, deflate");
        
        // Connection: Keep-Alive para reutilizar conexiones
        client.DefaultRequestHeaders.Connection.Add("keep-alive");
    }
    
    /// <summary>
    /// Asegura que la URL termine con "/"
    /// </summary>
    private static string EnsureTrailingSlash(string url)
    {
        return url.EndsWith('/') ? url : url + "/";
    }
}
