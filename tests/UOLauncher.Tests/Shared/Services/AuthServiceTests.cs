namespace UOLauncher.Tests.Shared.Services;

public class AuthServiceTests
{
    [Fact]
    public async Task WithoutATokenTheFilesEndpointsRefuse()
    {
        await using var h = await ServiceHarness.StartAsync(token: null);

        Assert.False(await h.Auth.ConfigureAuthenticationAsync());
        Assert.Null(await h.Api.GetClientManifestAsync(h.Platform.PlatformId));
        // A refused manifest is an error, not "everything is up to date".
        await Assert.ThrowsAsync<InvalidOperationException>(h.Update.CheckForUpdatesAsync);
    }
}
