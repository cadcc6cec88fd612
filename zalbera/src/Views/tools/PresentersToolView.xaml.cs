/*
 * Code-behind for a WPF user control whose constructor loads its XAML markup.
 */
namespace zalbera.Views.tools
{
	using System.Windows.Controls;

	public partial class PresentersToolView : UserControl
	{
		public PresentersToolView()
		{
			this.InitializeComponent();
		}
	}
}
