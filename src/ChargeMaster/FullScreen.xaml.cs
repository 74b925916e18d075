using System.Windows;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace ChargeMaster
{
    /// <summary>
    /// Shows one chart of the charging page on the whole screen; closing it returns to that page.
    /// </summary>
    public partial class FullScreen : Window
    {
        public FullScreen(ObservableDataSource<Point> source, string title)
        {
            InitializeComponent();
            vtitle.Content = title;
            plotter.AddLineGraph(source);
        }
    }
}
