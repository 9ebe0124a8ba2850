/*
 * Drives the launcher's main window end to end through LauncherHarness. Each test starts the app
 * against the local server in a temporary home, presses buttons through UI automation, and polls
 * with WaitFor until the window's text, enabled states or files on disk match. Two helpers read
 * back the saved settings JSON and compare the game folder byte for byte with the server's files
 * tree. The tests change process-wide environment variables, so they depend on the one-at-a-time
 * setting in AssemblyInfo.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using UOLauncher.App.Views;
using UOLauncher.Shared.Models;

namespace UOLauncher.Tests.App;

public class AppTests
{
    /// <summary>
    /// Paths of each client's executable, relative to the server's files tree. Passing them as
    /// installed copies that client in before start, so the launcher finds it present.
    /// </summary>
    private const string ClassicUO = "Game/ClassicUO/ClassicUO";
    private const string TazUO = "Game/TazUO/TazUO/TazUO";

    /// <summary>
    /// Reads the file the launcher persisted in the temp home. A missing file throws here, so a
    /// test that calls this also checks that settings were written at all.
    /// </summary>
    private static LauncherSettings SavedSettings(LauncherHarness h) =>
        JsonSerializer.Deserialize<LauncherSettings>(File.ReadAllText(h.Home.SettingsFile))!;

    /// <summary>
    /// True only when every server file exists at the same relative path in the game folder with
    /// identical bytes. Extra files in the game folder are ignored, and an empty server tree gives
    /// true.
    /// </summary>
    private static bool HasGameFiles(LauncherHarness h) =>
        Directory.EnumerateFiles(h.Server.FilesFolder, "*", SearchOption.AllDirectories).All(file =>
        {
            // For example, FilesFolder/Data/map0.txt maps to GamePath/Data/map0.txt.
            var copy = Path.Combine(h.GamePath, Path.GetRelativePath(h.Server.FilesFolder, file));
            return File.Exists(copy) && File.ReadAllBytes(copy).SequenceEqual(File.ReadAllBytes(file));
        });

    [AvaloniaFact]
    public async Task Start_ShowsNewsAndClientStatuses()
    {
        await using var h = await LauncherHarness.StartAsync();

        // All three seeded news titles must become visible, not merely exist in the tree.
        await h.WaitFor(() => h.Shows("Servidor de volta ao ar") && h.Shows("Evento de fim de semana") && h.Shows("Novo mapa disponível"));
        // Only the first item has a picture; the others keep their Image hidden.
        await h.WaitFor(() => h.Window.GetVisualDescendants().OfType<Image>().Count(i => i.IsVisible && i.Source != null) == 1);
        // With nothing installed, both client statuses must read as not configured, in the red
        // brush.
        foreach (var name in new[] { "ClassicUOStatus", "TazUOStatus" })
        {
            var status = h.Find<TextBlock>(name);
            Assert.Equal("Não configurado", status.Text);
            Assert.Equal(Color.Parse("#FF6B6B"), ((ISolidColorBrush)status.Foreground!).Color);
        }
        // The status names ClassicUO, the client the test expects to be selected on a fresh start.
        Assert.Equal("⚠️ ClassicUO não encontrado. Configure nas opções.", h.Status);
    }

    [AvaloniaFact]
    public async Task PostedNews_AppearsWithoutRestart()
    {
        await using var h = await LauncherHarness.StartAsync();
        await h.WaitFor(() => h.Shows("Servidor de volta ao ar"));

        // The item is posted while the launcher is already running. It must reach the window on
        // its own within WaitFor's limit.
        using var client = new HttpClient();
        (await client.PostAsJsonAsync(h.Server.Url + "api/news", new { title = "Torneio de sábado", summary = "Inscrições abertas." })).EnsureSuccessStatusCode();

        await h.WaitFor(() => h.Shows("Torneio de sábado") && h.Shows("Inscrições abertas."));
    }

    [AvaloniaFact]
    public async Task PickingTazUO_IsSavedAndPlayFollows()
    {
        // Only ClassicUO is copied in, so Play is enabled for the starting selection.
        await using var h = await LauncherHarness.StartAsync(installed: ClassicUO);
        var play = h.Find<Button>("PlayButton");
        Assert.True(play.IsEffectivelyEnabled);

        // Picking the missing TazUO must persist the choice, move the "selected" class and disable
        // Play.
        LauncherHarness.Press(h.Find<Button>("TazUOButton"));
        await h.WaitFor(() => h.Status == "⚠️ TazUO não encontrado. Configure nas opções.");
        Assert.Equal("TazUO", SavedSettings(h).SelectedClientType);
        Assert.Contains("selected", h.Find<Button>("TazUOButton").Classes);
        Assert.DoesNotContain("selected", h.Find<Button>("ClassicUOButton").Classes);
        Assert.False(play.IsEffectivelyEnabled);

        LauncherHarness.Press(h.Find<Button>("ClassicUOButton"));
        // WaitFor rather than an assert, because the re-check after switching completes
        // asynchronously.
        await h.WaitFor(() => play.IsEffectivelyEnabled);
        Assert.Equal("ClassicUO", SavedSettings(h).SelectedClientType);
    }

    [AvaloniaFact]
    public async Task Verify_DownloadsFilesAndEnablesPlay()
    {
        await using var h = await LauncherHarness.StartAsync();
        Assert.False(h.Find<Button>("PlayButton").IsEffectivelyEnabled);

        // Verify fetches the whole server tree, so TazUO also ends up configured although
        // ClassicUO is the selected client.
        LauncherHarness.Press(h.Find<Button>("VerifyButton"));

        await h.WaitFor(() => h.Status == "✅ ClassicUO pronto para jogar!");
        Assert.True(HasGameFiles(h));
        Assert.True(h.Find<Button>("PlayButton").IsEffectivelyEnabled);
        Assert.Equal("Configurado ✓", h.Find<TextBlock>("TazUOStatus").Text);
        // The verifying flag must be back to false once the run has finished.
        Assert.False(h.ViewModel.IsVerifying);
    }

    [AvaloniaFact]
    public async Task Play_StartsThePickedClient()
    {
        await using var h = await LauncherHarness.StartAsync(installed: [ClassicUO, TazUO]);
        LauncherHarness.Press(h.Find<Button>("TazUOButton"));
        await h.WaitFor(() => h.Status == "✅ TazUO pronto para jogar!");

        LauncherHarness.Press(h.Find<Button>("PlayButton"));

        // The test expects a launched.log beside the TazUO executable that begins with its name.
        // The missing ClassicUO log shows only the picked client ran.
        var log = Path.Combine(h.GamePath, "Game/TazUO/TazUO/launched.log");
        await h.WaitFor(() => File.Exists(log) && File.ReadAllText(log).StartsWith("TazUO"));
        Assert.False(File.Exists(Path.Combine(h.GamePath, "Game/ClassicUO/launched.log")));
    }

    [AvaloniaFact]
    public async Task SettingsDialog_SavesGamePath_CancelKeepsIt()
    {
        await using var h = await LauncherHarness.StartAsync();
        // A real directory, so the saved path exists on disk.
        var saved = Directory.CreateDirectory(Path.Combine(h.Home.Path, "Jogo")).FullName;

        // Opens the settings dialog, types a path and presses Save or Cancel. After Save it also
        // acknowledges the confirmation, then waits until no owned window remains, so the next
        // call cannot find a stale dialog.
        async Task EditGamePath(string path, string button)
        {
            // The command stays disabled until the previous dialog's follow-up has finished.
            await h.WaitFor(() => h.Find<Button>("SettingsButton").IsEffectivelyEnabled);
            LauncherHarness.Press(h.Find<Button>("SettingsButton"));
            await h.WaitFor(() => h.Window.OwnedWindows.OfType<SettingsWindow>().Any());
            var dialog = h.Window.OwnedWindows.OfType<SettingsWindow>().Single();
            dialog.FindControl<TextBox>("GamePathBox")!.Text = path;
            LauncherHarness.Press(dialog.FindControl<Button>(button)!);
            if (button == "SaveButton")
            {
                // The save is confirmed in a message that waits for OK.
                await h.WaitFor(() => h.Window.OwnedWindows.OfType<MessageDialog>().Any());
                LauncherHarness.Press(h.Window.OwnedWindows.OfType<MessageDialog>().Single().FindControl<Button>("OkButton")!);
            }
            await h.WaitFor(() => !h.Window.OwnedWindows.Any());
        }

        await EditGamePath(saved, "SaveButton");
        Assert.Equal(saved, SavedSettings(h).GamePath);

        // Cancel with a different path must leave the earlier saved path in the settings file.
        await EditGamePath(Path.Combine(h.Home.Path, "Outro"), "CancelButton");
        Assert.Equal(saved, SavedSettings(h).GamePath);
    }

    [AvaloniaFact]
    public async Task LinkButton_OpensUrlWithSystemOpener()
    {
        await using var h = await LauncherHarness.StartAsync();
        // A fake xdg-open placed first on PATH appends its arguments to a log, so the test can see
        // what the launcher asked to open.
        var bin = Directory.CreateDirectory(Path.Combine(h.Home.Path, "bin")).FullName;
        var opened = Path.Combine(bin, "opened.log");
        var opener = Path.Combine(bin, "xdg-open");
        File.WriteAllText(opener, $"#!/bin/sh\necho \"$@\" >> '{opened}'\n");
        // The script must be executable, or the PATH lookup would not run it.
        File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // SetEnvironment records the old PATH, so it is restored on dispose.
        h.SetEnvironment("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));

        LauncherHarness.Press(h.Window.GetVisualDescendants().OfType<Button>().First(b => b.Classes.Contains("link")));

        // Exact equality means exactly one call, with the URL as its only argument.
        await h.WaitFor(() => File.Exists(opened) && File.ReadAllText(opened) == "https://www.norverioshard.com.br\n");
    }

    [AvaloniaFact]
    public async Task Minimize_WithoutVisibleTrayIcon_MinimizesWindow()
    {
        await using var h = await LauncherHarness.StartAsync();
        // Asked for, but this platform has no tray: the icon stays hidden.
        h.TrayIcon.UpdateVisibility(minimizeToTray: true);
        Assert.False(h.TrayIcon.IsVisible);

        // Without a visible tray icon, minimizing must leave the window visible and minimized
        // rather than hide it.
        LauncherHarness.Press(h.Find<Button>("MinimizeButton"));

        Assert.Equal(WindowState.Minimized, h.Window.WindowState);
        Assert.True(h.Window.IsVisible);
    }

    [AvaloniaFact]
    public async Task AutoCheckUpdates_VerifiesAtStart()
    {
        // Startup checking is switched on through the environment, so verification runs without
        // any button press.
        await using var h = await LauncherHarness.StartAsync(autoCheckUpdates: true);

        await h.WaitFor(() => h.Status == "✅ ClassicUO pronto para jogar!");
        Assert.True(HasGameFiles(h));
        Assert.True(h.Find<Button>("PlayButton").IsEffectivelyEnabled);
    }
}
