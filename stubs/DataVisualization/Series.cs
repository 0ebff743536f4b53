// Stand-in for System.Windows.Forms.DataVisualization (Mono's copy is an empty shell whose
// Chart.BeginInit throws NotImplementedException, and no registry serves a working one).
// Series and their points, as OvenMonitor's ChartControl uses them.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A named list of points. It tells the chart it belongs to (through Changed) when its points
    /// or its Enabled flag change.
    /// </summary>
    public class Series : IDisposable
    {
        private bool enabled = true;

        public Series() : this("")
        {
        }

        public Series(string name)
        {
            Name = name;
            Points = new DataPointCollection(this);
        }

        internal event EventHandler Changed;

        public string Name { get; set; }
        public string LegendText { get; set; } = "";
        public bool IsVisibleInLegend { get; set; } = true;
        /// <summary>Color.Empty means a colour from the chart's palette.</summary>
        public Color Color { get; set; }
        public SeriesChartType ChartType { get; set; }
        public DataPointCollection Points { get; }

        public bool Enabled
        {
            get => enabled;
            set { enabled = value; OnChanged(); }
        }

        // Only set by the callers.
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        public ChartValueType XValueType { get; set; }
        public bool IsXValueIndexed { get; set; }
        public int YValuesPerPoint { get; set; } = 1;

        internal void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        /// <summary>A series holds no unmanaged resources; nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A chart's series. Subscribes the chart to each series it holds.</summary>
    public class SeriesCollection : Collection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart) => this.chart = chart;

        /// <summary>Holds repaints until the matching ResumeUpdates.</summary>
        public void SuspendUpdates() => chart.HoldRepaint();

        public void ResumeUpdates() => chart.ReleaseRepaint();

        protected override void InsertItem(int index, Series item)
        {
            base.InsertItem(index, item);
            item.Changed += chart.OnSeriesChanged;
            chart.Repaint();
        }

        protected override void SetItem(int index, Series item)
        {
            this[index].Changed -= chart.OnSeriesChanged;
            base.SetItem(index, item);
            item.Changed += chart.OnSeriesChanged;
            chart.Repaint();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Changed -= chart.OnSeriesChanged;
            base.RemoveItem(index);
            chart.Repaint();
        }

        protected override void ClearItems()
        {
            foreach (Series series in this)
                series.Changed -= chart.OnSeriesChanged;
            base.ClearItems();
            chart.Repaint();
        }
    }

    /// <summary>One point: an X value (OADate for times) and its Y values.</summary>
    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new double[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
        public bool IsEmpty { get; set; }
    }

    /// <summary>The points of one series. Adding and clearing (all ChartControl does) are reported.</summary>
    public class DataPointCollection : Collection<DataPoint>
    {
        private readonly Series series;

        internal DataPointCollection(Series series) => this.series = series;

        /// <summary>A DateTime X is stored as its OADate, any other X as a double.</summary>
        public void AddXY(object xValue, double yValue)
        {
            double x = (xValue is DateTime time)
                ? time.ToOADate()
                : Convert.ToDouble(xValue, CultureInfo.InvariantCulture);
            Add(new DataPoint(x, yValue));
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            series.OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            series.OnChanged();
        }
    }
}
