using System.Windows;
using System.Windows.Controls;

namespace zalbera.dialogs.diagnostics.pages
{
	/// <summary>
	/// Interaction logic for MonitorPageView.xaml
	/// </summary>
	public partial class MonitorPageView : UserControl
	{
		/// <summary>
		/// The markup holds only an empty grid, so this page renders nothing until content is added
		/// to the XAML.
		/// </summary>
		public MonitorPageView ()
		{
			InitializeComponent ();
		}
	}
}
