/*
 * Tests SettingsViewModel: status texts and colours for the game and client paths, the starting
 * folder of the TazUO file picker, the connection test against StubServer, and saving versus
 * cancelling. Recorder fills three of the constructor's service parameters and logs each message
 * and picker request.
 */
using UOLauncher.Shared.Models;
using UOLauncher.Shared.ViewModels;
using UOLauncher.Tests.Support;

namespace UOLauncher.Tests.Shared.ViewModels;

public class SettingsViewModelTests
{
    [Fact]
    public async Task Path_statuses_and_colours_follow_empty_missing_and_present_paths()
    {
        using var home = new TempHome();
        var recorder = new Recorder();
        var game = Directory.CreateDirectory(Path.Combine(home.Path, "jogo")).FullName;
        // Saving an empty GamePath makes the view model start with no path.
        var vm = new SettingsViewModel(await ViewModelKit.SettingsAsync(recorder, new LauncherSettings { GamePath = "" }), recorder, recorder, recorder, null);

        Assert.Equal(("Nenhum caminho selecionado", "Orange"), (vm.GamePathStatus, vm.GamePathStatusColor));
        vm.GamePath = Path.Combine(game, "nada");
        Assert.Equal(("❌ Pasta não existe", "Red"), (vm.GamePathStatus, vm.GamePathStatusColor));
        vm.GamePath = game;
        Assert.Equal(("⚠️ client.exe não encontrado nesta pasta", "Orange"), (vm.GamePathStatus, vm.GamePathStatusColor));
        // GamePath is cleared and set again so the status is worked out anew now that client.exe
        // exists.
        File.WriteAllText(Path.Combine(game, "client.exe"), "");
        vm.GamePath = "";
        vm.GamePath = game;
        Assert.Equal(("✅ Caminho válido - client.exe encontrado", "LimeGreen"), (vm.GamePathStatus, vm.GamePathStatusColor));

        Assert.Equal(("Não configurado", "Orange"), (vm.ClassicUOStatus, vm.ClassicUOStatusColor));
        // A path to a missing executable is shown in red.
        vm.ClassicUOPath = Path.Combine(game, "ClassicUO");
        Assert.Equal(("❌ Executável não encontrado", "Red"), (vm.ClassicUOStatus, vm.ClassicUOStatusColor));

        // The picker starts in the client's folder under the game folder and asks for its file name.
        var clientFolder = Directory.CreateDirectory(Path.Combine(game, "Game", "TazUO", "TazUO")).FullName;
        // The picker will return this path, and it is created so that it exists.
        recorder.Answer = Path.Combine(clientFolder, "TazUO");
        File.WriteAllText(recorder.Answer, "");
        // Exactly one picker request is logged: it starts in Game/TazUO/TazUO under the game
        // folder and proposes the file name "TazUO".
        await vm.BrowseTazUOCommand.ExecuteAsync(null);
        Assert.Equal($"file: {clientFolder} TazUO", Assert.Single(recorder.Log));
        Assert.Equal((recorder.Answer, "✅ TazUO.exe encontrado", "LimeGreen"), (vm.TazUOPath, vm.TazUOStatus, vm.TazUOStatusColor));
    }

    [Fact]
    public async Task Connection_test_reports_success_and_http_errors()
    {
        using var home = new TempHome();
        await using var server = await StubServer.StartAsync();
        var recorder = new Recorder();
        var vm = new SettingsViewModel(await ViewModelKit.SettingsAsync(recorder), recorder, recorder, recorder, null);

        // The URL is used without a trailing slash.
        vm.ServerUrl = server.Url.TrimEnd('/');
        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.Equal(("✅ Conexão bem-sucedida", "LimeGreen"), (vm.ConnectionStatus, vm.ConnectionStatusColor));

        // An unknown path gets a 404, which is shown as an HTTP error using the status code's
        // name.
        vm.ServerUrl = server.Url + "inexistente";
        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.Equal(("❌ Erro HTTP: NotFound", "Red"), (vm.ConnectionStatus, vm.ConnectionStatusColor));
        Assert.False(vm.IsTestingConnection);
    }

    [Fact]
    public async Task Save_writes_the_file_and_closes_with_true_while_cancel_writes_nothing()
    {
        using var home = new TempHome();
        var recorder = new Recorder();
        var vm = new SettingsViewModel(await ViewModelKit.SettingsAsync(recorder), recorder, recorder, recorder, null);
        var results = new List<bool>();
        // CloseRequested carries the dialog result, recorded in order.
        vm.CloseRequested += results.Add;

        // The change is made before cancelling, to show that cancelling discards it.
        vm.ServerName = "Outro";
        vm.CancelCommand.Execute(null);
        Assert.Equal([false], results);
        Assert.False(File.Exists(home.SettingsFile));

        // Saving writes the changed name into the file, closes with true and shows a single info
        // message.
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.Equal([false, true], results);
        Assert.Contains("\"ServerName\": \"Outro\"", File.ReadAllText(home.SettingsFile));
        Assert.Equal(["info: Configurações salvas com sucesso!"], recorder.Log);
    }
}
