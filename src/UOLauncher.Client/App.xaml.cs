using System.Windows;

namespace UOLauncher.Client;

/// <summary>
/// The start of the WPF launcher: App.xaml opens MainWindow.
/// </summary>
public partial class App : Application
{
}
