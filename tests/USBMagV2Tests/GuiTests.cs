/*
 * Drives a Form1 with no probe attached, or with a Probe on serial ports where a test needs an
 * open port, and checks pages, texts, charts, gauges, defaults and registry effects. With runs the
 * form's constructor inside a temporary working directory, so it reads any USBMagDefaults.txt a
 * test supplies, then gives the body the form back in the original directory. Click presses a
 * button the way a user does and pumps messages, Tick runs the display timer's handler at once,
 * and Feed pushes serial text through the form's own parser. Resource texts come from the
 * program's assembly by language, so the expected strings are never copied into the tests. The
 * static helpers are called on Bare, a form whose constructor never ran.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Win32;
using USBMagV2;
using Xunit;

// The features that need no probe (the stand-in probe only where a test needs an open port),
// and the rules they rest on. Buttons are pressed with PerformClick, which does nothing unless the button
// is visible on the page shown, so a flow of presses also checks where each button sits.
public class GuiTests
{
    /// <summary>
    /// Builds a form in a fresh temporary directory, optionally with a defaults file holding the
    /// given text, runs the body on it, and always removes the directory and disposes the form.
    /// </summary>
    static void With(Action<Form1> body, string defaults = null)
    {
        var cwd = Environment.CurrentDirectory;
        // The "N" format gives 32 hex digits without hyphens, so each call gets its own directory
        // name.
        var dir = Path.Combine(Path.GetTempPath(), "GuiTests" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // A null text writes no file, so the form starts with its designer values.
        if (defaults != null) File.WriteAllText(Path.Combine(dir, "USBMagDefaults.txt"), defaults);
        Environment.CurrentDirectory = dir;
        Form1 form = null;
        try
        {
            form = Harness.NewForm();
            // The working directory is restored as soon as the constructor has read the defaults,
            // so the body runs in the caller's directory.
            Environment.CurrentDirectory = cwd;
            body(form);
        }
        finally
        {
            // This restores the directory again when NewForm throws before the earlier restore is
            // reached.
            Environment.CurrentDirectory = cwd;
            Directory.Delete(dir, true);
            // The form is still null here when NewForm threw, so nothing is disposed.
            form?.Dispose();
        }
    }

    /// <summary>
    /// The short pump lets the click's queued work, such as a tab change, finish before the test
    /// reads the result.
    /// </summary>
    static void Click(Form1 form, string button) { form.Get<Button>(button).PerformClick(); Harness.Pump(50); }

    /// <summary>
    /// Calling the timer handler directly updates charts, gauges and meters once, without waiting
    /// for the timer's interval.
    /// </summary>
    static void Tick(Form1 form) => form.Call("GUITimer_Tick", form, EventArgs.Empty);

    static int Tab(Form1 form) => form.Get<TabControl>("tabTopLevel").SelectedIndex;

    /// <summary>
    /// The base name takes a language code such as "en" or "zh" and reads that resource set from
    /// the program's assembly.
    /// </summary>
    static string Res(string lng, string key) =>
        new ResourceManager("USBMagV3.Resource." + lng, typeof(Form1).Assembly).GetString(key);

    static AnalogGauge Gauge(Form1 form) => form.Get<AnalogGauge>("DataCntrlsGauge");

    /// <summary>
    /// MeterRng of GUIProbe is the range the gauge falls back to, read after the force and default
    /// buttons to see which range took effect.
    /// </summary>
    static float Range(Form1 form) => form.Get<ProbeConfig>("GUIProbe").MeterRng;

    // Stream records as the probe sends them, parsed by the program's own parser.
    static void Feed(Form1 form, params float[] xs)
    {
        var t = form.Get<ArrayList>("Probe1Times");
        // Times continue 0.1 after the last record, or start at 1 when there are none, so repeated
        // feeds keep rising record times.
        float t0 = t.Count > 0 ? (float)t[t.Count - 1] + 0.1f : 1f;
        // Each value becomes the X field of one RD line with Y and Z set to 0; for an empty list,
        // Feed(form, 5) gives "RD 1,5,0,0\r\n". The invariant culture keeps a point as the decimal
        // separator whatever the machine's locale.
        form.Set("SP1Buf", string.Concat(xs.Select((x, i) => string.Format(CultureInfo.InvariantCulture, "RD {0},{1},0,0\r\n", t0 + i * 0.1f, x))));
        // The parser reads SP1Buf and appends the records to the Probe1 lists, as it does for data
        // from the port.
        form.Call("sp1_parse");
    }

    [Fact]
    public void OpensOnComPageWithPortListsAndEnglishTexts()
    {
        // Only ports present both before and after the form is built are expected, so a port that
        // comes or goes during the test does not fail it.
        var before = SerialPort.GetPortNames();
        With(form =>
        {
            var ports = before.Intersect(SerialPort.GetPortNames());
            Assert.Equal(1, Tab(form));
            foreach (var cbo in new[] { form.Get<ComboBox>("cboPort1"), form.Get<ComboBox>("cboPort2") })
            {
                Assert.Subset(new HashSet<object>(cbo.Items.Cast<object>()), new HashSet<object>(ports));
                // An empty port list shows "No Ports." instead of a port name.
                Assert.Equal(cbo.Items.Count > 0 ? cbo.Items[0] : "No Ports.", cbo.Text);
            }
            Assert.Equal("USB Magnetometer V" + typeof(Form1).Assembly.GetName().Version, form.Text);
            foreach (var (c, key) in new[] { ("lblComTab", "Config_COM"), ("btnOpen1", "Open_Port"), ("btContinueCOM", "Continue"), ("btCOMAbort", "Exit_Program") })
                Assert.Equal(Res("en", key), form.TextOf(c));
            // Characters from U+3000 up would mean Chinese text, so every button and label except
            // the language box must start non-empty and below that range.
            foreach (var c in Harness.All(form).Where(c => (c is ButtonBase || c is Label) && c.Name != "cbChinese"))
                Assert.True(c.Text.Length > 0 && !c.Text.Any(ch => ch >= 0x3000), c.Name + ": '" + c.Text + "'");
        });
    }

    [Fact]
    public void EveryPageFromItsMenuOrButtonAndBack()
    {
        // Each entry presses a button that must be visible on the page the previous press
        // selected, then checks the tab index that press leads to.
        With(form =>
        {
            // button pressed -> tab index the code selects
            var flow = new (string, int)[]
            {
                ("btn_MenuFile", 0), ("btnCOM", 22), ("btnConTabCOM", 1), ("btnCOM", 22), ("btnConCharts", 4), ("btnChartReturn", 2),
                ("btnCOM", 22), ("btnConAnalogGauge", 13), ("btnCOM", 22), ("btnConReturn", 2),
                ("btnDigitizer", 5), ("btnDigSetADCBits", 9), ("btnADCBitsReturn", 5), ("btnDigADCSamples", 10), ("btnSamplesReturn", 5),
                ("btnDigCommLine", 8), ("btnCLReturn", 2), ("btnDigitizer", 5), ("btnDigReturn", 2),
                ("btnSensor", 12), ("btnSenManualOffset", 19), ("btnManOffsetReturn", 2), ("btnSensor", 12), ("btnSenAutoOffset", 20), ("btnAOReturn", 2),
                ("btnSensor", 12), ("btnManualSensitivity", 21), ("btnManSenReturn", 2), ("btnSensor", 12), ("btnCalToField", 3), ("btnCalReturn", 2),
                ("btnSensor", 12), ("btnSenReadDelay", 25), ("btnSenReadDelayReturn", 2), ("btnSensor", 12), ("btnSenCoupleAC", 26), ("btnCoupleACReturn", 2),
                ("btnSensor", 12), ("btnSenDispCalCoeff", 6), ("btnSenCalReturn", 2), ("btnSensor", 12), ("btnSenReturn", 2),
                ("btnDataCntrlsCal", 3), ("btnCalReturn", 2),
                ("btnView", 14), ("btnChartOnly", 11), ("btnView", 14), ("btnAnGaugeOnlyDisplay", 15), ("btnView", 14), ("btnDigitalDisplay", 17),
                ("btnView", 14), ("btnViewDataControls", 2), ("btnAbout", 18), ("btnAboutReturn", 2),
            };
            foreach (var (button, tab) in flow)
            {
                Click(form, button);
                Assert.True(tab == Tab(form), button + " -> " + Tab(form));
            }
            // The File page's Initialize Probe button shows only for a super user.
            form.Fire("btnMainFileInitProbe_Click");
            Assert.Equal(23, Tab(form));
            foreach (var (button, tab) in new[] { ("btnSenCalCoefOrtho", 24), ("btnOCReturn", 23), ("btnInitProbeReturn", 1) })
            {
                Click(form, button);
                Assert.True(tab == Tab(form), button + " -> " + Tab(form));
            }
            // The chart-only view lives on tab page 11, the page btnChartOnly selects.
            Assert.Same(form.Get<Control>("chChartOnly").Parent, form.Get<TabControl>("tabTopLevel").TabPages[11]);
        });
    }

    [Fact]
    public void ChineseRelabelsAndSwapsTheLogo_UncheckedGoesBack_DefaultsFileStartsInChinese()
    {
        // Each pair is a control and the resource key its text comes from, spread over many pages.
        var pairs = new[] { ("btnOpen1", "Open_Port"), ("btFileExit", "Exit_Program"), ("btnDataCntrlsCal", "Calibrate_to_Field"),
            ("btnCalStart", "Calibrate_Selected"), ("lblSensorID", "Sensor_ID"), ("btnCLSend", "Send"), ("btnDigCommLine", "Command_Line"),
            ("btnAnGaugeForce", "Analog_Gauge_Force_Range"), ("lblChartDataPts", "Data_Points"), ("lblDM1Avg", "Average"), ("btnManSenSet", "Set"),
            ("btnAutoOffset", "Automatic_Offset"), ("btnSenACDC", "AC_Magnetic_Measurement"), ("txtAbout", "About_Desc"),
            ("lblProbe1Delay", "P1_Delay_ms"), ("btnCoupleACSetAC1", "AC_Coupling"), ("btn_MenuFile", "File"), ("btnView", "View") };
        With(form =>
        {
            var cb = form.Get<CheckBox>("cbChinese");
            // All texts are saved before switching, so unchecking can be checked to restore every
            // control, not only the listed ones.
            var texts = Harness.All(form).ToDictionary(c => c, c => c.Text);
            var logo = form.Get<PictureBox>("pbCOMLogo").Image;
            // Switching language shows a message box, which the answered OK closes.
            using (Harness.Answer("OK")) { cb.Checked = true; Harness.Pump(50); }
            foreach (var (c, key) in pairs) Assert.Equal(Res("zh", key), form.TextOf(c));
            Assert.Equal("USB 磁力计 V" + typeof(Form1).Assembly.GetName().Version, form.Text);
            Assert.NotNull(form.Get<PictureBox>("pbCOMLogo").Image);
            Assert.NotSame(logo, form.Get<PictureBox>("pbCOMLogo").Image);
            // The other logo boxes show the very same image object as the COM page's logo.
            Assert.All(new[] { "pbFileLogo", "pbDataCntrolsLogo", "pbAboutLogo" }, p => Assert.Same(form.Get<PictureBox>("pbCOMLogo").Image, form.Get<PictureBox>(p).Image));
            using (Harness.Answer("OK")) { cb.Checked = false; Harness.Pump(50); }
            Assert.All(texts, kv => Assert.Equal(kv.Value, kv.Key.Text));
            Assert.StartsWith("USB Magnetometer V", form.Text);
        });
        // This defaults file sets Chinese, 500 chart points, a gauge range of 20 and super user
        // mode, all applied before the form is shown.
        With(form =>
        {
            Assert.True(form.Get<CheckBox>("cbChinese").Checked);
            Assert.Equal(Res("zh", "Open_Port"), form.TextOf("btnOpen1"));
            Assert.Equal("500", form.TextOf("txtChartDataPts"));
            Assert.Equal(20f, Range(form));
            Click(form, "btn_MenuFile");
            Assert.True(form.Get<Button>("btnMainFileInitProbe").Visible);
            Click(form, "btnMainFileInitProbe");
            Assert.Equal(23, Tab(form));
            // The AGR value also fills the force-range box on the Initialize Probe page.
            Assert.Equal("20", form.TextOf("txtAnGaugeForceRange"));
        }, "Language:ZH\r\nDataPts:500\r\nAGR:20\r\nSuperUser\r\n");
    }

    // Each value stops at a different place in GetStartupFromInitFile.
    [Theory]
    [InlineData(null, false, "1000", 50f, false)]                                                  // no file: designer values
    [InlineData("Language:zh\r\nDataPts:\r\nAGR:20\r\n", true, "1000", 20f, false)]                // empty DataPts keeps 1000; AGR still read
    [InlineData("Language: ZH\r\nDataPts:300\r\nAGR:12.5\r\nsuperuser\r\n", false, "300", 50f, false)] // digits only; exact words
    [InlineData("DataPts:1000\r\nAGR:0\r\n", false, "1000", 50f, false)]                            // 0 keeps the box's range
    [InlineData("Language:ZH\nDataPts:300\nAGR:20\nSuperUser", false, "1000", 50f, true)]         // LF alone runs values together
    public void DefaultsFileKeys(string file, bool zh, string points, float range, bool superUser)
    {
        // The super user setting shows only through the Initialize Probe button on the File page,
        // so each case opens that page before checking it.
        With(form =>
        {
            Assert.Equal(zh, form.Get<CheckBox>("cbChinese").Checked);
            Assert.Equal(points, form.TextOf("txtChartDataPts"));
            Assert.Equal(range, Range(form));
            Click(form, "btn_MenuFile");
            Assert.Equal(superUser, form.Get<Button>("btnMainFileInitProbe").Visible);
        }, file);
    }

    [Fact]
    public void AboutAndSerialCommandHelpShowTheirTexts()
    {
        With(form =>
        {
            Click(form, "btnAbout");
            Assert.Equal(18, Tab(form));
            Assert.Equal(Res("en", "About_Desc"), form.TextOf("txtAbout"));
            // The serial command help replaces the About text in the same text box.
            Click(form, "btnHelpSerialCmds");
            Assert.Equal(Res("en", "SERIALPORT_COMMANDS"), form.TextOf("txtAbout"));
            Assert.Contains("HI", form.TextOf("txtAbout"));
        });
    }

    [Fact]
    public void ChartAndGaugeSettingsTakeEffect()
    {
        // The probe answers on /dev/ttyUSB10 but sends no stream until Continue asks for it.
        using (var probe = new Probe("", "/dev/ttyUSB10"))
            With(form =>
            {
                form.Get<Control>("cboPort1").Text = probe.Ports[0];
                form.Fire("btnOpen1_Click");                  // port 1 open: the charts plot; the probe stays quiet
                var x = form.Get<ArrayList>("Probe1FieldX");
                var chart = form.Get<Chart>("DataCntrlsChart");
                Click(form, "btnView"); Click(form, "btnViewDataControls");
                // A chart point count of 20 limits how much of the buffer is drawn.
                form.Get<Control>("txtChartDataPts").Text = "20";
                Feed(form, Enumerable.Range(0, 30).Select(i => (float)i).ToArray());
                Assert.Equal(30, x.Count);                    // rolling buffer
                Tick(form);
                // Both charts show only the last 20 of the 30 records, so the last point is the
                // value 29.
                Assert.Equal(20, chart.Series[0].Points.Count);
                Assert.Equal(20, form.Get<Chart>("chChartOnly").Series[0].Points.Count);
                Assert.Equal(29, chart.Series[0].Points.Last().YValues[0]);

                // Fill-and-stop mode stops adding records once the buffer holds the chart's 20
                // points, here 0 to 19.
                Click(form, "btnCOM"); Click(form, "btnConCharts"); Click(form, "btnChartFillBuffStop");
                Click(form, "btnClrChart");
                Feed(form, Enumerable.Range(0, 30).Select(i => (float)i).ToArray());
                Assert.Equal(20, x.Count);                    // fill and stop

                Click(form, "btnCOM"); Click(form, "btnConCharts"); Click(form, "btnChartRollingBuffer");
                Click(form, "btnCOM"); Click(form, "btnConCharts"); Click(form, "btnChartSmoothData");
                // With rolling mode and smoothing on, the new value 8 is averaged with the
                // previous 19, giving 13.5 as the 21st record.
                Feed(form, 8);
                Assert.Equal(21, x.Count);
                Assert.Equal(0.5f * (19 + 8), (float)x[20]);  // smoothed
                // After these presses the bottom-left text of all three digital meters reads "PP
                // On".
                Assert.All(new[] { "DataCntrlMeter", "AnG1DigMeter", "DigMeter1" }, m => Assert.Equal("PP On", form.Get<DigMeter>(m).txtBotLeft));

                // Each Legend press toggles the legend on both charts, first on and then off, and
                // returns to the data controls page.
                foreach (var on in new[] { true, false })
                {
                    Click(form, "btnCOM"); Click(form, "btnConCharts"); Click(form, "btnChartLegend");
                    Assert.Equal(on, chart.Legends[0].Enabled);
                    Assert.Equal(on, form.Get<Chart>("chChartOnly").Legends[0].Enabled);
                    Assert.Equal(2, Tab(form));
                }

                // Force applies the typed range symmetrically, so 30 gives a scale from -30 to 30.
                form.Get<Control>("txtAnGaugeForceRange").Text = "30";
                Click(form, "btnCOM"); Click(form, "btnConAnalogGauge"); Click(form, "btnAnGaugeForce");
                Tick(form);
                Assert.Equal((30f, -30f), (Gauge(form).ScaleMax, Gauge(form).ScaleMin));

                Click(form, "btnDataCntrolsAutoScaleOff");
                form.Get<Control>("txtDataCntrlsChrtHi").Text = "40";
                form.Get<Control>("txtDataCntrlsChrtLow").Text = "-60";
                Tick(form);
                // With autoscale off and chart limits 40 and -60, Set Chart Max uses the larger
                // magnitude, 60, for both ends of the gauge.
                Click(form, "btnCOM"); Click(form, "btnConAnalogGauge"); Click(form, "btnAGageSetChartMax");
                Tick(form);
                Assert.Equal((60f, -60f), (Gauge(form).ScaleMax, Gauge(form).ScaleMin));

                Click(form, "btnCOM"); Click(form, "btnConTabCOM");
                using (Harness.Answer("OK")) Click(form, "btContinueCOM");   // reads the probe's range, 50
                Click(form, "btnCOM"); Click(form, "btnConAnalogGauge"); Click(form, "btnAnGaugeForce");
                // Force after Continue stores the forced 30 into GUIProbe, replacing the 50 read
                // from the probe.
                Assert.Equal(30f, Range(form));
                Click(form, "btnCOM"); Click(form, "btnConAnalogGauge"); Click(form, "btnAnGaugeDefault");
                Tick(form);
                // Default brings back the probe's range of 50 at the next draw.
                Assert.Equal(50f, Gauge(form).ScaleMax);
            });
    }

    [Fact]
    public void GaugesAndMetersDrawAtTheirResizeSizes()
    {
        // Width at most twice the height, height at most 65 % of the width.
        Func<Size, Size> gauge = s => s.Width > 2 * s.Height ? new Size(2 * s.Height, s.Height)
            : s.Height > s.Width * 0.65 ? new Size(s.Width, s.Width * 65 / 100) : s;
        // Waits until the picture box shows the given bitmap, checks its size against the size
        // rule for the box's size, and needs at least one opaque pixel along the middle row.
        Action<Form1, string, Bitmap, Func<Size, Size>> drawn = (form, box, bmp, size) =>
        {
            var pb = form.Get<PictureBox>(box);
            Assert.True(Harness.PumpUntil(() => pb.Image == bmp), box);
            Assert.Equal(size(pb.Size), bmp.Size);
            Assert.Contains(Enumerable.Range(0, bmp.Width).Select(i => bmp.GetPixel(i, bmp.Height / 2)), p => p.A == 255);
        };
        With(form =>
        {
            Click(form, "btContinueCOM");                     // no probe: the display timer runs with empty data
            Assert.Equal(2, Tab(form));
            drawn(form, "pbDataCntrlsGauge", Gauge(form).bmp, gauge);
            drawn(form, "pbDataCntrlsDigMeter", form.Get<DigMeter>("DataCntrlMeter").bmp, s => s);
            // With no data the data page's meter shows zero with five decimals.
            Assert.Equal("0.00000", form.Get<DigMeter>("DataCntrlMeter").txtCnter);
            // A 600 by 200 box is more than twice as wide as high, so the gauge draws at 400 by
            // 200; a 300 by 300 box is higher than 195, so it draws at 300 by 195.
            foreach (var size in new[] { new Size(600, 200), new Size(300, 300) })
            {
                form.Get<PictureBox>("pbDataCntrlsGauge").Size = size;
                drawn(form, "pbDataCntrlsGauge", Gauge(form).bmp, gauge);
            }
            Click(form, "btnView"); Click(form, "btnAnGaugeOnlyDisplay");
            drawn(form, "pbAnalogGauge1", form.Get<AnalogGauge>("AnalogGauge1").bmp, gauge);
            drawn(form, "pbAnG1DigMeter", form.Get<DigMeter>("AnG1DigMeter").bmp, s => s);
            Click(form, "btnView"); Click(form, "btnDigitalDisplay");
            drawn(form, "pbDigitalMeter1", form.Get<DigMeter>("DigMeter1").bmp, s => s);
        });
    }

    [Fact]
    public void OptimizePortsRewritesTheSelectedPortsKeys()
    {
        const string ftdi = @"System\CurrentControlSet\Enum\FTDIBUS";
        var ids = new[] { "dev0001a", "dev0002a" };
        // Reads a value from the Device Parameters key of one device id under the FTDIBUS key, or
        // null when it is absent.
        Func<string, string, object> value = (id, name) => Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + ftdi + "\\" + id + @"\0000\Device Parameters", name, null);
        using (var probe = new Probe("", "/dev/ttyUSB10", "/dev/ttyUSB11"))
            With(form =>
            {
                // Keys are removed through the registry API, since Mono caches the keys it has read.
                bool had = Registry.LocalMachine.OpenSubKey(ftdi) != null;
                // Leftover keys from an earlier run are removed first, so the script starts from
                // none.
                foreach (var id in ids) Registry.LocalMachine.DeleteSubKeyTree(ftdi + "\\" + id, false);
                // The script creates a device key for each of the probe's ports.
                using (var p = Harness.Run("bash", "stubs/ftdi_registry.sh " + string.Join(" ", probe.Ports))) p.WaitForExit();
                // ConfigData is saved before optimizing to compare the bytes that change.
                var cd = (byte[])value(ids[0], "ConfigData");
                try
                {
                    Click(form, "btOptimizePorts");
                    // Without an open port nothing is written and the read buffer box says so.
                    Assert.Equal("No COM Ports have been selected to be optimized.", form.TextOf("txtCCReadBuffer"));
                    form.Get<Control>("cboPort1").Text = probe.Ports[0];
                    form.Fire("btnOpen1_Click");
                    form.Get<Control>("cboPort2").Text = probe.Ports[1];
                    form.Fire("btnOpen2_Click");
                    Click(form, "btOptimizePorts");
                    // Each selected port is reported with a latency timer of 2 and both buffer
                    // values at 0.
                    foreach (var port in probe.Ports) Assert.Contains(port + "  LT: 2  RB: 0  TB: 0\r\n", form.TextOf("txtCCReadBuffer"));
                    foreach (var id in ids) Assert.Equal(2, value(id, "LatencyTimer"));
                    // Only bytes 2 and 3 of ConfigData become zero; every other byte keeps its
                    // value.
                    Assert.Equal(cd.Select((b, i) => i == 2 || i == 3 ? (byte)0 : b), (byte[])value(ids[0], "ConfigData"));
                    // Both ports are open again after the keys are rewritten.
                    Assert.True(form.Get<SerialPort>("SerialPort1").IsOpen && form.Get<SerialPort>("SerialPort2").IsOpen);
                }
                finally
                {
                    foreach (var id in ids) Registry.LocalMachine.DeleteSubKeyTree(ftdi + "\\" + id, false);
                    // The FTDIBUS key itself is removed only when this test created it.
                    if (!had) Registry.LocalMachine.DeleteSubKeyTree(ftdi, false);
                }
            });
    }

    // Each exit path runs in a child process, since it ends the process.
    [Fact]
    public void ExitEndsTheProgram()
    {
        // The test assembly is run as a program whose arguments name the handlers to fire, one
        // exit path per child.
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USBMagV2Tests.exe");
        // All four children start together and are waited on afterwards, so the paths run at the
        // same time.
        var runs = new[] { "btn_MenuFile_Click btFileExit_Click", "btCOMAbort_Click", "btnViewDataControls_Click btnDataCntrolsExit_Click", "Close" }
            .Select(steps => (steps, p: Harness.Run("mono", exe + " " + steps))).ToList();
        foreach (var (steps, p) in runs)
        {
            Assert.True(p.WaitForExit(60000), steps);
            // A non-zero exit code reports the steps and the child's error output.
            Assert.True(0 == p.ExitCode, steps + ": " + p.ExitCode + " " + p.StandardError.ReadToEnd());
            p.Dispose();
        }
    }

    // The needle sits at (Value - ScaleMin) / (ScaleMax - ScaleMin) of the 160 degree arc from -80.
    [Theory]
    [InlineData(0, 0, -25f, 0f, -40f)]        // default range: GUIProbe's 50, signed
    [InlineData(7, 0, 15000f, 0f, 40f)]       // 30000, signed, 7 major ticks
    [InlineData(3, 3, 3f, 4f, 0f)]            // 10, magnitude |B| = 5 on 0..10
    public void GaugeScaleRunsFromScaleMinToScaleMax(int range, int component, float x, float y, float angle)
    {
        With(form =>
        {
            Click(form, "btnView"); Click(form, "btnViewDataControls");
            // Range index 0 keeps GUIProbe's range; component index 3 shows the magnitude, whose
            // scale starts at 0.
            form.Get<ComboBox>("cbDataCntrlsAGRange").SelectedIndex = range;
            form.Get<ComboBox>("cboDataCntrlsSelComp").SelectedIndex = component;
            // One record per axis is enough for the gauge to show a value.
            foreach (var (list, v) in new[] { ("Probe1FieldX", x), ("Probe1FieldY", y), ("Probe1FieldZ", 0f) }) form.Get<ArrayList>(list).Add(v);
            Tick(form); Tick(form);                          // a new scale shows from the next draw
            var g = Gauge(form);
            // Range index 7 draws 7 major ticks; the other cases draw 11.
            Assert.Equal(range == 7 ? 7 : 11, g.MajTickNum);
            // Opaque strongly red pixels are taken as the needle.
            var red = (from i in Enumerable.Range(0, g.bmp.Width) from j in Enumerable.Range(0, g.bmp.Height)
                       let p = g.bmp.GetPixel(i, j) where p.A == 255 && p.R > 120 && p.G < 70 && p.B < 70 select new Point(i, j)).ToList();
            // The needle's tip is the red pixel farthest from the needle's centre.
            var tip = red.OrderBy(p => -Math.Pow(p.X - g.NeedleCntr.X, 2) - Math.Pow(p.Y - g.NeedleCntr.Y, 2)).First();
            // The angle is measured from straight up, positive to the right, with Y flipped since
            // bitmap rows grow downward; for -25 on -50..50 the fraction 0.25 gives -80 + 0.25 ×
            // 160 = -40 degrees.
            Assert.InRange(Math.Atan2(tip.X - g.NeedleCntr.X, g.NeedleCntr.Y - tip.Y) * 180 / Math.PI, angle - 4, angle + 4);
        });
    }

    /// <summary>
    /// getBetween returns the text between the first start marker and the next end marker, or an
    /// empty string when either is not found in that order.
    /// </summary>
    [Theory]
    [InlineData("RF[2]:  80\r\n", "]:  ", "\r", "80")]
    [InlineData("Voff:  1,2\r\n", "ADC Bits:  ", "\r", "")]       // start missing
    [InlineData("\rSensor ID:  X", "Sensor ID:  ", "\r", "")]     // end only before the start
    public void GetBetween(string s, string start, string end, string result) => Assert.Equal(result, Form1.getBetween(s, start, end));

    // A Form1 whose constructor never ran, for the helpers that use no field.
    static readonly Form1 Bare = Unfinalized((Form1)FormatterServices.GetUninitializedObject(typeof(Form1)));
    /// <summary>
    /// Suppressing finalization keeps the garbage collector from running the form's finalizer on an
    /// object whose constructor never ran.
    /// </summary>
    static Form1 Unfinalized(Form1 f) { GC.SuppressFinalize(f); return f; }

    /// <summary>
    /// GetFloatFromField returns the indexed comma-separated value as text, or a marker string
    /// instead of throwing when the index is past the list or the value is not a number.
    /// </summary>
    [Theory]
    [InlineData("1.5,2.5,-3", 2, "-3")]
    [InlineData("1.5,2.5", 2, "ind out of rng")]
    [InlineData("1.5,Not Valid,3", 0, "parse exception")]
    public void GetFloatFromFieldMarkers(string list, int index, string result) => Assert.Equal(result, Bare.Call("GetFloatFromField", list, index));

    // One value per branch of the decimals switch.
    [Theory]
    [InlineData(0f, "0.00000")]
    [InlineData(0.05f, "0.05000")]
    [InlineData(-5f, "-5.00000")]
    [InlineData(12.3f, "12.3000")]
    [InlineData(123.4f, "123.400")]
    [InlineData(1234.5f, "1234.50")]
    [InlineData(-12345.6f, "-12345.6")]
    [InlineData(123456f, "123456")]
    [InlineData(2e10f, "20000000000.00000")]
    public void Number5Digits(float number, string text) => Assert.Equal(text, Bare.Call("Number5Digits", number));

    /// <summary>
    /// An empty string counts as all digits, and a decimal point does not.
    /// </summary>
    [Theory]
    [InlineData("123", true)]
    [InlineData("", true)]
    [InlineData("12.5", false)]
    public void IsAllDigits(string s, bool result) => Assert.Equal(result, Bare.Call("IsAllDigits", s));
}
