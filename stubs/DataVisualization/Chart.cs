// Stand-in for System.Windows.Forms.DataVisualization (Mono's copy is an empty shell whose
// Chart.BeginInit throws NotImplementedException, and no registry serves a working one).
// The Chart control and the small types around it, as OvenMonitor's ChartControl uses them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// A control that draws its first chart area: both axes with labels and titles, the major
    /// grid, each enabled series, a legend and the cursor lines.
    /// </summary>
    public class Chart : Control, ISupportInitialize
    {
        private const int EdgeSpace = 8;
        private const int TickLength = 4;
        private const int LabelGap = 3;
        private const int LegendSwatch = 20;
        private static readonly Color[] Palette =
            { Color.SteelBlue, Color.DarkOrange, Color.SeaGreen, Color.Crimson, Color.SlateGray };
        // Nice tick steps for the time (X) axis, in seconds.
        private static readonly double[] TimeSteps =
            { 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 900, 1800, 3600, 7200, 10800, 21600, 43200, 86400 };

        private int repaintHolds;
        private bool repaintPending;
        private PlotFrame lastFrame;

        public Chart()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
            Printing = new PrintingManager(this);
        }

        public ChartAreaCollection ChartAreas { get; }
        public Collection<Legend> Legends { get; } = new Collection<Legend>();
        public SeriesCollection Series { get; }
        public Collection<CalloutAnnotation> Annotations { get; } = new Collection<CalloutAnnotation>();
        public PrintingManager Printing { get; }

        // Only set by the callers.
        public bool IsSoftShadows { get; set; }
        /// <summary>
        /// Stored but never read in this stub; in the library this setting controls how text is
        /// antialiased when the chart is drawn.
        /// </summary>
        public TextAntiAliasingQuality TextAntiAliasingQuality { get; set; }

        /// <summary>The plot area of the last paint, in client pixels.</summary>
        internal Rectangle PlotArea => CurrentFrame.Plot;

        /// <summary>
        /// The layout of the last paint; before the first one (or after a resize) it is laid out
        /// on a scratch surface, so pixel positions map from the start.
        /// </summary>
        private PlotFrame CurrentFrame
        {
            get
            {
                if (lastFrame == null)
                {
                    using (Bitmap scratch = new Bitmap(1, 1))
                    using (Graphics g = Graphics.FromImage(scratch))
                        lastFrame = Arrange(g, ClientRectangle);
                }
                return lastFrame;
            }
        }

        public void BeginInit() => HoldRepaint();

        public void EndInit() => ReleaseRepaint();

        /// <summary>
        /// The X axis for a point in the label band under the plot area, the Y axis for one in the
        /// band left of it, else a result without an axis.
        /// </summary>
        public HitTestResult HitTest(int x, int y, ChartElementType requestedElement)
        {
            HitTestResult result = new HitTestResult();
            // requestedElement is ignored in this stub, which only fills in Axis from the label
            // bands, unlike the library's HitTest, which also reports the element type, chart
            // area, series and point index of what lies under the pixel.
            if (ChartAreas.Count == 0)
                return result;
            PlotFrame frame = CurrentFrame;
            if (frame.XLabels.Contains(x, y))
                result.Axis = ChartAreas[0].AxisX;
            else if (frame.YLabels.Contains(x, y))
                result.Axis = ChartAreas[0].AxisY;
            return result;
        }

        internal void HoldRepaint() => repaintHolds++;

        internal void ReleaseRepaint()
        {
            if (repaintHolds > 0)
                repaintHolds--;
            if (repaintHolds == 0 && repaintPending)
            {
                repaintPending = false;
                Invalidate();
            }
        }

        internal void Repaint()
        {
            if (repaintHolds > 0)
                repaintPending = true;
            else
                Invalidate();
        }

        internal void OnSeriesChanged(object sender, EventArgs e) => Repaint();

        /// <summary>
        /// The smallest and largest X (or first Y) value of the enabled series' points; 0..1 when
        /// there are none.
        /// </summary>
        internal void GetDataRange(bool xValues, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            foreach (Series series in Series)
            {
                if (!series.Enabled)
                    continue;
                foreach (DataPoint point in series.Points)
                {
                    double value = xValues ? point.XValue : YValue(point);
                    if (point.IsEmpty || double.IsNaN(value))
                        continue;
                    min = Math.Min(min, value);
                    max = Math.Max(max, value);
                }
            }
            if (min > max)
            {
                min = 0;
                max = 1;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            lastFrame = Draw(e.Graphics, ClientRectangle);
        }

        protected override void OnResize(EventArgs e)
        {
            lastFrame = null;
            base.OnResize(e);
        }

        /// <summary>Draws the whole chart into bounds and returns its layout.</summary>
        internal PlotFrame Draw(Graphics g, Rectangle bounds)
        {
            using (SolidBrush background = new SolidBrush(BackColor))
                g.FillRectangle(background, bounds);
            PlotFrame frame = Arrange(g, bounds);
            if (frame.Plot.IsEmpty)
                return frame;
            // Only the first chart area is laid out and drawn in this stub, unlike the library's
            // Chart, which draws every area in ChartAreas.
            ChartArea area = ChartAreas[0];
            GraphicsState state = g.Save();
            g.IntersectClip(frame.Plot);
            DrawGrid(g, frame, area.AxisX.MajorGrid, area.AxisY.MajorGrid);
            DrawSeries(g, frame);
            DrawCursors(g, frame, area);
            g.Restore(state);
            DrawAxes(g, frame);
            DrawTitles(g, frame, area.AxisX.Title, area.AxisY.Title);
            DrawLegend(g, frame);
            return frame;
        }

        /// <summary>
        /// Lays out from the outside in: legend on the right, X labels and title below, Y labels and
        /// title on the left. The Y ticks depend only on the height, so they come first.
        /// </summary>
        private PlotFrame Arrange(Graphics g, Rectangle bounds)
        {
            PlotFrame frame = new PlotFrame();
            if (ChartAreas.Count == 0)
                return frame;
            Axis axisX = ChartAreas[0].AxisX;
            Axis axisY = ChartAreas[0].AxisY;
            frame.XMin = axisX.ScaleView.ViewMinimum;
            frame.XMax = axisX.ScaleView.ViewMaximum;
            frame.YMin = axisY.ScaleView.ViewMinimum;
            frame.YMax = axisY.ScaleView.ViewMaximum;
            frame.LineHeight = (int)Math.Ceiling(Font.GetHeight(g));
            frame.TitleLeft = bounds.Left + EdgeSpace;

            int legendWidth = 0;
            // A single legend box, listing the enabled series, goes on the right whenever Legends
            // holds any entry; the entries' own settings are not read, unlike the library, which
            // places and styles each legend from its properties.
            if (Legends.Count > 0)
            {
                foreach (Series series in Series)
                {
                    if (!series.Enabled || !series.IsVisibleInLegend)
                        continue;
                    frame.Legend.Add(series);
                    legendWidth = Math.Max(legendWidth, TextWidth(g, LegendName(series)) + LegendSwatch + 14);
                }
            }
            int top = bounds.Top + EdgeSpace + frame.LineHeight / 2;
            int bottom = bounds.Bottom - EdgeSpace - TickLength - frame.LineHeight * (axisX.Title.Length > 0 ? 2 : 1);
            // Tick and grid steps here come from the plot size alone; unlike the library, the
            // axis, grid and label Interval, IntervalType and IntervalOffset values are never
            // read.
            frame.YTicks = Ticks(frame.YMin, frame.YMax, (bottom - top) / 40, false);
            frame.YTexts = Labels(axisY, frame.YTicks);
            int yLabelWidth = 0;
            foreach (string label in frame.YTexts)
                yLabelWidth = Math.Max(yLabelWidth, TextWidth(g, label));
            int left = frame.TitleLeft + (axisY.Title.Length > 0 ? frame.LineHeight + 4 : 0) + yLabelWidth + LabelGap + TickLength;
            int right = bounds.Right - EdgeSpace - TextWidth(g, axisX.FormatLabel(frame.XMax)) / 2
                - (legendWidth > 0 ? legendWidth + EdgeSpace : 0);
            if (right - left < 20 || bottom - top < 20)
                return frame;
            frame.Plot = Rectangle.FromLTRB(left, top, right, bottom);
            frame.XLabels = Rectangle.FromLTRB(left, bottom, right, bottom + TickLength + frame.LineHeight);
            frame.YLabels = Rectangle.FromLTRB(left - TickLength - LabelGap - yLabelWidth, top, left, bottom);
            frame.XTicks = Ticks(frame.XMin, frame.XMax, frame.Plot.Width / 80, true);
            frame.XTexts = Labels(axisX, frame.XTicks);
            frame.LegendBox = new Rectangle(bounds.Right - EdgeSpace - legendWidth, top,
                legendWidth, frame.Legend.Count * (frame.LineHeight + 4) + 6);
            return frame;
        }

        private static void DrawGrid(Graphics g, PlotFrame frame, Grid gridX, Grid gridY)
        {
            Rectangle plot = frame.Plot;
            if (gridX.Enabled)
            {
                using (Pen pen = GridPen(gridX))
                    foreach (double tick in frame.XTicks)
                        g.DrawLine(pen, frame.X(tick), plot.Top, frame.X(tick), plot.Bottom);
            }
            if (gridY.Enabled)
            {
                using (Pen pen = GridPen(gridY))
                    foreach (double tick in frame.YTicks)
                        g.DrawLine(pen, plot.Left, frame.Y(tick), plot.Right, frame.Y(tick));
            }
        }

        /// <summary>Lines break at empty points and NaN values; a Point series is drawn as dots.</summary>
        private void DrawSeries(Graphics g, PlotFrame frame)
        {
            SmoothingMode smoothing = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            for (int i = 0; i < Series.Count; i++)
            {
                Series series = Series[i];
                if (!series.Enabled)
                    continue;
                Color color = SeriesColor(series, i);
                List<PointF> run = new List<PointF>();
                using (Pen pen = new Pen(color, 2f))
                using (SolidBrush brush = new SolidBrush(color))
                {
                    foreach (DataPoint point in series.Points)
                    {
                        double y = YValue(point);
                        if (point.IsEmpty || double.IsNaN(y))
                        {
                            DrawRun(g, pen, run);
                            continue;
                        }
                        PointF pixel = new PointF(frame.X(point.XValue), frame.Y(y));
                        // Point is the only chart type this stub tells apart; every other type is
                        // drawn as a line, unlike the library, which draws columns, areas and its
                        // other chart types as their own shapes.
                        if (series.ChartType == SeriesChartType.Point)
                            g.FillEllipse(brush, pixel.X - 3, pixel.Y - 3, 6, 6);
                        else
                            run.Add(pixel);
                    }
                    DrawRun(g, pen, run);
                }
            }
            g.SmoothingMode = smoothing;
        }

        private static void DrawRun(Graphics g, Pen pen, List<PointF> run)
        {
            if (run.Count > 1)
                g.DrawLines(pen, run.ToArray());
            run.Clear();
        }

        private static void DrawCursors(Graphics g, PlotFrame frame, ChartArea area)
        {
            Rectangle plot = frame.Plot;
            using (Pen pen = new Pen(Color.Red))
            {
                double x = area.CursorX.Position;
                if (!double.IsNaN(x))
                    g.DrawLine(pen, frame.X(x), plot.Top, frame.X(x), plot.Bottom);
                double y = area.CursorY.Position;
                if (!double.IsNaN(y))
                    g.DrawLine(pen, plot.Left, frame.Y(y), plot.Right, frame.Y(y));
            }
        }

        private void DrawAxes(Graphics g, PlotFrame frame)
        {
            Rectangle plot = frame.Plot;
            using (Pen border = new Pen(Color.LightGray))
                g.DrawRectangle(border, plot);
            using (Pen pen = new Pen(ForeColor))
            using (SolidBrush text = new SolidBrush(ForeColor))
            using (StringFormat centred = new StringFormat { Alignment = StringAlignment.Center })
            using (StringFormat rightAligned = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
            {
                g.DrawLine(pen, plot.Left, plot.Top, plot.Left, plot.Bottom);
                g.DrawLine(pen, plot.Left, plot.Bottom, plot.Right, plot.Bottom);
                for (int i = 0; i < frame.XTicks.Length; i++)
                {
                    float x = frame.X(frame.XTicks[i]);
                    g.DrawLine(pen, x, plot.Bottom, x, plot.Bottom + TickLength);
                    g.DrawString(frame.XTexts[i], Font, text, x, plot.Bottom + TickLength, centred);
                }
                for (int i = 0; i < frame.YTicks.Length; i++)
                {
                    float y = frame.Y(frame.YTicks[i]);
                    g.DrawLine(pen, plot.Left - TickLength, y, plot.Left, y);
                    g.DrawString(frame.YTexts[i], Font, text, plot.Left - TickLength - LabelGap, y, rightAligned);
                }
            }
        }

        /// <summary>The X title centred under the labels, the Y title turned up along the left edge.</summary>
        private void DrawTitles(Graphics g, PlotFrame frame, string titleX, string titleY)
        {
            Rectangle plot = frame.Plot;
            using (SolidBrush text = new SolidBrush(ForeColor))
            using (StringFormat centred = new StringFormat { Alignment = StringAlignment.Center })
            {
                if (titleX.Length > 0)
                    g.DrawString(titleX, Font, text, plot.Left + plot.Width / 2f, plot.Bottom + TickLength + frame.LineHeight, centred);
                if (titleY.Length > 0)
                {
                    GraphicsState state = g.Save();
                    g.TranslateTransform(frame.TitleLeft, plot.Top + plot.Height / 2f);
                    g.RotateTransform(-90);
                    g.DrawString(titleY, Font, text, 0, 0, centred);
                    g.Restore(state);
                }
            }
        }

        private void DrawLegend(Graphics g, PlotFrame frame)
        {
            List<Series> entries = frame.Legend;
            Rectangle box = frame.LegendBox;
            int entryHeight = frame.LineHeight + 4;
            if (entries.Count == 0)
                return;
            using (Pen border = new Pen(Color.Gray))
                g.DrawRectangle(border, box);
            using (SolidBrush text = new SolidBrush(ForeColor))
            {
                for (int i = 0; i < entries.Count; i++)
                {
                    Series series = entries[i];
                    Color color = SeriesColor(series, Series.IndexOf(series));
                    int y = box.Top + 3 + i * entryHeight;
                    int middle = y + entryHeight / 2;
                    using (Pen line = new Pen(color, 2f))
                        g.DrawLine(line, box.Left + 6, middle, box.Left + 6 + LegendSwatch, middle);
                    g.DrawString(LegendName(series), Font, text, box.Left + 10 + LegendSwatch, y + 2);
                }
            }
        }

        /// <summary>
        /// Tick values on a nice step, at most maxCount of them (2 to 10). The time axis steps in
        /// whole seconds, minutes and hours; values are OADates, so in days.
        /// </summary>
        private static double[] Ticks(double min, double max, int maxCount, bool time)
        {
            List<double> ticks = new List<double>();
            double rough = (max - min) / Math.Max(2, Math.Min(10, maxCount));
            if (!(rough > 0) || double.IsInfinity(rough))
                return ticks.ToArray();
            double step = time ? TimeStep(rough) : NiceStep(rough);
            for (double k = Math.Ceiling(min / step - 1e-9); k * step <= max + step * 1e-9 && ticks.Count < 20; k++)
                ticks.Add(k * step);
            return ticks.ToArray();
        }

        /// <summary>The smallest 1, 2 or 5 times a power of ten that is at least rough.</summary>
        private static double NiceStep(double rough)
        {
            double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            foreach (double factor in new double[] { 1, 2, 5 })
            {
                if (factor * power >= rough)
                    return factor * power;
            }
            return 10 * power;
        }

        private static double TimeStep(double roughDays)
        {
            foreach (double seconds in TimeSteps)
            {
                if (seconds / 86400 >= roughDays)
                    return seconds / 86400;
            }
            return NiceStep(roughDays);
        }

        private static string[] Labels(Axis axis, double[] ticks)
        {
            string[] labels = new string[ticks.Length];
            for (int i = 0; i < ticks.Length; i++)
                labels[i] = axis.FormatLabel(ticks[i]);
            return labels;
        }

        private static Pen GridPen(Grid grid)
        {
            Pen pen = new Pen(grid.LineColor);
            // Every style but Dot is drawn dashed in this stub, unlike the library, which draws
            // each ChartDashStyle as named, so a Solid grid comes out solid there.
            pen.DashStyle = (grid.LineDashStyle == ChartDashStyle.Dot) ? DashStyle.Dot : DashStyle.Dash;
            return pen;
        }

        /// <summary>
        /// The fallback colours are this stub's own five-colour list; the library instead takes
        /// unset series colours from its BrightPastel palette by default.
        /// </summary>
        private static Color SeriesColor(Series series, int index)
            => series.Color.IsEmpty ? Palette[Math.Max(0, index) % Palette.Length] : series.Color;

        private static string LegendName(Series series)
            => string.IsNullOrEmpty(series.LegendText) ? series.Name : series.LegendText;

        private static double YValue(DataPoint point)
            => (point.YValues != null && point.YValues.Length > 0) ? point.YValues[0] : double.NaN;

        private int TextWidth(Graphics g, string text) => (int)Math.Ceiling(g.MeasureString(text, Font).Width);

        /// <summary>Where the parts of the chart go, and the view the plot area shows.</summary>
        internal sealed class PlotFrame
        {
            public Rectangle Plot;
            public Rectangle XLabels;
            public Rectangle YLabels;
            public Rectangle LegendBox;
            public int LineHeight;
            public int TitleLeft;
            public double XMin, XMax, YMin, YMax;
            public double[] XTicks = new double[0];
            public double[] YTicks = new double[0];
            public string[] XTexts = new string[0];
            public string[] YTexts = new string[0];
            public List<Series> Legend = new List<Series>();

            public float X(double value) => (float)(Plot.Left + (value - XMin) / (XMax - XMin) * Plot.Width);

            public float Y(double value) => (float)(Plot.Bottom - (value - YMin) / (YMax - YMin) * Plot.Height);
        }
    }

    /// <summary>Draws the chart onto a page.</summary>
    public class PrintingManager
    {
        private readonly Chart chart;

        internal PrintingManager(Chart chart) => this.chart = chart;

        /// <summary>The same drawing as on screen, into position.</summary>
        public void PrintPaint(Graphics graphics, Rectangle position) => chart.Draw(graphics, position);
    }

    public class HitTestResult
    {
        /// <summary>The axis whose labels were hit, or null.</summary>
        public Axis Axis { get; internal set; }
    }

    public class Legend
    {
        public string Name { get; set; } = "";
    }

    /// <summary>Never drawn: ChartControl adds none, it only refits those there are.</summary>
    public class CalloutAnnotation
    {
        public string Text { get; set; }

        /// <summary>
        /// The body is empty in this stub, so nothing changes size; the library's ResizeToContent
        /// fits the annotation to its text.
        /// </summary>
        public void ResizeToContent()
        {
        }
    }
}
