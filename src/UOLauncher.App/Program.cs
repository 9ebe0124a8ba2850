/*
 * Entry point that starts the Avalonia app with the classic desktop lifetime, platform detection,
 * the Inter font, trace logging and one font fallback for emoji and symbols.
 */
using System;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Styling;
using UOLauncher.App.Services;
using UOLauncher.App.Views;

namespace UOLauncher.App;

internal static class Program
{
    /// <summary>
    /// The range 0 to 0x10FFFF spans every Unicode code point, so these families can supply any
    /// character the main font lacks.
    /// </summary>
    internal static readonly FontFallback EmojiSymbolFallback = new()
    {
        FontFamily = new FontFamily("Apple Color Emoji,Segoe UI Emoji,Segoe UI Symbol,Noto Color Emoji"),
        UnicodeRange = new UnicodeRange(0, 0x10FFFF)
    };

    [STAThread]
    public static void Main(string[] args) =>
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .With(new FontManagerOptions
            {
                FontFallbacks = [EmojiSymbolFallback]
            })
            .LogToTrace();
}
