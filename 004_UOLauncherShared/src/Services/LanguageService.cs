using UOLauncher.Core.Interfaces;

namespace UOLauncher.Shared.Services;

// SKELETON (issue 6 fills it): signatures only.
public class LanguageService : ILanguageService
{
    public Task ChangeLanguageAsync(string languageCode) => throw new NotImplementedException();
}
