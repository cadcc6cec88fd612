/*
 * Partial WPF UserControl code-behind whose constructor does no work of its own.
 */
namespace zalbera.Views
{
	using System.Windows.Controls;

	public partial class SessionRequestsView : UserControl
	{
		public SessionRequestsView()
		{
		}
	}
}
