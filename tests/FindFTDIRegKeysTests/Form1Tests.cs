/*
 * Tests Form1 against three FTDI device keys that a bash script writes under HKLM, with the
 * latency timer and the read and transfer buffer sizes taken from environment variables. Each test
 * reseeds those keys and builds a Form1. It then calls the form's private click handlers through
 * reflection and reads the private txtResults text and cboPort items. Writes are checked by
 * reading LatencyTimer and ConfigData back with Registry.GetValue. All tests share one registry
 * folder, so parallel runs are disabled and Dispose deletes the seeded keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FindFTDIRegKeys;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Seeds the device keys with stubs/ftdi_registry.sh (dev0001a=/dev/ttyS0, dev0002a=/dev/ttyUSB0,
// dev0003a=/dev/ttyUSB1) and drives Form1's own handlers. Mono keeps HKLM under MONO_REGISTRY_PATH,
// set here to a folder of our own so other programs' keys in /etc/mono/registry are neither seen nor touched.
public class Form1Tests : IDisposable
{
    /// <summary>
    /// Path under HKLM; each device key below it holds 0000\Device Parameters with the values read
    /// and written.
    /// </summary>
    const string Ftdi = "System\\CurrentControlSet\\Enum\\FTDIBUS";
    const string Active = "----------------Active COM Ports----------------\r\n";
    /// <summary>
    /// Form1 writes this header before the non-active ports, so splitting on it separates the two
    /// sections.
    /// </summary>
    const string Other = "--------------Other FTDI COM Ports--------------\r\n";
    /// <summary>
    /// Ids[i] belongs to Ports[i], matching the pairs the script seeds.
    /// </summary>
    static readonly string[] Ids = { "dev0001a", "dev0002a", "dev0003a" };
    static readonly string[] Ports = { "/dev/ttyS0", "/dev/ttyUSB0", "/dev/ttyUSB1" };
    Form1 form;

    static Form1Tests()
    {
        // Set in the static constructor so the path is in place before any test first touches
        // Registry.LocalMachine.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "FindFTDIRegKeysTests.registry"));
    }

    /// <summary>
    /// LT 16 with 63-byte buffers is a state the data rows show as Not Optimized.
    /// </summary>
    public Form1Tests() { Seed(16, 63); }

    // Keys are deleted through Microsoft.Win32.Registry, since Mono caches each key it has loaded.
    public void Dispose()
    {
        form?.Dispose();
        Clean();
    }

    static void Clean()
    {
        // Passing false lets cleanup succeed after a test has already deleted a device key or the
        // whole FTDIBUS tree.
        foreach (var id in Ids) Registry.LocalMachine.DeleteSubKeyTree(Ftdi + "\\" + id, false);
    }

    static void Seed(int lt, int buf, int tb = -1)
    {
        Clean();
        // The script path climbs five folders from the test output directory.
        var psi = new ProcessStartInfo("bash", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/ftdi_registry.sh")) { UseShellExecute = false };
        psi.EnvironmentVariables["LT"] = lt.ToString();
        psi.EnvironmentVariables["RB"] = buf.ToString();
        // A negative tb makes the transfer buffer equal the read buffer, so Seed(2, 0) writes TB
        // 0.
        psi.EnvironmentVariables["TB"] = (tb < 0 ? buf : tb).ToString();
        // Waiting makes the keys exist before Form1 reads them, and a nonzero exit fails the test.
        using (var p = Process.Start(psi)) { p.WaitForExit(); Assert.Equal(0, p.ExitCode); }
    }

    static object Value(string id, string name) =>
        Registry.GetValue("HKEY_LOCAL_MACHINE\\" + Ftdi + "\\" + id + "\\0000\\Device Parameters", name, null);

    /// <summary>
    /// GetField returns null for a wrong name, which then throws a NullReferenceException here.
    /// </summary>
    T Field<T>(string name) => (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    string Click(string handler)
    {
        // Handlers take (sender, EventArgs), and the form itself is passed as sender.
        typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        return Field<TextBox>("txtResults").Text;
    }

    // LatencyTimer and ConfigData bytes 2 and 3 as expected; the other 62 bytes as they were before.
    static void AssertDevice(string id, int lt, int buf, byte[] before)
    {
        Assert.Equal(lt, (int)Value(id, "LatencyTimer"));
        var cd = (byte[])Value(id, "ConfigData");
        // With buf 0, bytes 2 and 3 must be 0 and every other index must equal its value in
        // before.
        Assert.Equal(before.Select((b, i) => i == 2 || i == 3 ? (byte)buf : b), cd);
    }

    /// <summary>
    /// Only LT 2 with both buffers 0 reads OPTIMIZED; a mixed row such as (2, 0, 63) still reads
    /// Not Optimized.
    /// </summary>
    [Theory]
    [InlineData(16, 63, 63, "Not Optimized")]
    [InlineData(2, 0, 0, "OPTIMIZED")]
    [InlineData(2, 63, 63, "Not Optimized")]
    [InlineData(16, 0, 0, "Not Optimized")]
    [InlineData(2, 0, 63, "Not Optimized")]
    [InlineData(2, 63, 0, "Not Optimized")]
    public void Start_ListsActiveAndOtherPortsWithStatus(int lt, int rb, int tb, string status)
    {
        Seed(lt, rb, tb);
        form = new Form1();
        // A port goes under Active when SerialPort.GetPortNames lists it right now, else under Other.
        var active = SerialPort.GetPortNames();
        // parts[0] is the Active section and parts[1] holds the other FTDI ports.
        var parts = Field<TextBox>("txtResults").Text.Split(new[] { Other }, StringSplitOptions.None);
        Assert.StartsWith(Active, parts[0]);
        foreach (var p in Ports)
            Assert.Contains(p + "\t" + status + "\r\n", parts[active.Contains(p) ? 0 : 1]);
        // The combo lists every seeded port, active or not; sorting both sides ignores the order.
        Assert.Equal(Ports.OrderBy(p => p), Field<ComboBox>("cboPort").Items.Cast<string>().OrderBy(p => p));
    }

    // A device without ConfigData and one without its 0000 key are listed with the fallbacks; with no
    // FTDIBUS key at all the start lists no port.
    [Fact]
    public void Start_MissingValuesOrKeys_ListedWithFallbacks()
    {
        Registry.LocalMachine.OpenSubKey(Ftdi + "\\dev0002a\\0000\\Device Parameters", true).DeleteValue("ConfigData");
        // dev0003a keeps its port name but loses its 0000 key, so it is expected under the COM1
        // fallback.
        Registry.LocalMachine.DeleteSubKeyTree(Ftdi + "\\dev0003a\\0000");
        form = new Form1();
        string text = Field<TextBox>("txtResults").Text;
        Assert.Contains("/dev/ttyUSB0\tNot Optimized\r\n", text);
        Assert.Contains("COM1\tNot Optimized\r\n", text);
        form.Dispose();
        // After this, Clean in Dispose finds no keys, which its false argument tolerates.
        Registry.LocalMachine.DeleteSubKeyTree(Ftdi);
        form = new Form1();
        Assert.Empty(Field<ComboBox>("cboPort").Items);
    }

    [Fact]
    public void GetRegKeys_OneLinePerDevice()
    {
        form = new Form1();
        // RemoveEmptyEntries drops the empty piece after the final CRLF.
        var lines = Click("btnGetRegKeys_Click").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(3, lines.Length);
        for (int i = 0; i < 3; i++)
            Assert.Contains(Ports[i] + "\t" + Ids[i] + "\t LT: 16\tRB: 63\tTB: 63", lines);
    }

    [Fact]
    public void Refresh_ShowsValuesWrittenSinceStart()
    {
        form = new Form1();
        // Reseeding after construction proves the handler rereads the registry instead of reusing
        // what the start read.
        Seed(2, 0);
        string text = Click("btnRefresh_Click");
        Assert.All(Ports, p => Assert.Contains(p + "\tOPTIMIZED\r\n", text));
    }

    [Theory]
    [InlineData("btnOptSelPort_Click", 16, 63, 2, 0, "OPTIMIZED")]
    [InlineData("btnSelPortDefault_Click", 2, 0, 16, 63, "Not Optimized")]
    public void SelectedPort_WritesOnlyThatDevice(string handler, int lt0, int buf0, int lt, int buf, string status)
    {
        Seed(lt0, buf0);
        // Snapshot taken before the handler runs so AssertDevice can confirm that the bytes it
        // should not touch are unchanged.
        var before = Ids.Select(id => (byte[])Value(id, "ConfigData")).ToArray();
        form = new Form1();
        // The handler works from the typed text, not a selected item.
        Field<ComboBox>("cboPort").Text = "/dev/ttyUSB0";
        string text = Click(handler);
        AssertDevice("dev0002a", lt, buf, before[1]);
        AssertDevice("dev0001a", lt0, buf0, before[0]);
        AssertDevice("dev0003a", lt0, buf0, before[2]);
        Assert.Contains("/dev/ttyUSB0\t" + status + "\r\n", text);
        Assert.DoesNotContain("/dev/ttyUSB1\t" + status + "\r\n", text);
    }

    [Theory]
    [InlineData("btnOptAllPorts_Click", 16, 63, 2, 0, "OPTIMIZED")]
    [InlineData("btnAllPortsDef_Click", 2, 0, 16, 63, "Not Optimized")]
    public void AllPorts_WritesEveryDevice(string handler, int lt0, int buf0, int lt, int buf, string status)
    {
        Seed(lt0, buf0);
        var before = Ids.Select(id => (byte[])Value(id, "ConfigData")).ToArray();
        form = new Form1();
        string text = Click(handler);
        for (int i = 0; i < 3; i++)
        {
            AssertDevice(Ids[i], lt, buf, before[i]);
            Assert.Contains(Ports[i] + "\t" + status + "\r\n", text);
        }
    }

    [Theory]
    [InlineData("btnOptSelPort_Click")]
    [InlineData("btnSelPortDefault_Click")]
    public void SelectedPort_UnknownName_NotFoundAndNothingWritten(string handler)
    {
        // LT 5 and buffer 10 match neither target state, so any write would show up.
        Seed(5, 10);
        var before = Ids.Select(id => (byte[])Value(id, "ConfigData")).ToArray();
        form = new Form1();
        Field<ComboBox>("cboPort").Text = "/dev/ttyUSB9";
        Assert.EndsWith("/dev/ttyUSB9 Not Found\r\n", Click(handler));
        for (int i = 0; i < 3; i++)
            AssertDevice(Ids[i], 5, 10, before[i]);
    }

    // Application.Exit closes and disposes the open forms; with no message loop running the host stays up.
    [Fact]
    public void Exit_ClosesTheForm()
    {
        form = new Form1();
        // Show gives Application.Exit an open form to close.
        form.Show();
        Click("btnExit_Click");
        Assert.True(form.IsDisposed);
    }
}
