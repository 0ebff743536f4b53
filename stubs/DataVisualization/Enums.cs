// Stand-in for System.Windows.Forms.DataVisualization (Mono's copy is an empty shell whose
// Chart.BeginInit throws NotImplementedException, and no registry serves a working one).
// The enums hold only the values OvenMonitor's ChartControl uses.
namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum AxisEnabled { True, False }

    public enum IntervalAutoMode { VariableCount }

    public enum DateTimeIntervalType { Auto, Number, Seconds, Minutes }

    [Flags]
    public enum LabelAutoFitStyles
    {
        IncreaseFont = 1,
        DecreaseFont = 2,
        LabelsAngleStep30 = 4,
        WordWrap = 8
    }

    public enum ChartDashStyle { Dash, Dot }

    public enum StartFromZero { Yes }

    public enum TextOrientation { Horizontal }

    public enum SeriesChartType { Line, Point }

    public enum ChartValueType { Time }

    public enum ChartElementType { AxisLabels }

    public enum TextAntiAliasingQuality { SystemDefault }
}
