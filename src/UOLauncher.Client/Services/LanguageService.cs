using System.Globalization;
using UOLauncher.Core.Interfaces;

namespace UOLauncher.Client.Services;

/// <summary>
/// Switches the culture the launcher shows its texts in.
/// </summary>
public class LanguageService : ILanguageService
{
    public Task ChangeLanguageAsync(string languageCode)
    {
        var culture = new CultureInfo(languageCode);
        CultureInfo.CurrentUICulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Console.WriteLine($"[LANGUAGE] Idioma alterado para {languageCode}");
        return Task.CompletedTask;
    }
}
