/*
 * Declares the code-behind partial of a WPF chart user control, with an empty constructor.
 */
namespace zalbera.dialogs.diagnostics.pages.performance.charts
{
	using System.Windows.Controls;

	public partial class MetricChartView : UserControl
	{
		public MetricChartView()
		{
		}
	}
}
