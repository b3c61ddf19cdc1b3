using System.Windows.Forms;
using USBMagV2;

// A child process for the tests that end the program: each argument sets a control's text
// ("cboPort1=/dev/ttyUSB7"), closes the window ("Close") or runs a handler ("btFileExit_Click").
// The exit code is the program's own, or 2 when it is still running after the last step.
static class Runner
{
    static int Main(string[] steps)
    {
        var form = Harness.NewForm();
        foreach (var step in steps)
        {
            var eq = step.IndexOf('=');
            if (eq > 0) form.Get<Control>(step.Substring(0, eq)).Text = step.Substring(eq + 1);
            else if (step == "Close") form.Close();
            else form.Fire(step);
            Harness.Pump(500);
        }
        return 2;
    }
}
