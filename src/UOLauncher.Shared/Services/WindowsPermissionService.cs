using System.Diagnostics;

namespace UOLauncher.Shared.Services;

/// <summary>
/// Probes permissions by actually creating and deleting files and folders, and can relaunch the
/// launcher elevated through UAC. Port of the WPF client's PermissionService; messages and the
/// yes/no question go through IUserNotifier.
/// </summary>
public class WindowsPermissionService : IPermissionService
{
    private readonly IUserNotifier _notifier;

    public WindowsPermissionService(IUserNotifier notifier)
    {
        _notifier = notifier;
    }

    private static bool IsRunningAsAdministrator() => Environment.IsPrivilegedProcess;

    public bool CanWriteToDirectory(string directoryPath)
    {
        try
        {
            // For a missing directory, creating a folder is tried under its nearest existing
            // ancestor, where directoryPath itself would be created.
            if (!Directory.Exists(directoryPath))
            {
                // Testa se pode criar o diretório
                return CanCreateDirectory(directoryPath);
            }

            // Testa se pode criar um arquivo temporário no diretório
            var testFile = Path.Combine(directoryPath, $"test_permissions_{Guid.NewGuid()}.tmp");

            try
            {
                // The probe name carries a new Guid, so it never collides with an existing
                // file in the folder.
                File.WriteAllText(testFile, "test");
                File.Delete(testFile);
                return true;
            }
            catch
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Walks up to the nearest existing ancestor and tests creating a subfolder there. An empty
    /// path makes Path.Combine build a relative path under the working directory; a root that
    /// does not exist, such as a drive that is not mounted, gives false.
    /// </summary>
    public bool CanCreateDirectory(string parentPath)
    {
        try
        {
            if (parentPath.Length > 0 && !Directory.Exists(parentPath))
            {
                var parent = Path.GetDirectoryName(parentPath);
                return parent != null && CanCreateDirectory(parent);
            }

            var testDir = Path.Combine(parentPath, $"test_dir_{Guid.NewGuid()}");
            Directory.CreateDirectory(testDir);
            Directory.Delete(testDir);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// A missing file can never be read, so it returns false for Read. For Write or ReadWrite
    /// it tests by creating the file and then deleting it.
    /// </summary>
    public bool TestFileAccess(string filePath, FileAccess access)
    {
        try
        {
            if (!File.Exists(filePath))
            {
                // Se não existe, testa criar
                if (access == FileAccess.Read) return false;

                // This writes and removes the real target path, not a separate probe file, so
                // the file must not appear in between from some other source.
                File.WriteAllText(filePath, "test");
                File.Delete(filePath);
                return true;
            }

            // FileShare.ReadWrite lets the probe succeed while another process has the file
            // open.
            using var fs = File.Open(filePath, FileMode.Open, access, FileShare.ReadWrite);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// On success the current process exits, so callers must treat true as "this instance is
    /// ending" and not go on with work.
    /// </summary>
    private async Task<bool> RequestAdministratorPrivilegesAsync()
    {
        try
        {
            var currentProcess = Process.GetCurrentProcess();
            var exePath = currentProcess.MainModule?.FileName;

            if (string.IsNullOrEmpty(exePath))
                return false;

            // Mostrar mensagem explicativa
            var result = await _notifier.ConfirmAsync(
                "Permissões Necessárias - NorveRio Launcher",
                "O NorveRio Launcher precisa de permissões administrativas para:" + Environment.NewLine +
                "• Criar e modificar arquivos do jogo" + Environment.NewLine +
                "• Verificar e baixar atualizações" + Environment.NewLine +
                "• Configurar o cliente corretamente" + Environment.NewLine + Environment.NewLine +
                "Deseja executar como Administrador?");

            // Declining leaves the process unelevated and returns false with no further
            // message.
            if (!result)
                return false;

            // Executa o launcher com elevação de privilégios
            var startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true,
                Verb = "runas", // Solicita UAC
                Arguments = "--elevated" // Flag para identificar que é uma execução elevada
            };

            try
            {
                // With UseShellExecute and the runas verb, a refused UAC prompt surfaces as a
                // Win32Exception, which the catch below handles.
                Process.Start(startInfo);

                // Fecha a instância atual
                Environment.Exit(0);
                return true;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Usuário cancelou o UAC
                await _notifier.ShowWarningAsync(
                    "Permissões Negadas",
                    "Permissões administrativas são necessárias para o funcionamento correto do launcher." + Environment.NewLine +
                    "Você pode tentar executar manualmente como administrador.");

                return false;
            }
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync(
                "Erro",
                "Erro ao solicitar permissões administrativas: " + ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Order matters: it tries writing first, then elevates, and only creates the folder once
    /// already elevated. Without admin rights the result is whatever the elevation request
    /// returns.
    /// </summary>
    public async Task<bool> EnsureDirectoryPermissionsAsync(string directoryPath)
    {
        try
        {
            if (CanWriteToDirectory(directoryPath))
                return true;

            // Se não temos admin, solicita elevação
            if (!IsRunningAsAdministrator())
            {
                return await RequestAdministratorPrivilegesAsync();
            }

            // Se já temos admin e ainda não funciona, tenta criar o diretório
            if (!Directory.Exists(directoryPath))
            {
                // Only runs when elevated and the write probe failed. CanWriteToDirectory is
                // then checked again on the real folder.
                Directory.CreateDirectory(directoryPath);
            }

            return CanWriteToDirectory(directoryPath);
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync(
                "Erro de Permissão",
                "Erro ao verificar permissões do diretório '" + directoryPath + "': " + ex.Message + Environment.NewLine + Environment.NewLine +
                "Tente executar o launcher como Administrador.");
            return false;
        }
    }

    /// <summary>
    /// Checks the parent folder first so that folder problems lead to elevation before the file
    /// itself is probed.
    /// </summary>
    public async Task<bool> EnsureFilePermissionsAsync(string filePath)
    {
        try
        {
            var directory = Path.GetDirectoryName(filePath);
            // A bare root or relative name with no directory part is rejected outright.
            if (string.IsNullOrEmpty(directory))
                return false;

            // Primeiro garante que podemos acessar o diretório
            if (!await EnsureDirectoryPermissionsAsync(directory))
                return false;

            // Testa acesso ao arquivo
            if (TestFileAccess(filePath, FileAccess.ReadWrite))
                return true;

            // Se não temos acesso, solicita elevação
            if (!IsRunningAsAdministrator())
            {
                // When elevation succeeds this instance is exiting, so true here does
                // not mean the file was checked.
                return await RequestAdministratorPrivilegesAsync();
            }

            return TestFileAccess(filePath, FileAccess.ReadWrite);
        }
        catch (Exception ex)
        {
            await _notifier.ShowErrorAsync(
                "Erro de Permissão",
                "Erro ao verificar permissões do arquivo '" + filePath + "': " + ex.Message + Environment.NewLine + Environment.NewLine +
                "Tente executar o launcher como Administrador.");
            return false;
        }
    }
}
