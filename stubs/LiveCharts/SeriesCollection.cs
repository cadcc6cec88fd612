// Stand-in for LiveCharts' SeriesCollection and series view: the series one chart shows.
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public interface ISeriesView
    {
        IChartValues Values { get; set; }

        string Title { get; set; }
    }

    public class SeriesCollection : ObservableCollection<ISeriesView>
    {
    }

    public enum LegendLocation
    {
        Top,
    }
}
