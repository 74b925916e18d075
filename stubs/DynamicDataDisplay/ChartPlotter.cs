// A small stand-in for DynamicDataDisplay's ChartPlotter, with only the members ChargeMaster
// calls. It draws a frame, a few tick labels, its axis titles and one line per added graph,
// scaled so that all points fit the view.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Each source passed to AddLineGraph is wrapped in a LineGraph, and every change to that
    /// source's collection calls FitToView. FitToView recomputes the shared range fields xMin to
    /// yMax from all graphs and then asks for a redraw. OnRender maps points to the plot rectangle
    /// through ToScreen using those same fields, and clips each graph's line to that rectangle.
    /// Tick labels are whole numbers only when HorizontalAxis is a HorizontalIntegerAxis, and only
    /// children that are axis titles are drawn.
    /// </summary>
    [ContentProperty("Children")]
    public class ChartPlotter : Control
    {
        private const double LeftMargin = 64;
        private const double RightMargin = 16;
        private const double TopMargin = 8;
        private const double BottomMargin = 40;
        private const int TickCount = 4;

        private readonly Collection<UIElement> children = new Collection<UIElement>();
        private readonly List<LineGraph> graphs = new List<LineGraph>();
        private readonly Pen framePen = new Pen(Brushes.Black, 1);
        private readonly Pen linePen = new Pen(Brushes.Blue, 1.5);
        private double xMin = 0;
        private double xMax = 1;
        private double yMin = 0;
        private double yMax = 1;

        public Collection<UIElement> Children
        {
            get { return children; }
        }

        public Axis HorizontalAxis { get; set; }

        public Axis VerticalAxis { get; set; }

        public LineGraph AddLineGraph(ObservableDataSource<Point> source)
        {
            LineGraph graph = new LineGraph(this, source);
            graphs.Add(graph);
            FitToView();
            return graph;
        }

        /// <summary>
        /// Sets the view to the range of all points of all graphs and redraws. Without points the
        /// view is 0..1 on both axes; a single X value is widened by 1 and a single Y value by 0.5
        /// each way. Y gets 5% room above and below so the line does not run on the frame.
        /// </summary>
        public void FitToView()
        {
            bool any = false;
            double x0 = 0, x1 = 1, y0 = 0, y1 = 1;
            foreach (LineGraph graph in graphs)
            {
                foreach (Point p in graph.Source.Collection)
                {
                    if (!any)
                    {
                        x0 = x1 = p.X;
                        y0 = y1 = p.Y;
                        any = true;
                    }
                    x0 = Math.Min(x0, p.X);
                    x1 = Math.Max(x1, p.X);
                    y0 = Math.Min(y0, p.Y);
                    y1 = Math.Max(y1, p.Y);
                }
            }
            if (x1 <= x0)
            {
                x1 = x0 + 1;
            }
            if (y1 <= y0)
            {
                y0 -= 0.5;
                y1 += 0.5;
            }
            double pad = (y1 - y0) * 0.05;
            xMin = x0;
            xMax = x1;
            yMin = y0 - pad;
            yMax = y1 + pad;
            InvalidateVisual();
        }

        /// <summary>
        /// Unlike DynamicDataDisplay's ChartPlotter, where the user can zoom and pan with the
        /// mouse, this stub handles no input, so the view changes only through FitToView.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth - LeftMargin - RightMargin;
            double height = ActualHeight - TopMargin - BottomMargin;
            if (width <= 0 || height <= 0)
            {
                return;
            }
            Rect plot = new Rect(LeftMargin, TopMargin, width, height);
            dc.DrawRectangle(Brushes.White, framePen, plot);
            DrawTicks(dc, plot);
            DrawTitles(dc, plot);
            dc.PushClip(new RectangleGeometry(plot));
            foreach (LineGraph graph in graphs)
            {
                DrawLine(dc, plot, graph.Source.Collection);
            }
            dc.Pop();
        }

        private void DrawTicks(DrawingContext dc, Rect plot)
        {
            string xFormat = HorizontalAxis is HorizontalIntegerAxis ? "0" : "0.##";
            for (int i = 0; i <= TickCount; i++)
            {
                double x = plot.Left + plot.Width * i / TickCount;
                dc.DrawLine(framePen, new Point(x, plot.Bottom), new Point(x, plot.Bottom + 4));
                FormattedText xText = CreateText((xMin + (xMax - xMin) * i / TickCount).ToString(xFormat, CultureInfo.CurrentCulture));
                dc.DrawText(xText, new Point(x - xText.Width / 2, plot.Bottom + 4));

                double y = plot.Bottom - plot.Height * i / TickCount;
                dc.DrawLine(framePen, new Point(plot.Left - 4, y), new Point(plot.Left, y));
                FormattedText yText = CreateText((yMin + (yMax - yMin) * i / TickCount).ToString("0.##", CultureInfo.CurrentCulture));
                dc.DrawText(yText, new Point(plot.Left - 6 - yText.Width, y - yText.Height / 2));
            }
        }

        /// <summary>
        /// Draws the horizontal title centred under the plot and the vertical title turned a
        /// quarter left, centred at the left edge.
        /// </summary>
        private void DrawTitles(DrawingContext dc, Rect plot)
        {
            foreach (UIElement child in children)
            {
                ContentControl title = child as ContentControl;
                if (title == null)
                {
                    continue;
                }
                FormattedText text = CreateText(Convert.ToString(title.Content, CultureInfo.CurrentCulture));
                if (title is HorizontalAxisTitle)
                {
                    dc.DrawText(text, new Point(plot.Left + (plot.Width - text.Width) / 2, ActualHeight - text.Height - 2));
                }
                else if (title is VerticalAxisTitle)
                {
                    dc.PushTransform(new TranslateTransform(2, plot.Top + (plot.Height + text.Width) / 2));
                    dc.PushTransform(new RotateTransform(-90));
                    dc.DrawText(text, new Point(0, 0));
                    dc.Pop();
                    dc.Pop();
                }
            }
        }

        private void DrawLine(DrawingContext dc, Rect plot, IList<Point> points)
        {
            if (points.Count < 2)
            {
                return;
            }
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(ToScreen(plot, points[0]), false, false);
                for (int i = 1; i < points.Count; i++)
                {
                    context.LineTo(ToScreen(plot, points[i]), true, false);
                }
            }
            geometry.Freeze();
            dc.DrawGeometry(null, linePen, geometry);
        }

        private Point ToScreen(Rect plot, Point p)
        {
            return new Point(plot.Left + (p.X - xMin) / (xMax - xMin) * plot.Width,
                plot.Bottom - (p.Y - yMin) / (yMax - yMin) * plot.Height);
        }

        private FormattedText CreateText(string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }
    }
}
