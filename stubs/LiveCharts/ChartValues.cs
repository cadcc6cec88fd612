// Stand-in for LiveCharts' chart values: the points of one series, a list that tells of its changes.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace LiveCharts
{
    public interface IChartValues : IList
    {
    }

    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
