/*
 * Runs Form1 end to end against a Probe process started with axis and field options on one fixed
 * port: handlers are fired by name, private fields are read by name, and results are checked in
 * text boxes, colours, EEPROM read-backs and written files. Each Fact follows the order the form
 * needs: start the Probe, open port 1 (Open asserts the probe was found), then click through a
 * view. Each Theory checks one rule with fixed numbers, some with no port open at all. The
 * temporary directory is the only state the helpers share, and Dispose deletes it after each test.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Microsoft.Win32;
using USBMagV2;
using Xunit;

// Calibrate to field, initialize probe, orthogonality calibration, Optimize Ports with a probe open,
// and the rules they rest on, against the stand-in probe on /dev/ttyUSB50.
public class CalibrationTests : IDisposable
{
    const string Port = "/dev/ttyUSB50";
    /// <summary>
    /// The Guid makes the directory unique. xUnit builds a new instance for each test case, so
    /// files such as db.csv never carry over from one case to the next.
    /// </summary>
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "CalibrationTests-" + Guid.NewGuid())).FullName;

    /// <summary>
    /// Deleting recursively removes the defaults file, database and report that a test left behind.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    // Form1 as Main builds it, started in `dir` (where a defaults file, if given, is read). Error boxes are
    // answered OK while it lives, so that a broken handler fails its test instead of hanging it.
    Form1 NewForm(string defaults = null)
    {
        // Form1 reads its defaults from the current directory while it is being built. Restoring
        // the directory in a finally block keeps a constructor that throws from moving the whole
        // test process into dir.
        var cwd = Environment.CurrentDirectory;
        if (defaults != null) File.WriteAllText(Path.Combine(dir, "USBMagDefaults.txt"), defaults);
        Environment.CurrentDirectory = dir;
        Form1 form;
        try { form = Harness.NewForm(); }
        finally { Environment.CurrentDirectory = cwd; }
        // Answering starts only after construction and stops when the form is disposed, so dialogs
        // raised after the form is gone are not answered.
        var errors = Harness.Answer("OK");
        form.Disposed += (s, e) => errors.Dispose();
        return form;
    }

    // ... with port 1 opened on the stand-in.
    Form1 Open(string defaults = null)
    {
        var form = NewForm(defaults);
        // The port is typed into the combo box text rather than picked from its list, because the
        // Open handler reads that text.
        form.Get<Control>("cboPort1").Text = Port;
        form.Fire("btnOpen1_Click");
        Assert.Equal(Port, form.Get<SerialPort>("SerialPort1").PortName);
        Assert.Contains("Valid probe found", form.TextOf("txtProbeStatus1"));
        return form;
    }

    /// <summary>
    /// double.Parse uses the current culture, so this only works while that culture matches the one
    /// the form formatted with.
    /// </summary>
    static double Num(Form1 form, string box) => double.Parse(form.TextOf(box));

    static double LastX(Form1 form)
    {
        // The list is the live stream buffer, so its count keeps growing while the probe streams.
        var x = form.Get<ArrayList>("Probe1FieldX");
        int n = x.Count;
        // Waiting for more than five new samples after the count on entry means the value returned
        // comes from after the preceding click, not from a stale sample. PumpUntil returning false
        // fails with "no stream".
        Assert.True(Harness.PumpUntil(() => x.Count > n + 5), "no stream");
        return Convert.ToDouble(x[x.Count - 1]);
    }

    [Fact]
    public void CalibrateToField_SetSaveInvertReturn()
    {
        using (var probe = new Probe("--axes 3 --field 10,-5,2.5", Port))
        {
            var form = Open();
            try
            {
                form.Fire("btContinueCOM_Click");
                form.Fire("btnSensor_Click");
                form.Fire("btnCalToField_Click");
                // Probe 2, whose port is closed: start and stop send it nothing.
                form.Get<ComboBox>("cboCalSelProbe").SelectedIndex = 2;
                // Start and stop on probe 2 only update the read buffer; the text is checked
                // below.
                form.Fire("btnCalStart_Click");
                form.Fire("btnCalStop_Click");
                Assert.StartsWith("Probe 2 calibration data acquired.", form.TextOf("txtCalReadBuffer"));
                form.Get<ComboBox>("cboCalSelProbe").SelectedIndex = 1;

                form.Get<Control>("txtCalField").Text = "20";   // twice the true field: the slope comes out halved
                // Calibration uses the field typed above, 20 Oe, against a true X field of 10.
                form.Fire("btnCalStart_Click");
                var points = form.Get<Chart>("CalChart").Series[0].Points;
                Assert.True(Harness.PumpUntil(() => points.Count > 10));
                // After the signal the X field turns negative, which gives the run a minimum below
                // zero.
                probe.Signal("USR1");                          // the probe turned around
                int n = points.Count;
                Assert.True(Harness.PumpUntil(() => points.Count > n + 50));   // the low-pass filter settles
                form.Fire("btnCalStop_Click");
                // The stop message proves the acquisition finished before the computed boxes are
                // read.
                Assert.EndsWith("calibration data acquired.\r\nWrite probe or begin new calibration.", form.TextOf("txtCalReadBuffer"));

                // Worked example: offset = (0.126 + -0.124) / 2 = 0.001, and slope = (0.126 -
                // -0.124) / 20 * 500 = 0.25 / 20 * 500 = 6.25.
                Assert.Equal(0.126, Num(form, "txtCalPosV"), 0.0005);
                Assert.Equal(-0.124, Num(form, "txtCalNegV"), 0.0005);
                Assert.Equal(0.001, Num(form, "txtCalOffset"), 0.0002);
                Assert.Equal(6.25, Num(form, "txtCalSlope"), 0.02);

                form.Fire("btnCalSetSensor_Click");             // SM X 6.25, OM X 0.001
                // Resetting must clear both the chart and Vraw, or old extremes would feed the
                // next calibration.
                form.Fire("btnCalResetChart_Click");
                Assert.Empty(form.Get<Chart>("CalChart").Series[0].Points);
                Assert.Empty(form.Get<ArrayList>("Vraw"));
                form.Fire("btnCalReturn_Click");
                Assert.Equal(-20, LastX(form), 0.1);             // field -10 read with half the slope

                form.Fire("btnDataCntrlsCal_Click");
                // With slope 6.25 the stored value is 1000 / 6.25 = 160.
                form.Fire("btnCalEEPROM_Click");                // EEPROM 2 = 1000/6.25
                Assert.StartsWith("SW 6.25", form.TextOf("txtCalReadBuffer"));
                Assert.Contains("OW 0.00", form.TextOf("txtCalReadBuffer"));
                form.Fire("btnCalPolarity_Click");
                // "Old Cal" is 1000 / 160 = 6.25, read back from the EEPROM. The slope box then
                // shows the negated value.
                Assert.StartsWith("Old Cal:  6.25", form.TextOf("txtCalReadBuffer"));   // read back from the EEPROM
                Assert.Equal(-6.25, Num(form, "txtCalSlope"), 0.02);
                Assert.Equal(Color.LightGreen, form.Get<Control>("btnCalPolarity").BackColor);
                // The EEPROM and polarity handlers pause both timers while they talk to the probe,
                // and they must start them again afterwards.
                Assert.True(form.Get<Timer>("CalTimer").Enabled && form.Get<Timer>("GUITimer").Enabled, "timers left stopped");
                form.Fire("btnCalReturn_Click");
                // The field is still -10, but the slope is now -6.25, so the reading flips to +20.
                // This shows the negated slope reached the probe.
                Assert.Equal(20, LastX(form), 0.1);
            }
            finally { form.Dispose(); }
        }
    }

    [Fact]
    public void InitializeProbe_RetrieveGenerateWriteDatabase()
    {
        using (new Probe("--axes 1", Port))
        {
            // The SuperUser line in the defaults file is what makes the Init Probe menu button
            // visible, as the next asserts check.
            var form = Open("Language:EN\r\nSuperUser\r\n");
            try
            {
                form.Fire("btn_MenuFile_Click");
                Assert.True(form.Get<Control>("btnMainFileInitProbe").Visible);
                form.Fire("btnMainFileInitProbe_Click");
                form.Fire("btnRetrieveCoeffs_Click");
                // Retrieve fills the boxes from what the probe reports: ID, X sensitivity and
                // offset, date, and the linearisation terms.
                Assert.Equal("PROBE-0001", form.TextOf("txtInitSensorID"));
                Assert.Equal(12.5, Num(form, "txtInitSenX"));
                Assert.Equal(0.001, Num(form, "txtInitOffX"));
                Assert.Equal("20240115", form.TextOf("txtInitDate").Trim());
                Assert.Equal(78.5, Num(form, "txtInitA5X"));
                Assert.True(form.Get<CheckBox>("cbLinValidX").Checked);
                // White means the value lies inside the range for the probe type selected at that
                // moment.
                Assert.Equal(Color.White, form.Get<Control>("txtInitSenX").BackColor);   // in range

                // Index 4 selects a type whose generated ID starts with TMR2-, as asserted below.
                form.Get<ComboBox>("cboInitProbeType").SelectedIndex = 4;
                using (Harness.Answer("Yes")) form.Fire("btnInitIDLin_Click");   // overwrite ID, date, time, lin
                Assert.StartsWith("TMR2-", form.TextOf("txtInitSensorID"));
                Assert.Equal(DateTime.Now.ToString("yyyyMMdd"), form.TextOf("txtInitDate"));
                // The time box holds six characters.
                Assert.Equal(6, form.TextOf("txtInitTime").Length);
                // The generated linearisation sets A3X to -5.
                Assert.Equal("-5", form.TextOf("txtInitA3X"));

                form.Fire("btnSenCalCoefInit_Click");          // each write read back: green
                foreach (var box in new[] { "txtInitSensorID", "txtInitDate", "txtInitTime", "txtInitSenX", "txtInitOffX",
                    "txtInitA0X", "txtInitA1X", "txtInitA2X", "txtInitA3X", "txtInitA4X", "txtInitA5X", "cbCalValidX", "cbLinValidX" })
                    Assert.True(form.Get<Control>(box).BackColor == Color.LightGreen, box + " not verified");

                var db = Path.Combine(dir, "db.csv");
                // Opening the same file and adding a row twice gives a header plus two rows. So a
                // reopened database is appended to, without a second header.
                for (int i = 0; i < 2; i++)
                {
                    using (Harness.Answer("Save", db)) form.Fire("btnOpenDatabase_Click");
                    form.Fire("btnInitUpdateDB_Click");
                }
                var lines = File.ReadAllLines(db);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Sensor ID,date,firmware,time,", lines[0]);
                // lines[2] is the row from the second pass, and its leading fields match the
                // boxes.
                Assert.StartsWith(form.TextOf("txtInitSensorID") + "," + form.TextOf("txtInitDate") + ",", lines[2]);

                // Where the decimal mark is a comma, the new ID still holds whole seconds.
                form.Get<Control>("txtInitSensorID").Text = "";
                var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try { using (Harness.Answer("No")) form.Fire("btnInitIDLin_Click"); }
                finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
                // Only digits may follow the prefix, so a decimal comma from the de-DE culture
                // would fail the match.
                Assert.Matches("^TMR2-[0-9]+$", form.TextOf("txtInitSensorID"));
            }
            finally { form.Dispose(); }
        }
    }

    [Fact]
    public void OrthogonalityCalibration_ReportStoreEnableAndDisable()
    {
        using (new Probe("--axes 3 --field 10,-5,2.5", Port))
        {
            var form = Open();
            try
            {
                var report = Path.Combine(dir, "ortho.txt");
                form.Fire("btnMainFileInitProbe_Click");
                form.Fire("btnSenCalCoefOrtho_Click");         // OV 0
                // Red means orthogonality correction is off (OV 0), so readings come through
                // uncorrected.
                Assert.Equal(Color.Red, form.Get<Control>("txtOCOrthoStat").BackColor);
                form.Fire("btnOCXpX_Click");
                // With the correction off, the X+ reading in the Z-up orientation equals the
                // probe's field, rounded to one decimal.
                Assert.Equal(new[] { 10.0, -5, 2.5 }, new[] { "x", "y", "z" }.Select(a => Math.Round(Num(form, "txtOCXpXH" + a + "Zup"), 1)));

                form.Fire("btnGenData_Click");
                // The Yes answers the question about saving a report, and the Save answer supplies
                // the file path.
                using (Harness.Answer("Yes")) using (Harness.Answer("Save", report)) form.Fire("btnOCCalc_Click");
                var text = File.ReadAllText(report);
                Assert.Contains("Uncorrected alignment error", text);
                Assert.Contains("Corrected alignment error estimate", text);
                // The report lists the inverse matrix row by row, with elements separated by two
                // spaces, in the same form as the boxes show.
                Assert.Contains("Inverse Matrix\r\n" + form.TextOf("txtOCXX") + "  " + form.TextOf("txtOCXY"), text);

                var m = new[] { "XX", "XY", "XZ", "YX", "YY", "YZ", "ZX", "ZY", "ZZ" };
                form.Fire("btnOCStoreEEPROM_Click");
                // Each of the nine elements is written and read back, which turns it green.
                Assert.All(m, e => Assert.Equal(Color.LightGreen, form.Get<Control>("txtOC" + e).BackColor));
                form.Fire("btnOCEnOrtho_Click");                // OV 1: the probe applies the stored matrix
                Assert.Equal(Color.LightGreen, form.Get<Control>("txtOCOrthoStat").BackColor);
                form.Fire("btnOCXpX_Click");
                var f = new[] { 10.0, -5, 2.5 };
                // With OV 1, each reading is one row of the matrix times the field. For example, x
                // = XX*10 + XY*(-5) + XZ*2.5, within 0.05.
                for (int r = 0; r < 3; r++)
                    Assert.Equal(Enumerable.Range(0, 3).Sum(c => Num(form, "txtOC" + m[3 * r + c]) * f[c]),
                        Num(form, "txtOCXpXH" + "xyz"[r] + "Zup"), 0.05);
                form.Fire("btnOCDisOrtho_Click");
                // Disabling sends OV 0, and the status box turns red again.
                Assert.Equal(Color.Red, form.Get<Control>("txtOCOrthoStat").BackColor);
            }
            finally { form.Dispose(); }
        }
    }

    [Fact]
    public void OptimizePortsWithProbeOpen_WritesTheKeysAndTheProbeStillStreams()
    {
        // dev0001a is the device key under FTDIBUS that the script creates for this port.
        const string ftdi = @"System\CurrentControlSet\Enum\FTDIBUS", key = ftdi + @"\dev0001a";
        using (new Probe("--axes 3 --field 10", Port))
        {
            // The key is removed through the registry API, since Mono caches the keys it has read.
            bool had = Registry.LocalMachine.OpenSubKey(ftdi) != null;
            // Passing false means there is no exception when the key is already absent, for
            // example on a first run.
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
            Harness.Run("bash", "stubs/ftdi_registry.sh " + Port).WaitForExit();
            // Mono keeps each key as a directory under MONO_REGISTRY_PATH, with the path
            // lowercased and backslashes turned into slashes. The values are stored in values.xml.
            var values = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", key.ToLower().Replace('\\', '/'), "0000/device parameters/values.xml");
            var form = Open();
            try
            {
                form.Fire("btOptimizePorts_Click");
                // Optimize reports the latency timer and buffer settings it wrote for the open
                // port.
                Assert.Contains(Port + "  LT: 2  RB: 0  TB: 0", form.TextOf("txtCCReadBuffer"));
                // The port that was open before optimising is open again afterwards.
                Assert.True(form.Get<SerialPort>("SerialPort1").IsOpen);
                // The file is polled because the write may reach disk only after the handler
                // returns.
                Assert.True(Harness.PumpUntil(() => File.ReadAllText(values).Contains("type=\"int\">2<")), "not saved");
                form.Fire("btContinueCOM_Click");
                Assert.Equal(10, LastX(form), 0.1);             // the reopened port still streams
            }
            finally
            {
                form.Dispose();
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                // The parent key is removed only if this test created it, so an FTDIBUS key that
                // existed before is left in place.
                if (!had) Registry.LocalMachine.DeleteSubKeyTree(ftdi, false);
            }
        }
    }

    // CalTimer_Tick: offset = (max + min) / 2, slope = (max - min) / field * 500; a field that does not
    // parse leaves the offset and slope as they were.
    [Theory]
    [InlineData("50", "0.050000", "5.000000")]
    [InlineData("x", "", "")]
    public void CalibrationArithmetic(string field, string offset, string slope)
    {
        var form = NewForm();
        try
        {
            // Worked example: max 0.3 and min -0.2 give offset (0.3 + -0.2) / 2 = 0.05 and slope
            // (0.3 - -0.2) / 50 * 500 = 5.
            var v = new[] { 0.1f, 0.3f, -0.2f, 0.05f };
            // DataPt holds the sample numbers 1 to 4, kept parallel to Vraw, as the timer expects.
            for (int i = 0; i < v.Length; i++) { form.Get<ArrayList>("Vraw").Add(v[i]); form.Get<ArrayList>("DataPt").Add(i + 1); }
            form.Get<Control>("txtCalField").Text = field;
            // The tick is called directly, so no port or running timer is needed.
            form.Call("CalTimer_Tick", form, EventArgs.Empty);
            Assert.Equal("0.300000", form.TextOf("txtCalPosV"));
            Assert.Equal("-0.200000", form.TextOf("txtCalNegV"));
            Assert.Equal(offset, form.TextOf("txtCalOffset"));
            Assert.Equal(slope, form.TextOf("txtCalSlope"));
        }
        finally { form.Dispose(); }
    }

    // btnOCCalc_Click: readings r = +-H e_i (no offset) from a known sensor matrix H give the inverse of H
    // normalised by the mean row and column length; a pair with an unreadable box does not count, and
    // with a column missing nothing is computed.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void OrthogonalityMatrixAndInverse(bool readable)
    {
        // H is almost diagonal, with small cross terms, so its inverse is well conditioned.
        var H = new double[,] { { 100, 2, -1 }, { 3, 100, 2 }, { -2, 1, 100 } };
        var form = NewForm();
        try
        {
            // box prefix and sign per reading: column 0 (X pair, Z up), column 1 (Y pair, Z up, minus-plus),
            // column 2 (Z pair, X down)
            var pairs = new[] { ("XpX", "Zup", 0, 1), ("XnX", "Zup", 0, -1), ("XpY", "Zup", 1, -1), ("XnY", "Zup", 1, 1), ("ZpX", "Xdwn", 2, 1), ("ZnX", "Xdwn", 2, -1) };
            foreach (var (name, orient, col, sign) in pairs)
                for (int a = 0; a < 3; a++)
                    form.Get<Control>("txtOC" + name + "H" + "xyz"[a] + orient).Text = (sign * H[a, col]).ToString("R");
            // One unreadable box drops the second Z reading, which leaves column 2 without a pair,
            // so all nine boxes must stay empty.
            if (!readable) form.Get<Control>("txtOCZnXHzXdwn").Text = "?";
            using (Harness.Answer("No")) form.Fire("btnOCCalc_Click");

            // w is the mean of the three row lengths and the three column lengths of H.
            double w = Enumerable.Range(0, 3).Sum(i => Math.Sqrt(Enumerable.Range(0, 3).Sum(j => H[i, j] * H[i, j]))
                + Math.Sqrt(Enumerable.Range(0, 3).Sum(j => H[j, i] * H[j, i]))) / 6;
            // Indices are taken modulo 3 so that the cofactor formula can step cyclically past the
            // last row or column.
            Func<int, int, double> m = (r, c) => H[r % 3, c % 3] / w;
            // With cyclic indices, this product difference already carries the cofactor's sign, so
            // no (-1)^(r+c) factor is needed.
            Func<int, int, double> cof = (r, c) => m(r + 1, c + 1) * m(r + 2, c + 2) - m(r + 1, c + 2) * m(r + 2, c + 1);
            double det = m(0, 0) * cof(0, 0) + m(0, 1) * cof(0, 1) + m(0, 2) * cof(0, 2);
            // The inverse is the transposed cofactor matrix over the determinant: element k at row
            // k/3, column k%3 takes cof(column, row).
            var inverse = Enumerable.Range(0, 9).Select(k => cof(k % 3, k / 3) / det).ToArray();
            // The boxes are in row-major order, matching how the inverse array is laid out.
            var boxes = new[] { "XX", "XY", "XZ", "YX", "YY", "YZ", "ZX", "ZY", "ZZ" }.Select(e => form.TextOf("txtOC" + e)).ToArray();
            for (int i = 0; i < 9; i++)
                if (!readable) Assert.Equal("", boxes[i]);
                else Assert.Equal(inverse[i], double.Parse(boxes[i]), 0.0002);
        }
        finally { form.Dispose(); }
    }

    // WrtEEPROMVerify (Save in EEPROM): a value whose stored read-back is already within +-5% is not
    // rewritten; one outside the band, or of the other sign, is written and read back. EEPROM 2 holds
    // 80 (1000/12.5), EEPROM 1 the offset 0.001. A slope that does not parse writes nothing. Either way
    // the button and the timers are back as before.
    [Theory]
    [InlineData("12.048", null, "SW 12.048", 80.0, 0.001)]     // 1000/12.048 = 83.0: 80 is inside 78.85..87.15, kept
    [InlineData("13.158", null, "SW 13.158", 76.0, 0.001)]     // 76.0: 80 is outside 72.2..79.8, rewritten
    [InlineData("-12.5", null, "SW -12.5", -80.0, 0.001)]
    [InlineData("12.5", "0", "SW 12.5", 80.0, 0.0)]
    [InlineData("x", null, "ERROR!", 80.0, 0.001)]
    public void EepromWriteVerifyTolerance(string slope, string offset, string text, double stored, double storedOffset)
    {
        using (new Probe("--axes 1", Port))
        {
            var form = Open();
            try
            {
                form.Fire("btnCalToField_Click");
                form.Get<Control>("txtCalSlope").Text = slope;
                // With no offset given, the offset box is unchecked, so only the slope is written
                // and EEPROM 1 keeps 0.001.
                form.Get<CheckBox>("cbCalOffset").Checked = offset != null;
                form.Get<Control>("txtCalOffset").Text = offset;
                form.Fire("btnCalEEPROM_Click");
                Assert.StartsWith(text, form.TextOf("txtCalReadBuffer"));
                if (offset != null) Assert.Contains("OW " + offset + "\r\n", form.TextOf("txtCalReadBuffer"));
                var port = form.Get<SerialPort>("SerialPort1");
                // GetMemString reads straight from the probe, so the asserts see what is actually
                // stored, not what the form shows.
                Assert.Equal(stored, double.Parse((string)form.Call("GetMemString", port, 2)), 0.01);
                Assert.Equal(storedOffset, double.Parse((string)form.Call("GetMemString", port, 1)), 6);
                // DarkTurquoise is the button's resting colour, checked after both success and
                // failure.
                Assert.Equal(Color.DarkTurquoise, form.Get<Control>("btnCalEEPROM").BackColor);
                Assert.True(form.Get<Timer>("CalTimer").Enabled && form.Get<Timer>("GUITimer").Enabled, "timers left stopped");
            }
            finally { form.Dispose(); }
        }
    }

    // btnRetrieveCoeffs_Click range checks: TMR types sensitivity 7..25 mV/V/Oe, offset +-0.03 V; Hall types
    // (1-3) 0.017..0.060, +-0.001. X is over the upper limit, Y under the lower one, Z just inside.
    [Theory]
    [InlineData(0, "39.21569", "144.9275", "40.16064", "-0.031", "0.031", "0.029")]       // 25.5, 6.9, 24.9
    [InlineData(1, "16393.44", "59171.6", "16949.15", "-0.0011", "0.0011", "0.0009")]     // 0.061, 0.0169, 0.059
    public void CheckRangeLimitsPerProbeType(int type, string senX, string senY, string senZ, string offX, string offY, string offZ)
    {
        using (new Probe("--axes 3", Port))
        {
            var form = Open();
            try
            {
                var sp = form.Get<SerialPort>("SerialPort1");
                // Sensitivities are stored as 1000/value: 1000 / 39.21569 = 25.5, which is above
                // 25; 1000 / 144.9275 = 6.9, below 7; 1000 / 40.16064 = 24.9, inside.
                var eeprom = new[] { (2, senX), (32, senY), (42, senZ), (1, offX), (31, offY), (41, offZ) };
                // Each write is read back, so a failed write stops the test here instead of
                // showing up later as a wrong colour.
                foreach (var (addr, value) in eeprom) Assert.True((bool)form.Call("WriteVerifyEEPROM", sp, addr, value));
                form.Fire("btnMainFileInitProbe_Click");
                form.Get<ComboBox>("cboInitProbeType").SelectedIndex = type;
                form.Fire("btnRetrieveCoeffs_Click");   // four FAILURE messages, answered OK
                var expected = new[] { ("txtInitSenX", Color.Red), ("txtInitSenY", Color.Pink), ("txtInitSenZ", Color.White),
                    ("txtInitOffX", Color.Pink), ("txtInitOffY", Color.Red), ("txtInitOffZ", Color.White) };
                // Red marks a value over the upper limit and pink one under the lower limit. So
                // -0.031 is pink and 0.031 is red.
                foreach (var (box, color) in expected) Assert.True(form.Get<Control>(box).BackColor == color, box + " " + form.Get<Control>(box).BackColor);
            }
            finally { form.Dispose(); }
        }
    }

    // btnInitUpdateDB_Click: a 1-axis probe's row stops after LinValidX (14 fields), a 3-axis probe's row
    // has Y, Z and the ortho block too (44 fields, as the header).
    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    public void DatabaseRowLayout(int axes)
    {
        using (new Probe("--axes " + axes, Port))
        {
            var form = Open();
            try
            {
                var db = Path.Combine(dir, "db.csv");
                form.Fire("btnMainFileInitProbe_Click");
                form.Fire("btnRetrieveCoeffs_Click");
                using (Harness.Answer("Save", db)) form.Fire("btnOpenDatabase_Click");
                form.Fire("btnInitUpdateDB_Click");
                var lines = File.ReadAllLines(db);
                // The header always has 44 fields, whatever the axis count.
                Assert.Equal(44, lines[0].Split(',').Length);
                // Each axis block has ten fields: sensitivity, offset, A0 to A5, and the
                // calibration and linearisation flags.
                var axis = new[] { "12.5", "0.001", "0", "1", "0", "-5", "0", "78.5", "Y", "Y" };
                var expected = new[] { "PROBE-0001", "20240115", form.TextOf("txtInitFirmware"), "120000" }
                    .Concat(Enumerable.Repeat(axis, axes).SelectMany(a => a))
                    .Concat(axes == 3 ? new[] { "1", "0", "0", "0", "1", "0", "0", "0", "1", "Y" } : new string[0]);
                // Fields are trimmed because the form may pad them with spaces.
                Assert.Equal(expected, lines[1].Split(',').Select(s => s.Trim()));
            }
            finally { form.Dispose(); }
        }
    }
}
