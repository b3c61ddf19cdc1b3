/*
 * Reads FTDI device settings from the registry under HKLM\System\CurrentControlSet\Enum\FTDIBUS,
 * reports which COM ports are tuned, and writes optimized or default latency and buffer values
 * back. GetPortData fills parallel arrays indexed by device, and every handler calls it first,
 * then finds a port by name in those arrays. The status report splits FTDI ports into those
 * Windows currently lists as serial ports and the rest, marking each OPTIMIZED or not. The write
 * handlers copy a device's cached 64-byte ConfigData row, change only bytes 2 and 3, write it back
 * with the latency, and rebuild the status text.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO.Ports;
using Microsoft.Win32;

namespace FindFTDIRegKeys
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Latency values are written as a DWORD to LatencyTimer; LT_Opt is also the value
        /// IsPortOptimal compares against.
        /// </summary>
        int LT_Opt = 2;
        int LT_Def = 16;

        //ConfigData REG_BINARY: [2] RxBufSize, [3] TxBufSize
        int Buf_Opt = 64;
        int Buf_Def = 4096;

        /// <summary>
        /// Starts empty so the Count() calls in the status methods work when GetPortData finds no
        /// device, since it then leaves the arrays untouched.
        /// </summary>
        string[] PortNames = new string[0];
        /// <summary>
        /// PortVID, PortLatency and PortCD are filled by GetPortData in step with PortNames; index
        /// i in each refers to the same FTDIBUS device.
        /// </summary>
        string[] PortVID;
        int[] PortLatency;
        byte[,] PortCD;
        /// <summary>
        /// Number of rows valid from the last read; loops bounded by it see only current devices.
        /// </summary>
        int PortCount;

        public Form1()
        {
            InitializeComponent();
            // Runs GetPortData through the status methods, so the arrays and the combo box are
            // filled before any button is pressed.
            StatusOfPorts();
        }



        /// <summary>
        /// Re-reads the registry, refills the combo box with every FTDI port name, then lists only
        /// the ports that both appear in SerialPort.GetPortNames and match an FTDI PortName, with
        /// their tuning state.
        /// </summary>
        public string GetStatusOfActivePorts()
        {
            int i;
            int j;            
            string strStatus = "";



            GetPortData();
            cboPort.Items.Clear();
            cboPort.Text = "";
            for (i = 0; i < PortCount; i++)
            {
                cboPort.Items.Add(PortNames[i]);
            }
            // Selecting index 0 also sets cboPort.Text, which the per-port handlers read as the
            // chosen port.
            if (PortCount > 0) cboPort.SelectedIndex = 0;

            //-------------------Find Active Ports----------------
            string[] ActivePorts;
            bool[] ActivePortFTDI;
            // Names Windows currently reports; FTDI entries found in the registry but absent here
            // are the ones GetStatusOfInactivePorts lists.
            ActivePorts = System.IO.Ports.SerialPort.GetPortNames();
            ActivePortFTDI = new bool[ActivePorts.Count()];
            for (i = 0; i < ActivePorts.Count(); i++)
            {
                ActivePortFTDI[i] = false;
                // Exact, case-sensitive string match, so "COM3" and "com3" would not pair up.
                for (j = 0; j < PortNames.Count(); j++)
                {
                    if (ActivePorts[i] == PortNames[j])
                    {
                        ActivePortFTDI[i] = true;
                    }
                }
            }

            strStatus = "----------------Active COM Ports----------------\r\n";

            for (i = 0; i < ActivePorts.Count(); i++)
            {
                if (ActivePortFTDI[i] == true)
                {
                    strStatus += ActivePorts[i] + "\t";
                    if (IsPortOptimal(ActivePorts[i]))
                    {
                        strStatus += "OPTIMIZED";
                    }
                    else
                    {
                        strStatus += "Not Optimized";
                    }
                    strStatus += "\r\n";
                }
            }
            return strStatus;
        }
        /// <summary>
        /// The inverse of GetStatusOfActivePorts: loops over the FTDI names and lists those not
        /// returned by GetPortNames. It reads the registry again but leaves cboPort alone.
        /// </summary>
        public string GetStatusOfInactivePorts()
        {
            int i;
            int j;
            string strStatus = "";

            GetPortData();

            //-------------------Find Active Ports----------------
            string[] ActivePorts;
            bool[] ActivePortFTDI;
            ActivePorts = System.IO.Ports.SerialPort.GetPortNames();
            // Sized by the FTDI list here, unlike the active report, because the flag marks each
            // FTDI name rather than each system port.
            ActivePortFTDI = new bool[PortNames.Count()];
            for (i = 0; i < PortNames.Count(); i++)
            {
                ActivePortFTDI[i] = false;
                for (j = 0; j < ActivePorts.Count(); j++)
                {
                    if (ActivePorts[j] == PortNames[i])
                    {
                        ActivePortFTDI[i] = true;
                    }
                }
            }
            strStatus = "--------------Other FTDI COM Ports--------------\r\n";

            for (i = 0; i < PortNames.Count(); i++)
            {
                if (ActivePortFTDI[i] == false)
                {
                    strStatus += PortNames[i] + "\t";

                    if (IsPortOptimal(PortNames[i]))
                    {
                        strStatus += "OPTIMIZED";
                    }
                    else
                    {
                        strStatus += "Not Optimized";
                    }
                    strStatus += "\r\n";
                }
            }
            return strStatus;
        }       
        /// <summary>
        /// Finds the port by name, then reports true only when its latency equals LT_Opt and
        /// ConfigData bytes 2 and 3 are both 0, the stored form of Buf_Opt (64 / 64 - 1 = 0).
        /// </summary>
        public bool IsPortOptimal(string strPort)
        {
            bool btemp = false;
            bool bNotFound;
            int i;

            bNotFound = true;
            // The loop increments once more after the match before the flag stops it, so i ends
            // one past the matching index; hence the i - 1 below.
            for (i = 0; i < (PortCount) && bNotFound; i++)
            {
                if (PortNames[i] == strPort)
                {
                    bNotFound = false;
                }
            }
            if (i <= PortCount)
            {
                i = i - 1;
                if (PortLatency[i] == LT_Opt)
                {
                    if (PortCD[i, 2] == 0)
                    {
                        if (PortCD[i, 3] == 0)
                        {
                            btemp = true;
                        }
                    }
                }
            }
            else
            {
                btemp = false;
            }
            return btemp;
        }
        /// <summary>
        /// Reads every device under the FTDIBUS enum key, using only the 0000 instance of each.
        /// Missing PortName or LatencyTimer values, or a missing 0000 key, fall back to COM1 and 16,
        /// and a missing ConfigData leaves its row zero. A missing FTDIBUS key counts as no device.
        /// Returns the device count; on zero the arrays keep their old contents, but PortCount
        /// becomes 0.
        /// </summary>
        public int GetPortData()
        {
            int i;
            int j;            
            int Count;

            RegistryKey FTDIDev;
            string devKey;



            // OpenSubKey returns null when the key is absent; the null-conditional calls then
            // yield an empty name list. Each subkey name is a device instance name kept in PortVID
            // and used to build write paths.
            FTDIDev = Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Enum\\FTDIBUS");
            PortVID = FTDIDev?.GetSubKeyNames() ?? new string[0];
            FTDIDev?.Close();
            Count = PortVID.Count();

            if (Count > 0)
            {
                PortNames = new string[Count];
                PortLatency = new int[Count];
                // Rows hold 64 bytes, the length the writers write back; a shorter ConfigData
                // leaves its tail as zeros.
                PortCD = new byte[Count, 64];
                for (i = 0; i < Count; i++)
                {
                    devKey = "HKEY_LOCAL_MACHINE\\System\\CurrentControlSet\\Enum\\FTDIBUS\\" + PortVID[i] + "\\0000\\Device Parameters";
                    // GetValue gives null, not the default, when the key itself is missing.
                    PortNames[i] = (string)Registry.GetValue(devKey, "PortName", null) ?? "COM1";
                    // A REG_DWORD comes back boxed as int, so the int? cast works; a missing value
                    // gives null and falls back to LT_Def.
                    PortLatency[i] = (int?)Registry.GetValue(devKey, "LatencyTimer", null) ?? LT_Def;

                    byte[] ConfigData = (byte[])Registry.GetValue(devKey, "ConfigData", null) ?? new byte[0];
                    for (j = 0; j < ConfigData.Count(); j++)
                    {
                        PortCD[i, j] = ConfigData[j];
                    }
                }
            }
            // Set only after the arrays are filled, and to 0 when nothing was found, so later
            // loops never run past the fresh rows.
            PortCount = Count;
            return (Count);
        }

        /// <summary>
        /// Dumps the raw values per device; RB and TB are the stored bytes, for example 0 for a
        /// 64-byte buffer and 63 for 4096.
        /// </summary>
        private void btnGetRegKeys_Click(object sender, EventArgs e)
        {
            int i;

            GetPortData();
            txtResults.Text = "";
            for (i = 0; i < PortCount; i++)
            {
                txtResults.Text += PortNames[i] + "\t" + PortVID[i] + "\t LT: " + PortLatency[i];
                txtResults.Text += "\tRB: " + PortCD[i, 2].ToString() + "\tTB: " + PortCD[i, 3].ToString();
                txtResults.Text += "\r\n";
            }
        }
        private void btnOptSelPort_Click(object sender, EventArgs e)
        {
            int i = 0;
            int j;
            bool bNotFound;
            string SelPort;
            int LT;
            int Tx;
            int Rx;

            // Reads the combo text, so a name typed into the box is looked up the same way as a
            // picked one.
            SelPort = cboPort.Text;
            LT = LT_Opt;
            Tx = Buf_Opt;
            Rx = Buf_Opt;

            // Re-reading right before the write keeps index i aligned with the current registry
            // and PortCD with its latest bytes.
            if (GetPortData() > 0)
            {
                //Find the selected port in the list
                for (i = 0, bNotFound = true; i < PortCount && bNotFound == true; i++)
                {
                    if (PortNames[i] == SelPort)
                    {
                        bNotFound = false;
                    }
                }
                if (!bNotFound)
                {
                    i = i - 1;
                    byte RxBufSize;
                    byte TxBufSize;
                    string subKey;

                    subKey = "System\\CurrentControlSet\\Enum\\FTDIBUS\\" + PortVID[i] + "\\0000\\Device Parameters";
                    // Clamps latency to 1 to 16; LT_Opt of 2 passes unchanged.
                    if (LT < 1) LT = 1;
                    if (LT > 16) LT = 16;

                    // With Buf_Opt 64: 64 / 64 - 1 = 0 for both bytes.
                    RxBufSize = (byte)(Rx / 64 - 1);
                    TxBufSize = (byte)(Tx / 64 - 1);
                    try
                    {
                        //Change Latency Timer
                        RegistryKey DevParams = Registry.LocalMachine.OpenSubKey(subKey, true);
                        DevParams.SetValue("LatencyTimer", LT, RegistryValueKind.DWord);
                        //save config data back and re-write it.
                        byte[] ConfigData = new byte[64];
                        for (j = 0; j < 64; j++)
                        {
                            ConfigData[j] = PortCD[i, j];
                        }
                        ConfigData[2] = RxBufSize;
                        ConfigData[3] = TxBufSize;
                        DevParams.SetValue("ConfigData", ConfigData, RegistryValueKind.Binary);
                        DevParams.Close();
                        // Re-reading after the write lets the status text show the new values.
                        GetPortData();
                        StatusOfPorts();
                    }
                    catch
                    {
                        txtResults.Text += "Insuffient User Permissions.\r\nRestart the program with Administrator Permissions.\r\n";
                        txtResults.Text += "Alternatively, manually change the port latency to 2, and Transmit/Receive Buffers to 64\r\n";
                    }
                }
                else
                {
                    // Appended rather than replacing, so the status text above stays visible.
                    txtResults.Text += SelPort + " Not Found\r\n";
                    return;
                }
            }
            else
            {
                txtResults.Text = "No USBMag COM Ports Found\r\n";
            }
        }
        /// <summary>
        /// Builds the active report, two blank lines, then the inactive report; each half calls
        /// GetPortData, so the registry is read twice.
        /// </summary>
        public void StatusOfPorts()
        {
            txtResults.Text = GetStatusOfActivePorts();
            txtResults.Text += "\r\n\r\n";
            txtResults.Text += GetStatusOfInactivePorts();
        }
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            StatusOfPorts();
        }

        /// <summary>
        /// Same flow as btnOptSelPort_Click but writes LT_Def and Buf_Def: latency 16 and buffer
        /// bytes 63.
        /// </summary>
        private void btnSelPortDefault_Click(object sender, EventArgs e)
        {
            int i = 0;
            int j;
            bool bNotFound;
            string SelPort;
            int LT;
            int Tx;
            int Rx;

            SelPort = cboPort.Text;
            LT = LT_Def;
            Tx = Buf_Def;
            Rx = Buf_Def;
            if (GetPortData() > 0)
            {
                //Find the selected port in the list
                for (i = 0, bNotFound = true; i < PortCount && bNotFound == true; i++)
                {
                    if (PortNames[i] == SelPort)
                    {
                        bNotFound = false;
                    }
                }
                if (!bNotFound)
                {
                    i = i - 1;
                    byte RxBufSize;
                    byte TxBufSize;
                    string subKey;

                    subKey = "System\\CurrentControlSet\\Enum\\FTDIBUS\\" + PortVID[i] + "\\0000\\Device Parameters";
                    if (LT < 1) LT = 1;
                    if (LT > 16) LT = 16;

                    // With Buf_Def 4096: 4096 / 64 - 1 = 63 for both bytes.
                    RxBufSize = (byte)(Rx / 64 - 1);
                    TxBufSize = (byte)(Tx / 64 - 1);
                    try
                    {
                        //Change Latency Timer
                        RegistryKey DevParams = Registry.LocalMachine.OpenSubKey(subKey, true);
                        DevParams.SetValue("LatencyTimer", LT, RegistryValueKind.DWord);

                        //save config data back and re-write it.
                        byte[] ConfigData = new byte[64];
                        for (j = 0; j < 64; j++)
                        {
                            ConfigData[j] = PortCD[i, j];
                        }
                        ConfigData[2] = RxBufSize;
                        ConfigData[3] = TxBufSize;
                        DevParams.SetValue("ConfigData", ConfigData, RegistryValueKind.Binary);
                        DevParams.Close();
                        GetPortData();
                        StatusOfPorts();
                    }
                    catch
                    {
                        txtResults.Text += "Insuffient User Permissions.\r\nRestart the program with Administrator Permissions.\r\n";
                        txtResults.Text += "Alternatively, manually change the port latency to 2, and Transmit/Receive Buffers to 64\r\n";
                    }
                }
                else
                {
                    txtResults.Text += SelPort + " Not Found\r\n";
                    return;
                }
            }
            else
            {
                txtResults.Text = "No USBMag COM Ports Found\r\n";
            }
        }
        /// <summary>
        /// Writes optimized values to every device GetPortData found, looping over PortVID; the
        /// first failing device replaces the text with the message and stops, so devices already
        /// written keep their new values.
        /// </summary>
        private void btnOptAllPorts_Click(object sender, EventArgs e)
        {
            int i = 0;
            int j;
            int LT;
            int Tx;
            int Rx;

            LT = LT_Opt;
            Tx = Buf_Opt;
            Rx = Buf_Opt;
            // After this call PortVID is never null, which the Count() check below relies on.
            GetPortData();
            if (PortVID.Count() > 0)
            {
                byte RxBufSize;
                byte TxBufSize;
                string subKey;

                RxBufSize = (byte)(Rx / 64 - 1);
                TxBufSize = (byte)(Tx / 64 - 1);
                for (i = 0; i < PortVID.Count(); i++)
                {
                    subKey = "System\\CurrentControlSet\\Enum\\FTDIBUS\\" + PortVID[i] + "\\0000\\Device Parameters";
                    try
                    {
                        //Change Latency Timer
                        RegistryKey DevParams = Registry.LocalMachine.OpenSubKey(subKey, true);
                        DevParams.SetValue("LatencyTimer", LT, RegistryValueKind.DWord);
                        //save config data back and re-write it.
                        byte[] ConfigData = new byte[64];
                        for (j = 0; j < 64; j++)
                        {
                            ConfigData[j] = PortCD[i, j];
                        }
                        ConfigData[2] = RxBufSize;
                        ConfigData[3] = TxBufSize;
                        DevParams.SetValue("ConfigData", ConfigData, RegistryValueKind.Binary);
                        DevParams.Close();
                    }
                    catch
                    {
                        txtResults.Text = "Insuffient User Permissions.\r\nRestart the program with Administrator Permissions.\r\n";
                        txtResults.Text += "Alternatively, manually change the port latency to 2, and Transmit/Receive Buffers to 64\r\n";
                        // Leaving here skips StatusOfPorts, so the message stays on screen.
                        return;
                    }
                }
                StatusOfPorts();
            }
            else
            {
                txtResults.Text = "No USBMag COM Ports Found\r\n";
            }
        }

        /// <summary>
        /// Same loop as btnOptAllPorts_Click, writing latency 16 and buffer bytes 63 to every FTDI
        /// device.
        /// </summary>
        private void btnAllPortsDef_Click(object sender, EventArgs e)
        {
            int i = 0;
            int j;
            int LT;
            int Tx;
            int Rx;

            LT = LT_Def;
            Tx = Buf_Def;
            Rx = Buf_Def;
            GetPortData();
            if (PortVID.Count() > 0)
            {
                byte RxBufSize;
                byte TxBufSize;
                string subKey;

                RxBufSize = (byte)(Rx / 64 - 1);
                TxBufSize = (byte)(Tx / 64 - 1);
                for (i = 0; i < PortVID.Count(); i++)
                {
                    subKey = "System\\CurrentControlSet\\Enum\\FTDIBUS\\" + PortVID[i] + "\\0000\\Device Parameters";
                    try
                    {
                        //Change Latency Timer
                        RegistryKey DevParams = Registry.LocalMachine.OpenSubKey(subKey, true);
                        DevParams.SetValue("LatencyTimer", LT, RegistryValueKind.DWord);
                        //save config data back and re-write it.
                        byte[] ConfigData = new byte[64];
                        for (j = 0; j < 64; j++)
                        {
                            ConfigData[j] = PortCD[i, j];
                        }
                        ConfigData[2] = RxBufSize;
                        ConfigData[3] = TxBufSize;
                        DevParams.SetValue("ConfigData", ConfigData, RegistryValueKind.Binary);
                        DevParams.Close();
                    }
                    catch
                    {
                        txtResults.Text = "Insuffient User Permissions.\r\nRestart the program with Administrator Permissions.\r\n";
                        txtResults.Text += "Alternatively, manually change the port latency to 2, and Transmit/Receive Buffers to 64\r\n";
                        return;
                    }
                }
                StatusOfPorts();
            }
            else
            {
                txtResults.Text = "No USBMag COM Ports Found\r\n";
            }
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            // Closes all forms and ends the message loop started in Program.Main.
            Application.Exit();
        }
    }
}
