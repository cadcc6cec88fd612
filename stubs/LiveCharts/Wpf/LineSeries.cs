// Stand-in for LiveCharts.Wpf's LineSeries: a line's values and how it would be drawn (no renderer).
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public class LineSeries : ISeriesView
    {
        public IChartValues Values { get; set; }

        public string Title { get; set; }

        public Geometry PointGeometry { get; set; }

        public double LineSmoothness { get; set; }

        public double AreaLimit { get; set; }
    }
}
