namespace UOLauncher.Core.Interfaces;

/// <summary>
/// Switches the language the launcher shows.
/// </summary>
public interface ILanguageService
{
    Task ChangeLanguageAsync(string languageCode);
}
