// Stand-in for System.Windows.Forms.DataVisualization (Mono's copy is an empty shell whose
// Chart.BeginInit throws NotImplementedException, and no registry serves a working one).
// The chart area with its axes, zoom views and cursors, as OvenMonitor's ChartControl uses them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>The plot area of a chart: two axes that are drawn and two that are only set.</summary>
    public class ChartArea
    {
        public ChartArea()
        {
            AxisX = new Axis(this, true);
            AxisY = new Axis(this, false);
            AxisX2 = new Axis(this, true);
            AxisY2 = new Axis(this, false);
            CursorX = new Cursor(AxisX);
            CursorY = new Cursor(AxisY);
        }

        public string Name { get; set; } = "";
        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public Axis AxisX2 { get; }
        public Axis AxisY2 { get; }
        public Cursor CursorX { get; }
        public Cursor CursorY { get; }

        /// <summary>The chart this area was added to, or null.</summary>
        internal Chart Chart { get; set; }

        /// <summary>Auto ranges are computed when drawn, so this only asks for a repaint.</summary>
        public void RecalculateAxesScale() => Repaint();

        internal void Repaint() => Chart?.Repaint();
    }

    /// <summary>A chart's areas. ChartControl only adds them, so only adding is watched.</summary>
    public class ChartAreaCollection : Collection<ChartArea>
    {
        private readonly Chart chart;

        internal ChartAreaCollection(Chart chart) => this.chart = chart;

        protected override void InsertItem(int index, ChartArea item)
        {
            base.InsertItem(index, item);
            item.Chart = chart;
            chart.Repaint();
        }
    }

    /// <summary>
    /// One axis. A NaN Minimum or Maximum is taken from the points of the chart's enabled series;
    /// reading it then gives that computed value.
    /// </summary>
    public class Axis
    {
        private readonly ChartArea area;
        private double minimum = double.NaN;
        private double maximum = double.NaN;

        internal Axis(ChartArea area, bool isX)
        {
            this.area = area;
            IsX = isX;
            LabelStyle = new LabelStyle();
            MajorGrid = new Grid(area);
            MinorGrid = new Grid(area);
            MajorTickMark = new Grid(area);
            ScaleBreakStyle = new ScaleBreakStyle();
            ScaleView = new AxisScaleView(this);
        }

        /// <summary>True for a horizontal axis (X values), false for a vertical one (Y values).</summary>
        internal bool IsX { get; }

        public double Minimum
        {
            get { GetRange(out double min, out double max); return min; }
            set { minimum = value; Repaint(); }
        }

        public double Maximum
        {
            get { GetRange(out double min, out double max); return max; }
            set { maximum = value; Repaint(); }
        }

        public string Title { get; set; } = "";
        public LabelStyle LabelStyle { get; }
        public Grid MajorGrid { get; }
        public AxisScaleView ScaleView { get; }

        // Only set by the callers.
        public Grid MinorGrid { get; }
        public Grid MajorTickMark { get; }
        public ScaleBreakStyle ScaleBreakStyle { get; }
        public AxisEnabled Enabled { get; set; } = AxisEnabled.True;
        public double Crossing { get; set; }
        public IntervalAutoMode IntervalAutoMode { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }
        public LabelAutoFitStyles LabelAutoFitStyle { get; set; }
        public float MaximumAutoSize { get; set; }
        public bool IsMarginVisible { get; set; }
        public bool IsStartedFromZero { get; set; }
        public TextOrientation TextOrientation { get; set; }

        /// <summary>
        /// Maps a pixel of the chart's plot area to a value of the current view: X runs left to
        /// right, Y bottom to top.
        /// </summary>
        public double PixelPositionToValue(double position)
        {
            Rectangle plot = (area.Chart != null) ? area.Chart.PlotArea : Rectangle.Empty;
            if (plot.Width <= 0 || plot.Height <= 0)
                return double.NaN;
            double fraction = IsX
                ? (position - plot.Left) / plot.Width
                : (plot.Bottom - position) / plot.Height;
            double min = ScaleView.ViewMinimum;
            return min + fraction * (ScaleView.ViewMaximum - min);
        }

        /// <summary>The axis range: the set limits, NaN ones filled in from the data.</summary>
        internal void GetRange(out double min, out double max)
        {
            min = minimum;
            max = maximum;
            if (double.IsNaN(min) || double.IsNaN(max))
            {
                double dataMin = 0, dataMax = 1;
                area.Chart?.GetDataRange(IsX, out dataMin, out dataMax);
                if (double.IsNaN(min))
                    min = dataMin;
                if (double.IsNaN(max))
                    max = dataMax;
            }
            if (!(max > min))
                max = min + 1;
        }

        /// <summary>
        /// X values are OADates, so X labels are times formatted with LabelStyle.Format; Y labels
        /// are numbers formatted with it.
        /// </summary>
        internal string FormatLabel(double value)
        {
            if (!IsX)
                return value.ToString(LabelStyle.Format).Trim();
            try
            {
                return DateTime.FromOADate(value).ToString(LabelStyle.Format);
            }
            catch (ArgumentException)
            {
                return value.ToString();
            }
        }

        internal void Repaint() => area.Repaint();
    }

    /// <summary>
    /// The zoomed view of an axis. Each Zoom keeps the view it replaces, so ZoomReset steps back.
    /// </summary>
    public class AxisScaleView
    {
        private readonly Axis axis;
        private readonly Stack<double[]> previousViews = new Stack<double[]>();
        private double viewMinimum = double.NaN;
        private double viewMaximum = double.NaN;

        internal AxisScaleView(Axis axis) => this.axis = axis;

        public bool IsZoomed => !double.IsNaN(viewMinimum);
        public double ViewMinimum => IsZoomed ? viewMinimum : axis.Minimum;
        public double ViewMaximum => IsZoomed ? viewMaximum : axis.Maximum;

        // Only set by the callers.
        public double MinSize { get; set; }
        public DateTimeIntervalType MinSizeType { get; set; }
        public DateTimeIntervalType SmallScrollMinSizeType { get; set; }
        public bool Zoomable { get; set; }

        /// <summary>Shows viewStart..viewEnd; an empty or NaN range is ignored.</summary>
        public void Zoom(double viewStart, double viewEnd)
        {
            if (!(viewEnd > viewStart))
                return;
            previousViews.Push(new double[] { viewMinimum, viewMaximum });
            viewMinimum = viewStart;
            viewMaximum = viewEnd;
            axis.Repaint();
        }

        /// <summary>The callers pass sizes in axis units (Number), so the size is used as it is.</summary>
        public void Zoom(double viewPosition, double viewSize, DateTimeIntervalType viewSizeType)
            => Zoom(viewPosition, viewPosition + viewSize);

        /// <summary>Undoes the last zoom.</summary>
        public void ZoomReset() => ZoomReset(1);

        /// <summary>Undoes the last count zooms (all of them if there are fewer).</summary>
        public void ZoomReset(int count)
        {
            for (; count > 0 && previousViews.Count > 0; count--)
            {
                double[] view = previousViews.Pop();
                viewMinimum = view[0];
                viewMaximum = view[1];
            }
            axis.Repaint();
        }
    }

    /// <summary>A cursor line across the plot at Position (a value of its axis); NaN hides it.</summary>
    public class Cursor
    {
        private readonly Axis axis;
        private double position = double.NaN;

        internal Cursor(Axis axis) => this.axis = axis;

        public double Position
        {
            get => position;
            set { position = value; axis.Repaint(); }
        }

        // Only set by the callers.
        public bool AutoScroll { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }

        public void SetCursorPosition(double newPosition) => Position = newPosition;

        /// <summary>Moves the cursor to the value under a pixel, kept inside the view if asked.</summary>
        public void SetCursorPixelPosition(Point point, bool keepInView)
        {
            double value = axis.PixelPositionToValue(axis.IsX ? point.X : point.Y);
            if (keepInView && !double.IsNaN(value))
                value = Math.Max(axis.ScaleView.ViewMinimum, Math.Min(axis.ScaleView.ViewMaximum, value));
            Position = value;
        }
    }

    /// <summary>Grid lines of an axis; also serves as its tick marks, whose members are a subset.</summary>
    public class Grid
    {
        private readonly ChartArea area;
        private bool enabled = true;

        internal Grid(ChartArea area) => this.area = area;

        public bool Enabled
        {
            get => enabled;
            set { enabled = value; area.Repaint(); }
        }

        public Color LineColor { get; set; } = Color.Black;
        public ChartDashStyle LineDashStyle { get; set; }

        // Only set by the callers.
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }
    }

    public class LabelStyle
    {
        public string Format { get; set; } = "";

        // Only set by the callers.
        public bool IsEndLabelVisible { get; set; }
        public bool TruncatedLabels { get; set; }
        public double Interval { get; set; }
        public double IntervalOffset { get; set; }
        public DateTimeIntervalType IntervalType { get; set; }
        public DateTimeIntervalType IntervalOffsetType { get; set; }
    }

    /// <summary>Only set by the callers.</summary>
    public class ScaleBreakStyle
    {
        public StartFromZero StartFromZero { get; set; }
    }
}
