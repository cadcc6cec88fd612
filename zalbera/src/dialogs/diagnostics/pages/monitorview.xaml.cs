using System.Windows;
using System.Windows.Controls;

namespace zalbera.dialogs.diagnostics.pages
{
	/// <summary>
	/// Interaction logic for MonitorView.xaml
	/// </summary>
	public partial class MonitorView : UserControl
	{
		/// <summary>
		/// Each TextBlock name in the XAML matches a MonitorViewModel property, so a renamed
		/// property shows blank here.
		/// </summary>
		public MonitorView()
		{
			InitializeComponent ();
		}
	}
}
