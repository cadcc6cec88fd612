/*
 * Declares the code-behind partial of a WPF user control, with an empty constructor.
 */
namespace zalbera.dialogs.diagnostics.pages.performance
{
	using System.Windows.Controls;

	public partial class CpuMetricView : UserControl
	{
		public CpuMetricView()
		{
		}
	}
}
