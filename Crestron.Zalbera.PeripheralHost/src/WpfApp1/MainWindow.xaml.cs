using System.Windows;

namespace WpfApp1
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    /// <summary>
    /// Builds the empty window declared in MainWindow.xaml; it has no content or behaviour of its
    /// own.
    /// </summary>
    public MainWindow()
    {
      InitializeComponent();
    }
  }
}
