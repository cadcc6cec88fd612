using System.Windows.Controls;

namespace zalbera.app
{
	/// <summary>
	/// Interaction logic for CultureView.xaml
	/// </summary>
	public partial class CultureView : UserControl
	{
		/// <summary>
		/// Code-behind for the view bound to CultureViewModel.
		/// </summary>
		public CultureView()
		{
			InitializeComponent();
		}
	}
}
