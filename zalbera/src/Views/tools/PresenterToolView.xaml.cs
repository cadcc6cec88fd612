/*
 * Code-behind for a WPF user control; its constructor does nothing.
 */
namespace zalbera.Views.tools
{
	using System.Windows.Controls;

	public partial class PresenterToolView : UserControl
	{
		public PresenterToolView()
		{
		}
	}
}
