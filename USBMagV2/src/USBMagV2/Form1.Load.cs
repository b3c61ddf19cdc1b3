/*
 * Prepares the main form when it loads. It reads the product name and version, attaches the timer
 * handlers and their intervals, and sets axis titles by language. It then styles the live chart,
 * the full-size chart and the calibration chart, and sets the starting button colours, port
 * controls and meters. On every tick, the parse timer passes buffered text from each open port to
 * its parser, unless calibration mode is on. The checkboxes keep the six traces in step on both
 * charts, and the label-format helper adds decimal places as an axis span narrows.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;

namespace USBMagV2
{
    public partial class Form1 : Form
    {
        //handlers
        private void Form1_Load(object sender, EventArgs e)
        {
            // If reading the assembly name fails, fixed placeholder values are used and a message
            // box is shown, so the rest of the load still runs.
            try
            {
                strProdName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
                strProdVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch
            {
                strProdName = "USBMag";
                strProdVersion = "x.x.x.x";
                MessageBox.Show("unable to get assembly info");
            }

            // Each handler is attached here once; attaching it a second time would make it run
            // twice per tick. Intervals are in milliseconds: parsing and CLTimer every 10 ms,
            // calibration every 100 ms, and the GUI every 151 ms.
            ParseDataTimer.Tick += ParseDataTimer_Tick;
            ParseDataTimer.Interval = 10;
            GUITimer.Tick += GUITimer_Tick;
            GUITimer.Interval = 151;
            CalTimer.Tick += CalTimer_Tick;
            CalTimer.Interval = 100;
            CLTimer.Tick += CLTimer_Tick;
            CLTimer.Interval = 10;
            // Under Mono nothing raises the ports' DataReceived handlers without this.
            MonoSerialEvents.Start(SerialPort1, SerialPort2);

            // Only the English branch sets the calibration chart titles; other languages take the
            // time title from resources and leave the calibration chart axes untitled. For the Y
            // title, an iSetProbeAC of 0 picks the plain field key and any other value picks the
            // AC key.
            if (lng == "en")
            {
                DataCntrlsChart.ChartAreas[0].AxisX.Title = "Time (s)";
                if (iSetProbeAC == 0) DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe");
                else DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe_AC");
                CalChart.ChartAreas[0].AxisX.Title = "Data Point";
                CalChart.ChartAreas[0].AxisY.Title = "Voltage";
            }
            else
            {
                DataCntrlsChart.ChartAreas[0].AxisX.Title = GetResourceString("Time_s");
                if (iSetProbeAC == 0) DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe");
                else DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe_AC");
            }

            // The Y axis reuses the X axis Font objects, so both axes always share one title font
            // and one label font.
            DataCntrlsChart.ChartAreas[0].AxisX.TitleFont = new Font("Arial", 11, FontStyle.Bold);  
            DataCntrlsChart.ChartAreas[0].AxisY.TitleFont = DataCntrlsChart.ChartAreas[0].AxisX.TitleFont;
            DataCntrlsChart.ChartAreas[0].AxisX.LabelStyle.Font = new Font("Arial", 9, FontStyle.Bold);
            DataCntrlsChart.ChartAreas[0].AxisY.LabelStyle.Font = DataCntrlsChart.ChartAreas[0].AxisX.LabelStyle.Font;
            // The "{0}" format rounds X labels to whole numbers, for example 12.6 shows as 13.
            DataCntrlsChart.ChartAreas[0].AxisX.LabelStyle.Format = "{0}";
            DataCntrlsChart.ChartAreas[0].AxisX.LineWidth = 2;
            DataCntrlsChart.ChartAreas[0].AxisY.LineWidth = 2;
            DataCntrlsChart.ChartAreas[0].AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            DataCntrlsChart.ChartAreas[0].AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;

            // The secondary axes are switched on without labels, grid or ticks, so they only draw
            // a 2-pixel line on the top and right edges and close the plot into a frame.
            DataCntrlsChart.ChartAreas[0].AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            DataCntrlsChart.ChartAreas[0].AxisX2.LineWidth = 2;
            DataCntrlsChart.ChartAreas[0].AxisX2.LabelStyle.Enabled = false;
            DataCntrlsChart.ChartAreas[0].AxisX2.MajorGrid.Enabled = false;
            DataCntrlsChart.ChartAreas[0].AxisX2.MajorTickMark.Enabled = false;

            DataCntrlsChart.ChartAreas[0].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            DataCntrlsChart.ChartAreas[0].AxisY2.LineWidth = 2;
            DataCntrlsChart.ChartAreas[0].AxisY2.LabelStyle.Enabled = false;
            DataCntrlsChart.ChartAreas[0].AxisY2.MajorGrid.Enabled = false;
            DataCntrlsChart.ChartAreas[0].AxisY2.MajorTickMark.Enabled = false;

            // The series index order matches SelectChartSeries: 0 to 2 follow the X1, Y1 and Z1
            // checkboxes, and 3 to 5 follow X2, Y2 and Z2. The same colours are repeated on the
            // full-size chart, so a trace looks alike on both charts.
            DataCntrlsChart.Series[0].Enabled = true;
            DataCntrlsChart.Series[0].BorderWidth = 2;
            DataCntrlsChart.Series[0].Points.Clear();
            DataCntrlsChart.Series[0].Color = System.Drawing.Color.Red;

            DataCntrlsChart.Series[1].Enabled = true;
            DataCntrlsChart.Series[1].BorderWidth = 2;
            DataCntrlsChart.Series[1].Points.Clear();
            DataCntrlsChart.Series[1].Color = System.Drawing.Color.Blue;

            DataCntrlsChart.Series[2].Enabled = true;
            DataCntrlsChart.Series[2].BorderWidth = 2;
            DataCntrlsChart.Series[2].Points.Clear();
            DataCntrlsChart.Series[2].Color = System.Drawing.Color.Green;

            DataCntrlsChart.Series[3].Enabled = true;
            DataCntrlsChart.Series[3].BorderWidth = 2;
            DataCntrlsChart.Series[3].Points.Clear();
            DataCntrlsChart.Series[3].Color = System.Drawing.Color.DarkOrange;

            DataCntrlsChart.Series[4].Enabled = true;
            DataCntrlsChart.Series[4].BorderWidth = 2;
            DataCntrlsChart.Series[4].Points.Clear();
            DataCntrlsChart.Series[4].Color = System.Drawing.Color.DarkTurquoise;

            DataCntrlsChart.Series[5].Enabled = true;
            DataCntrlsChart.Series[5].BorderWidth = 2;
            DataCntrlsChart.Series[5].Points.Clear();
            DataCntrlsChart.Series[5].Color = System.Drawing.Color.DarkGreen;

            // On the full-size chart, series 0 to 2 are drawn 3 pixels wide, while series 3 to 5
            // stay at 2 pixels.
            chChartOnly.Series[0].Enabled = true;
            chChartOnly.Series[0].BorderWidth = 3;
            chChartOnly.Series[0].Points.Clear();
            chChartOnly.Series[0].Color = System.Drawing.Color.Red;

            chChartOnly.Series[1].Enabled = true;
            chChartOnly.Series[1].BorderWidth = 3;
            chChartOnly.Series[1].Points.Clear();
            chChartOnly.Series[1].Color = System.Drawing.Color.Blue;

            chChartOnly.Series[2].Enabled = true;
            chChartOnly.Series[2].BorderWidth = 3;
            chChartOnly.Series[2].Points.Clear();
            chChartOnly.Series[2].Color = System.Drawing.Color.Green;

            chChartOnly.Series[3].Enabled = true;
            chChartOnly.Series[3].BorderWidth = 2;
            chChartOnly.Series[3].Points.Clear();
            chChartOnly.Series[3].Color = System.Drawing.Color.DarkOrange;

            chChartOnly.Series[4].Enabled = true;
            chChartOnly.Series[4].BorderWidth = 2;
            chChartOnly.Series[4].Points.Clear();
            chChartOnly.Series[4].Color = System.Drawing.Color.DarkTurquoise;

            chChartOnly.Series[5].Enabled = true;
            chChartOnly.Series[5].BorderWidth = 2;
            chChartOnly.Series[5].Points.Clear();
            chChartOnly.Series[5].Color = System.Drawing.Color.DarkGreen;

            CalChart.ChartAreas[0].AxisX.LabelStyle.Format = "{0}";
            CalChart.ChartAreas[0].AxisX.LineWidth = 2;
            CalChart.ChartAreas[0].AxisY.LineWidth = 2;
            CalChart.ChartAreas[0].AxisX.MajorGrid.LineColor = System.Drawing.Color.LightGray;
            CalChart.ChartAreas[0].AxisY.MajorGrid.LineColor = System.Drawing.Color.LightGray;

            CalChart.ChartAreas[0].AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            CalChart.ChartAreas[0].AxisX2.LineWidth = 2;
            CalChart.ChartAreas[0].AxisX2.LabelStyle.Enabled = false;
            CalChart.ChartAreas[0].AxisX2.MajorGrid.Enabled = false;
            CalChart.ChartAreas[0].AxisX2.MajorTickMark.Enabled = false;

            CalChart.ChartAreas[0].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            CalChart.ChartAreas[0].AxisY2.LineWidth = 2;
            CalChart.ChartAreas[0].AxisY2.LabelStyle.Enabled = false;
            CalChart.ChartAreas[0].AxisY2.MajorGrid.Enabled = false;
            CalChart.ChartAreas[0].AxisY2.MajorTickMark.Enabled = false;

            // The calibration chart uses only its first series.
            CalChart.Series[0].Enabled = true;
            CalChart.Series[0].BorderWidth = 3;
            CalChart.Series[0].Points.Clear();
            CalChart.Series[0].Color = System.Drawing.Color.Red;

            // The full-size chart uses larger fonts than the live chart (16 and 14 against 11 and
            // 9).
            chChartOnly.ChartAreas[0].AxisX.TitleFont = new Font("Arial", 16, FontStyle.Bold);
            chChartOnly.ChartAreas[0].AxisY.TitleFont = chChartOnly.ChartAreas[0].AxisX.TitleFont;
            chChartOnly.ChartAreas[0].AxisX.LabelStyle.Font = new Font("Arial", 14, FontStyle.Bold);
            chChartOnly.ChartAreas[0].AxisY.LabelStyle.Font = chChartOnly.ChartAreas[0].AxisX.LabelStyle.Font;
            chChartOnly.ChartAreas[0].AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chChartOnly.ChartAreas[0].AxisX2.LineWidth = 2;
            chChartOnly.ChartAreas[0].AxisX2.LabelStyle.Enabled = false;
            chChartOnly.ChartAreas[0].AxisX2.MajorGrid.Enabled = false;
            chChartOnly.ChartAreas[0].AxisX2.MajorTickMark.Enabled = false;

            chChartOnly.ChartAreas[0].AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            chChartOnly.ChartAreas[0].AxisY2.LineWidth = 2;
            chChartOnly.ChartAreas[0].AxisY2.LabelStyle.Enabled = false;
            chChartOnly.ChartAreas[0].AxisY2.MajorGrid.Enabled = false;
            chChartOnly.ChartAreas[0].AxisY2.MajorTickMark.Enabled = false;

            // LightGreen marks the starting choice in each button group: continuous trigger and
            // autoscale on, for both charts. This matches bManTrigger being cleared at the end of
            // this method.
            btnDataCntrlsRelOff.BackColor = System.Drawing.Color.DarkTurquoise;
            // The meter labels below copy these Text values, so the combo boxes must be set before
            // the meters.
            cboDataCntrlsSelProbe.Text = "Default";
            cboDataCntrlsSelProbe.SelectedIndex = 0;
            cboDataCntrlsSelComp.Text = "X";
            cboDataCntrlsSelComp.SelectedIndex = 0;

            btnDataCntrlsManTrig.BackColor = System.Drawing.Color.DarkTurquoise;
            btnDataCntrlsConTrig.BackColor = System.Drawing.Color.LightGreen;
            btnDataCntrolsAutoScaleOn.BackColor = System.Drawing.Color.LightGreen;
            btnDataCntrolsAutoScaleOnce.BackColor = System.Drawing.Color.DarkTurquoise;
            btnDataCntrolsAutoScaleOff.BackColor = System.Drawing.Color.DarkTurquoise;
            btnChartAutoscaleOff.BackColor = System.Drawing.Color.DarkTurquoise;
            btnChartAutoscaleOn.BackColor = System.Drawing.Color.LightGreen;
            btnChartAutoscaleOnce.BackColor = System.Drawing.Color.DarkTurquoise;

            // At start only port 1 can be chosen and opened; every port 2 control stays disabled.
            btnOpen1.Enabled = true;
            btnClose1.Enabled = false;
            cboPort1.Enabled = true;
            btnOpen2.Enabled = false;
            btnClose2.Enabled = false;
            cboPort2.Enabled = false;

            // Each meter gets its top-left and top-right labels from the probe and component combo
            // boxes before its resize call runs.
            DataCntrlsGaugeResize();
            AnalogGauge1Resize();
            DataCntrlMeter.txtTopLeft = cboDataCntrlsSelProbe.Text;
            DataCntrlMeter.txtTopRight = cboDataCntrlsSelComp.Text;
            DataCntrlsMeterResize();
            AnG1DigMeter.txtTopLeft = cboDataCntrlsSelProbe.Text;
            AnG1DigMeter.txtTopRight = cboDataCntrlsSelComp.Text;
            AnG1DigMeterResize();
            DigMeter1.txtTopLeft = cboDataCntrlsSelProbe.Text;
            DigMeter1.txtTopRight = cboDataCntrlsSelComp.Text;
            DigMeter1Resize();
            SetCntlText();

            // Clears the manual-trigger state so that loading ends in continuous mode.
            tman = 0;
            bManTrigger = false;
        }

        private void ParseDataTimer_Tick(object sender, EventArgs e)
        {
            // In calibration mode nothing is parsed on this tick, and the buffers are left as they
            // are. Each port has its own try, so a parse failure on port 1 does not stop port 2.
            // On a failure the port's buffer is emptied and an error line is written, so the next
            // tick does not parse the same text again.
            if (!bCalMode)
            {
                try { if (SerialPort1.IsOpen) sp1_parse(); }
                catch { SetText("#1:  Parser error\r\n"); SP1Buf = ""; }
                try { if (SerialPort2.IsOpen) sp2_parse(); }
                catch { SetText("#2:  Parser error\r\n"); SP2Buf = ""; }
            }
        }

        //methods
        private void SelectChartSeries()
        {
            // Each checkbox drives the same series index on both charts, so hiding a trace hides
            // it everywhere.
            DataCntrlsChart.Series[0].Enabled = cbDispX1.Checked;
            DataCntrlsChart.Series[1].Enabled = cbDispY1.Checked;
            DataCntrlsChart.Series[2].Enabled = cbDispZ1.Checked;
            DataCntrlsChart.Series[3].Enabled = cbDispX2.Checked;
            DataCntrlsChart.Series[4].Enabled = cbDispY2.Checked;
            DataCntrlsChart.Series[5].Enabled = cbDispZ2.Checked;
            chChartOnly.Series[0].Enabled = cbDispX1.Checked;
            chChartOnly.Series[1].Enabled = cbDispY1.Checked;
            chChartOnly.Series[2].Enabled = cbDispZ1.Checked;
            chChartOnly.Series[3].Enabled = cbDispX2.Checked;
            chChartOnly.Series[4].Enabled = cbDispY2.Checked;
            chChartOnly.Series[5].Enabled = cbDispZ2.Checked;
        }

        /// <summary>
        /// Chooses more decimal places as the span from low to high gets smaller. For example, low
        /// 2 and high 7.5 give a delta of 5.5, which gives "{0.#}", and a delta of 0.05 gives
        /// "{0.###}". A delta of 10 or more keeps "{#}", which shows whole numbers and shows zero
        /// as an empty label. A delta of exactly 1 gives "{0.##}". A zero or negative delta falls
        /// through to "{0.#####}".
        /// </summary>
        public string ChrtLabelFormat(float low, float high)
        {
            string fmt = "{#}";
            float delta = high - low;

            if (delta < 10.0f && delta > 1.0f) fmt = "{0.#}";
            else if (delta <= 1.0f && delta > 0.1f) fmt = "{0.##}";
            else if (delta <= 0.1f && delta > 0.01f) fmt = "{0.###}";
            else if (delta <= 0.01f && delta > 0.001f) fmt = "{0.####}";
            else if (delta <= 0.001f) fmt = "{0.#####}";
            return fmt;
        }
    }
}
