/*
 * Tests NewsViewModel against the server from StubServer. A first load sets IsLoading, later loads
 * set IsSyncing, and a failure keeps the items already shown. Failed loads stretch the refresh
 * interval, and opening news only passes absolute http and https links to the platform, which
 * Recorder logs.
 */
using System.Net.Http.Json;
using UOLauncher.Core.Models;
using UOLauncher.Shared.News;
using UOLauncher.Shared.ViewModels;
using UOLauncher.Tests.Support;

namespace UOLauncher.Tests.Shared.ViewModels;

public class NewsViewModelTests
{
    /// <summary>
    /// Recorder serves as the platform, so every opened link appears in its log.
    /// </summary>
    private static NewsViewModel Create(StubServer server, InlineDispatcher dispatcher, Recorder recorder) =>
        new(new NewsService(new HttpClient { BaseAddress = new Uri(server.Url) }), new SignalRNewsHub(server.Url), dispatcher, recorder);

    [Fact]
    public async Task Loads_show_the_first_five_items_and_the_state_flags_follow_each_load()
    {
        // Not disposed by using, because the test stops the server midway to make a fetch fail.
        var server = await StubServer.StartAsync();
        // The seed data already holds three items. With four more there are seven, but only five
        // show, newest first.
        using (var http = new HttpClient { BaseAddress = new Uri(server.Url) })
            for (var i = 1; i <= 4; i++)
                (await http.PostAsJsonAsync("api/news", new NewsItem { Title = $"Nova {i}" })).EnsureSuccessStatusCode();
        var dispatcher = new InlineDispatcher();
        await using var news = Create(server, dispatcher, new Recorder());
        var states = new List<(bool Loading, bool Syncing, bool Empty)>();
        // Takes a snapshot of the three flags on every property change.
        news.PropertyChanged += (_, _) => states.Add((news.IsLoading, news.IsSyncing, news.IsEmpty));
        Assert.True(news.IsEmpty);

        // The first load, with nothing shown yet, sets IsLoading and never IsSyncing or IsEmpty.
        await news.LoadNewsAsync();
        Assert.Equal(["Nova 4", "Nova 3", "Nova 2", "Nova 1", "Servidor de volta ao ar"], news.Items.Select(n => n.Title));
        Assert.Contains((true, false, false), states);
        Assert.DoesNotContain(states, s => s.Syncing || s.Empty);

        states.Clear();
        // With items already shown, a reload sets IsSyncing instead, and all flags are clear once
        // it finishes.
        await news.LoadNewsAsync();
        Assert.Equal(5, news.Items.Count);
        Assert.Contains((false, true, false), states);
        Assert.DoesNotContain(states, s => s.Loading || s.Empty);
        Assert.Equal((false, false, false), (news.IsLoading, news.IsSyncing, news.IsEmpty));

        // A failed fetch keeps the items shown.
        states.Clear();
        await server.DisposeAsync();
        // A fetch against the stopped server still passes through the syncing state, and the five
        // items remain.
        await news.LoadNewsAsync();
        Assert.Contains((false, true, false), states);
        Assert.Equal((false, false, false), (news.IsLoading, news.IsSyncing, news.IsEmpty));
        Assert.Equal(5, news.Items.Count);
    }

    [Fact]
    public async Task Failed_loads_move_the_next_try_along_the_retry_steps_and_a_success_restores_five_minutes()
    {
        await using var server = await StubServer.StartAsync();
        var outage = new Outage { Down = true };
        await using var news = new NewsViewModel(new NewsService(new HttpClient(outage) { BaseAddress = new Uri(server.Url) }),
            new SignalRNewsHub(server.Url), new InlineDispatcher(), new Recorder());

        // Each failed load moves the next try along 10, 30 and 60 seconds, then holds at 300.
        foreach (var seconds in new[] { 10, 30, 60, 300, 300 })
        {
            await news.LoadNewsAsync();
            Assert.Equal(TimeSpan.FromSeconds(seconds), news.RefreshInterval);
            Assert.True(news.IsEmpty);
        }

        outage.Down = false;
        // One success resets the interval to five minutes and shows the three seed items.
        await news.LoadNewsAsync();
        Assert.Equal(TimeSpan.FromMinutes(5), news.RefreshInterval);
        Assert.Equal(3, news.Items.Count);
    }

    /// <summary>Answers 503 while Down, else passes the request on.</summary>
    private sealed class Outage() : DelegatingHandler(new HttpClientHandler())
    {
        /// <summary>
        /// A plain field that the test flips between loads.
        /// </summary>
        public bool Down;
        /// <summary>
        /// While Down, it answers 503 without contacting the server.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Down ? Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.ServiceUnavailable)) : base.SendAsync(request, ct);
    }

    [Fact]
    public async Task OpenNews_opens_only_absolute_http_and_https_links()
    {
        await using var server = await StubServer.StartAsync();
        var recorder = new Recorder();
        await using var news = Create(server, new InlineDispatcher(), recorder);

        // The file scheme, relative, empty and null links are dropped without any log entry.
        foreach (var link in new[] { "https://example.com/a", "http://example.com/b", "file:///etc/passwd", "/relativo", "", null })
            news.OpenNewsCommand.Execute(new NewsItem { Link = link });

        Assert.Equal(["open: https://example.com/a", "open: http://example.com/b"], recorder.Log);
    }
}
