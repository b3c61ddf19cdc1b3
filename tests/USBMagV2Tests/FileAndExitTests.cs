using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using USBMagV2;
using Xunit;

// Export and data logger, sampling frequency, command line, exit with the
// probe write-back, tray; and the export/log block layout for one probe and for two.
public class FileAndExitTests : IDisposable
{
    const string P1 = "/dev/ttyUSB40", P2 = "/dev/ttyUSB41";
    readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FileAndExit" + Guid.NewGuid())).FullName;

    public void Dispose() => Directory.Delete(dir, true);

    // Opens the probes' ports and presses Continue, as a user does from the COM page.
    static Form1 Start(Probe probe)
    {
        var form = Harness.NewForm();
        for (int i = 0; i < probe.Ports.Length; i++)
        {
            form.Get<Control>("cboPort" + (i + 1)).Text = probe.Ports[i];
            form.Fire("btnOpen" + (i + 1) + "_Click");
        }
        using (Harness.Answer("OK")) form.Fire("btContinueCOM_Click");
        Assert.True(Harness.PumpUntil(() => form.Get<ArrayList>("Probe2Times").Count > 20));
        return form;
    }

    // Runs a handler that shows a message box, and returns the box's text (Mono keeps it in
    // msgbox_text) after pressing OK.
    static string MessageOf(Form1 form, string handler)
    {
        string text = null;
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
            {
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.DialogResult = DialogResult.OK;
            }
        };
        timer.Start();
        try { form.Fire(handler); } finally { timer.Dispose(); }
        return text;
    }

    // The blocks of an export or log file: each is a header line, the column line and the rows.
    static string[][] Blocks(string file) =>
        Regex.Split(File.ReadAllText(file).TrimEnd(), "(?:\r\n)?" + Regex.Escape(Environment.NewLine) + "(?=USBMagV2_V)")
            .Select(b => b.Split(new[] { "\r\n" }, StringSplitOptions.None)).ToArray();

    [Fact]
    public void ExportAndDataLoggerWriteBlocksOnClear()
    {
        using (var probe = new Probe("--axes 3,1", P1, P2))
        using (var form = Start(probe))
        {
            string export = Path.Combine(dir, "export.txt"), log = Path.Combine(dir, "log.txt");
            using (Harness.Answer("Save", export)) form.Fire("btnFileExport_Click");
            var block = Blocks(export).Single();
            Assert.Equal("t1,B1x,B1y,B1z,t2,B2x", block[1]);
            Assert.True(block.Length > 20);
            Assert.All(block.Skip(2), row => Assert.Equal(6, row.Split(',').Length));
            Assert.StartsWith("0,", block[2]);
            // A second export to the same file replaces it, once the overwrite is confirmed.
            using (Harness.Answer("Save", export)) using (Harness.Answer("OK")) form.Fire("btnFileExport_Click");
            Assert.Single(Blocks(export));

            using (Harness.Answer("Save", log)) form.Fire("btnFileDataLog_Click");
            Assert.False(File.Exists(log));
            Harness.Pump(300);
            form.Fire("btnChartClearChart_Click");
            Assert.True(Blocks(log).Single().Length > 10);
            // The data page's Clear Chart empties the chart without logging; stopping the logger stops the blocks.
            form.Fire("btnClrChart_Click");
            Harness.Pump(300);
            form.Fire("btnChartClearChart_Click");
            Assert.Equal(2, Blocks(log).Length);
            form.Fire("btnFileDataLog_Click");
            Harness.Pump(300);
            form.Fire("btnChartClearChart_Click");
            Assert.Equal(2, Blocks(log).Length);
        }
    }

    [Fact]
    public void SamplingFrequencyOfEachProbeFromTheRecordTimes()
    {
        using (var form = Harness.NewForm())
            Assert.Equal("Error: COM port not open", MessageOf(form, "btnDigitizerGetSampFreq_Click"));
        using (var probe = new Probe("--axes 3,1", P1, P2))
        using (var form = Start(probe))
        {
            // The rate is 1 / the mean positive step between record times (all of them while fewer than the chart's points).
            form.Fire("btnDataCntrlsPause_Click");
            Harness.Pump(300);
            var text = MessageOf(form, "btnDigitizerGetSampFreq_Click");
            foreach (var n in new[] { 1, 2 })
            {
                var t = form.Get<ArrayList>("Probe" + n + "Times").Cast<float>().ToList();
                var steps = t.Zip(t.Skip(1), (a, b) => b - a).Where(d => d > 0).ToList();
                float sum = 0;
                steps.ForEach(d => sum += d);
                Assert.Contains("Probe " + n + " Sample Frequency = " + (1f / (sum / steps.Count)).ToString("F3") + " Hz\r\n", text);
            }
            // Ten records are too few; past the chart's point count only the last steps count.
            form.Fire("btnClrChart_Click");
            var times = form.Get<ArrayList>("Probe1Times");
            times.AddRange(Enumerable.Range(0, 10).Select(i => (float)i).ToArray());
            Assert.Equal("Probe 1 Sample Frequency Calculation Error.\r\nPlease try again.\r\n"
                + "Probe 2 Sample Frequency Calculation Error.\r\nPlease try again.\r\n", MessageOf(form, "btnDigitizerGetSampFreq_Click"));
            times.AddRange(Enumerable.Range(1, 20).Select(i => 9 + i / 8f).ToArray());
            form.Get<Control>("txtChartDataPts").Text = "20";
            Assert.StartsWith("Probe 1 Sample Frequency = 8.000 Hz\r\n", MessageOf(form, "btnDigitizerGetSampFreq_Click"));
            // A point count that is no number takes every step: 9 of 1 s and 20 of 0.125 s.
            form.Get<Control>("txtChartDataPts").Text = "x";
            Assert.StartsWith("Probe 1 Sample Frequency = " + (29 / 11.5f).ToString("F3") + " Hz\r\n", MessageOf(form, "btnDigitizerGetSampFreq_Click"));
        }
    }

    [Fact]
    public void CommandLineSendsTypedAndScriptCommandsExportsAndClearsTheReplies()
    {
        using (var probe = new Probe("", P1))
        using (var form = Harness.NewForm())
        {
            form.Get<Control>("cboPort1").Text = P1;
            form.Fire("btnOpen1_Click");
            form.Fire("btnDigCommLine_Click");
            var receive = form.Get<Control>("txtCLReceive");

            form.Get<Control>("txtCLMessage").Text = "RF 20";
            form.Fire("btnCLSend_Click");
            Assert.True(Harness.PumpUntil(() => receive.Text.Contains("RF[20]:  50\r\n")), receive.Text);
            Assert.Equal("", form.TextOf("txtCLMessage"));

            string script = Path.Combine(dir, "script.txt"), export = Path.Combine(dir, "received.txt");
            File.WriteAllText(script, "GS\r\nRF 21");
            using (Harness.Answer("Open", script)) form.Fire("cboCLImportScript_Click");
            Assert.Equal("GS\r\nRF 21", form.TextOf("txtCLMessage"));
            form.Fire("btnCLClrRcv_Click");
            form.Fire("btnCLSend_Click");
            Assert.True(Harness.PumpUntil(() => receive.Text.Contains("RF[21]:  0\r\n")), receive.Text);
            Assert.StartsWith("PROBE-0001", receive.Text);

            using (Harness.Answer("Save", export)) form.Fire("btnCLExport_Click");
            Assert.Equal(receive.Text, File.ReadAllText(export));
            form.Fire("btnCLClrRcv_Click");
            Assert.Equal("", receive.Text);
        }
    }

    [Fact]
    public void ExitStopsTheStreamAndWritesRangeLanguageAndGainBackToTheProbes()
    {
        // The stand-in's traffic log (-v) goes to a file; the program runs in a child, since exit ends it.
        string log = Path.Combine(dir, "probe.log");
        var probe = Process.Start(new ProcessStartInfo("sh", "-c 'exec python3 stubs/probe.py --probes 2 --axes 3,1 --links "
            + P1 + "," + P2 + " -v 2>" + log + "'") { UseShellExecute = false, WorkingDirectory = Harness.Root });
        try
        {
            Assert.True(Harness.PumpUntil(() => File.Exists(P1) && File.Exists(P2)));
            var child = Harness.Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "USBMagV2Tests.exe") + " cboPort1=" + P1 + " btnOpen1_Click cboPort2="
                + P2 + " btnOpen2_Click btContinueCOM_Click btnDataCtrlsDynRange_Click cbDataCntrlsAGRange=100 btFileExit_Click");
            Assert.True(child.WaitForExit(60000));
            Assert.True(child.ExitCode == 0, child.StandardError.ReadToEnd());
        }
        finally
        {
            using (var kill = Process.Start("kill", "-TERM " + probe.Id)) kill.WaitForExit();
            probe.WaitForExit(3000);
        }
        foreach (var p in new[] { "probe1", "probe2" })
        {
            var sent = File.ReadAllLines(log).Where(l => l.StartsWith(p + " -> ")).Select(l => l.Substring(p.Length + 4)).ToList();
            Assert.Equal(new[] { "'PE'", "'WF 20 100'", "'WF 21 0'", "'WF 22 1'" }, sent.Skip(sent.Count - 4));
        }
    }

    [Fact]
    public void MinimiseShowsTheTrayIconAndItsDoubleClickRestores()
    {
        using (var form = Harness.NewForm())
        {
            var tray = form.Get<NotifyIcon>("notifyIcon1");
            Assert.False(tray.Visible);
            WindowManagerHides(form, true);
            Assert.True(Harness.PumpUntil(() => tray.Visible));
            Assert.Equal(FormWindowState.Minimized, form.WindowState);

            // Mono hands the restore to the window manager, and the test does that part.
            form.Call("notifyIcon1_DoubleClick", form, EventArgs.Empty);
            Assert.Equal(FormWindowState.Normal, typeof(Form).GetField("window_state", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
            WindowManagerHides(form, false);
            Harness.Pump(200);
            Assert.True(form.Visible && form.WindowState == FormWindowState.Normal);
            // Mono raises no Resize for this restore (Windows does), so the icon goes at the next resize.
            form.Width -= 10;
            Assert.True(Harness.PumpUntil(() => !tray.Visible));
        }
    }

    // Xvfb has no window manager to minimise or restore the window: this sets the state it would
    // set on the form's frame window, which Mono reads as the form's WindowState.
    static void WindowManagerHides(Form1 form, bool hidden)
    {
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        XQueryTree(display, form.Handle, out IntPtr root, out IntPtr frame, out IntPtr children, out int count);
        XChangeProperty(display, frame, XInternAtom(display, "_NET_WM_STATE", false), (IntPtr)4, 32, 0,
            new[] { XInternAtom(display, "_NET_WM_STATE_HIDDEN", false) }, hidden ? 1 : 0);
        XCloseDisplay(display);
    }

    [DllImport("libX11")] static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11")] static extern int XCloseDisplay(IntPtr display);
    [DllImport("libX11")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11")] static extern int XQueryTree(IntPtr display, IntPtr w, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
    [DllImport("libX11")] static extern int XChangeProperty(IntPtr display, IntPtr w, IntPtr property, IntPtr type, int format, int mode, IntPtr[] data, int count);

    // The block both the export and the data logger write: header, the columns of the probes that
    // have data (three-axis or one-axis by the probe's type), times from each probe's first
    // record, blanks for the probe with fewer rows, and a blank line.
    [Theory]
    [InlineData(1, "t1,B1x,B1y,B1z|0,0.25,-0.5,2|0.5,1.5,0.75,-3")]
    [InlineData(2, "t1,B1x,B1y,B1z,t2,B2x|0,0.25,-0.5,2,0,4|0.5,1.5,0.75,-3,0.25,-8| ,,,,0.5,16")]
    public void ExportAndLogBlockLayout(int probes, string rows)
    {
        using (var form = Harness.NewForm())
        {
            Fill(form, 1, 3, new[] { 10f, 10.5f }, new[] { 0.25f, 1.5f }, new[] { -0.5f, 0.75f }, new[] { 2f, -3f });
            if (probes == 2) Fill(form, 2, 1, new[] { 3f, 3.25f, 3.5f }, new[] { 4f, -8f, 16f });
            string export = Path.Combine(dir, "export.txt"), log = Path.Combine(dir, "log.txt");
            using (Harness.Answer("Save", export)) form.Fire("btnFileExport_Click");
            using (Harness.Answer("Save", log)) form.Fire("btnFileDataLog_Click");
            form.Fire("btnChartClearChart_Click");
            foreach (var file in new[] { export, log })
                Assert.Matches(@"^USBMagV2_V\d+\.\d+\.\d+\.\d+_\d\d-\d\d-\d{4}_\d\d:\d\d:\d\d\r\n"
                    + Regex.Escape(rows.Replace("|", "\r\n") + "\r\n" + Environment.NewLine) + @"\z", File.ReadAllText(file));
        }
    }

    // Puts records into a probe's lists, as the parser does, and sets its type as Continue does.
    static void Fill(Form1 form, int n, int type, params float[][] lists)
    {
        var names = new[] { "Times", "FieldX", "FieldY", "FieldZ" };
        for (int i = 0; i < lists.Length; i++) form.Get<ArrayList>("Probe" + n + names[i]).AddRange(lists[i]);
        object probe = form.Get<object>("Probe" + n);
        probe.GetType().GetField("type").SetValue(probe, type);
        form.Set("Probe" + n, probe);
    }
}
