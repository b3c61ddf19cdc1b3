// Stand-in for the chart library, which Mono ships only as an unimplemented stub: only the members USBMagV2 calls,
// plainly drawn. A Chart holds chart areas (each with its four axes), series of X/Y points, legends, titles and text
// annotations, and paints them as line plots with grid, tick labels, axis titles, legend, titles and annotations.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    /// <summary>
    /// The library has many more chart types; only these three exist here.
    /// </summary>
    public enum SeriesChartType { Point, Line, FastLine }
    public enum IntervalAutoMode { FixedCount, VariableCount }
    public enum AxisEnabled { Auto, True, False }

    /// <summary>Everything a chart holds: a name, and a way to ask the chart that owns it to repaint.</summary>
    public abstract class ChartElement
    {
        internal ChartElement Parent;
        internal Chart Owner;
        string name = "";
        public string Name { get => name; set => name = value ?? ""; }
        internal Chart Chart { get { for (var e = this; e != null; e = e.Parent) if (e.Owner != null) return e.Owner; return null; } }
        protected void Set<T>(ref T field, T value) { field = value; Chart?.MarkDirty(); }
    }

    /// <summary>A list of elements that can also be found by name; any change repaints the chart.</summary>
    public class ChartElementCollection<T> : Collection<T> where T : ChartElement
    {
        readonly Chart chart;
        readonly Func<string, T> make;
        internal ChartElementCollection(Chart chart, Func<string, T> make) { this.chart = chart; this.make = make; }
        public T this[string name]
        {
            get { return FindByName(name) ?? throw new ArgumentException("No chart element named '" + name + "'."); }
        }
        public T FindByName(string name) { foreach (T e in this) if (e.Name == name) return e; return null; }
        public int IndexOf(string name) { for (int i = 0; i < Count; i++) if (this[i].Name == name) return i; return -1; }
        public T Add(string name) { T e = make(name); Add(e); return e; }
        protected override void InsertItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (item.Name == "") item.Name = typeof(T).Name + (Count + 1);
            item.Owner = chart;
            base.InsertItem(index, item);
            chart.MarkDirty();
        }
        protected override void SetItem(int index, T item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            item.Owner = chart;
            base.SetItem(index, item);
            chart.MarkDirty();
        }
        protected override void RemoveItem(int index) { base.RemoveItem(index); chart.MarkDirty(); }
        protected override void ClearItems() { base.ClearItems(); chart.MarkDirty(); }
    }

    public class ChartAreaCollection : ChartElementCollection<ChartArea> { internal ChartAreaCollection(Chart c) : base(c, n => new ChartArea(n)) { } }
    public class SeriesCollection : ChartElementCollection<Series> { internal SeriesCollection(Chart c) : base(c, n => new Series(n)) { } }
    public class LegendCollection : ChartElementCollection<Legend> { internal LegendCollection(Chart c) : base(c, n => new Legend(n)) { } }
    public class AnnotationCollection : ChartElementCollection<Annotation> { internal AnnotationCollection(Chart c) : base(c, n => new TextAnnotation { Name = n }) { } }
    /// <summary>Titles.Add(text) makes a title showing that text.</summary>
    public class TitleCollection : ChartElementCollection<Title> { internal TitleCollection(Chart c) : base(c, t => new Title(t) { Name = t }) { } }

    public class DataPoint
    {
        public DataPoint() { YValues = new double[1]; }
        public DataPoint(double xValue, double yValue) { XValue = xValue; YValues = new[] { yValue }; }
        public double XValue { get; set; }
        public double[] YValues { get; set; }
        internal double Y => YValues != null && YValues.Length > 0 ? YValues[0] : double.NaN;
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        readonly Series series;
        internal DataPointCollection(Series series) { this.series = series; }
        /// <summary>Appends a point and returns its index.</summary>
        public int AddXY(double xValue, double yValue) { Add(new DataPoint(xValue, yValue)); return Count - 1; }
        /// <summary>Values given as objects (the calibration chart's ArrayList items) are converted to double.</summary>
        public int AddXY(object xValue, params object[] yValue)
        {
            double[] ys = (yValue ?? new object[0]).Select(v => Convert.ToDouble(v)).ToArray();
            Add(new DataPoint { XValue = xValue == null ? 0 : Convert.ToDouble(xValue), YValues = ys.Length > 0 ? ys : new double[1] });
            return Count - 1;
        }
        protected override void InsertItem(int index, DataPoint item) { base.InsertItem(index, item ?? throw new ArgumentNullException(nameof(item))); series.Changed(); }
        protected override void SetItem(int index, DataPoint item) { base.SetItem(index, item ?? throw new ArgumentNullException(nameof(item))); series.Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); series.Changed(); }
        protected override void ClearItems() { base.ClearItems(); series.Changed(); }
    }

    public class Series : ChartElement
    {
        /// <summary>
        /// A new Series draws as a line here, while the library's default chart type is Column.
        /// </summary>
        SeriesChartType type = SeriesChartType.Line; string area = "", legend = "", legendText = "";
        Color color = Color.Empty; int borderWidth = 1; bool enabled = true;
        public Series() { Points = new DataPointCollection(this); }
        public Series(string name) : this() { Name = name; }
        public DataPointCollection Points { get; }
        public SeriesChartType ChartType { get => type; set => Set(ref type, value); }
        /// <summary>Name of the chart area it is drawn in; empty or unknown means the first.</summary>
        public string ChartArea { get => area; set => Set(ref area, value ?? ""); }
        /// <summary>Name of the legend that lists it; empty means the first.</summary>
        public string Legend { get => legend; set => Set(ref legend, value ?? ""); }
        public string LegendText { get => legendText; set => Set(ref legendText, value ?? ""); }
        /// <summary>Color.Empty picks a colour from a fixed palette by the series' place in the chart.</summary>
        public Color Color { get => color; set => Set(ref color, value); }
        public int BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        internal void Changed() => Chart?.MarkDirty();
    }

    public class LabelStyle : ChartElement
    {
        string format = ""; Font font; bool enabled = true; Color foreColor = Color.Black;
        /// <summary>"{0.##}" formats with the custom format inside the braces, "{0:F2}" as a composite format,
        /// anything else as a plain format string; empty picks a short general format.</summary>
        public string Format { get => format; set => Set(ref format, value ?? ""); }
        public Font Font { get => font; set => Set(ref font, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public Color ForeColor { get => foreColor; set => Set(ref foreColor, value); }
    }

    public class Grid : ChartElement
    {
        Color lineColor = Color.Gray; int lineWidth = 1; bool enabled = true;
        public Color LineColor { get => lineColor; set => Set(ref lineColor, value); }
        public int LineWidth { get => lineWidth; set => Set(ref lineWidth, value); }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
    }

    public class TickMark : ChartElement
    {
        bool enabled = true;
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
    }

    public class Axis : ChartElement
    {
        double min = double.NaN, max = double.NaN, interval;
        internal double autoMin = double.NaN, autoMax = double.NaN, autoStep;
        string title = ""; Font titleFont; int lineWidth = 1; Color lineColor = Color.Black;
        AxisEnabled enabled = AxisEnabled.Auto; IntervalAutoMode mode = IntervalAutoMode.FixedCount;
        internal Axis(ChartArea area)
        {
            Parent = area;
            LabelStyle = new LabelStyle { Parent = this };
            MajorGrid = new Grid { Parent = this };
            MajorTickMark = new TickMark { Parent = this };
        }
        /// <summary>NaN means automatic: reading it then gives the limit last computed from the data (by
        /// RecalculateAxesScale or a paint), computing it first if that never happened.</summary>
        public double Minimum
        {
            get { if (!double.IsNaN(min)) return min; if (double.IsNaN(autoMin)) (Parent as ChartArea)?.RecalculateAxesScale(); return autoMin; }
            set => Set(ref min, value);
        }
        public double Maximum
        {
            get { if (!double.IsNaN(max)) return max; if (double.IsNaN(autoMax)) (Parent as ChartArea)?.RecalculateAxesScale(); return autoMax; }
            set => Set(ref max, value);
        }
        /// <summary>Distance between labels and grid lines, counted from Minimum; 0 (or less) means automatic.</summary>
        public double Interval { get => interval; set => Set(ref interval, value); }
        public IntervalAutoMode IntervalAutoMode { get => mode; set => Set(ref mode, value); }
        public string Title { get => title; set => Set(ref title, value ?? ""); }
        public Font TitleFont { get => titleFont; set => Set(ref titleFont, value); }
        public int LineWidth { get => lineWidth; set => Set(ref lineWidth, value); }
        public Color LineColor { get => lineColor; set => Set(ref lineColor, value); }
        /// <summary>The primary axes are always drawn unless False; the secondary ones (top, right) only when True.</summary>
        public AxisEnabled Enabled { get => enabled; set => Set(ref enabled, value); }
        public LabelStyle LabelStyle { get; }
        public Grid MajorGrid { get; }
        public TickMark MajorTickMark { get; }

        /// <summary>Automatic limits from the data span lo..hi: widened to whole steps of about five intervals.</summary>
        internal void SetAuto(double lo, double hi)
        {
            if (!(lo <= hi) || double.IsInfinity(lo) || double.IsInfinity(hi)) { lo = 0; hi = 1; }
            if (hi == lo) { double pad = lo == 0 ? 1 : Math.Abs(lo) * 0.1; lo -= pad; hi += pad; }
            double step = NiceStep(hi - lo, 5);
            autoMin = lo; autoMax = hi; autoStep = 0;
            if (step > 0 && !double.IsInfinity(step))
            {
                double a = Snap(Math.Floor(lo / step) * step, step), b = Snap(Math.Ceiling(hi / step) * step, step);
                if (a < b && !double.IsInfinity(a) && !double.IsInfinity(b)) { autoMin = a; autoMax = b; autoStep = step; }
            }
        }

        /// <summary>The limits to draw with: fixed ones where set, automatic ones otherwise, always lo &lt; hi.</summary>
        internal void Range(out double lo, out double hi)
        {
            lo = double.IsNaN(min) ? autoMin : min;
            hi = double.IsNaN(max) ? autoMax : max;
            if (double.IsNaN(lo) || double.IsInfinity(lo)) lo = double.IsNaN(hi) || double.IsInfinity(hi) ? 0 : hi - 1;
            if (double.IsNaN(hi) || double.IsInfinity(hi)) hi = lo + 1;
            if (!(hi > lo)) { double pad = lo == 0 ? 1 : Math.Abs(lo) * 0.1; hi = lo + pad; lo -= pad; }
            if (!(hi > lo)) { lo = 0; hi = 1; }
        }

        /// <summary>Label and grid positions between lo and hi for a drawn axis length of px pixels.</summary>
        internal List<double> Ticks(double lo, double hi, int px, out double step)
        {
            var ticks = new List<double>();
            step = interval;
            bool fromMin = true;
            int count = mode == IntervalAutoMode.VariableCount ? Math.Max(2, px / 70) : 5;
            if (!(step > 0) || double.IsInfinity(step) || (hi - lo) / step > 100)
            {
                // Automatic limits keep the step they were rounded to, so labels sit on both ends.
                bool auto = double.IsNaN(min) && double.IsNaN(max) && mode == IntervalAutoMode.FixedCount && autoStep > 0;
                step = auto ? autoStep : NiceStep(hi - lo, count);
                fromMin = false;
            }
            if (!(step > 0) || double.IsInfinity(step)) return ticks;
            double start = fromMin ? lo : Math.Ceiling(lo / step - 1e-9) * step;
            for (int k = 0; k <= 100; k++)
            {
                double v = start + k * step;
                if (v > hi + step * 1e-9) break;
                ticks.Add(Math.Abs(v) < step * 1e-9 ? 0 : v);
            }
            return ticks;
        }

        internal string Label(double v)
        {
            string f = LabelStyle.Format, s;
            try
            {
                if (f.StartsWith("{") && f.EndsWith("}"))
                    s = f.Contains(":") ? string.Format(f, v) : v.ToString(f.Substring(1, f.Length - 2));
                else s = v.ToString(f == "" ? "G7" : f);
            }
            catch (FormatException) { s = v.ToString("G7"); }
            return s == "" || s == "-" ? "0" : s;
        }

        internal static double NiceStep(double span, int count)
        {
            double raw = span / Math.Max(1, count);
            if (!(raw > 0) || double.IsInfinity(raw)) return 0;
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), n = raw / mag;
            return (n < 1.5 ? 1 : n < 3 ? 2 : n < 7 ? 5 : 10) * mag;
        }

        static double Snap(double v, double step) => Math.Round(v, Math.Max(0, Math.Min(15, 1 - (int)Math.Floor(Math.Log10(step)))));
    }

    public class ChartArea : ChartElement
    {
        public ChartArea() { AxisX = new Axis(this); AxisY = new Axis(this); AxisX2 = new Axis(this); AxisY2 = new Axis(this); }
        public ChartArea(string name) : this() { Name = name; }
        public Axis AxisX { get; }
        public Axis AxisY { get; }
        public Axis AxisX2 { get; }
        public Axis AxisY2 { get; }

        /// <summary>Computes the automatic limits of all four axes from the enabled series drawn in this area.</summary>
        public void RecalculateAxesScale()
        {
            double x0 = double.PositiveInfinity, x1 = double.NegativeInfinity, y0 = x0, y1 = x1;
            Chart chart = Chart;
            if (chart != null)
                foreach (Series s in chart.Series)
                {
                    if (!s.Enabled || chart.AreaOf(s) != this) continue;
                    foreach (DataPoint p in s.Points)
                    {
                        double x = p.XValue, y = p.Y;
                        if (double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(y) || double.IsInfinity(y)) continue;
                        x0 = Math.Min(x0, x); x1 = Math.Max(x1, x); y0 = Math.Min(y0, y); y1 = Math.Max(y1, y);
                    }
                }
            AxisX.SetAuto(x0, x1); AxisX2.SetAuto(x0, x1);
            AxisY.SetAuto(y0, y1); AxisY2.SetAuto(y0, y1);
        }
    }

    public class Legend : ChartElement
    {
        bool enabled = true; Font font;
        public Legend() { }
        public Legend(string name) { Name = name; }
        public bool Enabled { get => enabled; set => Set(ref enabled, value); }
        public Font Font { get => font; set => Set(ref font, value); }
    }

    public class Title : ChartElement
    {
        string text = ""; Font font; Color foreColor = Color.Black; bool visible = true;
        public Title() { }
        public Title(string text) { this.text = text ?? ""; }
        public string Text { get => text; set => Set(ref text, value ?? ""); }
        public Font Font { get => font; set => Set(ref font, value); }
        public Color ForeColor { get => foreColor; set => Set(ref foreColor, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }
    }

    /// <summary>Something placed on the chart by position: X, Y, Width and Height are percent of the chart's size.</summary>
    public abstract class Annotation : ChartElement
    {
        double x = double.NaN, y = double.NaN, width = double.NaN, height = double.NaN;
        Color foreColor = Color.Black; Font font; bool visible = true;
        public double X { get => x; set => Set(ref x, value); }
        public double Y { get => y; set => Set(ref y, value); }
        public double Width { get => width; set => Set(ref width, value); }
        public double Height { get => height; set => Set(ref height, value); }
        public Color ForeColor { get => foreColor; set => Set(ref foreColor, value); }
        public Font Font { get => font; set => Set(ref font, value); }
        public bool Visible { get => visible; set => Set(ref visible, value); }
        internal abstract void Draw(Graphics g, Rectangle chart);
    }

    /// <summary>A line of text, centred in its box when it has a Width, else starting at X.</summary>
    public class TextAnnotation : Annotation
    {
        string text = "";
        public string Text { get => text; set => Set(ref text, value ?? ""); }
        internal override void Draw(Graphics g, Rectangle r)
        {
            if (text == "") return;
            Font f = Font ?? Chart.SmallFont;
            SizeF size = g.MeasureString(text, f);
            double px = r.X + (double.IsNaN(X) ? 0 : X) * r.Width / 100, py = r.Y + (double.IsNaN(Y) ? 0 : Y) * r.Height / 100;
            if (Width > 0) px += (Width * r.Width / 100 - size.Width) / 2;
            if (Height > 0) py += (Height * r.Height / 100 - size.Height) / 2;
            px = Math.Max(r.X, Math.Min(px, r.Right - size.Width));
            py = Math.Max(r.Y, Math.Min(py, r.Bottom - size.Height));
            using (var b = new SolidBrush(ForeColor)) g.DrawString(text, f, b, (float)px, (float)py);
        }
    }

    /// <summary>The chart control: its collections, and a paint that draws them plainly.</summary>
    public class Chart : Control, ISupportInitialize
    {
        internal static readonly Font SmallFont = new Font(FontFamily.GenericSansSerif, 8f);
        internal static readonly Font TitleFont = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
        static readonly Color[] Palette = { Color.RoyalBlue, Color.OrangeRed, Color.SeaGreen, Color.Goldenrod, Color.MediumPurple, Color.SaddleBrown, Color.DeepPink, Color.Teal };
        bool dirty;

        public Chart()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            ChartAreas = new ChartAreaCollection(this);
            Series = new SeriesCollection(this);
            Legends = new LegendCollection(this);
            Titles = new TitleCollection(this);
            Annotations = new AnnotationCollection(this);
        }

        public ChartAreaCollection ChartAreas { get; }
        public SeriesCollection Series { get; }
        public LegendCollection Legends { get; }
        public TitleCollection Titles { get; }
        public AnnotationCollection Annotations { get; }
        /// <summary>Kept for the callers; painting never throws anyway.</summary>
        public bool SuppressExceptions { get; set; }
        /// <summary>
        /// BeginInit and EndInit do nothing here, whereas the library's Chart defers its work
        /// between the two calls.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>One repaint request per batch of changes (a timer tick adds many points).</summary>
        internal void MarkDirty()
        {
            if (dirty || !IsHandleCreated || !Visible) return;
            dirty = true;
            Invalidate();
        }

        internal ChartArea AreaOf(Series s) => ChartAreas.FindByName(s.ChartArea) ?? (ChartAreas.Count > 0 ? ChartAreas[0] : null);
        Color ColorOf(Series s) => s.Color.IsEmpty ? Palette[Math.Max(0, Series.IndexOf(s)) % Palette.Length] : s.Color;

        protected override void OnPaint(PaintEventArgs e)
        {
            dirty = false;
            // Any paint error is drawn as red text and never rethrown, whatever SuppressExceptions
            // holds.
            try { base.OnPaint(e); Draw(e.Graphics, ClientRectangle); }
            catch (Exception ex) { try { e.Graphics.DrawString("Chart: " + ex.Message, SmallFont, Brushes.Red, 2, 2); } catch { } }
        }

        void Draw(Graphics g, Rectangle all)
        {
            using (var back = new SolidBrush(BackColor)) g.FillRectangle(back, all);
            if (all.Width < 20 || all.Height < 20) return;
            Rectangle r = Rectangle.Inflate(all, -6, -6);
            foreach (Title t in Titles)
            {
                if (!t.Visible || t.Text == "") continue;
                Font f = t.Font ?? TitleFont;
                SizeF size = g.MeasureString(t.Text, f);
                using (var b = new SolidBrush(t.ForeColor)) g.DrawString(t.Text, f, b, r.X + (r.Width - size.Width) / 2, r.Y);
                r.Y += (int)size.Height + 2; r.Height -= (int)size.Height + 2;
            }
            DrawLegend(g, ref r);
            var areas = ChartAreas.ToList();
            for (int i = 0; i < areas.Count; i++)
                DrawArea(g, areas[i], new Rectangle(r.X, r.Y + i * r.Height / areas.Count, r.Width, r.Height / areas.Count));
            foreach (Annotation a in Annotations) if (a.Visible) a.Draw(g, all);
        }

        /// <summary>Lists the enabled series of each enabled legend at the right, taking that room from r.</summary>
        void DrawLegend(Graphics g, ref Rectangle r)
        {
            for (int li = 0; li < Legends.Count; li++)
            {
                Legend lg = Legends[li];
                if (!lg.Enabled) continue;
                var entries = Series.Where(s => s.Enabled && (s.Legend == lg.Name || (s.Legend == "" && li == 0))).ToList();
                if (entries.Count == 0) continue;
                Font f = lg.Font ?? SmallFont;
                var texts = entries.Select(s => s.LegendText != "" ? s.LegendText : s.Name).ToList();
                float rowH = g.MeasureString("Xg", f).Height + 2, textW = texts.Max(t => g.MeasureString(t, f).Width);
                int w = (int)(textW + 34), h = (int)(rowH * entries.Count + 8), x = r.Right - w;
                if (w > r.Width / 2) continue;
                g.DrawRectangle(Pens.Gray, x, r.Y, w - 1, h);
                for (int i = 0; i < entries.Count; i++)
                {
                    float y = r.Y + 4 + i * rowH;
                    using (var b = new SolidBrush(ColorOf(entries[i]))) g.FillRectangle(b, x + 6, y + rowH / 2 - 3, 18, 6);
                    g.DrawString(texts[i], f, Brushes.Black, x + 28, y);
                }
                r.Width -= w + 6;
            }
        }

        void DrawArea(Graphics g, ChartArea area, Rectangle r)
        {
            area.RecalculateAxesScale();
            Axis ax = area.AxisX, ay = area.AxisY;
            ax.Range(out double x0, out double x1);
            ay.Range(out double y0, out double y1);
            Font fx = ax.LabelStyle.Font ?? SmallFont, fy = ay.LabelStyle.Font ?? SmallFont;
            Font tx = ax.TitleFont ?? SmallFont, ty = ay.TitleFont ?? SmallFont;
            bool showX = ax.Enabled != AxisEnabled.False, showY = ay.Enabled != AxisEnabled.False;
            bool labX = showX && ax.LabelStyle.Enabled, labY = showY && ay.LabelStyle.Enabled;
            float xLabH = labX ? g.MeasureString("0", fx).Height : 0, yLabH = labY ? g.MeasureString("0", fy).Height : 0;
            float xTitH = showX && ax.Title != "" ? g.MeasureString(ax.Title, tx).Height : 0;
            float yTitH = showY && ay.Title != "" ? g.MeasureString(ay.Title, ty).Height : 0;

            // Y labels decide the left margin, so they are made first, for the height the plot will roughly have.
            int roughH = (int)(r.Height - xLabH - xTitH - yLabH - 12);
            List<double> yt = showY ? ay.Ticks(y0, y1, roughH, out double ystep) : new List<double>();
            var yLabels = yt.Select(v => ay.Label(v)).ToList();
            float yLabW = labY && yLabels.Count > 0 ? yLabels.Max(s => g.MeasureString(s, fy).Width) : 0;
            int left = (int)(r.X + yTitH + (yTitH > 0 ? 4 : 0) + yLabW + 9), top = (int)(r.Y + Math.Max(4, yLabH / 2));
            int right = r.Right - (labX ? (int)Math.Max(8, g.MeasureString(ax.Label(x1), fx).Width / 2) : 8);
            int bottom = (int)(r.Bottom - xLabH - xTitH - (xTitH > 0 ? 4 : 0) - 6);
            var plot = new Rectangle(left, top, right - left, bottom - top);
            if (plot.Width < 10 || plot.Height < 10) return;
            Func<double, float> px = v => Clamp(plot.Left + (v - x0) / (x1 - x0) * plot.Width);
            Func<double, float> py = v => Clamp(plot.Bottom - (v - y0) / (y1 - y0) * plot.Height);

            // Grid, tick marks and labels.
            List<double> xt = showX ? ax.Ticks(x0, x1, plot.Width, out double xstep) : new List<double>();
            using (var gx = new Pen(ax.MajorGrid.LineColor, Math.Max(1, ax.MajorGrid.LineWidth)))
            using (var gy = new Pen(ay.MajorGrid.LineColor, Math.Max(1, ay.MajorGrid.LineWidth)))
            using (var bx = new SolidBrush(ax.LabelStyle.ForeColor))
            using (var by = new SolidBrush(ay.LabelStyle.ForeColor))
            {
                foreach (double v in xt)
                {
                    float x = px(v);
                    if (ax.MajorGrid.Enabled) g.DrawLine(gx, x, plot.Top, x, plot.Bottom);
                    if (ax.MajorTickMark.Enabled) g.DrawLine(Pens.Black, x, plot.Bottom, x, plot.Bottom + 4);
                    if (labX) { string s = ax.Label(v); g.DrawString(s, fx, bx, x - g.MeasureString(s, fx).Width / 2, plot.Bottom + 5); }
                }
                for (int i = 0; i < yt.Count; i++)
                {
                    float y = py(yt[i]);
                    if (ay.MajorGrid.Enabled) g.DrawLine(gy, plot.Left, y, plot.Right, y);
                    if (ay.MajorTickMark.Enabled) g.DrawLine(Pens.Black, plot.Left - 4, y, plot.Left, y);
                    if (labY) g.DrawString(yLabels[i], fy, by, plot.Left - 7 - g.MeasureString(yLabels[i], fy).Width, y - yLabH / 2);
                }
            }

            // The series, clipped to the plot; a NaN or infinite value breaks the line.
            GraphicsState state = g.Save();
            g.SetClip(plot);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (Series s in Series)
            {
                if (!s.Enabled || AreaOf(s) != area || s.Points.Count == 0) continue;
                using (var pen = new Pen(ColorOf(s), Math.Max(1, s.BorderWidth)))
                using (var brush = new SolidBrush(ColorOf(s)))
                {
                    var run = new List<PointF>();
                    foreach (DataPoint p in s.Points)
                    {
                        double x = p.XValue, y = p.Y;
                        bool ok = !(double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(y) || double.IsInfinity(y));
                        if (ok) run.Add(new PointF(px(x), py(y)));
                        if (!ok || s.ChartType == SeriesChartType.Point) { DrawRun(g, pen, brush, run, s.ChartType); run.Clear(); }
                    }
                    DrawRun(g, pen, brush, run, s.ChartType);
                }
            }
            g.Restore(state);

            // Axis lines: bottom and left, and top and right when the secondary axes are switched on.
            DrawAxisLine(g, ax, plot.Left, plot.Bottom, plot.Right, plot.Bottom, showX);
            DrawAxisLine(g, ay, plot.Left, plot.Top, plot.Left, plot.Bottom, showY);
            DrawAxisLine(g, area.AxisX2, plot.Left, plot.Top, plot.Right, plot.Top, area.AxisX2.Enabled == AxisEnabled.True);
            DrawAxisLine(g, area.AxisY2, plot.Right, plot.Top, plot.Right, plot.Bottom, area.AxisY2.Enabled == AxisEnabled.True);

            // Axis titles: X centred below its labels, Y turned a quarter left of its labels.
            if (xTitH > 0)
            {
                float w = g.MeasureString(ax.Title, tx).Width;
                g.DrawString(ax.Title, tx, Brushes.Black, plot.Left + (plot.Width - w) / 2, plot.Bottom + 6 + xLabH + 2);
            }
            if (yTitH > 0)
            {
                float w = g.MeasureString(ay.Title, ty).Width;
                GraphicsState st = g.Save();
                g.TranslateTransform(r.X, plot.Top + (plot.Height + w) / 2);
                g.RotateTransform(-90);
                g.DrawString(ay.Title, ty, Brushes.Black, 0, 0);
                g.Restore(st);
            }
        }

        static void DrawRun(Graphics g, Pen pen, Brush brush, List<PointF> run, SeriesChartType type)
        {
            if (run.Count >= 2 && type != SeriesChartType.Point) g.DrawLines(pen, run.ToArray());
            else foreach (PointF p in run) g.FillEllipse(brush, p.X - pen.Width - 1, p.Y - pen.Width - 1, 2 * pen.Width + 2, 2 * pen.Width + 2);
        }

        static void DrawAxisLine(Graphics g, Axis a, float x0, float y0, float x1, float y1, bool show)
        {
            if (!show || a.LineWidth <= 0) return;
            using (var pen = new Pen(a.LineColor, a.LineWidth)) g.DrawLine(pen, x0, y0, x1, y1);
        }

        /// <summary>Keeps far-off points to sane pixel values; the clip hides them anyway.</summary>
        static float Clamp(double v) => (float)Math.Max(-100000, Math.Min(100000, v));
    }
}
