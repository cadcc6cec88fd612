/*
 * Code-behind for a WPF user control; its constructor does nothing.
 */
namespace zalbera.Views
{
	using System.Windows.Controls;

	public partial class WelcomeView : UserControl
	{
		public WelcomeView()
		{
		}
	}
}
