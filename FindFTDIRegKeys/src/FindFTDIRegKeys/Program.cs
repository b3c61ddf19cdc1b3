/*
 * Starts the application: enables visual styles, then runs Form1 on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.Win32;

namespace FindFTDIRegKeys
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
