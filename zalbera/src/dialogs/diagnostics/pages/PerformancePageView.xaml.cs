using System.Windows;
using System.Windows.Controls;

namespace zalbera.dialogs.diagnostics.pages
{
	/// <summary>
	/// Interaction logic for PerformancePageView.xaml
	/// </summary>
	public partial class PerformancePageView : UserControl
	{
		/// <summary>
		/// The ContentControl names bind by convention to view model properties of the same names;
		/// a view model lacking one leaves that slot empty.
		/// </summary>
		public PerformancePageView ()
		{
			InitializeComponent ();
		}
	}
}
