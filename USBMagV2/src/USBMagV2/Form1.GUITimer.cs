/*
 * Refreshes the live displays on each tick from the sample lists Probe1Times and Probe1FieldX/Y/Z
 * and their Probe2 counterparts. Outside calibration mode, and with serial port 1 open, new
 * samples go to two charts kept in step: series 0–2 hold probe 1 and series 3–5 hold probe 2. Old
 * points are trimmed from the front, and the X axis is rescaled. A second stage runs in any mode:
 * it picks the current reading for the selected tab, applies the Y-scale mode, and redraws the
 * gauges and meters. On the digital meter tab it also accumulates statistics in the DM1 fields
 * while bDM1Stats is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace USBMagV2
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Timer handler that holds all of the per-tick display work. Every list index it reads is
        /// guarded by a count check or a try block, so a failure in one display part is logged or
        /// ignored and the rest of the tick still runs.
        /// </summary>
        private void GUITimer_Tick(object sender, EventArgs e)
        {
            int i;
            // With SuppressExceptions set, the chart controls do not throw for non-critical errors
            // while they process data and render.
            DataCntrlsChart.SuppressExceptions = true;
            chChartOnly.SuppressExceptions = true;
            // FixedCount keeps the Y axis at a fixed number of intervals whatever its range, on
            // both charts.
            DataCntrlsChart.ChartAreas[0].AxisY.IntervalAutoMode = IntervalAutoMode.FixedCount;
            chChartOnly.ChartAreas[0].AxisY.IntervalAutoMode = IntervalAutoMode.FixedCount;
            // i is the number of probe 1 points kept on the charts. It starts at 1000 and is
            // replaced by the text box value below.
            i = 1000;
            int N2;
            // N2 is the matching window for probe 2. It is recomputed later from the two probes'
            // sample rates.
            N2 = 1000;
            float Ave, RMS;
            // Counter that periodically calls ResetAnGuages. After a reset it is incremented on
            // 1001 ticks, and on the 1002nd tick it exceeds 1000 and triggers the next reset.
            if (iAnGuageCnt > 1000)
            {
                ResetAnGuages();
                iAnGuageCnt = 0;
            }
            else { iAnGuageCnt++; }
            try
            {
                // Any integer from zero up is accepted here. Non-numeric text and negatives fall
                // back to 1000 and turn the box pink.
                i = int.Parse(txtChartDataPts.Text);
                txtChartDataPts.BackColor = Color.White;
                if (i < 0) { i = 1000; txtChartDataPts.BackColor = Color.Pink; }
            }
            catch { i = 1000;
                txtChartDataPts.BackColor = Color.Pink;
            }
            // SetCntlText runs on every tick while bCntrlTxtValid is false.
            if (bCntrlTxtValid == false) { SetCntlText(); }
            if (true)
            {
                // In calibration mode the whole chart update below is skipped, but the gauge and
                // meter stage further down still runs.
                if (bCalMode == false)
                {
                    try
                    {
                        // Probe 2 is handled inside this block as well, so its data reaches the
                        // charts only while port 1 is also open.
                        if (SerialPort1.IsOpen == true)
                        {
                            float dx, tmin, tmax;
                            int N, j, k;
                            // N counts probe 1 time stamps. The X, Y and Z lists are indexed with
                            // the same k, so they are expected to be at least as long.
                            dx = 0; j = 0; N = Probe1Times.Count;
                            // Fewer than 10 samples is taken as a fresh acquisition, so series 0–2
                            // on both charts are emptied before replotting.
                            if (N < 10)
                            {
                                try
                                {
                                    DataCntrlsChart.Series[0].Points.Clear(); chChartOnly.Series[0].Points.Clear();
                                    DataCntrlsChart.Series[1].Points.Clear(); chChartOnly.Series[1].Points.Clear();
                                    DataCntrlsChart.Series[2].Points.Clear(); chChartOnly.Series[2].Points.Clear();
                                }
                                catch { SetText("error clearing SP1" + '\r' + '\n'); }
                            }
                            // j is the first sample index to scan. With N = 1500 and i = 1000, j =
                            // 499, so indices 499 to 1499 (1001 samples) are checked. When N ≤ i
                            // the scan starts at 0.
                            if (N > i) { j = N - i - 1; }
                            // tmin and tmax are the window's first and last times relative to the
                            // very first sample. Both assume Probe1Times holds at least one entry.
                            tmin = (float)Probe1Times[j] - (float)Probe1Times[0];
                            tmax = (float)Probe1Times[N - 1] - (float)Probe1Times[0];
                            float xnow;
                            // xnow is the X of the last point already plotted, and -1 when the
                            // chart is empty. Only samples with dx > xnow are added, so repeated
                            // ticks add just the new samples. For example, with xnow = 12.5,
                            // samples at 12.4 and 12.5 are skipped and 12.6 is appended.
                            if (DataCntrlsChart.Series[0].Points.Count == 0) { xnow = -1; }
                            else { xnow = (float)DataCntrlsChart.Series[0].Points.Last().XValue; }
                            int l;
                            bool B;
                            l = 0; B = false;
                            float t, xadd, y, z, m;
                            t = 0; xadd = 0;
                            y = 0; z = 0; m = 0;
                            // A non-empty Y list selects the three-axis path. Otherwise only X
                            // data, in series 0, is charted.
                            if (Probe1FieldY.Count > 0)
                            {
                                // Reads the time origin m, trying up to 10 times if the read
                                // throws. If all attempts fail, m keeps its previous value, 0 on
                                // the first pass.
                                B = true; l = 0; while (B && l < 10) { l++; B = false; try { m = (float)Probe1Times[0]; } catch { B = true; } }
                                for (k = j; k < N; k++)
                                {
                                    // Same retry pattern for one sample. If every attempt fails,
                                    // t, xadd, y and z keep the values from the previous k, so
                                    // that sample repeats the last one.
                                    B = true; l = 0; while (B && l < 10) { l++; B = false; try { t = (float)Probe1Times[k]; xadd = (float)Probe1FieldX[k]; y = (float)Probe1FieldY[k]; z = (float)Probe1FieldZ[k]; } catch { B = true; } }
                                    // X values are seconds since the first probe 1 sample, not
                                    // absolute times.
                                    dx = t - m;
                                    if (dx > xnow)
                                    {
                                        // The three series share one try block, so a failure can
                                        // leave X added without Y or Z. The recovery empties the
                                        // COM buffers and logs a line.
                                        try { DataCntrlsChart.Series[0].Points.AddXY(dx, xadd); DataCntrlsChart.Series[1].Points.AddXY(dx, y);
                                            DataCntrlsChart.Series[2].Points.AddXY(dx, z);
                                        }
                                        catch { EmptyCOMBuffers(); SetText("SP1 trouble adding XYZ datapoint, data controls" + '\r' + '\n'); }
                                        // The second chart gets the same point in its own try
                                        // block, so a failure on one chart does not stop the
                                        // other.
                                        try
                                        {
                                            chChartOnly.Series[0].Points.AddXY(dx, xadd); chChartOnly.Series[1].Points.AddXY(dx, y);
                                            chChartOnly.Series[2].Points.AddXY(dx, z);
                                        }
                                        catch { EmptyCOMBuffers(); SetText("SP1 trouble adding XYZ datapoint, data only" + '\r' + '\n'); }
                                        // Only DataCntrlsChart series 0 is counted, and that count
                                        // governs trimming for all six series. One point is added
                                        // and one removed per sample, so once full the series
                                        // stays at i points.
                                        if (DataCntrlsChart.Series[0].Points.Count > i)
                                        {
                                            try
                                            {
                                                // Each RemoveAt is guarded separately because a
                                                // failed add above can leave the series with
                                                // different lengths.
                                                if (DataCntrlsChart.Series[0].Points.Count > 0) { DataCntrlsChart.Series[0].Points.RemoveAt(0); }
                                                if (chChartOnly.Series[0].Points.Count > 0) { chChartOnly.Series[0].Points.RemoveAt(0); }
                                                if (DataCntrlsChart.Series[1].Points.Count > 0) { DataCntrlsChart.Series[1].Points.RemoveAt(0); }
                                                if (chChartOnly.Series[1].Points.Count > 0) { chChartOnly.Series[1].Points.RemoveAt(0); }
                                                if (DataCntrlsChart.Series[2].Points.Count > 0) { DataCntrlsChart.Series[2].Points.RemoveAt(0); }
                                                if (chChartOnly.Series[2].Points.Count > 0) { chChartOnly.Series[2].Points.RemoveAt(0); }
                                            }
                                            catch { EmptyChartSeries(); SetText("Error removing XYZ series data sp1" + '\r' + '\n'); }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // X-only path: the same append, skip and trim logic as above,
                                // applied to series 0 alone.
                                if (Probe1FieldX.Count > 0)
                                {
                                    B = true; l = 0; while (B && l < 10) { l++; B = false; try { m = (float)Probe1Times[0]; } catch { B = true; } }
                                    for (k = j; k < N; k++)
                                    {
                                        B = true; l = 0; while (B && l < 10) { l++; B = false; try { t = (float)Probe1Times[k]; xadd = (float)Probe1FieldX[k]; } catch { B = true; } }
                                        dx = t - m;
                                        if (dx > xnow)
                                        {
                                            try
                                            {
                                                DataCntrlsChart.Series[0].Points.AddXY(dx, xadd);
                                            }
                                            catch { EmptyCOMBuffers(); SetText("SP1 trouble adding X seried data, datacntrls" + '\r' + '\n'); }
                                            try
                                            {
                                                chChartOnly.Series[0].Points.AddXY(dx, xadd);
                                            }
                                            catch { EmptyCOMBuffers(); SetText("SP1 trouble adding X seried data, DataOnly" + '\r' + '\n'); }
                                            // In the X-only path the trim limit is i, the same as
                                            // for the three-axis path.
                                            if (DataCntrlsChart.Series[0].Points.Count > i)
                                            {
                                                try
                                                {
                                                    if (DataCntrlsChart.Series[0].Points.Count > 0) { DataCntrlsChart.Series[0].Points.RemoveAt(0); }
                                                    if (chChartOnly.Series[0].Points.Count > 0) { chChartOnly.Series[0].Points.RemoveAt(0); }
                                                }
                                                catch { EmptyChartSeries(); SetText("Error removing X series data sp1" + '\r' + '\n'); }
                                            }
                                        }
                                    }
                                }
                            }
                            try
                            {
                                // The right edge of both charts is the last X on DataCntrlsChart
                                // series 0, so the two charts share one X range set by probe 1
                                // alone.
                                DataCntrlsChart.ChartAreas[0].AxisX.Maximum = DataCntrlsChart.Series[0].Points.Last().XValue;
                                chChartOnly.ChartAreas[0].AxisX.Maximum = DataCntrlsChart.Series[0].Points.Last().XValue;
                                // Early in a run, while the window still starts within 0.1 s of
                                // the first sample and fewer than i samples exist, the axis is
                                // pinned at 0. Example: with i = 1000 and 400 samples, the axis
                                // starts at 0. Afterwards it starts at tmin, so the view scrolls.
                                if (tmin < 0.100 && Probe1Times.Count < i)
                                { DataCntrlsChart.ChartAreas[0].AxisX.Minimum = 0; chChartOnly.ChartAreas[0].AxisX.Minimum = 0; }
                                else
                                {
                                    DataCntrlsChart.ChartAreas[0].AxisX.Minimum = tmin; chChartOnly.ChartAreas[0].AxisX.Minimum = tmin;
                                }
                                DataCntrlsChart.ChartAreas[0].RecalculateAxesScale(); chChartOnly.ChartAreas[0].RecalculateAxesScale();
                                // ChrtLabelFormat picks the tick label format from the time span
                                // tmin to tmax.
                                DataCntrlsChart.ChartAreas[0].AxisX.LabelStyle.Format = ChrtLabelFormat(tmin, tmax);
                                // Dividing the span by 5.1 rather than 5 puts the sixth label just
                                // inside the maximum. For a range of 0 to 51 the interval is 10,
                                // giving labels 0, 10, …, 50.
                                DataCntrlsChart.ChartAreas[0].AxisX.Interval = (DataCntrlsChart.ChartAreas[0].AxisX.Maximum
                                    - DataCntrlsChart.ChartAreas[0].AxisX.Minimum) / 5.1;
                                // chChartOnly copies the format and interval so both charts label
                                // the X axis the same way.
                                chChartOnly.ChartAreas[0].AxisX.LabelStyle.Format = DataCntrlsChart.ChartAreas[0].AxisX.LabelStyle.Format;
                                chChartOnly.ChartAreas[0].AxisX.Interval = DataCntrlsChart.ChartAreas[0].AxisX.Interval;
                            }
                            catch { SetText("error redrawing charts" + '\r' + '\n');
                            }
                            if (SerialPort2.IsOpen == true)
                            {
                                // Scales the probe 2 window by the ratio of the time each probe
                                // took for its last 100 samples. Example: probe 2 spans 20 s,
                                // probe 1 spans 10 s, and i = 1000, so N2 = 20 / 10 × 1000 = 2000.
                                // With 100 samples or fewer on either probe, N2 = i.
                                if (Probe1Times.Count > 100 && Probe2Times.Count > 100)
                                {
                                    N2 = (int)(((float)Probe2Times[Probe2Times.Count - 1] - (float)Probe2Times[Probe2Times.Count - 100]) / ((float)Probe1Times[Probe1Times.Count - 1] - (float)Probe1Times[Probe1Times.Count - 100]) * i);
                                }
                                else { N2 = i; }
                                dx = 0; j = 0; N = Probe2Times.Count;
                                // Same start-index rule as probe 1, using N2. With N = 2500 and N2
                                // = 2000, j = 499.
                                if (N > N2) { j = N - N2 - 1; }
                                // A fresh probe 2 acquisition (under 10 samples) empties series
                                // 3–5 on both charts.
                                if (N < 10) {
                                    try {
                                        DataCntrlsChart.Series[3].Points.Clear(); chChartOnly.Series[3].Points.Clear();
                                        DataCntrlsChart.Series[4].Points.Clear(); chChartOnly.Series[4].Points.Clear();
                                        DataCntrlsChart.Series[5].Points.Clear(); chChartOnly.Series[5].Points.Clear();
                                    }
                                    catch { SetText("Error clearing SP2" + '\r' + '\n'); }
                                }
                                // xnow is taken again, now from series 3, so probe 2 skips only
                                // points already drawn in its own series.
                                if (DataCntrlsChart.Series[3].Points.Count == 0) { xnow = -1; }
                                else { xnow = (float)DataCntrlsChart.Series[3].Points.Last().XValue; }
                                if (Probe2FieldY.Count > 0)
                                {
                                    // m is probe 2's own first time stamp, so probe 2 X values
                                    // count from its first sample, not from probe 1's.
                                    B = true; l = 0; while (B && l < 10) { l++; B = false; try { m = (float)Probe2Times[0]; } catch { B = true; } }
                                    for (k = j; k < N; k++)
                                    {
                                        B = true; l = 0; while (B && l < 10) { l++; B = false; try { t = (float)Probe2Times[k]; xadd = (float)Probe2FieldX[k]; y = (float)Probe2FieldY[k]; z = (float)Probe2FieldZ[k]; } catch { B = true; } }
                                        dx = t - m;
                                        if (dx > xnow)
                                        {
                                            try {
                                                DataCntrlsChart.Series[3].Points.AddXY(dx, xadd);
                                                DataCntrlsChart.Series[4].Points.AddXY(dx, y);
                                                DataCntrlsChart.Series[5].Points.AddXY(dx, z);
                                            }
                                            catch { EmptyCOMBuffers(); SetText("trouble adding XYZ data SP2, datacntrls" + '\r' + '\n'); }
                                            try
                                            {
                                                chChartOnly.Series[3].Points.AddXY(dx, xadd);
                                                chChartOnly.Series[4].Points.AddXY(dx, y);
                                                chChartOnly.Series[5].Points.AddXY(dx, z);
                                            }
                                            catch { EmptyCOMBuffers(); SetText("trouble adding XYZ data SP2, DataOnly" + '\r' + '\n'); }
                                            // In this three-axis path, probe 2 series are trimmed
                                            // only past 3 × i points, not past N2. With i = 1000
                                            // they hold up to 3000 points.
                                            if (DataCntrlsChart.Series[3].Points.Count > (int)(3f * i))
                                            {
                                                try
                                                {
                                                    if (DataCntrlsChart.Series[3].Points.Count > 0) { DataCntrlsChart.Series[3].Points.RemoveAt(0); }
                                                    if (chChartOnly.Series[3].Points.Count > 0) { chChartOnly.Series[3].Points.RemoveAt(0); }
                                                    if (DataCntrlsChart.Series[4].Points.Count > 0) { DataCntrlsChart.Series[4].Points.RemoveAt(0); }
                                                    if (chChartOnly.Series[4].Points.Count > 0) { chChartOnly.Series[4].Points.RemoveAt(0); }
                                                    if (DataCntrlsChart.Series[5].Points.Count > 0) { DataCntrlsChart.Series[5].Points.RemoveAt(0); }
                                                    if (chChartOnly.Series[5].Points.Count > 0) { chChartOnly.Series[5].Points.RemoveAt(0); }
                                                }
                                                catch { EmptyChartSeries(); SetText("Error removing XYZ series data sp2" + '\r' + '\n'); }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // X-only path for probe 2: series 3 is used alone.
                                    if (Probe2FieldX.Count > 0)
                                    {
                                        B = true; l = 0; while (B && l < 10) { l++; B = false; try { m = (float)Probe2Times[0]; } catch { B = true; } }
                                        for (k = j; k < N; k++)
                                        {
                                            B = true; l = 0; while (B && l < 10) { l++; B = false; try { t = (float)Probe2Times[k]; xadd = (float)Probe2FieldX[k]; } catch { B = true; } }
                                            dx = t - m;
                                            if (dx > xnow)
                                            {
                                                try { DataCntrlsChart.Series[3].Points.AddXY(dx, xadd); }
                                                catch { EmptyCOMBuffers(); SetText("trouble adding X series data SP2, DataCntrls" + '\r' + '\n'); }
                                                try { chChartOnly.Series[3].Points.AddXY(dx, xadd); }
                                                catch { EmptyCOMBuffers(); SetText("trouble adding X series data SP2, DataOnly" + '\r' + '\n'); }
                                                // In this path the trim limit for series 3 is i.
                                                if (DataCntrlsChart.Series[3].Points.Count > i)
                                                {
                                                    try
                                                    {
                                                        if (DataCntrlsChart.Series[3].Points.Count > 0) { DataCntrlsChart.Series[3].Points.RemoveAt(0); }
                                                        if (chChartOnly.Series[3].Points.Count > 0) { chChartOnly.Series[3].Points.RemoveAt(0); }
                                                    }
                                                    catch { EmptyChartSeries(); SetText("Error removing X series data sp2" + '\r' + '\n'); }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                        // Update repaints at once only the chart on the visible tab: index 2 is
                        // DataCntrlsChart and index 11 is chChartOnly.
                        if (tabTopLevel.SelectedIndex == 2) { DataCntrlsChart.Update(); }
                        if (tabTopLevel.SelectedIndex == 11) { chChartOnly.Update(); }
                    }
                    catch { }
                    // Showing chart tab 11 stops digital meter statistics and resets the stats
                    // button colour. It also re-copies the X label format, and this runs even when
                    // the chart work above threw.
                    if(tabTopLevel.SelectedIndex == 11) {
                        bDM1Stats = false;
                        btnDM1Stats.BackColor = Color.DarkTurquoise;
                        chChartOnly.ChartAreas[0].AxisX.LabelStyle.Format = DataCntrlsChart.ChartAreas[0].AxisX.LabelStyle.Format;
                        chChartOnly.Update();
                    }

                }
            }
            // Gauges, Y-axis scaling and meters. This stage runs whether or not calibration mode
            // or the serial ports are active.
            if (true)
            {
                float curval = 0;
                float scaleMax = 0;
                // Tabs 2 and 11 share the data-controls gauge and the Y-scale settings.
                if (tabTopLevel.SelectedIndex == 2 || tabTopLevel.SelectedIndex == 11)
                {
                    // Annotations are cleared on each tick and re-added only while logging, so the
                    // logging label never stacks up. The check reads DataCntrlsChart only, but
                    // both charts are cleared.
                    if (DataCntrlsChart.Annotations.Count > 0) { DataCntrlsChart.Annotations.Clear(); chChartOnly.Annotations.Clear(); }
                    if (bDataLog == true)
                    {
                        // Without an anchor, annotation position and width are given as
                        // percentages of the chart area, so Y = 93 sits near the bottom.
                        TextAnnotation tx = new TextAnnotation();
                        tx.Text = GetResourceString("DL_Active");
                        tx.Width = 18;
                        tx.X = -3;
                        tx.Y = 93;
                        DataCntrlsChart.Annotations.Add(tx);
                        chChartOnly.Annotations.Add(tx);
                    }
                    // The three scale buttons act as a mode switch: whichever is LightGreen is the
                    // active mode. In continuous autoscale the limit boxes are read-only and show
                    // the current Y limits.
                    if (btnDataCntrolsAutoScaleOn.BackColor == Color.LightGreen)
                    {

                        try
                        {
                            txtDataCntrlsChrtLow.Text = DataCntrlsChart.ChartAreas[0].AxisY.Minimum.ToString();
                            txtDataCntrlsChrtHi.Text = DataCntrlsChart.ChartAreas[0].AxisY.Maximum.ToString();
                            txtDataCntrlsChrtLow.BackColor = Color.LightGray; txtDataCntrlsChrtHi.BackColor = Color.LightGray;
                            txtDataCntrlsChrtLow.ReadOnly = true; txtDataCntrlsChrtHi.ReadOnly = true;
                            if (tabTopLevel.SelectedIndex == 11 && DataCntrlsChart.Series[0].Points.Count > 0)
                            {
                                // Setting Minimum and Maximum to NaN hands the Y range back to the
                                // chart's automatic scaling. This is done only for the visible
                                // chart, and only once it has points.
                                chChartOnly.ChartAreas[0].AxisY.Minimum = double.NaN;
                                chChartOnly.ChartAreas[0].AxisY.Maximum = double.NaN;
                                chChartOnly.Invalidate();
                                chChartOnly.Update();
                            }
                            if (tabTopLevel.SelectedIndex == 2 && DataCntrlsChart.Series[0].Points.Count > 0)
                            {
                                DataCntrlsChart.ChartAreas[0].AxisY.Minimum = double.NaN;
                                DataCntrlsChart.ChartAreas[0].AxisY.Maximum = double.NaN;
                                DataCntrlsChart.Invalidate();
                                DataCntrlsChart.Update();
                            }
                        }
                        catch { SetText("autoscale error" + '\r' + '\n'); }

                    }
                    // Autoscale once: shows the current limits and locks the boxes. It sets no
                    // limits of its own on DataCntrlsChart; on tab 11 it copies them to
                    // chChartOnly.
                    if (btnDataCntrolsAutoScaleOnce.BackColor == Color.LightGreen)
                    {

                        txtDataCntrlsChrtLow.Text = DataCntrlsChart.ChartAreas[0].AxisY.Minimum.ToString();
                        txtDataCntrlsChrtHi.Text = DataCntrlsChart.ChartAreas[0].AxisY.Maximum.ToString();
                        txtDataCntrlsChrtLow.BackColor = Color.LightGray; txtDataCntrlsChrtHi.BackColor = Color.LightGray;
                        txtDataCntrlsChrtLow.ReadOnly = true; txtDataCntrlsChrtHi.ReadOnly = true;
                        if (tabTopLevel.SelectedIndex == 11)
                        {
                            chChartOnly.ChartAreas[0].AxisY.Minimum = DataCntrlsChart.ChartAreas[0].AxisY.Minimum;
                            chChartOnly.ChartAreas[0].AxisY.Maximum = DataCntrlsChart.ChartAreas[0].AxisY.Maximum;
                            chChartOnly.ChartAreas[0].AxisY.LabelStyle.Format = DataCntrlsChart.ChartAreas[0].AxisY.LabelStyle.Format;
                        }
                    }
                    // Manual scaling: the limit boxes become editable and their values are applied
                    // to both Y axes of DataCntrlsChart.
                    if (btnDataCntrolsAutoScaleOff.BackColor == Color.LightGreen)
                    {
                        float lo, hi;
                        lo = (float)DataCntrlsChart.ChartAreas[0].AxisY.Minimum; hi = (float)DataCntrlsChart.ChartAreas[0].AxisY.Maximum;
                        txtDataCntrlsChrtLow.ReadOnly = false; txtDataCntrlsChrtHi.ReadOnly = false;
                        txtDataCntrlsChrtLow.BackColor = Color.White; txtDataCntrlsChrtHi.BackColor = Color.White;

                        try
                        {
                            // Input is kept only if both boxes parse and hi > lo. Example: lo = 5
                            // and hi = 2 fails that test, so the chart's current limits are kept.
                            // Text that fails to parse does the same through the catch.
                            lo = float.Parse(txtDataCntrlsChrtLow.Text); hi = float.Parse(txtDataCntrlsChrtHi.Text);
                            if (hi <= lo)
                            {
                                lo = (float)DataCntrlsChart.ChartAreas[0].AxisY.Minimum; 
                                hi = (float)DataCntrlsChart.ChartAreas[0].AxisY.Maximum;
                            }
                        }
                        catch
                        {
                            lo = (float)DataCntrlsChart.ChartAreas[0].AxisY.Minimum;
                            hi = (float)DataCntrlsChart.ChartAreas[0].AxisY.Maximum;
                        }

                        DataCntrlsChart.ChartAreas[0].AxisY.Minimum = lo;
                        DataCntrlsChart.ChartAreas[0].AxisY.Maximum = hi;
                        DataCntrlsChart.ChartAreas[0].AxisY2.Minimum = lo;
                        DataCntrlsChart.ChartAreas[0].AxisY2.Maximum = hi;
                        // The label format follows the chosen range through ChrtLabelFormat.
                        DataCntrlsChart.ChartAreas[0].AxisY.LabelStyle.Format = ChrtLabelFormat(lo, hi);
                        if (tabTopLevel.SelectedIndex == 11)
                        {
                            chChartOnly.ChartAreas[0].AxisY.Minimum = DataCntrlsChart.ChartAreas[0].AxisY.Minimum;
                            chChartOnly.ChartAreas[0].AxisY.Maximum = DataCntrlsChart.ChartAreas[0].AxisY.Maximum;
                            chChartOnly.ChartAreas[0].AxisY.LabelStyle.Format = DataCntrlsChart.ChartAreas[0].AxisY.LabelStyle.Format;
                        }
                    }
                    // curval starts at 0 on each tick and stays 0 when the selected list is empty.
                    curval = 0;
                    // Probe selector index 2 chooses probe 2, and any other index chooses probe 1.
                    // Components 0 to 2 are the latest X, Y or Z. Components 3 and 4 are the
                    // magnitude sqrt(x² + y² + z²), so (3, 4, 0) gives 5. curval holds the
                    // current reading.
                    if (cboDataCntrlsSelProbe.SelectedIndex != 2)
                    {
                        switch (cboDataCntrlsSelComp.SelectedIndex)
                        {
                            case 0:
                            default:
                                if (Probe1FieldX.Count > 0) { curval = (float)Probe1FieldX[Probe1FieldX.Count - 1]; }
                                break;
                            case 1:
                                if (Probe1FieldY.Count > 0) { curval = (float)Probe1FieldY[Probe1FieldY.Count - 1]; }
                                break;
                            case 2:
                                if (Probe1FieldZ.Count > 0) { curval = (float)Probe1FieldZ[Probe1FieldZ.Count - 1]; }
                                break;
                            case 3:
                                // The magnitude needs all three lists to be non-empty. Otherwise
                                // curval stays 0.
                                if (Probe1FieldX.Count > 0 && Probe1FieldY.Count > 0 && Probe1FieldZ.Count > 0)
                                {
                                    curval = (float)Probe1FieldX[Probe1FieldX.Count - 1] * (float)Probe1FieldX[Probe1FieldX.Count - 1];
                                    curval += (float)Probe1FieldY[Probe1FieldY.Count - 1] * (float)Probe1FieldY[Probe1FieldY.Count - 1];
                                    curval += (float)Probe1FieldZ[Probe1FieldZ.Count - 1] * (float)Probe1FieldZ[Probe1FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                            case 4:
                                if (Probe1FieldX.Count > 0 && Probe1FieldY.Count > 0 && Probe1FieldZ.Count > 0)
                                {
                                    curval = (float)Probe1FieldX[Probe1FieldX.Count - 1] * (float)Probe1FieldX[Probe1FieldX.Count - 1];
                                    curval += (float)Probe1FieldY[Probe1FieldY.Count - 1] * (float)Probe1FieldY[Probe1FieldY.Count - 1];
                                    curval += (float)Probe1FieldZ[Probe1FieldZ.Count - 1] * (float)Probe1FieldZ[Probe1FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                        }

                    }
                    else
                    {
                        switch (cboDataCntrlsSelComp.SelectedIndex)
                        {
                            case 0:
                            default:
                                if (Probe2FieldX.Count > 0) { curval = (float)Probe2FieldX[Probe2FieldX.Count - 1]; }
                                break;
                            case 1:
                                if (Probe2FieldY.Count > 0) { curval = (float)Probe2FieldY[Probe2FieldY.Count - 1]; }
                                break;
                            case 2:
                                if (Probe2FieldZ.Count > 0) { curval = (float)Probe2FieldZ[Probe2FieldZ.Count - 1]; }
                                break;
                            case 3:
                                if (Probe2FieldX.Count > 0 && Probe2FieldY.Count > 0 && Probe2FieldZ.Count > 0)
                                {
                                    curval = (float)Probe2FieldX[Probe2FieldX.Count - 1] * (float)Probe2FieldX[Probe2FieldX.Count - 1];
                                    curval += (float)Probe2FieldY[Probe2FieldY.Count - 1] * (float)Probe2FieldY[Probe2FieldY.Count - 1];
                                    curval += (float)Probe2FieldZ[Probe2FieldZ.Count - 1] * (float)Probe2FieldZ[Probe2FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                            case 4:
                                if (Probe2FieldX.Count > 0 && Probe2FieldY.Count > 0 && Probe2FieldZ.Count > 0)
                                {
                                    curval = (float)Probe2FieldX[Probe2FieldX.Count - 1] * (float)Probe2FieldX[Probe2FieldX.Count - 1];
                                    curval += (float)Probe2FieldY[Probe2FieldY.Count - 1] * (float)Probe2FieldY[Probe2FieldY.Count - 1];
                                    curval += (float)Probe2FieldZ[Probe2FieldZ.Count - 1] * (float)Probe2FieldZ[Probe2FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                        }
                    }
                    // The gauge is drawn before ScaleMax and ScaleMin are set below, so a range
                    // change shows on the next tick's drawing.
                    DataCntrlsGauge.Value = curval;
                    DataCntrlsGauge.DrawGauge();
                    pbDataCntrlsGauge.Image = DataCntrlsGauge.bmp;
                    // Index 0, and any index without a case, uses GUIProbe.MeterRng as full scale.
                    // The other indices give fixed full scales from 0.1 to 70000. Only the 30000
                    // range uses 7 major ticks instead of 11.
                    switch (cbDataCntrlsAGRange.SelectedIndex)
                    {
                        case 0:
                        default:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = GUIProbe.MeterRng;
                            break;
                        case 1:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 0.1f;
                            break;
                        case 2:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 1f;
                            break;
                        case 3:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 10f;
                            break;
                        case 4:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 100f;
                            break;
                        case 5:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 1000f;
                            break;
                        case 6:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 10000f;
                            break;
                        case 7:
                            DataCntrlsGauge.MajTickNum = 7; scaleMax = 30000f;
                            break;
                        case 8:
                            DataCntrlsGauge.MajTickNum = 11; scaleMax = 70000f;
                            break;
                    }
                    DataCntrlsGauge.ScaleMax = scaleMax;
                    // Components 3 and 4 are magnitudes and never negative, so the scale runs from
                    // 0 to max in blue. Signed components get a symmetric scale from -max to max,
                    // with coral and green arcs.
                    if (cboDataCntrlsSelComp.SelectedIndex > 2)
                    {
                        DataCntrlsGauge.ScaleMin = 0;
                        DataCntrlsGauge.RangeArcColor1 = Color.LightBlue;
                        DataCntrlsGauge.RangeArcColor2 = Color.LightBlue;
                    }
                    else
                    {
                        DataCntrlsGauge.ScaleMin = -scaleMax;
                        DataCntrlsGauge.RangeArcColor1 = Color.LightCoral;
                        DataCntrlsGauge.RangeArcColor2 = Color.LightGreen;
                    }
                }
                // Analog gauge tab. Opening it stops digital meter statistics.
                if (tabTopLevel.SelectedIndex == 15)
                {
                    bDM1Stats = false;
                    btnDM1Stats.BackColor = Color.DarkTurquoise;
                    // Same range table as the data-controls gauge.
                    switch (cbAG1Range.SelectedIndex)
                    {
                        case 0:
                        default:
                            AnalogGauge1.MajTickNum = 11; scaleMax = GUIProbe.MeterRng;
                            break;
                        case 1:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 0.1f;
                            break;
                        case 2:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 1f;
                            break;
                        case 3:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 10f;
                            break;
                        case 4:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 100f;
                            break;
                        case 5:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 1000f;
                            break;
                        case 6:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 10000f;
                            break;
                        case 7:
                            AnalogGauge1.MajTickNum = 7; scaleMax = 30000f;
                            break;
                        case 8:
                            AnalogGauge1.MajTickNum = 11; scaleMax = 70000f;
                            break;
                    }
                    // Here only axis index 3 is a magnitude. Any other index without a case falls
                    // back to X.
                    if (cbAG1Probe.SelectedIndex != 2)
                    {
                        switch (cbAG1Axis.SelectedIndex)
                        {
                            case 0:
                            default:
                                if (Probe1FieldX.Count > 0) { curval = (float)Probe1FieldX[Probe1FieldX.Count - 1]; }
                                break;
                            case 1:
                                if (Probe1FieldY.Count > 0) { curval = (float)Probe1FieldY[Probe1FieldY.Count - 1]; }
                                break;
                            case 2:
                                if (Probe1FieldZ.Count > 0) { curval = (float)Probe1FieldZ[Probe1FieldZ.Count - 1]; }
                                break;
                            case 3:
                                if (Probe1FieldX.Count > 0 && Probe1FieldY.Count > 0 && Probe1FieldZ.Count > 0)
                                {
                                    curval = (float)Probe1FieldX[Probe1FieldX.Count - 1] * (float)Probe1FieldX[Probe1FieldX.Count - 1];
                                    curval += (float)Probe1FieldY[Probe1FieldY.Count - 1] * (float)Probe1FieldY[Probe1FieldY.Count - 1];
                                    curval += (float)Probe1FieldZ[Probe1FieldZ.Count - 1] * (float)Probe1FieldZ[Probe1FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (cbAG1Axis.SelectedIndex)
                        {
                            case 0:
                            default:
                                if (Probe2FieldX.Count > 0) { curval = (float)Probe2FieldX[Probe2FieldX.Count - 1]; }
                                break;
                            case 1:
                                if (Probe2FieldY.Count > 0) { curval = (float)Probe2FieldY[Probe2FieldY.Count - 1]; }
                                break;
                            case 2:
                                if (Probe2FieldZ.Count > 0) { curval = (float)Probe2FieldZ[Probe2FieldZ.Count - 1]; }
                                break;
                            case 3:
                                if (Probe2FieldX.Count > 0 && Probe2FieldY.Count > 0 && Probe2FieldZ.Count > 0)
                                {
                                    curval = (float)Probe2FieldX[Probe2FieldX.Count - 1] * (float)Probe2FieldX[Probe2FieldX.Count - 1];
                                    curval += (float)Probe2FieldY[Probe2FieldY.Count - 1] * (float)Probe2FieldY[Probe2FieldY.Count - 1];
                                    curval += (float)Probe2FieldZ[Probe2FieldZ.Count - 1] * (float)Probe2FieldZ[Probe2FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                        }
                    }
                    // As above, the gauge is drawn before its new scale is applied.
                    AnalogGauge1.Value = curval;
                    AnalogGauge1.DrawGauge();
                    pbAnalogGauge1.Image = AnalogGauge1.bmp;
                    AnalogGauge1.ScaleMax = scaleMax;
                    // Only the magnitude axis gets the 0-based scale.
                    if (cbAG1Axis.SelectedIndex == 3)
                    {
                        AnalogGauge1.ScaleMin = 0;
                        AnalogGauge1.RangeArcColor1 = Color.LightBlue;
                        AnalogGauge1.RangeArcColor2 = Color.LightBlue;
                    }
                    else
                    {
                        AnalogGauge1.ScaleMin = -scaleMax;
                        AnalogGauge1.RangeArcColor1 = Color.LightCoral;
                        AnalogGauge1.RangeArcColor2 = Color.LightGreen;
                    }
                    // The meter shows probe and axis names at the top, the reading rounded through
                    // Number5Digits in the centre, and the LPF state at the bottom right.
                    AnG1DigMeter.txtTopLeft = cbAG1Probe.Text;
                    AnG1DigMeter.txtTopRight = cbAG1Axis.Text;
                    AnG1DigMeter.txtCnter = Number5Digits(curval);
                    if (bLPF) { AnG1DigMeter.txtBotRight = "LPF On"; }
                    else { AnG1DigMeter.txtBotRight = "LPF Off"; }
                    AnG1DigMeter.Draw();
                    pbAnG1DigMeter.Image = AnG1DigMeter.bmp;
                }
                // Digital meter on the data-controls tab. Showing it also stops the statistics.
                if (tabTopLevel.SelectedIndex == 2)
                {
                    bDM1Stats = false;
                    btnDM1Stats.BackColor = Color.DarkTurquoise;
                    // Component 4 shows the latest X, Y and Z on three lines instead of a single
                    // value.
                    if (cboDataCntrlsSelComp.SelectedIndex == 4)
                    {
                        // Here any probe index below 2 selects probe 1.
                        if (cboDataCntrlsSelProbe.SelectedIndex < 2)
                        {
                            // A non-empty Z list is the only condition checked before all three
                            // values are shown.
                            if (Probe1FieldZ.Count > 0) { DataCntrlMeter.txtTopCntr = Number5Digits((float)Probe1FieldX[Probe1FieldX.Count - 1]); DataCntrlMeter.txtCnter = Number5Digits((float)Probe1FieldY[Probe1FieldY.Count - 1]); DataCntrlMeter.txtBotCntr = Number5Digits((float)Probe1FieldZ[Probe1FieldZ.Count - 1]); }
                            else { DataCntrlMeter.txtTopCntr = ""; DataCntrlMeter.txtCnter = "0.00000"; DataCntrlMeter.txtBotCntr = ""; }
                        }
                        else
                        {
                            if (Probe2FieldZ.Count > 0) { DataCntrlMeter.txtTopCntr = Number5Digits((float)Probe2FieldX[Probe2FieldX.Count - 1]); DataCntrlMeter.txtCnter = Number5Digits((float)Probe2FieldY[Probe2FieldY.Count - 1]); DataCntrlMeter.txtBotCntr = Number5Digits((float)Probe2FieldZ[Probe2FieldZ.Count - 1]); }
                            else { DataCntrlMeter.txtTopCntr = ""; DataCntrlMeter.txtCnter = "0.00000"; DataCntrlMeter.txtBotCntr = ""; }
                        }

                    }
                    else
                    { DataCntrlMeter.txtTopCntr = "";
                    // Single-value display uses the curval computed for tabs 2 and 11 above.
                    DataCntrlMeter.txtCnter = Number5Digits(curval); DataCntrlMeter.txtBotCntr = "";
                    }
                    DataCntrlMeter.txtTopLeft = cboDataCntrlsSelProbe.Text; DataCntrlMeter.txtTopRight = cboDataCntrlsSelComp.Text;
                    if (bLPF) { DataCntrlMeter.txtBotRight = "LPF On"; }
                    else { DataCntrlMeter.txtBotRight = "LPF Off"; }
                    DataCntrlMeter.Draw();
                    pbDataCntrlsDigMeter.Image = DataCntrlMeter.bmp;
                }
                // Digital meter tab. Axis 4 falls through to X for curval, and that value is what
                // the statistics below accumulate.
                if (tabTopLevel.SelectedIndex == 17)
                {
                    // The probe choice follows the same rule as the data-controls gauge: index 2
                    // is probe 2, anything else is probe 1.
                    if(cbDigMeter1Probe.SelectedIndex != 2)
                    {
                        switch (cbDigMeter1Axis.SelectedIndex)
                        {
                            case 0:
                            case 4:
                            default:
                                if (Probe1FieldX.Count > 0) { curval = (float)Probe1FieldX[Probe1FieldX.Count - 1]; }
                                break;
                            case 1:
                                if (Probe1FieldY.Count > 0) { curval = (float)Probe1FieldY[Probe1FieldY.Count - 1]; }
                                break;
                            case 2:
                                if (Probe1FieldZ.Count > 0) { curval = (float)Probe1FieldZ[Probe1FieldZ.Count - 1]; }
                                break;
                            case 3:
                                if (Probe1FieldX.Count > 0 && Probe1FieldY.Count > 0 && Probe1FieldZ.Count > 0)
                                {
                                    curval = (float)Probe1FieldX[Probe1FieldX.Count - 1] * (float)Probe1FieldX[Probe1FieldX.Count - 1];
                                    curval += (float)Probe1FieldY[Probe1FieldY.Count - 1] * (float)Probe1FieldY[Probe1FieldY.Count - 1];
                                    curval += (float)Probe1FieldZ[Probe1FieldZ.Count - 1] * (float)Probe1FieldZ[Probe1FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (cbDigMeter1Axis.SelectedIndex)
                        {
                            case 0:
                            case 4:
                            default:
                                if (Probe2FieldX.Count > 0) { curval = (float)Probe2FieldX[Probe2FieldX.Count - 1]; }
                                break;
                            case 1:
                                if (Probe2FieldY.Count > 0) { curval = (float)Probe2FieldY[Probe2FieldY.Count - 1]; }
                                break;
                            case 2:
                                if (Probe2FieldZ.Count > 0) { curval = (float)Probe2FieldZ[Probe2FieldZ.Count - 1]; }
                                break;
                            case 3:
                                if (Probe2FieldX.Count > 0 && Probe2FieldY.Count > 0 && Probe2FieldZ.Count > 0)
                                {
                                    curval = (float)Probe2FieldX[Probe2FieldX.Count - 1] * (float)Probe2FieldX[Probe2FieldX.Count - 1];
                                    curval += (float)Probe2FieldY[Probe2FieldY.Count - 1] * (float)Probe2FieldY[Probe2FieldY.Count - 1];
                                    curval += (float)Probe2FieldZ[Probe2FieldZ.Count - 1] * (float)Probe2FieldZ[Probe2FieldZ.Count - 1];
                                    curval = (float)Math.Sqrt(curval);
                                }
                                break;
                        }
                    }
                    DigMeter1.txtTopLeft = cbDigMeter1Probe.Text; DigMeter1.txtTopRight = cbDigMeter1Axis.Text;
                    // Axis 4 shows X, Y and Z on three lines. Every other axis shows curval alone.
                    if (cbDigMeter1Axis.SelectedIndex != 4)
                    {
                        DigMeter1.txtTopCntr = "";
                        DigMeter1.txtCnter = Number5Digits(curval);
                        DigMeter1.txtBotCntr = "";
                    }
                    else
                    {
                        // Within that three-line case, probe indices below 2 select probe 1.
                        if (cbDigMeter1Probe.SelectedIndex < 2)
                        {
                            if (Probe1FieldZ.Count > 0) { DigMeter1.txtTopCntr = Number5Digits((float)Probe1FieldX[Probe1FieldX.Count - 1]); DigMeter1.txtCnter = Number5Digits((float)Probe1FieldY[Probe1FieldY.Count - 1]); DigMeter1.txtBotCntr = Number5Digits((float)Probe1FieldZ[Probe1FieldZ.Count - 1]); }
                            else { DigMeter1.txtCnter = "0.00000"; DigMeter1.txtTopCntr = ""; DigMeter1.txtBotCntr = ""; }
                        }
                        else
                        {
                            if (Probe2FieldZ.Count > 0) { DigMeter1.txtTopCntr = Number5Digits((float)Probe2FieldX[Probe2FieldX.Count - 1]); DigMeter1.txtCnter = Number5Digits((float)Probe2FieldY[Probe2FieldY.Count - 1]); DigMeter1.txtBotCntr = Number5Digits((float)Probe2FieldZ[Probe2FieldZ.Count - 1]); }
                            else { DigMeter1.txtCnter = "0.00000"; DigMeter1.txtTopCntr = ""; DigMeter1.txtBotCntr = ""; }
                        }
                    }
                    if (bLPF) { DigMeter1.txtBotRight = "LPF On"; }
                    else { DigMeter1.txtBotRight = "LPF Off"; }
                    DigMeter1.Draw();
                    pbDigitalMeter1.Image = DigMeter1.bmp;
                    // Statistics build up only while bDM1Stats is set. Visiting tabs 2, 11 or 15
                    // clears the flag, which stops accumulation.
                    if (bDM1Stats)
                    {
                        try
                        {
                            // DM1Max and DM1Min start from whatever values they held when the
                            // statistics began.
                            if (DM1Max < curval) { DM1Max = curval; }
                            if (DM1Min > curval) { DM1Min = curval; }
                            // DMCount is incremented first, so the formulas below use n including
                            // the new reading.
                            DMCount++;
                            // Running RMS: the previous sum of squares is rebuilt as RMS² × (n −
                            // 1), x² is added, the sum is divided by n, and the square root taken.
                            // Example: previous RMS 3 with n now 2 and x = 4 gives (9 + 16) / 2 =
                            // 12.5, so RMS ≈ 3.536.
                            RMS = DM1RMS; RMS = RMS * RMS * (DMCount - 1); RMS = RMS + curval * curval; RMS /= DMCount;
                            DM1RMS = (float)Math.Sqrt(RMS);
                            // Ave keeps the previous mean, because the deviation product below
                            // needs both the old and the new mean.
                            Ave = DM1Avg;
                            // Incremental mean. Example: an old mean of 3, n = 2 and x = 4 gives 3
                            // × 1 / 2 + 4 / 2 = 3.5. For the first reading n = 1, so the old mean
                            // is multiplied by 0 and drops out.
                            DM1Avg = DM1Avg * (DMCount - 1) / DMCount + curval / DMCount;
                            // Running population standard deviation: M2 = σ² × (n − 1) + (x − new
                            // mean)(x − old mean), and σ = sqrt(M2 / n). For readings 3 then 4:
                            // after 3, σ = 0. After 4, M2 = 0 + (0.5)(1) = 0.5, so σ = sqrt(0.25)
                            // = 0.5.
                            RMS = DM1StDev * DM1StDev * (DMCount - 1);
                            RMS = RMS + (curval - DM1Avg) * (curval - Ave);
                            DM1StDev = (float)Math.Sqrt(RMS / DMCount);
                            // DM1dt is the elapsed time from DM1Time0 to the selected probe's
                            // latest time stamp. Index 2 uses probe 2, and every other index uses
                            // probe 1.
                            switch (cbDigMeter1Probe.SelectedIndex)
                            {
                                case 1:
                                    if (Probe1Times.Count > 0)
                                    {
                                        DM1dt = (float)Probe1Times[Probe1Times.Count - 1] - DM1Time0;
                                    }
                                    break;
                                case 2:
                                    if (Probe2Times.Count > 0)
                                    {
                                        DM1dt = (float)Probe2Times[Probe2Times.Count - 1] - DM1Time0;
                                    }
                                    break;
                                default:
                                    if (Probe1Times.Count > 0)
                                    {
                                        DM1dt = (float)Probe1Times[Probe1Times.Count - 1] - DM1Time0;
                                    }
                                    break;

                            }

                            // Values are written with default float formatting, not Number5Digits.
                            txtDM1Avg.Text = DM1Avg.ToString();
                            txtDM1Max.Text = DM1Max.ToString();
                            txtDM1Min.Text = DM1Min.ToString();
                            txtDM1RMS.Text = DM1RMS.ToString();
                            txtDM1dt.Text = DM1dt.ToString();
                            txtDM1StDev.Text = DM1StDev.ToString();
                        }
                        catch {
                        }
                    }
                    else
                    {
                        // When statistics are off, every statistics box shows N/A.
                        txtDM1Avg.Text = "N/A";
                        txtDM1Max.Text = "N/A";
                        txtDM1Min.Text = "N/A";
                        txtDM1RMS.Text = "N/A";
                        txtDM1StDev.Text = "N/A";
                        txtDM1dt.Text = "N/A";
                    }
                
                }

            }
            
             
        }//GUITimer_Tick
        
      
        

    }
}
