/*
 * Partial WPF UserControl code-behind whose constructor loads the control's XAML-defined content.
 */
namespace zalbera.Views
{
	using System.Windows.Controls;

	public partial class SessionUserView : UserControl
	{
		public SessionUserView()
		{
			InitializeComponent();
		}
	}
}
