/*
 * Partial WPF Window code-behind whose constructor loads the window's XAML-defined content.
 */
namespace zalbera.Views
{
	using System.Windows;

	public partial class ShellView : Window
	{
		public ShellView()
		{
			InitializeComponent();
		}
	}
}
