using System.Globalization;
using UOLauncher.Core.Interfaces;

namespace UOLauncher.Shared.Services;

/// <summary>
/// Switches the UI culture of the launcher, for this thread and every thread started later.
/// </summary>
public class LanguageService : ILanguageService
{
    public Task ChangeLanguageAsync(string languageCode)
    {
        var culture = new CultureInfo(languageCode);
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
        Console.WriteLine($"[LANGUAGE] Idioma alterado para {languageCode}");
        return Task.CompletedTask;
    }
}
