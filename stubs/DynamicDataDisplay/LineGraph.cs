// A small stand-in for DynamicDataDisplay's LineGraph, with only the members ChargeMaster calls.
// It ties a data source to the ChartPlotter that draws it.
using System.Collections.Specialized;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph
    {
        private readonly ObservableDataSource<Point> source;
        private readonly ChartPlotter plotter;

        internal LineGraph(ChartPlotter plotter, ObservableDataSource<Point> source)
        {
            this.plotter = plotter;
            this.source = source;
            source.Collection.CollectionChanged += Collection_CollectionChanged;
        }

        internal ObservableDataSource<Point> Source
        {
            get { return source; }
        }

        private void Collection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            plotter.FitToView();
        }
    }
}
