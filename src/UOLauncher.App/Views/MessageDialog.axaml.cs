/*
 * Shows a themed message box or yes/no question. A static helper creates a new dialog, calls
 * Configure to set the title, text, icon and buttons, then shows it modally over the owner. The
 * buttons close the window with true or false, which ConfirmAsync returns. Without an owner the
 * window opens non-modally.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace UOLauncher.App.Views;

/// <summary>
/// Caixa de mensagem personalizada no tema escuro (substitui o MessageBox.Avalonia).
/// </summary>
public partial class MessageDialog : Window
{
    public MessageDialog()
    {
        InitializeComponent();
    }

    private void Configure(string title, string message, MessageDialogKind kind, bool confirm)
    {
        Title = title;
        MessageText.Text = message;
        // In confirm mode the question icon is used whatever the kind; unknown kinds fall back to
        // the info icon.
        IconText.Text = confirm ? "❓" : kind switch
        {
            MessageDialogKind.Warning => "⚠\uFE0F",
            MessageDialogKind.Error => "❌",
            _ => "ℹ\uFE0F"
        };

        // Only confirm mode reveals the No button; otherwise the button setup from the markup is
        // left as is.
        if (confirm)
        {
            NoButton.IsVisible = true;
            OkButton.Content = "Sim";
        }
    }

    /// <summary>
    /// The value passed to Close is what ShowDialog&lt;bool&gt; yields in ConfirmAsync.
    /// </summary>
    private void OkButton_Click(object? sender, RoutedEventArgs e) => Close(true);
    private void NoButton_Click(object? sender, RoutedEventArgs e) => Close(false);

    /// <summary>Exibe uma mensagem (somente informar).</summary>
    public static async Task ShowAsync(Window? owner, string title, string message, MessageDialogKind kind)
    {
        var dialog = new MessageDialog();
        dialog.Configure(title, message, kind, false);
        if (owner != null)
            await dialog.ShowDialog(owner);
        else
            dialog.Show();
    }

    /// <summary>Exibe uma pergunta Sim/Não; retorna true se o usuário confirmar.</summary>
    public static async Task<bool> ConfirmAsync(Window? owner, string title, string message)
    {
        var dialog = new MessageDialog();
        dialog.Configure(title, message, MessageDialogKind.Info, true);
        // With no owner nothing can be awaited, so the dialog stays open but the caller gets false
        // immediately.
        if (owner == null)
        {
            dialog.Show();
            return false;
        }
        return await dialog.ShowDialog<bool>(owner);
    }
}
