using System;
using System.Collections;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using USBMagV2;
using Xunit;

// Open/close, Continue, live data, meter statistics, pause/trigger/binary,
// autoscale/clear; and the stream parsing rules they rest on.
public class LiveDataTests
{
    const string P1 = "/dev/ttyUSB20", P2 = "/dev/ttyUSB21";

    // Opens the probe's ports from the COM page, as a user does.
    static Form1 Open(Probe probe)
    {
        var form = Harness.NewForm();
        form.Get<Control>("cboPort1").Text = probe.Ports[0];
        form.Fire("btnOpen1_Click");
        if (probe.Ports.Length > 1)
        {
            form.Get<Control>("cboPort2").Text = probe.Ports[1];
            form.Fire("btnOpen2_Click");
        }
        return form;
    }

    // Then presses Continue and waits for the stream.
    static Form1 Start(Probe probe) => Continue(Open(probe));

    static Form1 Continue(Form1 form)
    {
        using (Harness.Answer("OK")) form.Fire("btContinueCOM_Click");
        Assert.True(Harness.PumpUntil(() => Count(form, "Probe1Times") > 5), "stream");
        return form;
    }

    static int Count(Form1 form, string list) => form.Get<ArrayList>(list).Count;

    static float Last(Form1 form, string list)
    {
        var l = form.Get<ArrayList>(list);
        return (float)l[l.Count - 1];
    }

    // A meter's text as a number (NaN while it shows none).
    static float Meter(Form1 form, string meter, string field) =>
        float.TryParse((string)typeof(DigMeter).GetField(field).GetValue(form.Get<DigMeter>(meter)), out float v) ? v : float.NaN;

    static void Near(double expected, double actual, double tol = 0.05) =>
        Assert.True(Math.Abs(expected - actual) <= tol, "expected " + expected + ", got " + actual);

    // The read buffer shows the text at some moment (it is wiped whenever it fills): every text the box
    // takes while it waits counts, as a busy parse tick can write a line and wipe it again.
    static void Shows(Form1 form, string text)
    {
        var box = form.Get<Control>("txtDataCntrlsReadBuffer");
        bool seen = box.Text.Contains(text);
        EventHandler look = (s, e) => seen |= box.Text.Contains(text);
        box.TextChanged += look;
        try { Assert.True(Harness.PumpUntil(() => seen), text); }
        finally { box.TextChanged -= look; }
    }

    static void Select(Form1 form, string combo, int index)
    {
        var box = form.Get<ComboBox>(combo);
        box.Focus();   // as a user's click does
        box.SelectedIndex = index;
    }

    [Fact]
    public void OpenFindsTheProbeUnlocksPort2AndCloseClosesBoth()
    {
        using (var probe = new Probe("", P1, P2))
        using (var form = Harness.NewForm())
        {
            form.Get<Control>("cboPort1").Text = P1;
            Assert.False(form.Get<Control>("btnOpen2").Enabled);
            form.Fire("btnOpen1_Click");
            Assert.Equal("Probe 1:  Valid probe found", form.TextOf("txtProbeStatus1"));
            Assert.True(form.Get<Control>("btnOpen2").Enabled && form.Get<Control>("cboPort2").Enabled);
            form.Get<Control>("cboPort2").Text = P2;
            form.Fire("btnOpen2_Click");
            Assert.Equal("Probe 2:  Valid probe found", form.TextOf("txtProbeStatus2"));

            form.Fire("btnClose1_Click");
            Assert.False(form.Get<SerialPort>("SerialPort1").IsOpen || form.Get<SerialPort>("SerialPort2").IsOpen);
            Assert.Equal("Port 1 Closed", form.TextOf("txtProbeStatus1"));
            Assert.Equal("Port 2 Closed", form.TextOf("txtProbeStatus2"));
            Assert.False(form.Get<Control>("btnOpen2").Enabled);

            // A port where nothing answers (the stand-in stopped): no valid probe, port 2 stays locked.
            probe.Signal("STOP");
            try { form.Fire("btnOpen1_Click"); }
            finally { probe.Signal("CONT"); }
            Assert.Equal("Probe 1:  No valid probe at port", form.TextOf("txtProbeStatus1"));
            Assert.False(form.Get<Control>("btnOpen2").Enabled);
        }
    }

    [Fact]
    public void ContinueReadsDefaultsDetectsAxesAndStartsTheStream()
    {
        using (var probe = new Probe("--axes 3,1", P1, P2))
        using (var form = Open(probe))
        {
            // Probe 1 holds range 30 and dynamic range 1 (as a previous exit would have stored).
            form.Get<SerialPort>("SerialPort1").WriteLine("WF 20 30");
            form.Get<SerialPort>("SerialPort1").WriteLine("WF 22 1");
            Harness.Pump(200);
            Continue(form);
            Assert.True(Harness.PumpUntil(() => Count(form, "Probe2Times") > 5), "stream 2");

            var p1 = form.Get<ProbeConfig>("Probe1");
            var p2 = form.Get<ProbeConfig>("Probe2");
            Assert.Equal(new[] { 3, 1 }, new[] { p1.type, p2.type });
            Assert.Equal(new[] { 30f, 50f }, new[] { p1.MeterRng, p2.MeterRng });
            Assert.Equal(new[] { 1, 0 }, new[] { p1.DynRange, p2.DynRange });
            Assert.Equal(30f, form.Get<AnalogGauge>("DataCntrlsGauge").ScaleMax);
            Assert.Equal(Color.LightGreen, form.Get<Control>("btnDataCtrlsDynRange").BackColor);
            Assert.True(form.Get<CheckBox>("cbDispZ1").Checked && form.Get<CheckBox>("cbDispX2").Checked);
            Assert.False(form.Get<CheckBox>("cbDispY2").Enabled);
            Assert.Equal("default2", form.Get<Chart>("DataCntrlsChart").Series[3].LegendText);
            Assert.Equal(2, form.Get<TabControl>("tabTopLevel").SelectedIndex);
            Assert.Equal(4, form.Get<ComboBox>("cboDataCntrlsSelComp").SelectedIndex);
            Assert.InRange(Count(form, "Probe1FieldZ"), Count(form, "Probe1Times") - 3, Count(form, "Probe1Times"));
            Assert.Equal(0, Count(form, "Probe2FieldY"));
        }
    }

    [Fact]
    public void LiveDataReachesListsChartsGaugesMetersReadBufferAndStatusLight()
    {
        float[][] f = { new[] { 10f, -5f, 2.5f }, new[] { -3f, 4f, 12f } };
        Func<int, int, double> expect = (p, c) => c < 3 ? f[p][c] : Math.Sqrt(f[p].Sum(v => v * v));
        using (var probe = new Probe("--field 10,-5,2.5 --field=-3,4,12 --noise 0", P1, P2))
        using (var form = Start(probe))
        {
            Harness.Pump(500);
            for (int p = 0; p < 2; p++)
                for (int c = 0; c < 3; c++)
                    Near(f[p][c], Last(form, "Probe" + (p + 1) + "Field" + "XYZ"[c]));
            foreach (var chart in new[] { "DataCntrlsChart", "chChartOnly" })
                for (int s = 0; s < 6; s++)
                    Near(f[s / 3][s % 3], form.Get<Chart>(chart).Series[s].Points.Last().YValues[0]);
            Shows(form, "#1:  RD ");
            Shows(form, "#2:  RD ");
            Assert.Equal(Color.LightGreen, form.Get<Control>("lblCOMPortStatus").BackColor);

            // Each page's probe and component choice: (page, probe combo, component combo, gauge, meter, components).
            var pages = new[]
            {
                Tuple.Create("btnViewDataControls_Click", "cboDataCntrlsSelProbe", "cboDataCntrlsSelComp", "DataCntrlsGauge", "DataCntrlMeter", 5),
                Tuple.Create("btnAnGaugeOnlyDisplay_Click", "cbAG1Probe", "cbAG1Axis", "AnalogGauge1", "AnG1DigMeter", 4),
                Tuple.Create("btnDigitalDisplay_Click", "cbDigMeter1Probe", "cbDigMeter1Axis", (string)null, "DigMeter1", 5),
            };
            foreach (var page in pages)
            {
                form.Fire(page.Item1);
                for (int p = 0; p < 2; p++)
                    for (int c = page.Item6 - 1; c >= 0; c--)   // from the last component, so that each pick changes the selection
                    {
                        Select(form, page.Item2, p + 1);
                        Select(form, page.Item3, c);
                        string at = page.Item5 + " probe " + (p + 1) + " component " + c;
                        var meter = form.Get<DigMeter>(page.Item5);   // its captions name the picked probe and component
                        Func<bool> captioned = () => meter.txtTopLeft == form.TextOf(page.Item2) && meter.txtTopRight == form.TextOf(page.Item3);
                        if (c == 4)   // XYZ: three lines
                            Assert.True(Harness.PumpUntil(() => captioned() &&
                                Math.Abs(Meter(form, page.Item5, "txtTopCntr") - f[p][0]) < 0.05 &&
                                Math.Abs(Meter(form, page.Item5, "txtCnter") - f[p][1]) < 0.05 &&
                                Math.Abs(Meter(form, page.Item5, "txtBotCntr") - f[p][2]) < 0.05), at);
                        else
                            Assert.True(Harness.PumpUntil(() => captioned() &&
                                Math.Abs(Meter(form, page.Item5, "txtCnter") - expect(p, c)) < 0.05 &&
                                (page.Item4 == null || Math.Abs(form.Get<AnalogGauge>(page.Item4).Value - expect(p, c)) < 0.05)), at);
                    }
            }

            form.Fire("btnChartOnly_Click");
            Assert.Equal(11, form.Get<TabControl>("tabTopLevel").SelectedIndex);
            var only = form.Get<Chart>("chChartOnly");
            double x = only.Series[3].Points.Last().XValue;
            Assert.True(Harness.PumpUntil(() => only.Series[0].Points.Last().XValue > x && only.Series[3].Points.Last().XValue > x), "chart only");
        }
    }

    [Fact]
    public void DigitalMeterStatisticsOfTheSelectedProbe()
    {
        using (var probe = new Probe("--axes 3,1 --field 0.5,0,0 --field 0 --noise 0.1", P1, P2))
        using (var form = Start(probe))
        {
            form.Fire("btnDigitalDisplay_Click");
            Select(form, "cbDigMeter1Probe", 2);
            form.Fire("btnDM1Stats_Click");
            Harness.Pump(2000);
            form.Call("GUITimer_Tick", form, EventArgs.Empty);   // the stats and the lists as of one refresh
            Func<string, float> stat = box => float.Parse(form.TextOf(box));
            float avg = stat("txtDM1Avg"), min = stat("txtDM1Min"), max = stat("txtDM1Max");
            float rms = stat("txtDM1RMS"), sd = stat("txtDM1StDev"), dt = stat("txtDM1dt");
            Near(0, avg, 0.1);                        // probe 2 reads 0, probe 1 reads 0.5
            Assert.True(min < avg && avg < max, min + " " + avg + " " + max);
            Assert.InRange(sd, 0.005f, 0.1f);
            Near(Math.Sqrt(avg * avg + sd * sd), rms, 0.001);   // mean of squares = mean² + variance
            Assert.Equal(Last(form, "Probe2Times") - form.Get<float>("DM1Time0"), dt, 3);   // probe 2's time since the start
            Assert.True(dt > 0);

            form.Fire("btnDM1Stats_Click");
            Assert.True(Harness.PumpUntil(() => form.TextOf("txtDM1Avg") == "N/A"));
        }
    }

    [Fact]
    public void PauseManualTriggerAndBinaryEncoding()
    {
        using (var probe = new Probe("--axes 3,1 --field 10,-5,2.5 --field 7", P1, P2))
        using (var form = Start(probe))
        {
            form.Fire("btnDataCntrlsPause_Click");
            Assert.Equal("Resume", form.TextOf("btnDataCntrlsPause"));
            Harness.Pump(300);
            int n = Count(form, "Probe1Times");
            Harness.Pump(500);
            Assert.Equal(n, Count(form, "Probe1Times"));
            form.Fire("btnDataCntrlsPause_Click");
            Assert.Equal("Pause", form.TextOf("btnDataCntrlsPause"));
            Assert.True(Harness.PumpUntil(() => Count(form, "Probe1Times") > n + 5));

            // Manual trigger: the first press clears the chart and switches the probes; then one reading a press.
            form.Fire("btnDataCntrlsManTrig_Click");
            Harness.Pump(300);
            for (int press = 1; press <= 3; press++)
            {
                int n1 = Count(form, "Probe1Times"), n2 = Count(form, "Probe2Times");
                form.Fire("btnDataCntrlsManTrig_Click");
                Assert.True(Harness.PumpUntil(() => Count(form, "Probe1Times") > n1 && Count(form, "Probe2Times") > n2), "press " + press);
                Harness.Pump(200);
                Assert.Equal(new[] { n1 + 1, n2 + 1 }, new[] { Count(form, "Probe1Times"), Count(form, "Probe2Times") });
                float tman = form.Get<float>("tman");
                Assert.Equal(new[] { tman, tman }, new[] { Last(form, "Probe1Times"), Last(form, "Probe2Times") });
                Near(-5, Last(form, "Probe1FieldY"));
                Near(7, Last(form, "Probe2FieldX"));
            }

            form.Fire("btnDataCntrlsConTrig_Click");
            Assert.True(Harness.PumpUntil(() => Count(form, "Probe1Times") > 10));
            Assert.True(Last(form, "Probe1Times") > 1);   // the probe's own time again

            // Binary encoding on: BH4 frames from the 3-axis probe, BH2 from the 1-axis one, parsed the same.
            foreach (var text in new[] { "BH", "RD" })
            {
                form.Fire("btnDigBinEnc_Click");
                Harness.Pump(300);
                form.Fire("btnViewDataControls_Click");
                form.Fire("btnClrChart_Click");
                // A binary frame is parsed once the next one is in the buffer, and a tick that finds one frame alone
                // drops it (Form1.SerialParse.cs), so the wait holds the UI thread 60 ms a look, as a busy machine does.
                Assert.True(Harness.PumpUntil(() => { System.Threading.Thread.Sleep(60); return Count(form, "Probe1Times") > 5 && Count(form, "Probe2Times") > 5; }), text);
                Shows(form, text == "BH" ? "#1:  BH4" : "#1:  RD ");
                Shows(form, text == "BH" ? "#2:  BH2" : "#2:  RD ");
                Near(2.5, Last(form, "Probe1FieldZ"));
                Near(7, Last(form, "Probe2FieldX"));
            }
        }
    }

    [Fact]
    public void AutoscaleOnOnceOffAndClearChart()
    {
        using (var probe = new Probe("--axes 3 --field 20,-2,1", P1))
        using (var form = Start(probe))
        {
            var chart = form.Get<Chart>("DataCntrlsChart");
            var y = chart.ChartAreas[0].AxisY;
            var y2 = chart.ChartAreas[0].AxisY2;
            Assert.True(Harness.PumpUntil(() => y.Minimum <= -2 && y.Maximum >= 20), y.Minimum + " " + y.Maximum);
            Assert.True(form.Get<TextBox>("txtDataCntrlsChrtHi").ReadOnly);

            // Once: the limits are taken from the data once, then stay when the field turns around.
            form.Fire("btnDataCntrolsAutoScaleOnce_Click");
            double lo = y.Minimum, hi = y.Maximum;
            probe.Signal("USR1");
            Assert.True(Harness.PumpUntil(() => Last(form, "Probe1FieldX") < -19));
            Harness.Pump(300);
            Assert.Equal(new[] { lo, hi }, new[] { y.Minimum, y.Maximum });
            Assert.True(lo > -20);

            // On: the limits follow the data again.
            form.Fire("btnDataCntrolsAutoScaleOn_Click");
            Assert.True(Harness.PumpUntil(() => y.Minimum <= -20), y.Minimum.ToString());

            // Off: the typed limits (for both Y axes); limits with high not above low are ignored.
            form.Fire("btnDataCntrolsAutoScaleOff_Click");
            form.Get<Control>("txtDataCntrlsChrtHi").Text = "25";
            form.Get<Control>("txtDataCntrlsChrtLow").Text = "-30";
            Assert.True(Harness.PumpUntil(() => y.Minimum == -30 && y.Maximum == 25 && y2.Minimum == -30 && y2.Maximum == 25));
            Assert.False(form.Get<TextBox>("txtDataCntrlsChrtHi").ReadOnly);
            form.Get<Control>("txtDataCntrlsChrtHi").Text = "1";
            form.Get<Control>("txtDataCntrlsChrtLow").Text = "5";
            Harness.Pump(400);
            Assert.Equal(new[] { -30.0, 25.0 }, new[] { y.Minimum, y.Maximum });

            // Clear chart: the lists and the chart start again from the probe's next record.
            float before = Last(form, "Probe1Times");
            Assert.True(chart.Series[0].Points.Count > 20);
            form.Call("btnClrChart_Click", form, EventArgs.Empty);
            Assert.Equal(new[] { 0, 0 }, new[] { Count(form, "Probe1Times"), chart.Series[0].Points.Count });
            Assert.True(Harness.PumpUntil(() => Count(form, "Probe1Times") > 0));
            Assert.True((float)form.Get<ArrayList>("Probe1Times")[0] > before);
        }
    }

    // ---- The parsing rules, on a form with no port open (the parse runs when called) ----

    static Form1 Parsed(string buf, bool manual = false, float tman = 0)
    {
        var form = Harness.NewForm();
        form.Set("bManTrigger", manual);
        form.Set("tman", tman);
        form.Set("SP1Buf", buf);
        form.Call("sp1_parse");
        return form;
    }

    static float[] All(Form1 form, string list) => form.Get<ArrayList>(list).Cast<float>().ToArray();

    // Probe 1's lists hold exactly one record: time t, field x, and ys / zs (empty for a 1-axis record).
    static void Holds(Form1 form, float t, float x, float[] ys, float[] zs)
    {
        Assert.Equal(new[] { t }, All(form, "Probe1Times"));
        Assert.Equal(new[] { x }, All(form, "Probe1FieldX"));
        Assert.Equal(ys, All(form, "Probe1FieldY"));
        Assert.Equal(zs, All(form, "Probe1FieldZ"));
    }

    [Theory]
    [InlineData("RD 1.5,0.25\r\n", new float[0], new float[0])]
    [InlineData("RD 1.5,0.25,-0.5,2\r\n", new[] { -0.5f }, new[] { 2f })]
    public void TextRecordGivesTimeAndXAndYZOnlyFromFourFields(string buf, float[] ys, float[] zs)
    {
        using (var form = Parsed(buf))
            Holds(form, 1.5f, 0.25f, ys, zs);
    }

    [Fact]
    public void RecordSplitAcrossTwoReadsIsParsedWhenItsEndArrives()
    {
        using (var form = Parsed("RD 1,0.5,0.6,0.7\r\nRD 2,0.8,"))
        {
            Assert.Equal(new[] { 1f }, All(form, "Probe1Times"));
            form.Set("SP1Buf", form.Get<string>("SP1Buf") + "0.9,1.25\r\n");
            form.Call("sp1_parse");
            Assert.Equal(new[] { 1f, 2f }, All(form, "Probe1Times"));
            Assert.Equal(new[] { 0.5f, 0.8f }, All(form, "Probe1FieldX"));
            Assert.Equal(new[] { 0.7f, 1.25f }, All(form, "Probe1FieldZ"));
        }
    }

    [Theory]
    [InlineData("RD 0.5,-0.25,1\r\n", new[] { -0.25f }, new[] { 1f })]
    [InlineData("RD 0.5\r\n", new float[0], new float[0])]
    public void ManualTriggerRecordHoldsNoTimeAndIsStoredAtTman(string buf, float[] ys, float[] zs)
    {
        using (var form = Parsed(buf, true, 3))
            Holds(form, 3f, 0.5f, ys, zs);
    }

    static string Frame(string head, params float[] v) =>
        head + Encoding.GetEncoding(28591).GetString(v.SelectMany(BitConverter.GetBytes).ToArray()) + "\r\n";

    // Values whose low bytes are not zero, so every byte of each float counts.
    [Theory]
    [InlineData("BH4", new[] { 1.1f, 0.3f, -0.7f, 2.2f }, new[] { -0.7f }, new[] { 2.2f })]
    [InlineData("BH2", new[] { 1.1f, 0.3f }, new float[0], new float[0])]
    public void BinaryFrameIsDecodedOnceTheNextHeaderArrives(string head, float[] v, float[] ys, float[] zs)
    {
        using (var form = Parsed(Frame(head, v) + Frame(head, v.Select(x => x + 1).ToArray())))
            Holds(form, 1.1f, 0.3f, ys, zs);
    }

    // A list past MAXELEMENTS clears the charts, the lists and the buffers, and the parse ends without an error.
    [Theory]
    [InlineData("sp1_parse", "SP1Buf", "Probe1FieldX")]
    [InlineData("sp2_parse", "SP2Buf", "Probe2FieldX")]
    public void OverflowClearsEverythingAndTheParseEnds(string parse, string buf, string list)
    {
        using (var form = Harness.NewForm())
        {
            form.Set("MAXELEMENTS", 1);
            form.Set(buf, "RD 1,0.5\r\nRD 2,0.6\r\nRD 3,0.7\r\n");
            form.Call(parse);
            Assert.Empty(form.Get<ArrayList>(list));
            Assert.Equal("", form.Get<string>(buf));
        }
    }

    [Fact]
    public void CorrNumsRangeZeroesValuesBeyondOneBillionInTheFirstLen()
    {
        using (var form = Harness.NewForm())
        {
            var nums = new[] { 2e9f, -1.5e9f, 1e9f, -7.25f, 3e9f };
            form.Call("CorrNumsRange", nums, 4);
            Assert.Equal(new[] { 0f, 0f, 1e9f, -7.25f, 3e9f }, nums);
        }
    }
}
