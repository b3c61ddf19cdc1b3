/*
 * Sets up the main window, connects to up to two probes over serial ports, and shuts everything
 * down on exit. The constructor sets control defaults and fills both port lists, then reads a
 * defaults text file. Opening a port sends "HI" until "Hello" comes back. Replies are handed over
 * through the SP1Buf and SP2Buf strings by ReadCOMAsync and WriteCOMAsync. GetProbeDefaults
 * queries settings with "RF 20/21/22" and ExitProgram writes them back with "WF 20/21/22", with
 * Waitms spinning the calling thread between commands.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace USBMagV2
{
    public partial class Form1 : Form
    {
        #region Declarations
        private float[] tmr2705Linearization = new float[] { 0f, 1f, 0f, -5f, 0f, 78.5f };
        private float[] HallCYSJ106C = new float[] { 0f, 1f, 0f, 0.2225f, 0f, 3.403f };
        public int MAXELEMENTS = 1000000;
        /// <summary>
        /// Per-probe field samples on three axes plus their times; ExitProgram clears all eight of
        /// these lists before the process ends.
        /// </summary>
        public ArrayList Probe1FieldX = new ArrayList();
        public ArrayList Probe1FieldY = new ArrayList();
        public ArrayList Probe1FieldZ = new ArrayList();
        public ArrayList Probe1Times = new ArrayList();
        public ArrayList Probe2FieldX = new ArrayList();
        public ArrayList Probe2FieldY = new ArrayList();
        public ArrayList Probe2FieldZ = new ArrayList();
        public ArrayList Probe2Times = new ArrayList();
        public ArrayList Vraw = new ArrayList();
        public ArrayList DataPt = new ArrayList();
        public bool bBufferCOM = true;
        AnalogGauge DataCntrlsGauge = new AnalogGauge();
        AnalogGauge AnalogGauge1 = new AnalogGauge();
        DigMeter DataCntrlMeter = new DigMeter();
        DigMeter AnG1DigMeter = new DigMeter();
        DigMeter DigMeter1 = new DigMeter();
        /// <summary>
        /// Compared against "en" in ExitProgram to choose the language value written to each probe;
        /// any other value sends 1.
        /// </summary>
        string lng = "en";
        /// <summary>
        /// All four timers are stopped and disposed in ExitProgram before the ports are disposed.
        /// </summary>
        System.Windows.Forms.Timer GUITimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer CalTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer CLTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer ParseDataTimer = new System.Windows.Forms.Timer();
        Boolean bCntrlTxtValid = true;
        /// <summary>
        /// Chooses the "LPF On" or "LPF Off" label placed on each digital meter in the constructor.
        /// </summary>
        bool bLPF = true;
        bool bRollingBuffer = true;
        private readonly object SP1Bufflock = new object();
        private readonly object SP2Bufflock = new object();
        private readonly object B1lock = new object();
        private readonly object B2lock = new object();
        #endregion


        public Form1()
        {
            InitializeComponent();

            notifyIcon1.Visible = false;     // For initialization clean-up

            btnClose1.Enabled = false;
            btnOpen1.Enabled = true;
            btnClose2.Enabled = false;
            btnOpen2.Enabled = true;

            // Setting SelectedIndex to 0 throws when the list is empty, and the catch puts "No
            // Ports." in the box instead.
            ListCOMPorts(cboPort1);
            try { cboPort1.SelectedIndex = 0; }
            catch { cboPort1.Text = "No Ports."; }
            ListCOMPorts(cboPort2);
            try { cboPort2.SelectedIndex = 0; }
            catch { cboPort2.Text = "No Ports."; }

            tabTopLevel.SelectTab(1);
            lblCOMPortStatus.BackColor = Color.Gray;
            DataCntrlsGauge.BorderColor = Color.Silver;
            DataCntrlsGauge.LabelFontSize = 14;
            // The gauge starts at -20 to 20; ConfigGUI later resets it to plus and minus the
            // chosen probe's MeterRng.
            DataCntrlsGauge.ScaleMax = 20;
            DataCntrlsGauge.ScaleMin = -20;
            AnalogGauge1.BorderColor = Color.Silver;
            AnalogGauge1.LabelFontSize = 18;
            AnalogGauge1.ScaleMax = 20;
            AnalogGauge1.ScaleMin = -20;

            cbDataCntrlsAGRange.SelectedIndex = 0;
            cbDataCntrlsAGRange.SelectedText = "Default";

            DataCntrlMeter.BckColor = Color.White;
            DataCntrlMeter.initPBW = 124;
            // bSmoothData and bLPF pick the PP and LPF labels at the bottom of the meter; the same
            // choice is repeated for all three meters.
            if (!bSmoothData) DataCntrlMeter.txtBotLeft = "PP Off";
            else DataCntrlMeter.txtBotLeft = "PP On";
            if (bLPF) DataCntrlMeter.txtBotRight = "LPF On";
            else DataCntrlMeter.txtBotRight = "LPF Off";
            DataCntrlMeter.CntrFontSize = 20;

            AnG1DigMeter.BckColor = Color.White;
            AnG1DigMeter.initPBW = 410;
            if (!bSmoothData) AnG1DigMeter.txtBotLeft = "PP Off";
            else AnG1DigMeter.txtBotLeft = "PP On";
            if (bLPF) AnG1DigMeter.txtBotRight = "LPF On";
            else AnG1DigMeter.txtBotRight = "LPF Off";
            AnG1DigMeter.CntrFontSize = 30;

            cbAG1Range.SelectedIndex = 0;
            cbAG1Probe.SelectedIndex = 0;
            cbAG1Axis.SelectedIndex = 0;
            cbAG1Axis.SelectedText = "Default";

            DigMeter1.BckColor = Color.White;
            DigMeter1.initPBW = 656;
            if (!bSmoothData) DigMeter1.txtBotLeft = "PP Off";
            else DigMeter1.txtBotLeft = "PP On";
            if (bLPF) DigMeter1.txtBotRight = "LPF On";
            else DigMeter1.txtBotRight = "LPF Off";
            DigMeter1.CntrFontSize = 100;
            cbDigMeter1Axis.SelectedIndex = 0;
            cbDigMeter1Probe.SelectedIndex = 0;

            // Defaults for the unconnected GUIProbe; MeterRng 50 is replaced by the AGR value when
            // the defaults file has a valid one.
            GUIProbe.MeterRng = 50.0f;
            GUIProbe.ADCFast = 0;
            GUIProbe.ADCNormal = 1;
            GUIProbe.DynRange = 0;
            GUIProbe.gain = 8;
            GUIProbe.language = 0;
            GUIProbe.LowNoise = 1;
            GUIProbe.type = 0;

            // Empty reply buffers so the first ReadCOMAsync after opening a port returns only new
            // text.
            SP1Buf = "";
            SP2Buf = "";
            t2shift = 0.0f;
            bCalMode = false;

            DataCntrlsChart.Series[0].LegendText = "X1";
            DataCntrlsChart.Series[1].LegendText = "Y1";
            DataCntrlsChart.Series[2].LegendText = "Z1";

            chChartOnly.Series[0].LegendText = "X1";
            chChartOnly.Series[1].LegendText = "Y1";
            chChartOnly.Series[2].LegendText = "Z1";

            cbManOffsetProbe.SelectedIndex = 0;
            cbManOffsetAxis.SelectedIndex = 0;
            cbAOProbe.SelectedIndex = 0;
            cbAOAxis.SelectedIndex = 0;
            cbManSenProbe.SelectedIndex = 0;
            cbManSenAxis.SelectedIndex = 0;
            cboSensorSelProbe.SelectedIndex = 0;
            cboCalCoefSensorAxis.SelectedIndex = 0;

            // LightGreen marks the selected option and DarkTurquoise the unselected one, the same
            // colour pairing ConfigGUI uses.
            btnChartLegend.BackColor = Color.LightGreen;
            bChartLegend = false;
            btnChartRollingBuffer.BackColor = Color.LightGreen;
            btnChartFillBuffStop.BackColor = Color.DarkTurquoise;
            bRollingBuffer = true;
            
            btnDigLowNoise.BackColor = Color.LightGreen;
            btnDigDynRange.BackColor = Color.DarkTurquoise;
            btnDigADCFast.BackColor = Color.DarkTurquoise;
            btnDigADCNorm.BackColor = Color.LightGreen;

            // Runs last, so the file's settings take precedence over the constants set above.
            GetStartupFromInitFile();
        }

        /// <summary>
        /// Appends text to the read-buffer box, re-calling itself through Invoke when used off the
        /// UI thread so the box is only touched on its own thread.
        /// </summary>
        private void SetText(string text)
        {
            if (txtDataCntrlsReadBuffer.InvokeRequired)
            {
                this.Invoke(new SetTextCallback(SetText), new object[] { text });
                return;
            }
            // Clears the box when its line count exceeds the height divided by 12; with a height
            // of 240 the box empties once it holds more than 20 lines, and the new text starts a
            // fresh screen.
            if (txtDataCntrlsReadBuffer.Lines.Count() > txtDataCntrlsReadBuffer.Size.Height / 12)
            {
                txtDataCntrlsReadBuffer.Clear();
            }
            txtDataCntrlsReadBuffer.Text += text;
        }

        #region Startup defaults
        
        // This gets called in Form1() Constructor
        public void GetStartupFromInitFile()
        {
            string TmpBuf, e;

            // ShowDialog is not called and only FileName is used, so ReadAllText opens
            // "USBMagDefaults.txt" relative to the process's current directory.
            OpenFileDialog choofdlog = new OpenFileDialog();
            choofdlog.Title = "Open Text File";
            choofdlog.Filter = "TXT files|*.txt";
            choofdlog.InitialDirectory = null;
            choofdlog.FileName = "USBMagDefaults.txt";

            // Reset first so a missing or unreadable file leaves SuperUser features off.
            bSuperUser = false;

            try
            {
                // A missing file throws here and the outer catch keeps all constructor defaults.
                TmpBuf = File.ReadAllText(choofdlog.FileName);
                // Appending "\r" gives the last line the same end marker as the others, so a key
                // on the final line without a line break is still found by getBetween.
                TmpBuf += "\r";
                choofdlog.Dispose();
                e = getBetween(TmpBuf, "#", "\r");

                bSuperUser = false;
                btnMainFileInitProbe.Visible = false;
                btnMainFileInitProbe.Enabled = false;
                // The word is matched anywhere in the text, not only as a key, and it shows and
                // enables the probe init button.
                if (TmpBuf.Contains("SuperUser"))
                {
                    bSuperUser = true;
                    btnMainFileInitProbe.Visible = true;
                    btnMainFileInitProbe.Enabled = true;
                }

                e = getBetween(TmpBuf, "Language:", "\r");
                e = e.ToUpper();
                // Only "ZH" in any letter case, after ToUpper, checks cbChinese; every other
                // value, including an empty one, leaves it unchecked.
                switch (e)
                {
                    case "ZH":   // Chinese
                        cbChinese.Checked = true;
                        break;
                    case "EN":
                    default:  // Default English
                        cbChinese.Checked = false;
                        break;
                }


                e = getBetween(TmpBuf, "DataPts:", "\r");
                // An empty value (no DataPts line) is skipped. A number too big for int throws, so
                // parsing stops in the outer catch and AGR is not read.
                if (e != "" && IsAllDigits(e) && int.Parse(e) > 0)
                {
                    // Only a positive whole number reaches the chart point box, e.g. "500"; "-5"
                    // and "12.5" fail IsAllDigits and "0" fails the positive test, keeping the
                    // current text.
                    txtChartDataPts.Text = e;
                }

                e = getBetween(TmpBuf, "AGR:", "\r");
                // IsAllDigits rejects a decimal point, so only whole numbers pass; an empty value
                // also passes it, then float.Parse throws and the outer catch ends reading.
                if (IsAllDigits(e))
                {
                    // Zero is not copied, but MeterRng is still parsed from whatever the box
                    // already holds; a box text of "30" gives MeterRng 30.
                    if (float.Parse(e) > 0.0) txtAnGaugeForceRange.Text = e;
                    try
                    {
                        GUIProbe.MeterRng = float.Parse(txtAnGaugeForceRange.Text);
                    }
                    catch
                    {
                        // A box text that does not parse is marked pink and MeterRng keeps its
                        // previous value.
                        txtAnGaugeForceRange.BackColor = Color.LightPink;
                    }
                }
            }
            catch
            {
                // No file, use defaults and constants from declaration
                bSuperUser = false;
            }
        }

        /// <summary>
        /// True when every character is a digit; an empty string has none to fail, so it returns
        /// true.
        /// </summary>
        bool IsAllDigits(string s)
        {
            foreach (char c in s)
            {
                if (!char.IsDigit(c)) return false;
            }

            return true;
        }

        /// <summary>
        /// Busy-waits on DateTime.Now until the deadline passes, keeping the calling thread
        /// occupied; on the UI thread no events or repaints run during the wait. Values below 1
        /// return at once.
        /// </summary>
        private void Waitms(int ms)
        {
            if (ms < 1) return;         // No need for overhead, just return
            var t = DateTime.Now.AddMilliseconds(ms);
            do
            {
            }
            while (DateTime.Now < t);
        }
        #endregion
        /// <summary>
        /// Closing the window runs the same shutdown as the exit and abort buttons, which ends in
        /// Environment.Exit.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            ExitProgram();
        }

        /// <summary>
        /// Shuts down in a fixed order: flush the log, stop streaming on each open port, write the
        /// current settings back to each probe, release timers and buffers, dispose the ports and
        /// end the process with code 0. Errors in the port and cleanup steps are swallowed so a
        /// failing port does not stop the exit.
        /// </summary>
        private void ExitProgram()
        {
            if (bDataLog)
            {
                SetText("Writing remaining data to the log file\r\n");
                DataLogger();
                SetText("Done writing log file\r\n");
            }

            if (SerialPort1.IsOpen)
            {
                SetText("Stopping data streaming Port 1\r\n");
                try
                {
                    // PE goes to each open port first; the settings writes below start only after
                    // both stop commands and the pauses that follow them.
                    SerialPort1.WriteLine("PE");
                    Waitms(100);
                }
                catch { }   // Do nothing, we are exiting
            }

            if (SerialPort2.IsOpen)
            {
                SetText("Stopping data streaming Port 2\r\n");
                try
                {
                    SerialPort2.WriteLine("PE");
                    Waitms(100);
                }
                catch { }   // Do nothing, we are exiting
            }

            // Separates the stop commands from the settings writes by half a second.
            Waitms(500);

            if (SerialPort1.IsOpen)
            {
                try
                {
                    SetText("Updating Probe 1\r\n");
                    // The value written is the gauge's current upper limit, which ConfigGUI sets
                    // from the selected probe's MeterRng; a range of 50 sends "WF 20 50", and port
                    // 2 receives the same value.
                    SerialPort1.WriteLine("WF 20 " + DataCntrlsGauge.ScaleMax.ToString());     // Set probe to current Meter Range
                    Waitms(250);
                    if (lng == "en")
                    {
                        SerialPort1.WriteLine("WF 21 0");          // English UI = 0 CN = 1
                    }
                    else
                    {
                        SerialPort1.WriteLine("WF 21 1");          // English UI = 0 CN = 1
                    }

                    // The 250 ms pauses separate the three WF writes, which set the same items
                    // GetProbeDefaults reads with RF 20, 21 and 22.
                    Waitms(250);
                    // Only DynRange 1 writes 1; any other value writes 0.
                    if (Probe1.DynRange == 1)
                    {
                        SerialPort1.WriteLine("WF 22 1");
                    }
                    else
                    {
                        SerialPort1.WriteLine("WF 22 0");
                    }
                    Waitms(250);
                }
                catch { }
            }

            if (SerialPort2.IsOpen)
            {
                try
                {
                    SetText("Updating Probe 2\r\n");
                    // Same three writes as port 1, with the dynamic range taken from Probe2.
                    SerialPort2.WriteLine("WF 20 " + DataCntrlsGauge.ScaleMax.ToString());     // Set probe to current Meter Range
                    Waitms(250);
                    if (lng == "en")
                    {
                        SerialPort2.WriteLine("WF 21 0");          // English UI = 0 CN = 1
                    }
                    else
                    {
                        SerialPort2.WriteLine("WF 21 1");          // English UI = 0 CN = 1
                    }
                    Waitms(250);
                    if (Probe2.DynRange == 1)
                    {
                        SerialPort2.WriteLine("WF 22 1");
                    }
                    else
                    {
                        SerialPort2.WriteLine("WF 22 0");
                    }
                    Waitms(250);
                }
                catch { }
            }
            Waitms(100);

            SetText("Closing user interface --> BYE!\r\n");
            Waitms(100);

            try
            {
                // Timers and lists are released inside one try; an exception stops the rest of
                // this block but not the exit.
                GUITimer.Stop();
                GUITimer.Dispose();

                CLTimer.Stop();
                CLTimer.Dispose();

                CalTimer.Stop();
                CalTimer.Dispose();

                ParseDataTimer.Stop();
                ParseDataTimer.Dispose();

                Probe1FieldX.Clear();
                Probe1FieldY.Clear();
                Probe1FieldZ.Clear();
                Probe1Times.Clear();

                Probe2FieldX.Clear();
                Probe2FieldY.Clear();
                Probe2FieldZ.Clear();
                Probe2Times.Clear();

                // Clearing SP1Buf and SP2Buf drops any reply text still waiting.
                SP1Buf = "";
                SP2Buf = "";
            }
            catch { }  // Do nothing, we are exiting

            Waitms(100);
            
            try
            {
                // Both branches and the catch call Environment.Exit(0), so the process ends here
                // whatever the port state; non-null ports are disposed first, each inside its own
                // try.
                if (SerialPort1 == null && SerialPort2 == null)
                {
                    System.Environment.Exit(0);
                } 
                else
                {
                    if (SerialPort1 != null) try { SerialPort1.Dispose(); } catch {};
                    if (SerialPort2 != null) try { SerialPort2.Dispose(); } catch {};
                    System.Environment.Exit(0);
                }
            }
            catch
            {
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// The File menu exit and the COM abort button take the same shutdown path as closing the
        /// window.
        /// </summary>
        private void btFileExit_Click(object sender, EventArgs e)
        {
            ExitProgram();
        }

        private void btCOMAbort_Click(object sender, EventArgs e)
        {
            ExitProgram();
        }
        #region Open-Close-Ports

        /// <summary>
        /// Opens port 1 with the name in cboPort1 and checks for a probe; the Open and filter
        /// controls are locked first and the buttons restored if Open throws.
        /// </summary>
        private void btnOpen1_Click(object sender, EventArgs e)
        {
            btnOpen1.Enabled = false;
            btnClose1.Enabled = true;
            cbFilterPorts.Enabled = false;

            btnDigBinEnc.BackColor = Color.DarkTurquoise;

            try
            {
                // PortName and Encoding are set while the port is still closed, since SerialPort
                // rejects a PortName change on an open port.
                SerialPort1.PortName = cboPort1.Text;
                SerialPort1.Encoding = System.Text.Encoding.GetEncoding(28591);
                Waitms(10);
                SerialPort1.Open();
                Waitms(100);
            }
            catch (Exception ex)
            {
                btnOpen1.Enabled = true;
                btnClose1.Enabled = false;
                System.Windows.Forms.MessageBox.Show(ex.Message, "Message",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Stop);
            }

            // Also reached after a failed Open; IsOpen is then false and only the status text is
            // set.
            if (SerialPort1.IsOpen)
            {
                string rdStr = "";
                int cnt = 0;

                // A 1000 ms read timeout covers the handshake; it is set to 1 at the end of the
                // handler.
                SerialPort1.ReadTimeout = 1000;
                txtCCReadBuffer.Text = "Serial Port 1 Opened\r\n";
                // Sends "HI" up to 10 times, 100 ms apart, appending each reply and stopping at
                // "Hello" or after the tenth try, about one second of waiting in all. Because
                // replies accumulate in rdStr, a "Hello" split across two reads still matches.
                do
                {
                    cnt++;
                    try
                    {
                        WriteCOMAsync(SerialPort1, "HI");
                        Waitms(100);
                        rdStr += ReadCOMAsync(SerialPort1);
                    }
                    catch { }
                }
                while (!rdStr.Contains("Hello") && cnt < 10);

                txtCCReadBuffer.Text += rdStr;

                if (rdStr.Contains("Hello"))
                {
                    txtProbeStatus1.Text = "Probe 1:  Valid probe found";
                    // After a valid reply "QQ" is sent and whatever arrives within 500 ms is
                    // appended to the log box.
                    SerialPort1.WriteLine("QQ");
                    Waitms(500);
                    txtCCReadBuffer.Text += ReadCOMAsync(SerialPort1);
                    Waitms(10);

                    btnOpen1.Enabled = false;
                    btnClose1.Enabled = true;
                    cboPort1.Enabled = false;

                    // A probe found on port 1 unlocks the port 2 controls; this is how they become
                    // usable again after btnClose1 disables them.
                    btnOpen2.Enabled = true;
                    btnClose2.Enabled = false;
                    cboPort2.Enabled = true;

                }
                else
                {
                    // The port stays open when no probe answers, and the Close button stays
                    // enabled.
                    txtProbeStatus1.Text = "Probe 1:  No valid probe at port";
                }
            }
            else
                txtCCReadBuffer.Text = "SerialPort1 not open";
            Waitms(200);
            // Set to 1 whether or not the open and handshake succeeded.
            SerialPort1.ReadTimeout = 1;
        }

        /// <summary>
        /// Refills a port list only while both ports are closed; otherwise the list is left as is
        /// and the filter checkbox is disabled.
        /// </summary>
        private void ListCOMPorts(ComboBox cbo)
        {
            String[] ports;
            
            if (!SerialPort1.IsOpen && !SerialPort2.IsOpen)
            {
                cbFilterPorts.Enabled = true;
                cbo.Items.Clear();
                cbo.Text = "";
                ports = SerialPort.GetPortNames();
                cbo.Items.AddRange(ports);

                // With the filter on, the list is rebuilt from names found both in PortNames,
                // after GetPortData runs, and in the system list, in PortNames order; system
                // {COM3, COM5} and PortNames {COM5, COM7} leave only COM5. A name listed twice is
                // added once per match.
                if (cbFilterPorts.Checked)
                {
                    GetPortData();
                    cbo.Items.Clear();

                    // Merge two inventory lists
                    int j;
                    int cnt = PortNames.Count();
                    int cnt2 = ports.Count();

                    for (j = 0; j < cnt; j++)
                    {
                        for (int i = 0; i < cnt2; i++)
                        {
                            if (ports[i] == PortNames[j])
                            {
                                cbo.Items.Add(ports[i]);
                            }
                        }
                    }
                }
            }
            else cbFilterPorts.Enabled = false;
        }

        /// <summary>
        /// Refreshes both lists, then selects the first entry; an empty list throws and the error
        /// text goes to the log box.
        /// </summary>
        private void cboPort1_DropDown(object sender, EventArgs e)
        {
            ListCOMPorts(cboPort1);
            ListCOMPorts(cboPort2);
            try { cboPort1.SelectedIndex = 0; }
            catch (Exception ex) { txtCCReadBuffer.Text = "Error:  " + ex.Message; }
            btnClose1.Enabled = false;
        }

        /// <summary>
        /// Closes port 1 and, if open, port 2, then leaves only the port 1 controls usable.
        /// </summary>
        private void btnClose1_Click(object sender, EventArgs e)
        {
            cbFilterPorts.Enabled = true;
            try
            {
                // DiscardInBuffer throws on a closed port, so an already closed port lands in the
                // catch and its status text stays unchanged.
                SerialPort1.DiscardInBuffer();
                SerialPort1.Close();
                txtProbeStatus1.Text = "Port 1 Closed";
            }
            catch (Exception ex)
            {
                txtCCReadBuffer.Text = "Error:  " + ex.Message;
            }

            if (SerialPort2.IsOpen)
            {
                try
                {
                    SerialPort2.DiscardInBuffer();
                    SerialPort2.Close();
                    txtProbeStatus2.Text = "Port 2 Closed";

                }
                catch (Exception ex)
                {
                    txtCCReadBuffer.Text = "Error:  " + ex.Message;
                }
            }
            btnOpen1.Enabled = true;
            btnClose1.Enabled = false;
            cboPort1.Enabled = true;
            btnOpen2.Enabled = false;
            btnClose2.Enabled = false;
            cboPort2.Enabled = false;
            txtCCReadBuffer.Text = "";
        }
        
        private void cboPort2_DropDown(object sender, EventArgs e)
        {
            ListCOMPorts(cboPort1);
            ListCOMPorts(cboPort2);
            try { cboPort2.SelectedIndex = 0; }
            catch (Exception ex) { txtCCReadBuffer.Text = "Error:  " + ex.Message; }
            btnClose2.Enabled = false;
        }

        /// <summary>
        /// Same open and handshake sequence as port 1, but it leaves the port 1 controls alone and
        /// resets t2shift to 0 at the end whatever the result.
        /// </summary>
        private void btnOpen2_Click(object sender, EventArgs e)
        {

            btnOpen2.Enabled = false;
            btnClose2.Enabled = true;
            cbFilterPorts.Enabled = false;

            try
            {

                SerialPort2.PortName = cboPort2.Text;
                SerialPort2.Encoding = System.Text.Encoding.GetEncoding(28591);
                Waitms(10);
                SerialPort2.Open();
                Waitms(100);
            }
            catch (Exception ex)
            {
                btnOpen2.Enabled = true;
                btnClose2.Enabled = false;
                System.Windows.Forms.MessageBox.Show(ex.Message, "Message",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Stop);
            }

            if (SerialPort2.IsOpen)
            {
                string rdStr = "";
                int cnt = 0;

                SerialPort2.ReadTimeout = 1000;
                txtCCReadBuffer.Text = "Serial Port 2 Opened\r\n";
                do
                {
                    cnt++;
                    try
                    {
                        WriteCOMAsync(SerialPort2, "HI");
                        Waitms(100);
                        rdStr += ReadCOMAsync(SerialPort2);
                    }
                    catch { }
                }
                while (!rdStr.Contains("Hello") && cnt < 10);

                txtCCReadBuffer.Text += rdStr;

                if (rdStr.Contains("Hello"))
                {
                    txtProbeStatus2.Text = "Probe 2:  Valid probe found";
                    SerialPort2.WriteLine("QQ");
                    Waitms(500);
                    txtCCReadBuffer.Text += ReadCOMAsync(SerialPort2);
                    Waitms(10);
                    btnOpen2.Enabled = false;
                    btnClose2.Enabled = true;
                    cboPort2.Enabled = false;
                }
                else
                {
                    txtProbeStatus2.Text = "Probe 2:  No valid probe at port";
                }
            }
            else
            {
                txtCCReadBuffer.Text = "SerialPort2 not open";
            }

            Waitms(200);
            SerialPort2.ReadTimeout = 1;           // Restore standard values
            t2shift = 0.0f;
        }

        /// <summary>
        /// Closes only port 2; unlike btnClose1, errors go to a message box, and the port 2
        /// controls are enabled again afterwards.
        /// </summary>
        private void btnClose2_Click(object sender, EventArgs e)
        {
            try
            {
                SerialPort2.DiscardInBuffer();
                SerialPort2.Close();
                txtProbeStatus2.Text = "Port 2 Closed.";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            btnOpen2.Enabled = true;
            btnClose2.Enabled = false;
            cboPort2.Enabled = true;
            txtCCReadBuffer.Text = "";
        }
        #endregion

        /// <summary>
        /// Updates the shared gauge range and option buttons from the probe picked in
        /// cboDataCntrlsSelProbe; indices 1 and 2 act only when that port is open, and any other
        /// index changes nothing.
        /// </summary>
        public void ConfigGUI()
        {
            switch (cboDataCntrlsSelProbe.SelectedIndex)
            {
                case 0:   // None
                    // The gauge is symmetric around zero: MeterRng 50 gives -50 to 50.
                    DataCntrlsGauge.ScaleMin = -GUIProbe.MeterRng;
                    DataCntrlsGauge.ScaleMax = GUIProbe.MeterRng;
                    if (GUIProbe.ADCFast == 1)
                    {
                        btnDataCntrlsADCFast.BackColor = Color.LightGreen;
                        btnDataCntrlsADCNormal.BackColor = Color.DarkTurquoise;
                    }
                    else
                    {
                        btnDataCntrlsADCFast.BackColor = Color.DarkTurquoise;
                        btnDataCntrlsADCNormal.BackColor = Color.LightGreen;
                    }
                    if (GUIProbe.DynRange == 1)
                    {
                        btnDataCtrlsDynRange.BackColor = Color.LightGreen;
                        btnDataCntrlsLowNoise.BackColor = Color.DarkTurquoise;
                    }
                    else
                    {
                        btnDataCtrlsDynRange.BackColor = Color.DarkTurquoise;
                        btnDataCntrlsLowNoise.BackColor = Color.LightGreen;
                    }

                    // Any non-zero language checks cbChinese.
                    if (GUIProbe.language == 0)
                        cbChinese.Checked = false;
                    else
                        cbChinese.Checked = true;

                    break;
                case 1:   // Probe 1
                    if (SerialPort1.IsOpen)
                    {
                        DataCntrlsGauge.ScaleMin = -Probe1.MeterRng;
                        DataCntrlsGauge.ScaleMax = Probe1.MeterRng;
                        if (Probe1.ADCFast == 1)
                        {
                            btnDataCntrlsADCFast.BackColor = Color.LightGreen;
                            btnDataCntrlsADCNormal.BackColor = Color.DarkTurquoise;
                        }
                        else
                        {
                            btnDataCntrlsADCFast.BackColor = Color.DarkTurquoise;
                            btnDataCntrlsADCNormal.BackColor = Color.LightGreen;
                        }
                        if (Probe1.DynRange == 1)
                        {
                            btnDataCtrlsDynRange.BackColor = Color.LightGreen;
                            btnDataCntrlsLowNoise.BackColor = Color.DarkTurquoise;
                        }
                        else
                        {
                            btnDataCtrlsDynRange.BackColor = Color.DarkTurquoise;
                            btnDataCntrlsLowNoise.BackColor = Color.LightGreen;
                        }
                        if (Probe1.language == 0)
                            cbChinese.Checked = false;
                        else
                            cbChinese.Checked = true;
                    }
                    break;
                case 2:  // Probe 2
                    if (SerialPort2.IsOpen)
                    {
                        // For probe 2 only the gauge range follows; the option buttons and
                        // language box keep their previous state.
                        DataCntrlsGauge.ScaleMin = -Probe2.MeterRng;
                        DataCntrlsGauge.ScaleMax = Probe2.MeterRng;
                    }
                    break;
            }
        }
        #region Serial Port Async Serial Port Access (COM)

        /// <summary>
        /// Hands back and empties the reply text collected in SP1Buf or SP2Buf without reading from
        /// the port itself; a port that is neither of the two returns an empty string.
        /// </summary>
        public string ReadCOMAsync(SerialPort SP)
        {
            string retVal = "";
            if (SP == SerialPort1)
            {
                try
                {
                    retVal = SP1Buf;
                    SP1Buf = "";
                }
                catch { retVal = ""; }
            }
            if (SP == SerialPort2)
            {
                try
                {
                    retVal = SP2Buf;
                    SP2Buf = "";
                }
                catch { retVal = ""; }
            }
            return retVal;
        }

        /// <summary>
        /// Empties the matching buffer before writing, so the next ReadCOMAsync returns only text
        /// collected after this point; the line is written to whatever port is passed in.
        /// </summary>
        public void WriteCOMAsync(SerialPort SP, string s)
        {
            if (SP == SerialPort1) SP1Buf = "";
            if (SP == SerialPort2) SP2Buf = "";
            SP.WriteLine(s);
        }
        #endregion

        #region Required within Form base
        /// <summary>
        /// Asks the probe for range, language and dynamic range with RF 20, 21 and 22 and stores
        /// them in Prb, falling back to defaults on any failure, then returns the filled Prb.
        /// </summary>
        private ProbeConfig GetProbeDefaults(SerialPort SP, ProbeConfig Prb)
        {
            string rdStr;

            // Longer timeouts cover the queries; both are set to 100 ms before returning.
            SP.ReadTimeout = 1000;
            SP.WriteTimeout = 1000;

            try
            {
                WriteCOMAsync(SP, "RF 20");
                Waitms(250);
                rdStr = ReadCOMAsync(SP);
                // The first 7 characters of the reply are dropped and the rest parsed; a reply
                // shorter than 7 characters makes Substring throw, which leads to the default just
                // as a parse failure does.
                rdStr = rdStr.Substring(7);
                Prb.MeterRng = float.Parse(rdStr);
            }
            catch
            {
                MessageBox.Show("unable to determine probe range, setting default\n");
                Prb.MeterRng = 50.0f;
            }

            // Zero or negative ranges also fall back to 50, so the range is positive from here on.
            if (Prb.MeterRng <= 0)
            {
                Prb.MeterRng = 50.0f;
            }

            try
            {
                WriteCOMAsync(SP, "RF 21");
                Waitms(250);
                rdStr = ReadCOMAsync(SP);
                rdStr = rdStr.Substring(7);
                // The cast truncates, so a reply of "1.9" becomes 1; values outside 0 to 1 are
                // then reset to 0.
                Prb.language = (int)float.Parse(rdStr);
            }
            catch
            {
                MessageBox.Show("unable to get language, setting default\n");
                Prb.language = 0;
            }

            if (Prb.language < 0 || Prb.language > 1)
            {
                Prb.language = 0;
            }

            try
            {
                WriteCOMAsync(SP, "RF 22");
                Waitms(250);
                rdStr = ReadCOMAsync(SP);
                rdStr = rdStr.Substring(7);
                Prb.DynRange = (int)float.Parse(rdStr);
            }
            catch
            {
                MessageBox.Show("unable to get dynamic range, setting default\n");
                Prb.DynRange = 0;
            }

            if (Prb.DynRange < 0 || Prb.DynRange > 1)
            {
                Prb.DynRange = 0;
            }

            // In dynamic range mode the probe is also sent "PGA 1"; a write failure is only noted
            // in the read-buffer box.
            if (Prb.DynRange == 1)
            {
                try
                {
                    Waitms(50);
                    SP.WriteLine("PGA 1");
                    Waitms(100);
                }
                catch
                {
                    txtDataCntrlsReadBuffer.Text += "Possible dynamic range error.\n";
                }
            }

            SP.ReadTimeout = 100;
            SP.WriteTimeout = 100;

            return Prb;
        }
        #endregion
    }
}
