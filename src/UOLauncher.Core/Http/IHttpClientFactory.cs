/*
 * Creates HttpClients bound to a base URL, with separate clients for API calls and downloads.
 */
namespace UOLauncher.Core.Http;

public interface IHttpClientFactory
{
    HttpClient CreateClient(string baseUrl);
    HttpClient CreateDownloadClient(string baseUrl);
}
