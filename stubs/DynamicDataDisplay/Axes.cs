// A small stand-in for DynamicDataDisplay's axes and axis titles, with only the members
// ChargeMaster calls. The axes only mark which kind of labels ChartPlotter draws; the titles
// hold the text ChartPlotter draws beside the plot.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Research.DynamicDataDisplay
{
    public abstract class Axis : FrameworkElement
    {
    }

    public class HorizontalIntegerAxis : Axis
    {
    }

    public class VerticalAxis : Axis
    {
    }

    public class HorizontalAxisTitle : ContentControl
    {
    }

    public class VerticalAxisTitle : ContentControl
    {
    }
}
