using WpfApp1;

namespace Crestron.Zalbera.PeripheralHost
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App
  {
    /// <summary>
    /// Replaces the base startup, so the StartupUri in App.xaml is not used and this window is
    /// shown instead.
    /// </summary>
    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
      var mainWindow = new MainWindow();
      mainWindow.Show();
    }
  }
}
