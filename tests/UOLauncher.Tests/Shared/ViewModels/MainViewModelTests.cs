/*
 * Tests MainViewModel using the objects that ViewModelKit builds. The Play command's warnings come
 * through Recorder's log. Download and verification events are fired straight into the update
 * service through ViewModelKit.Raise, so the speed, ETA, file count and status texts they produce
 * can be checked without a download.
 */
using System.Text.RegularExpressions;
using UOLauncher.Shared.Models;
using UOLauncher.Tests.Support;

namespace UOLauncher.Tests.Shared.ViewModels;

public class MainViewModelTests
{
    [Fact]
    public async Task Play_without_game_folder_or_executable_warns_and_starts_nothing()
    {
        using var home = new TempHome();
        await using var server = await StubServer.StartAsync();
        var recorder = new Recorder();
        // CloseAfterLaunch is set so that a launch going ahead would show up as a close request.
        var settings = await ViewModelKit.SettingsAsync(recorder, new LauncherSettings { GamePath = "", CloseAfterLaunch = true });
        var (vm, _) = ViewModelKit.CreateMain(server.Url, settings, recorder);
        var closed = false;
        vm.CloseRequested += () => closed = true;

        // The first Play finds no game folder. The second finds the empty temp home, which has no
        // ClassicUO.exe. The view model reads the same settings service the test saves into.
        await vm.PlayCommand.ExecuteAsync(null);
        await settings.SaveSettingsAsync(new LauncherSettings { GamePath = home.Path, CloseAfterLaunch = true });
        await vm.PlayCommand.ExecuteAsync(null);

        // Exactly these two messages, in this order, and nothing else.
        Assert.Equal(["warning: Configure o caminho do jogo primeiro.",
            "error: ClassicUO.exe não encontrado. Configure o caminho nas configurações."], recorder.Log);
        Assert.False(closed);
    }

    [Fact]
    public async Task Download_events_fill_speed_eta_and_file_count()
    {
        using var home = new TempHome();
        var recorder = new Recorder();
        var (vm, update) = ViewModelKit.CreateMain("http://127.0.0.1:9/", await ViewModelKit.SettingsAsync(recorder), recorder);
        const long MB = 1024 * 1024;

        // Arguments are total bytes and file count. Starting resets speed to 0, sets the ETA to
        // "Calculando..." and sets the count to 0 of 3.
        ViewModelKit.Raise(update, "OnDownloadStarted", 100 * MB, 3);
        Assert.Equal((true, "0 MB/s", "Calculando...", "0 / 3 arquivos"), (vm.IsDownloading, vm.DownloadSpeed, vm.DownloadEta, vm.ProgressText));

        // Speed and ETA are averaged from the start, and only after the first second.
        await Task.Delay(1200);
        // Arguments are 2 MB done of 10,000 MB, speed 0 and 1 file left, so the count becomes 3 −
        // 1 = 2. The remaining ~9,998 MB at ~1.7 MB/s takes hours, so the ETA has hours.
        ViewModelKit.Raise(update, "OnDownloadStats", 2 * MB, 10_000 * MB, 0, 1);
        // The passed speed of 0 is not shown; the speed comes from bytes over elapsed time,
        // roughly 2 MB / 1.2 s. The separator may be a comma or a dot depending on culture.
        Assert.Matches(@"^\d+[.,]\d [KM]B/s$", vm.DownloadSpeed);
        Assert.Matches(@"^\d\d:\d\d:\d\d$", vm.DownloadEta);
        Assert.Equal("2 / 3 arquivos", vm.ProgressText);

        // 50 MB in ~1.2 s is a high average, so the remaining 50 MB takes about a second and the
        // ETA drops to mm:ss. No files are left, which gives 3 of 3.
        ViewModelKit.Raise(update, "OnDownloadStats", 50 * MB, 100 * MB, 0, 0);
        Assert.Matches(@"^00:0\d$", vm.DownloadEta);
        Assert.Equal("3 / 3 arquivos", vm.ProgressText);

        // The progress event's own speed text is shown as given, and the file name goes into the
        // status.
        ViewModelKit.Raise(update, "OnDownloadProgress", 1, "Game/a.bin", "3.0 MB/s");
        Assert.Equal(("📥 Baixando: Game/a.bin", "3.0 MB/s"), (vm.StatusText, vm.DownloadSpeed));
        Assert.Matches(@"^\d\d:\d\d$", vm.DownloadEta);
    }

    [Fact]
    public async Task Verification_events_map_to_panel_and_final_texts_as_the_WPF_client_does()
    {
        using var home = new TempHome();
        var recorder = new Recorder();
        var (vm, update) = ViewModelKit.CreateMain("http://127.0.0.1:9/", await ViewModelKit.SettingsAsync(recorder), recorder);

        // The "5/10" count is taken from the status text.
        ViewModelKit.Raise(update, "OnVerificationProgress", 50, "Verificando arquivos... 5/10");
        Assert.Equal((true, "5/10 arquivos verificados"), (vm.IsVerifying, vm.VerificationProgress));
        // The post-download event shows the percent and puts its second argument in the details.
        ViewModelKit.Raise(update, "OnPostDownloadVerification", 40, "Game/a.bin");
        Assert.Equal((true, "40% verificado", "Game/a.bin"), (vm.IsVerifying, vm.VerificationProgress, vm.VerificationDetails));

        // Select is lazy, so each event is raised only when Assert.Equal enumerates it, in this
        // order. Known final statuses map to fixed texts, while an unknown one is shown unchanged.
        // Every final event at 100 clears IsVerifying.
        var finals = new[]
        {
            "Verificação concluída: todos os arquivos estão íntegros",
            "2 arquivos corrompidos encontrados, baixando novamente...",
            "Correção concluída",
            "1 arquivos continuam íntegros?"
        }.Select(status =>
        {
            ViewModelKit.Raise(update, "OnPostDownloadVerification", 100, status);
            Assert.False(vm.IsVerifying);
            return vm.StatusText;
        });
        Assert.Equal(["✅ Verificação concluída com sucesso!", "🔧 2 arquivos corrompidos encontrados, baixando novamente...",
            "✅ Correção de arquivos concluída!", "1 arquivos continuam íntegros?"], finals);
    }
}
