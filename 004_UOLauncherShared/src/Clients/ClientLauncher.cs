using UOLauncher.Shared.Platform;

namespace UOLauncher.Shared.Clients;

// SKELETON (issue 6 fills it): signatures only.
public class ClientLauncher
{
    public ClientLauncher(IPlatformService platform) { }
    public void Launch(string executablePath) => throw new NotImplementedException();
}
