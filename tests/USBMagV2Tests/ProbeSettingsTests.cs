/*
 * Tests the digitizer, sensor, calibration-coefficient, offset and sensitivity pages of Form1
 * against the probe script (stubs/probe.py) on one or two /dev/ttyUSB links. Run starts the
 * script, opens the ports through the COM page handlers and presses Continue, then hands the
 * streaming form to each test body. Handlers are fired through Harness's reflection helpers, and
 * results are read from control text, meter captions, colours or the parsed lists. The lists are
 * judged by averages or medians over their newest entries, so a single noisy or late record does
 * not decide a test. Each wait pumps the message loop, so the form's timers keep running while the
 * test waits.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using USBMagV2;
using Xunit;

// The digitizer and sensor pages, the calibration coefficients, the offsets and
// the manual sensitivity, each run through Form1 as Main builds it against the stand-in probe.
public class ProbeSettingsTests
{
    /// <summary>
    /// These link names differ from those in LiveDataTests, so each class's Probe creates and
    /// removes its own links.
    /// </summary>
    const string P1 = "/dev/ttyUSB30", P2 = "/dev/ttyUSB31";

    // Opens the probe's ports on the COM page, presses Continue, and runs body once data streams.
    static void Run(string args, string[] ports, Action<Form1> body)
    {
        using (var probe = new Probe(args, ports))
        {
            var form = Harness.NewForm();
            // The form is disposed even when the body fails, and before the probe's using block
            // sends SIGTERM; disposing it also stops the form's four timers through NewForm's
            // handler.
            try
            {
                form.Get<Control>("cboPort1").Text = ports[0];
                form.Fire("btnOpen1_Click");
                // Port 2 is opened only when a second link is given; its Open button is enabled
                // only after port 1 has found a valid probe.
                if (ports.Length > 1)
                {
                    form.Get<Control>("cboPort2").Text = ports[1];
                    form.Fire("btnOpen2_Click");
                }
                form.Fire("btContinueCOM_Click");
                // More than ten X values are awaited so that Last's ten-value window holds only
                // streamed data; PumpUntil gives up after 10 s and returns false, which fails the
                // test.
                Assert.True(Harness.PumpUntil(() => form.Get<ArrayList>("Probe1FieldX").Count > 10));
                body(form);
            }
            finally { form.Dispose(); }
        }
    }

    // The mean of the last ten streamed values of a list (Probe1FieldX, ...), as parsed by the program.
    static float Last(Form1 form, string list)
    {
        var l = form.Get<ArrayList>(list);
        // The list holds boxed objects, hence Convert.ToSingle. With 14 values, Skip(4) leaves the
        // newest ten; with fewer than ten, Math.Max(0, …) keeps them all. An empty list makes
        // Average throw.
        lock (l) return l.Cast<object>().Skip(Math.Max(0, l.Count - 10)).Select(Convert.ToSingle).Average();
    }

    static void Settles(Form1 form, string list, float expected, float tolerance = 0.02f)
    {
        // This result is ignored; the assertion below repeats the check so that a failure reports
        // the value actually reached.
        Harness.PumpUntil(() => Math.Abs(Last(form, list) - expected) < tolerance);
        Assert.InRange(Last(form, list), expected - tolerance, expected + tolerance);
    }

    // Seconds between records: the median step of the last six times of Probe1Times or Probe2Times.
    static double Period(Form1 form, string list)
    {
        var l = form.Get<ArrayList>(list);
        lock (l)
        {
            // A negative Skip count skips nothing. Six times give five steps, and ElementAt(2) of
            // the sorted steps is their median. For example, steps 0.02, 0.02, 0.12, 0.02, 0.02
            // sort to 0.02 ×4 then 0.12, so the result is 0.02. With fewer than four times,
            // ElementAt(2) throws.
            var t = l.Cast<object>().Skip(l.Count - 6).Select(Convert.ToDouble).ToList();
            return t.Zip(t.Skip(1), (a, b) => b - a).OrderBy(d => d).ElementAt(2);
        }
    }

    /// <summary>
    /// Unlike LiveDataTests.Select, the combo is not focused first.
    /// </summary>
    static void Select(Form1 form, string combo, int index) => form.Get<ComboBox>(combo).SelectedIndex = index;

    static void Type(Form1 form, string box, string text) => form.Get<Control>(box).Text = text;

    [Fact]
    public void DigitizerPage_FilterGainConverterAndSamples() => Run("--axes 3 --field 50,0,0", new[] { P1 }, form =>
    {
        var meter = form.Get<DigMeter>("DataCntrlMeter");
        form.Fire("btnDigitizer_Click");
        form.Fire("btnDigDisableLPF_Click");
        // The data page's meter reports the filter state in its bottom-right caption.
        Assert.True(Harness.PumpUntil(() => meter.txtBotRight == "LPF Off"));
        form.Fire("btnDigEnableLPF_Click");
        Assert.True(Harness.PumpUntil(() => meter.txtBotRight == "LPF On"));

        // 50 Oe is whole at gain 1 (dynamic range) and clips near 25 Oe at gain 8 (low noise).
        foreach (var (button, field) in new[] { ("btnDigDynRange_Click", 50f), ("btnDigLowNoise_Click", 24.92f),
                                               ("btnDataCtrlsDynRange_Click", 50f), ("btnDataCntrlsLowNoise_Click", 24.92f) })
        {
            form.Fire(button);
            Settles(form, "Probe1FieldX", field, 0.1f);
        }

        // The converter buttons of the digitizer page and of the data page.
        foreach (var (button, bits) in new[] { ("btnDigADCFast_Click", "12"), ("btnDigADCNorm_Click", "16"),
                                              ("btnDataCntrlsADCFast_Click", "12"), ("btnDataCntrlsADCNormal_Click", "16") })
        {
            // Each converter button is followed by a visit to the ADC bits page to read the result
            // back; Return leaves that page before the next button. Only port 1 is open, so probe
            // 2's box reads "No Probe".
            form.Fire(button);
            form.Fire("btnDigSetADCBits_Click");
            Assert.Equal(bits, form.TextOf("cboBitsSet1"));
            Assert.Equal("No Probe", form.TextOf("cboBitsSet2"));
            form.Fire("btnADCBitsReturn_Click");
        }

        // The samples box starts at 1. The second visit to the page shows 8, read back after
        // Return.
        form.Fire("btnDigADCSamples_Click");
        Assert.Equal("1", form.TextOf("cboSamples1"));
        Type(form, "cboSamples1", "8");
        form.Fire("btnSamples1_Click");
        form.Fire("btnSamplesReturn_Click");
        form.Fire("btnDigADCSamples_Click");
        Assert.Equal("8", form.TextOf("cboSamples1"));
    });

    [Fact]
    public void AdcBitsPage_SetsTheChosenProbesBits() => Run("--axes 3,1", new[] { P1, P2 }, form =>
    {
        form.Fire("btnDigSetADCBits_Click");
        Type(form, "cboBitsSet2", "14");
        form.Fire("btnBitsSet2_Click");
        // Reopening the page rereads both probes: only probe 2 changes to 14, while probe 1 keeps
        // 16.
        form.Fire("btnDigSetADCBits_Click");
        Assert.Equal("16", form.TextOf("cboBitsSet1"));
        Assert.Equal("14", form.TextOf("cboBitsSet2"));
    });

    [Fact]
    public void SensorPage_AcMeasurementCouplingAndReadDelay() => Run("--axes 3,1 --field 0.2,0.05,-0.4 --field 0.3", new[] { P1, P2 }, form =>
    {
        // The title is read on each call, so every check sees the current axis title.
        Func<string> title = () => form.Get<Chart>("DataCntrlsChart").ChartAreas[0].AxisY.Title;
        form.Fire("btnSensor_Click");
        form.Fire("btnSenACDC_Click");
        Assert.Equal("AC Magnetic Field (Oe)", title());
        Assert.Equal(title(), form.Get<Chart>("chChartOnly").ChartAreas[0].AxisY.Title);
        Settles(form, "Probe1FieldX", 0f);      // the rms of a steady field
        form.Fire("btnSenACDC_Click");
        Assert.Equal("Magnetic Field (Oe)", title());
        Settles(form, "Probe1FieldX", 0.2f);

        // Coupling is set for probe 2 only, so probe 1 must keep its steady 0.2.
        form.Fire("btnSenCoupleAC_Click");
        form.Fire("btnCoupleACSetAC2_Click");
        Settles(form, "Probe2FieldX", 0f);      // AC coupling removes the steady field
        Settles(form, "Probe1FieldX", 0.2f);
        form.Fire("btnCoupleACSetDC2_Click");
        Settles(form, "Probe2FieldX", 0.3f);
        form.Fire("btnCoupleACReturn_Click");

        form.Fire("btnSenReadDelay_Click");
        Type(form, "txtProbe1Delay", "100");
        form.Fire("btnSetProbe1Delay_Click");
        // The result is ignored; the wait lets records from before the delay leave Period's
        // six-time window. Probe 2's period is not changed.
        Harness.PumpUntil(() => Period(form, "Probe1Times") > 0.11);
        Assert.InRange(Period(form, "Probe1Times"), 0.11, 0.13);  // 20 ms + 100 ms
        Assert.InRange(Period(form, "Probe2Times"), 0.015, 0.025);
    });

    [Fact]
    public void CoefficientsPage_ShowsTheChosenProbeAndAxis() => Run("--axes 3,1", new[] { P1, P2 }, form =>
    {
        var port1 = form.Get<System.IO.Ports.SerialPort>("SerialPort1");
        foreach (var command in new[] { "OM Z 0.0042", "wf 40 0", "wf 44 7" })   // Z: offset, cal not valid, A0
        {
            // Each command is followed by a 100 ms pump before the next is written. The three set
            // probe 1's Z offset, its cal-valid flag and its A0.
            form.Call("WriteCOMAsync", port1, command);
            Harness.Pump(100);
        }
        form.Fire("btnSensor_Click");
        form.Fire("btnSenDispCalCoeff_Click");
        Assert.Equal(6, form.Get<TabControl>("tabTopLevel").SelectedIndex);
        Func<string, Color> led = name => form.Get<Control>(name).BackColor;

        // Probe index 1 picks probe 1 and axis index 2 picks Z: the Z offset of 0.0042 written
        // above comes back here.
        Select(form, "cboSensorSelProbe", 1);
        Select(form, "cboCalCoefSensorAxis", 2);
        form.Fire("btnSenCalCoefGo_Click");
        Assert.Equal(new[] { "PROBE-0001", "12.5", "0.0042", "1", "16", "2.500", "7", "1", "0", "-5", "0", "78.5" },
            new[] { "txtSensorID", "txtSenCalSensitivity", "txtSenCalOffset", "txtSenCalNumSamps", "txtSenCalNumBits",
                    "txtSenCalRefV", "txtSenCalA0", "txtSenCalA1", "txtSenCalA2", "txtSenCalA3", "txtSenCalA4", "txtSenCalA5" }
                .Select(b => form.TextOf(b).Trim()));
        // Kept so that probe 2's firmware text can be shown to differ while having the same
        // ending.
        var firmware = form.TextOf("txtSensorFirmware");
        Assert.EndsWith(" V3.0", firmware);
        Assert.Equal(new[] { Color.DarkRed, Color.Green }, new[] { led("txtSenCalCalValidLED"), led("txtSenCalLinValidLED") });

        Select(form, "cboCalCoefSensorAxis", 0);
        form.Fire("btnSenCalCoefGo_Click");
        // X still has the default offset 0.001 and A0 0, so both lights are green.
        Assert.Equal(new[] { "0.001", "0" }, new[] { form.TextOf("txtSenCalOffset"), form.TextOf("txtSenCalA0") });
        Assert.Equal(new[] { Color.Green, Color.Green }, new[] { led("txtSenCalCalValidLED"), led("txtSenCalLinValidLED") });

        // A 1-axis probe has no Y: the boxes say so and the lights stay red, though its X is valid.
        Select(form, "cboSensorSelProbe", 2);
        Select(form, "cboCalCoefSensorAxis", 1);
        form.Fire("btnSenCalCoefGo_Click");
        Assert.Equal(new[] { "PROBE-0002", "ind out of rng", "ind out of rng" },
            new[] { "txtSensorID", "txtSenCalSensitivity", "txtSenCalA0" }.Select(b => form.TextOf(b).Trim()));
        Assert.EndsWith(" V3.0", form.TextOf("txtSensorFirmware"));
        Assert.NotEqual(firmware, form.TextOf("txtSensorFirmware"));
        Assert.Equal(new[] { Color.DarkRed, Color.DarkRed }, new[] { led("txtSenCalCalValidLED"), led("txtSenCalLinValidLED") });
    });

    [Fact]
    public void RelativeAutoAndRemovedOffset_MoveTheStream() => Run("--axes 3 --field 0.2,0.05,-0.4", new[] { P1 }, form =>
    {
        // Each axis must settle in turn, to within 0.02.
        Action<float, float, float> stream = (x, y, z) =>
        {
            Settles(form, "Probe1FieldX", x);
            Settles(form, "Probe1FieldY", y);
            Settles(form, "Probe1FieldZ", z);
        };
        form.Fire("btnDataCntrlsRelOff_Click");
        Assert.Equal(Color.LightGreen, form.Get<Control>("btnDataCntrlsRelOff").BackColor);
        stream(0, 0, 0);
        form.Fire("btnDataCntrlsRelOff_Click");
        // The button's colour shows whether the relative offset is on: light green when on, dark
        // turquoise when off.
        Assert.Equal(Color.DarkTurquoise, form.Get<Control>("btnDataCntrlsRelOff").BackColor);
        stream(0.2f, 0.05f, -0.4f);

        form.Fire("btnSensor_Click");
        // The sensor page is entered again before each offset handler is fired.
        form.Fire("btnSenAutoOffset_Click");
        form.Fire("btnAutoOffset_Click");
        stream(0, 0, 0);
        form.Fire("btnSensor_Click");
        form.Fire("btnSenAutoOffset_Click");
        form.Fire("btnAORemoveOffset_Click");
        stream(0.2f, 0.05f, -0.4f);
    });

    // The offset is taken with single samples; the probe's own sample count is put back afterwards.
    [Theory]
    [InlineData("btnSenAutoOffset_Click,btnAutoOffset_Click")]
    [InlineData("btnDataCntrlsRelOff_Click")]
    public void Offset_KeepsTheProbesSampleCount(string handlers) => Run("--axes 3 --field 0.2,0.05,-0.4", new[] { P1 }, form =>
    {
        // The sample count is set to 8 before the offset handlers run, so the readback checks that
        // 8 survives.
        form.Fire("btnDigADCSamples_Click");
        Type(form, "cboSamples1", "8");
        form.Fire("btnSamples1_Click");
        foreach (var handler in handlers.Split(',')) form.Fire(handler);
        Settles(form, "Probe1FieldX", 0);
        form.Fire("btnDigADCSamples_Click");
        Assert.Equal("8", form.TextOf("cboSamples1"));
    });

    [Fact]
    public void ManualOffsetAndSensitivity_UpdateAndSet() => Run("--axes 3,1 --field 0.2,0.05,-0.4 --field 0.3", new[] { P1, P2 }, form =>
    {
        form.Fire("btnSensor_Click");
        form.Fire("btnSenManualOffset_Click");
        // X's default offset, 0.001, fills both the present and the desired box.
        Assert.Equal(new[] { "0.001", "0.001" }, new[] { form.TextOf("txtManOffsetPresent"), form.TextOf("txtManOffsetDesired") });
        Select(form, "cbManOffsetAxis", 1);
        Type(form, "txtManOffsetDesired", "0.003");
        form.Fire("btnManOffsetSet_Click");                 // OM Y 0.003
        Assert.Equal("0.003", form.TextOf("txtManOffsetPresent"));
        // Raising Y's offset from 0.001 to 0.003 adds 0.002; scaled by 1000/12.5 this is 0.16, so
        // Y moves from 0.05 to −0.11. X is not touched.
        Settles(form, "Probe1FieldY", 0.05f - 0.002f * 1000 / 12.5f);
        Settles(form, "Probe1FieldX", 0.2f);
        foreach (var (axis, offset) in new[] { (0, "0.001"), (1, "0.003") })
        {
            Select(form, "cbManOffsetAxis", axis);
            // Update rereads the chosen axis's present offset: 0.001 for X, 0.003 for Y.
            form.Fire("btnManOffsetUpdate_Click");
            Assert.Equal(offset, form.TextOf("txtManOffsetPresent"));
        }
        // Text that is no number is marked and nothing is sent.
        Type(form, "txtManOffsetDesired", "x");
        form.Fire("btnManOffsetSet_Click");
        // The present box keeps 0.003, which shows the invalid text changed nothing.
        Assert.Equal(new[] { "0.003", "Not Valid" }, new[] { form.TextOf("txtManOffsetPresent"), form.TextOf("txtManOffsetDesired") });
        form.Fire("btnManOffsetReturn_Click");

        // Sensitivity of probe 2, chosen by index 2.
        form.Fire("btnSensor_Click");
        form.Fire("btnManualSensitivity_Click");
        Assert.Equal("12.5", form.TextOf("txtManSenPresent"));
        Select(form, "cbManSenProbe", 2);
        Type(form, "txtManSenDesired", "25");
        form.Fire("btnManSenSet_Click");                    // SM 25
        Assert.Equal("25", form.TextOf("txtManSenPresent"));
        // Doubling the sensitivity from 12.5 to 25 halves probe 2's reading: 0.3 becomes 0.15.
        Settles(form, "Probe2FieldX", 0.15f);
        // The box is emptied so that the value it shows after Update must have been read back.
        Type(form, "txtManSenPresent", "");
        form.Fire("btManSenUpdate_Click");
        Assert.Equal("25", form.TextOf("txtManSenPresent"));

        // Text that is no number counts as 0, which is refused with the message.
        Type(form, "txtManSenDesired", "x");
        form.Fire("btnManSenSet_Click");
        Assert.Equal(new[] { "25", "Cannot Set To 0" }, new[] { form.TextOf("txtManSenPresent"), form.TextOf("txtManSenDesired") });
    });
}
