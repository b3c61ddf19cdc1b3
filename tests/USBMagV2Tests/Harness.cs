using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using USBMagV2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives Form1 as Main builds it: its private controls and handlers are reached by reflection, and
// its timers run while Pump lets the message loop work.
static class Harness
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

    // Mono's registry for the FTDI keys (stubs/ftdi_registry.sh writes there too): a folder of the tests' own.
    static Harness() =>
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "USBMagV2Tests.registry"));

    static string FindRoot(string dir) =>
        File.Exists(Path.Combine(dir, "USBMagnetometer.sln")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    public static Form1 NewForm()
    {
        var form = new Form1();
        // Form1's timers are not among its components, so they would go on ticking after Dispose.
        form.Disposed += (s, e) =>
        {
            foreach (var timer in new[] { "GUITimer", "CalTimer", "CLTimer", "ParseDataTimer" }) form.Get<System.Windows.Forms.Timer>(timer).Stop();
        };
        form.Show();
        Pump(300);
        return form;
    }

    public static T Get<T>(this Form1 form, string name) => (T)typeof(Form1).GetField(name, Any).GetValue(form);

    public static void Set(this Form1 form, string name, object value) => typeof(Form1).GetField(name, Any).SetValue(form, value);

    public static object Call(this Form1 form, string method, params object[] args) =>
        typeof(Form1).GetMethod(method, Any).Invoke(form, args);

    // Runs an event handler as its control would: (sender, EventArgs).
    public static void Fire(this Form1 form, string handler)
    {
        form.Call(handler, form, EventArgs.Empty);
        Pump(50);
    }

    public static string TextOf(this Form1 form, string control) => form.Get<Control>(control).Text;

    public static void Pump(int ms)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end) { DoEvents(); Thread.Sleep(5); }
    }

    // Waits for `done` for up to 10 s (a slow machine), returning as soon as it holds.
    public static bool PumpUntil(Func<bool> done)
    {
        var end = DateTime.Now.AddMilliseconds(10000);
        while (!done()) { if (DateTime.Now > end) return false; DoEvents(); Thread.Sleep(5); }
        return true;
    }

    // Mono's DoEvents returns only once no message waits. On a slow machine the program's timers
    // outlast their intervals, so one always waits: a timer of the pump's own ends the call.
    sealed class SliceEnded : Exception { }

    static void DoEvents()
    {
        using (var slice = new System.Windows.Forms.Timer { Interval = 100 })
        {
            slice.Tick += (s, e) => throw new SliceEnded();
            slice.Start();
            try { Application.DoEvents(); } catch (SliceEnded) { }
        }
    }

    // Answers the program's modal dialogs (message boxes, file dialogs) while it waits on them: a
    // file dialog's name box gets `file`, then the button reading `button` is pressed. Dispose stops it.
    public static IDisposable Answer(string button, string file = null)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
            {
                var all = All(dialog).ToList();
                if (file != null)
                    foreach (var box in all.OfType<ComboBox>().Where(c => c.DropDownStyle == ComboBoxStyle.DropDown)) box.Text = file;
                all.OfType<Button>().FirstOrDefault(b => b.Text == button)?.PerformClick();
            }
        };
        timer.Start();
        return timer;
    }

    public static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

    public static Process Run(string file, string args)
    {
        return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true, WorkingDirectory = Root });
    }
}

// The stand-in probe (stubs/probe.py) on its own /dev/ttyUSB<n> links, stopped with SIGTERM so that
// it removes them.
sealed class Probe : IDisposable
{
    readonly Process process;
    public readonly string[] Ports;

    public Probe(string args, params string[] ports)
    {
        Ports = ports;
        process = Harness.Run("python3", "stubs/probe.py --probes " + ports.Length + " --links " + string.Join(",", ports) + " " + args);
        Assert.True(Harness.PumpUntil(() => Array.TrueForAll(ports, File.Exists)), process.HasExited ? process.StandardError.ReadToEnd() : "no links");
    }

    public void Signal(string sig) { using (var kill = Process.Start("kill", "-" + sig + " " + process.Id)) kill.WaitForExit(); }

    public void Dispose()
    {
        Signal("TERM");
        process.WaitForExit(3000);
    }
}
