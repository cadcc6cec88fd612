using System.Windows;
using System.Windows.Controls;

namespace zalbera.dialogs.diagnostics.pages
{
	/// <summary>
	/// Interaction logic for TestPatternPageView.xaml
	/// </summary>
	public partial class TestPatternPageView : UserControl
	{
		/// <summary>
		/// The markup holds only an empty grid, so this page renders nothing until content is added
		/// to the XAML.
		/// </summary>
		public TestPatternPageView()
		{
			InitializeComponent();
		}
	}
}
