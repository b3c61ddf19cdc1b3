// FormMainEvents:  Event handlers for testpanel window
using System;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;


namespace USBMagV2
{
    public partial class Form1 : Form
    {

        /// /////////////// DIAGNOSTICS- set bits and sample rate
        private void btnDigSetADCBits_Click(object sender, EventArgs e)
        {
            // Both boxes start as "No Probe", so a closed port still shows that text. Only an open
            // port overwrites its box with the value GetADCBits reads back.
            cboBitsSet1.Text = "No Probe";
            cboBitsSet2.Text = "No Probe";
            if (SerialPort1.IsOpen)
            {
                cboBitsSet1.Text = GetADCBits(SerialPort1).ToString();
            }
            if (SerialPort2.IsOpen)
            {
                cboBitsSet2.Text = GetADCBits(SerialPort2).ToString();
            }
            // go to Digital Diagnostics
            tabTopLevel.SelectTab(9);
        }

        /// <summary>
        /// Writes the bit setting typed in cboBitsSet1 to probe 1. The button is yellow while the
        /// exchange runs and turquoise after it. Once a write goes out, the ADC Fast and Normal
        /// buttons are turned yellow as well.
        /// </summary>
        private void btnBitsSet1_Click(object sender, EventArgs e)
        {
            btnBitsSet1.BackColor = Color.Yellow;
            // ParseDataTimer is stopped and bBufferCOM is cleared, so the normal parsing path
            // leaves the port alone during the exchange. The saved value, not a fixed true, is put
            // back at the end, so buffering that was off stays off.
            ParseDataTimer.Stop();
            bool temp = bBufferCOM;
            bBufferCOM = false;
            if (SerialPort1.IsOpen)
            {
                SerialPort1.WriteLine("PE");
                // PE goes out first. After a 100 ms wait SP1Buf is emptied, so text already
                // buffered for probe 1 is dropped rather than parsed as data.
                Waitms(100);
                SP1Buf = "";
                // The combo text is sent as typed, e.g. choosing 16 sends "DB 16". After 250 ms
                // ReadExisting discards whatever the probe answered, so the reply is never checked
                // here.
                SerialPort1.WriteLine("DB " + cboBitsSet1.Text);
                Waitms(250);
                SerialPort1.ReadExisting();
                btnDataCntrlsADCFast.BackColor = Color.Yellow;
                btnDataCntrlsADCNormal.BackColor = Color.Yellow;
            }
            bBufferCOM = temp;
            ParseDataTimer.Start();
            btnBitsSet1.BackColor = Color.DarkTurquoise;
        }

        /// <summary>
        /// Same sequence as btnBitsSet1_Click, but for SerialPort2, SP2Buf and cboBitsSet2.
        /// </summary>
        private void btnBitsSet2_Click(object sender, EventArgs e)
        {
            btnBitsSet2.BackColor = Color.Yellow;
            ParseDataTimer.Stop();
            bool temp = bBufferCOM;
            bBufferCOM = false;
            if (SerialPort2.IsOpen)
            {
                SerialPort2.WriteLine("PE");
                Waitms(100);
                SP2Buf = "";
                SerialPort2.WriteLine("DB " + cboBitsSet2.Text);
                Waitms(250);
                SerialPort2.ReadExisting();
                btnDataCntrlsADCFast.BackColor = Color.Yellow;
                btnDataCntrlsADCNormal.BackColor = Color.Yellow;
            }
            bBufferCOM = temp;
            ParseDataTimer.Start();
            btnBitsSet2.BackColor = Color.DarkTurquoise;
        }

        /// <summary>
        /// RE goes to each port that is open. The view then moves to tab 5, the same tab
        /// btnDigitizer_Click opens.
        /// </summary>
        private void btnSamplesReturn_Click(object sender, EventArgs e)
        {
            if (SerialPort1.IsOpen)
            {
                SerialPort1.WriteLine("RE");
            }
            if (SerialPort2.IsOpen)
            {
                SerialPort2.WriteLine("RE");
            }
            tabTopLevel.SelectTab(5);
        }

        /// <summary>
        /// Mirrors btnDigSetADCBits_Click. Each box shows "No Probe" unless its port is open, in
        /// which case GetADCSamples fills it.
        /// </summary>
        private void btnDigADCSamples_Click(object sender, EventArgs e)
        {
            cboSamples1.Text = "No Probe";
            cboSamples2.Text = "No Probe";
            if (SerialPort1.IsOpen)
            {
                cboSamples1.Text = GetADCSamples(SerialPort1).ToString();
            }
            if (SerialPort2.IsOpen)
            {
                cboSamples2.Text = GetADCSamples(SerialPort2).ToString();
            }
            // go to Digital Diagnostics
            tabTopLevel.SelectTab(10);
        }

        /// <summary>
        /// Sends the sample count from cboSamples1 to probe 1. Unlike the bit handlers,
        /// ParseDataTimer keeps running here and only bBufferCOM is cleared for the exchange.
        /// </summary>
        private void btnSamples1_Click(object sender, EventArgs e)
        {
            btnSamples1.BackColor = Color.Yellow;
            // With a one-second write timeout, a write that cannot finish throws into the catch
            // below and turns the button red. The timeout goes back to -1, the infinite timeout,
            // after the exchange.
            SerialPort1.WriteTimeout = 1000;
            bool temp = bBufferCOM;
            bBufferCOM = false;
            if(SerialPort1.IsOpen)
            {
                try
                {
                    // E.g. a box holding 8 sends "NS 8". After 250 ms SP1Buf is cleared and the
                    // probe's reply is read and discarded.
                    SerialPort1.WriteLine("NS " + cboSamples1.Text);
                    Waitms(250);
                    SP1Buf = "";
                    SerialPort1.ReadExisting();
                }
                catch
                {
                    btnSamples1.BackColor = Color.Red;
                }
            }
            bBufferCOM = temp;
            SerialPort1.WriteTimeout = -1;
            // A failed write stays red.
            if (btnSamples1.BackColor == Color.Yellow) btnSamples1.BackColor = Color.DarkTurquoise;
        }

        /// <summary>
        /// Same as btnSamples1_Click, for SerialPort2. Here the success color is set inside the
        /// try, so the closing check only changes the button when the port was closed and nothing
        /// was sent.
        /// </summary>
        private void btnSamples2_Click(object sender, EventArgs e)
        {
            btnSamples2.BackColor = Color.Yellow;
            SerialPort2.WriteTimeout = 1000;
            bool temp = bBufferCOM;
            bBufferCOM = false;
            if (SerialPort2.IsOpen)
            {
                try
                {
                    SerialPort2.WriteLine("NS " + cboSamples2.Text);
                    Waitms(250);
                    SP2Buf = "";
                    SerialPort2.ReadExisting();
                    btnSamples2.BackColor = Color.DarkTurquoise;
                }
                catch
                {
                    btnSamples2.BackColor = Color.Red;
                }
            }
            bBufferCOM = temp;
            SerialPort2.WriteTimeout = -1;
            if (btnSamples2.BackColor == Color.Yellow) btnSamples2.BackColor = Color.DarkTurquoise;
        }
        /// /////////////// DIAGNOSTICS- end

        private void btnDisplayCalCoeff_Click(object sender, EventArgs e)
        {
            DispCalCoeff();
        }

        /// <summary>
        /// ClearChart runs before tab 2 is selected, so the chart is already empty when it is
        /// shown.
        /// </summary>
        private void btnChartClearChart_Click(object sender, EventArgs e)
        {
            ClearChart();
            tabTopLevel.SelectTab(2);
        }
 
        private void btnChartRollingBuffer_Click(object sender, EventArgs e)
        {
            // bRollingBuffer is set true here and false in btnChartFillBuffStop_Click. Each
            // handler paints its own button green and the other turquoise, so exactly one of the
            // two marks the active mode.
            bRollingBuffer = true;
            tabTopLevel.SelectTab(2);
            btnChartRollingBuffer.BackColor = Color.LightGreen;
            btnChartFillBuffStop.BackColor = Color.DarkTurquoise;
        }

        private void btnChartFillBuffStop_Click(object sender, EventArgs e)
        {
            bRollingBuffer = false;
            btnChartRollingBuffer.BackColor = Color.DarkTurquoise;
            btnChartFillBuffStop.BackColor = Color.LightGreen;
            tabTopLevel.SelectTab(2);
        }

        private void btnChartOnly_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(11);
        }
        /// <summary>
        /// Toggles bSmoothData. The "PP On"/"PP Off" text on all three meters and the button color
        /// are set in the same branch, so they always follow the new value of the flag.
        /// </summary>
        private void btnChartSmoothData_Click(object sender, EventArgs e)
        {
            if (bSmoothData)
            {
                bSmoothData = false;
                btnChartSmoothData.BackColor = Color.DarkTurquoise;
                DataCntrlMeter.txtBotLeft = "PP Off";
                AnG1DigMeter.txtBotLeft = "PP Off";
                DigMeter1.txtBotLeft = "PP Off";
            }
            else
            {
                bSmoothData = true;
                btnChartSmoothData.BackColor = Color.LightGreen;
                DataCntrlMeter.txtBotLeft = "PP On";
                AnG1DigMeter.txtBotLeft = "PP On";
                DigMeter1.txtBotLeft = "PP On";
            }
            // back to main tab
            tabTopLevel.SelectTab(2);

        }

        //////////////// VIEW ///////////////////////////////
        private void btnView_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(14);
        }

        private void btnViewDataControls_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        private void btnAnGaugeOnlyDisplay_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(15);
        }

        private void btnDigitalDisplay_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(17);
        }

        private void pbDigitalMeter1_Resize(object sender, EventArgs e)
        {
            DigMeter1Resize();
        }

        /// <summary>
        /// Toggles the statistics for digital meter 1. Turning them on starts a new run: count,
        /// average, deviation and RMS go to zero, and the extremes are seeded far outside any
        /// ordinary reading.
        /// </summary>
        private void btnDM1Stats_Click(object sender, EventArgs e)
        {
            if (bDM1Stats)
            {
                bDM1Stats = false;
                btnDM1Stats.BackColor = Color.DarkTurquoise;
            }
            else
            {
                btnDM1Stats.BackColor = Color.LightGreen;
                bDM1Stats = true;
                DMCount = (float)0.0;
                DM1Avg = (float)0.0;
                // E.g. a first reading of 0.3 is above -1.0E+10 and below 1.0E+10, so it can
                // replace both DM1Max and DM1Min.
                DM1Max = -1.0E+10f;
                DM1Min = 1.0E+10f;
                DM1StDev = (float)0.0;
                DM1RMS = (float)0.0;
                // Index 2 uses probe 2's timestamps; index 1, index 0 and any other value take the
                // probe 1 branch. DM1Time0 gets the newest timestamp as the start of the run. An
                // empty list leaves DM1Time0 as it was.
                switch (cbDigMeter1Probe.SelectedIndex)
                {
                    case 1:
                    default:
                        if (Probe1Times.Count > 0)
                        {
                            DM1Time0 = (float)Probe1Times[Probe1Times.Count - 1];
                        }
                        break;
                    case 2:
                        // Only the probe 2 branch guards the read. If it throws, the start time
                        // becomes zero.
                        try
                        {
                            if (Probe2Times.Count > 0)
                            {
                                DM1Time0 = (float)Probe2Times[Probe2Times.Count - 1];
                            }
                        }
                        catch
                        {
                            DM1Time0 = (float)0.0;
                        }
                        break;
                }
            }
        }
        /////////////////////////////////////////// ABOUT////////////////////////
        private void btnAbout_Click(object sender, EventArgs e)
        {
            // The About text is fetched through GetResourceString each time, right before the tab
            // is shown.
            txtAbout.Text = GetResourceString("About_Desc");
            tabTopLevel.SelectTab(18);
        }

        private void btnAboutReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Loads the logo from an embedded resource. "en" selects the English image, and any other
        /// value, not only "zh", selects the other one. If the resource cannot be loaded, the error
        /// text appears in a message box and null is returned, so callers must handle a null
        /// bitmap.
        /// </summary>
        private Bitmap GetLogo(String lng)
        {
            Bitmap bmp =null;
            // Get resource identifier before using it. With this scheme
            // it is forced to be the same as the root namespace
            System.Reflection.Assembly myAssembly;
            myAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            if (lng == "en")
            {
                try
                {
                    // A name that is not embedded gives a null stream, which the Bitmap
                    // constructor rejects. That exception lands in the catch.
                    bmp = new Bitmap(myAssembly.GetManifestResourceStream("USBMagV3.MELVARIA_EN_Trans.png"));
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message);
                }
            }
            else // zh (Chinese) logo
            {
                try
                {
                    bmp = new Bitmap(myAssembly.GetManifestResourceStream("USBMagV3.MELVARIA-chinese-trans.png"));
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message);
                }
            }

            return bmp;
        }
        // ///// Main Menu Buttons ////////////
        private void btnDigitizer_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(5);
        }

        private void btnCOM_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(22);
        }

        private void btnSensor_Click(object sender, EventArgs e)
        {
            // The button caption is reloaded from the resources each time the sensor tab is
            // opened.
            btnSenACDC.Text= GetResourceString("AC_Magnetic_Measurement");
            tabTopLevel.SelectTab(12);
        }
        /// //////////////////// BEGIN AUTO/MAN remove offset, set offsets ////////////////
        private void btnSenManualOffset_Click(object sender, EventArgs e)
        {
            // Reads the present offset from probe 1 only, whatever probe cbManOffsetProbe shows.
            // The value is copied into the desired box as a starting point to edit. With the port
            // closed, the present box shows "Not Valid".
            if (SerialPort1.IsOpen)
            {
                txtManOffsetPresent.Text = GetProbeOffset(SerialPort1, cbManOffsetAxis.SelectedIndex).ToString();
                txtManOffsetDesired.Text = txtManOffsetPresent.Text;
            }
            else
            {
                txtManOffsetPresent.Text = "Not Valid";
            }
            
            tabTopLevel.SelectTab(19);
        }
        private void btnSenAutoOffset_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(20);
        }
        ///  ////////////////// SENSITIVITY /////////////////
        private void btnManualSensitivity_Click(object sender, EventArgs e)
        {
            // Same pattern for sensitivity: probe 1 only, the present value is copied to the
            // desired box, and a resource message appears when the port is closed.
            if (SerialPort1.IsOpen)
            {
                txtManSenPresent.Text = GetProbeSensitivity(SerialPort1, cbManSenAxis.SelectedIndex).ToString();
                txtManSenDesired.Text = txtManSenPresent.Text;
            }
            else
            {
                txtManSenPresent.Text = GetResourceString("Port_Not_Open");
            }
            tabTopLevel.SelectTab(21);
        }

        private void btnCalToField_Click(object sender, EventArgs e)
        {
            // Clear txtCalReadBuffer
            txtCalReadBuffer.Text = "";
            tabTopLevel.SelectTab(3); // calibration page
        }

        private void btnConTabCOM_Click(object sender, EventArgs e)
        {
            // ListCOMPorts fills each combo box before index 0 is chosen. WinForms throws when
            // SelectedIndex is set to 0 on a box with no items, so this step needs at least one
            // listed entry.
            ListCOMPorts(cboPort1); // list available com ports
            cboPort1.SelectedIndex = 0; // set comport; display error if not valid
            ListCOMPorts(cboPort2); // list available com ports
            cboPort2.SelectedIndex = 0; // set comport; display error if not valid
            tabTopLevel.SelectTab(1);
        }

        private void btnConCharts_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(4);
        }

        private void btnConAnalogGauge_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(13);
        }

        /// <summary>
        /// Flips bChartLegend, then applies the new state to the first legend of both
        /// DataCntrlsChart and chChartOnly. The two charts therefore always show or hide their
        /// legend together.
        /// </summary>
        private void btnChartLegend_Click(object sender, EventArgs e)
        {
            if (bChartLegend)
            {
                bChartLegend = false;
            }
            else
            {
                bChartLegend = true;
            }
            if (bChartLegend)
            {
                DataCntrlsChart.Legends[0].Enabled = true; // on
                chChartOnly.Legends[0].Enabled = true; // on
                btnChartLegend.BackColor = Color.LightGreen;
            }
            else
            {
                DataCntrlsChart.Legends[0].Enabled = false; // off
                chChartOnly.Legends[0].Enabled = false; // off
                btnChartLegend.BackColor = Color.DarkTurquoise;
            }
            tabTopLevel.SelectTab(2);
        }


        private void btnManOffsetReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Re-reads the present offset for the chosen probe and axis. Index 2 reads SerialPort2;
        /// index 1, 0 and any other index read SerialPort1. A closed port shows the resource text
        /// instead of a value.
        /// </summary>
        private void btnManOffsetUpdate_Click(object sender, EventArgs e)
        {
            btnManOffsetUpdate.BackColor = Color.Yellow;
            switch (cbManOffsetProbe.SelectedIndex)
            {
                case 1:
                default:
                        if (SerialPort1.IsOpen)
                        {      
                            txtManOffsetPresent.Text = GetProbeOffset(SerialPort1, cbManOffsetAxis.SelectedIndex).ToString();
                       }
                        else
                        {
                            txtManOffsetPresent.Text = GetResourceString("Port_Not_Open");
                        }
                    break;
                case 2:
                        if (SerialPort2.IsOpen)
                        {
                            txtManOffsetPresent.Text = GetProbeOffset(SerialPort2, cbManOffsetAxis.SelectedIndex).ToString();
                        }
                        else
                        {
                            txtManOffsetPresent.Text = GetResourceString("Port_Not_Open");
                        }
                    break;
            }
            btnManOffsetUpdate.BackColor = Color.DarkTurquoise;
        }



        /// <summary>
        /// Writes a manual offset to one probe and repeats the write until a reply contains "Voff"
        /// or ten rounds have run. That is at most 2.5 s of waits plus read time. PE is sent before
        /// the loop and RE after it.
        /// </summary>
        private void SetManualOffset(SerialPort SP, int iAxis, float offset)
        {
            string strOut = "";
            string strIn = "";
            int type = 1;
            var count = 0;

            // type stays 1 when SP is neither port. Type 1 sends one "OM value" line. Type 3 names
            // the axis, e.g. axis 1 with 2.5 sends "OM Y 2.5", and an axis outside 0 to 2 falls
            // back to X. For any other type nothing is written, but each round still reads and
            // waits.
            if (SP == SerialPort1)
            {
                type = Probe1.type;
            }
            if (SP == SerialPort2)
            {
                type = Probe2.type;
            }

            try
            {
                // float.ToString uses the current culture, the same culture float.TryParse used in
                // btnManOffsetSet_Click.
                strOut = offset.ToString();
            }
            catch
            {
                txtManOffsetDesired.Text = GetResourceString("Not_Valid");
                txtCalReadBuffer.Text = GetResourceString("Not_Valid");
                return;
            }


            if (SP.IsOpen)
            {
                SP.WriteLine("PE");
                // Wait until Voff is found
                count = 0;
                
                strIn = "";
                if (strIn.Contains("Voff") == false)
                {
                    while (strIn.Contains("Voff") == false && count < 10)
                    {
                        if (type == 1)
                        {
                            SP.WriteLine("OM " + strOut);
                        }
                        if (type == 3)
                        {
                            switch (iAxis)
                            {
                                case 0: // X
                                    SP.WriteLine("OM X " + strOut);
                                    break;
                                case 1: // Y
                                    SP.WriteLine("OM Y " + strOut);
                                    break;
                                case 2: // Z
                                    SP.WriteLine("OM Z "+ strOut);
                                    break;
                                default:
                                    SP.WriteLine("OM X " + strOut);
                                    break;
                            }
                        }
                        // The text from ReadCOMAsync is checked for "Voff" at the top of the next
                        // round. The 250 ms wait comes after the read, so each write is followed
                        // straight away by a read.
                        strIn = ReadCOMAsync(SP);
                        count++;
                        Waitms(250);
                    }
                    SP.WriteLine("RE");
                }
            }
        }
        /// <summary>
        /// Parses the desired offset, writes it to the chosen probe and then reads it back into the
        /// present box. The shown value therefore comes from the probe, not from what was typed.
        /// </summary>
        private void btnManOffsetSet_Click(object sender, EventArgs e)
        {
            float fOffset;
            // Text that is no number is marked and nothing is sent.
            if (!float.TryParse(txtManOffsetDesired.Text, out fOffset))
            {
                txtManOffsetDesired.Text = GetResourceString("Not_Valid");
                return;
            }
            btnManOffsetSet.BackColor = Color.Yellow;
            switch (cbManOffsetProbe.SelectedIndex)
            {
                case 1:
                default:
                    // Index 2 goes to SerialPort2; index 1, 0 and any other index go to
                    // SerialPort1. SetManualOffset writes nothing when the port is closed, but
                    // GetProbeOffset is still called afterwards.
                    SetManualOffset(SerialPort1, cbManOffsetAxis.SelectedIndex, fOffset);
                    txtManOffsetPresent.Text = GetProbeOffset(SerialPort1, cbManOffsetAxis.SelectedIndex).ToString();
                    break;
                case 2:
                    SetManualOffset(SerialPort2, cbManOffsetAxis.SelectedIndex, fOffset);
                    txtManOffsetPresent.Text = GetProbeOffset(SerialPort2, cbManOffsetAxis.SelectedIndex).ToString();
                    break;
            }
            btnManOffsetSet.BackColor = Color.DarkTurquoise;
        }

        private void btnAOReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Runs RS on the chosen probe with the sample count forced to 1, then puts the saved count
        /// back. E.g. if GetADCSamples returns 16, the probe gets "NS 1", "RS", a 2 s wait, then
        /// "NS 16". A count of 1 or less skips both NS writes.
        /// </summary>
        private void btnAutoOffset_Click(object sender, EventArgs e)
        {
            int iadc = 1;

            btnAutoOffset.BackColor = Color.Yellow;
            switch (cbAOProbe.SelectedIndex)
            {
                case 1:
                default:
                    if (SerialPort1.IsOpen)
                    {
                        // Every write is followed by a fixed wait before the next line: 2000 ms
                        // after RS and 200 ms after the others.
                        SerialPort1.WriteLine("PE");
                        Waitms(200);
                        iadc = GetADCSamples(SerialPort1);
                        if (iadc > 1)
                        {
                            SerialPort1.WriteLine("NS 1");
                            Waitms(200);
                        }
                        SerialPort1.WriteLine("RS");
                        Waitms(2000);
                        if (iadc > 1)
                        {
                            SerialPort1.WriteLine("NS " + iadc.ToString());
                            Waitms(200);
                        }
                        SerialPort1.WriteLine("RE");
                        Waitms(200);
                    }
                    break;
                case 2:
                    if (SerialPort2.IsOpen)
                    {
                        SerialPort2.WriteLine("PE");
                        Waitms(200);
                        iadc = GetADCSamples(SerialPort2);
                        if (iadc > 1)
                        {
                            SerialPort2.WriteLine("NS 1");
                            Waitms(200);
                        }
                        SerialPort2.WriteLine("RS");
                        Waitms(2000);
                        if (iadc > 1)
                        {
                            SerialPort2.WriteLine("NS " + iadc.ToString());
                            Waitms(200);
                        }
                        SerialPort2.WriteLine("RE");
                        Waitms(200);
                    }
                    break;
            }
            btnAutoOffset.BackColor = Color.DarkTurquoise;
            tabTopLevel.SelectTab(2);
        }
        
        /// <summary>
        /// Sends RO between PE and RE to the chosen probe, with 200 ms after each line. Index 2
        /// selects SerialPort2, and any other index selects SerialPort1. Nothing is sent when that
        /// port is closed.
        /// </summary>
        private void btnAORemoveOffset_Click(object sender, EventArgs e)
        {
            btnAORemoveOffset.BackColor = Color.Yellow;
            switch (cbAOProbe.SelectedIndex)
            {
                case 1:
                default:
                    if (SerialPort1.IsOpen)
                    {
                        SerialPort1.WriteLine("PE");
                        Waitms(200);
                        SerialPort1.WriteLine("RO");
                        Waitms(200);
                        SerialPort1.WriteLine("RE");
                        Waitms(200);
                    }
                    break;
                case 2:
                    if (SerialPort2.IsOpen)
                    {
                        SerialPort2.WriteLine("PE");
                        Waitms(200);
                        SerialPort2.WriteLine("RO");
                        Waitms(200);
                        SerialPort2.WriteLine("RE");
                        Waitms(200);
                    }
                    break;
            }
            btnAORemoveOffset.BackColor = Color.DarkTurquoise;
            tabTopLevel.SelectTab(2);
        }

        private void btnManSenReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Same probe selection as btnManOffsetUpdate_Click, but reads the sensitivity for the
        /// chosen axis.
        /// </summary>
        private void btManSenUpdate_Click(object sender, EventArgs e)
        {
            btManSenUpdate.BackColor = Color.Yellow;
            switch (cbManSenProbe.SelectedIndex)
            {
                case 1:
                default:
                    if (SerialPort1.IsOpen)
                    {
                        txtManSenPresent.Text = GetProbeSensitivity(SerialPort1, cbManSenAxis.SelectedIndex).ToString();
                    }
                    else
                    {
                        txtManSenPresent.Text = GetResourceString("Port_Not_Open");
                    }
                    break;
                case 2:
                    if (SerialPort2.IsOpen)
                    {
                        txtManSenPresent.Text = GetProbeSensitivity(SerialPort2, cbManSenAxis.SelectedIndex).ToString();
                    }
                    else
                    {
                        txtManSenPresent.Text = GetResourceString("Port_Not_Open");
                    }
                    break;
            }
            btManSenUpdate.BackColor = Color.DarkTurquoise;
        }

        /// <summary>
        /// Writes a sensitivity to one probe, repeating until a reply holds "mV/V/Oe:" or "Slope",
        /// or ten rounds pass. A value of exactly 0 sends nothing, not even PE or RE. This method
        /// turns btnManSenSet yellow itself; the caller sets it back to turquoise.
        /// </summary>
        void SetAxisSensitivity(SerialPort SP, int iAxis, float sens)
        {
            btnManSenSet.BackColor = Color.Yellow;
            string strout = "0.0";
            string strin = "";
            int type = 1;
            var count = 0;

            if (SP == SerialPort1)
            {
                type = Probe1.type;
            }
            if (SP == SerialPort2)
            {
                type = Probe2.type;
            }


            try
            {
                strout = sens.ToString();
            }
            catch
            {
                return;
            }

            if (sens != 0.0f)
            {
                if (SP.IsOpen)
                {
                    SP.WriteLine("PE");
                    strin = "";
                    count = 0;
                    if (strin.Contains("mV/V/Oe:")==false && strin.Contains("Slope")==false)
                    {
                        while (strin.Contains("mV/V/Oe:") == false && strin.Contains("Slope") == false && count < 10)
                        {
                            // Type 3 names the axis, e.g. axis 2 with 0.5 sends "SM Z 0.5", and an
                            // out-of-range axis falls back to X. Every other type, including the
                            // default 1, sends "SM value" with no axis.
                            if (type == 3)
                            {
                                switch (iAxis)
                                {
                                    case 0: // X
                                        SP.WriteLine("SM X " + strout);
                                        break;
                                    case 1: // Y
                                        SP.WriteLine("SM Y " + strout);
                                        break;
                                    case 2: // Z
                                        SP.WriteLine("SM Z " + strout);
                                        break;

                                    default:
                                        SP.WriteLine("SM X " + strout);
                                        break;
                                }
                            }
                            else
                            {
                                SP.WriteLine("SM " + strout);
                            }
                            // Unlike SetManualOffset, the wait comes before the read here, so the
                            // probe gets 200 ms to answer each write before it is read.
                            Waitms(200);
                            strin = ReadCOMAsync(SP);
                            count++;
                        }
                    }
                    Waitms(200);
                    SP.WriteLine("RE");
                    Waitms(200);
                }
            }
        }

        /// <summary>
        /// Text that does not parse becomes 0, and the box shows the Cannot_Set_To_0 resource text.
        /// SetAxisSensitivity ignores 0, so nothing is written, but the present value is still read
        /// back. A typed 0 is likewise sent nowhere.
        /// </summary>
        private void btnManSenSet_Click(object sender, EventArgs e)
        {
            float temp = (float)0.0;
            try
            {
                temp = float.Parse(txtManSenDesired.Text);
            }
            catch
            {
                temp = (float)0.0;
                txtManSenDesired.Text = GetResourceString("Cannot_Set_To_0");
            }
            btnManSenSet.BackColor = Color.Yellow;
            switch (cbManSenProbe.SelectedIndex)
            {
                case 1:
                default:
                    SetAxisSensitivity(SerialPort1, cbManSenAxis.SelectedIndex,temp);
                    txtManSenPresent.Text = GetProbeSensitivity(SerialPort1, cbManSenAxis.SelectedIndex).ToString();
                    break;
                case 2:
                    SetAxisSensitivity(SerialPort2, cbManSenAxis.SelectedIndex, temp);
                    txtManSenPresent.Text = GetProbeSensitivity(SerialPort2, cbManSenAxis.SelectedIndex).ToString();
                    break;
            }
            btnManSenSet.BackColor = Color.DarkTurquoise;
        }

#region back button
        /// <summary>
        /// Grows MAXELEMENTS so it stays at least twice the requested point count; it is never
        /// reduced here. E.g. with MAXELEMENTS 1000, entering 600 (above 500) sets it to 1200,
        /// while 400 leaves it at 1000. The check runs on every text change, so typing 600 also
        /// checks 6 and 60 along the way.
        /// </summary>
        private void txtChartDataPts_TextChanged(object sender, EventArgs e)
        {
            txtChartDataPts.BackColor = Color.White;
            try
            {
                if (int.Parse(txtChartDataPts.Text) > (MAXELEMENTS / 2))
                {
                    MAXELEMENTS = 2 * (int.Parse(txtChartDataPts.Text));
                }
            }
            catch
            {
                // Any text int.Parse rejects, including an empty box, turns pink. The next change
                // that parses sets the box white again.
                txtChartDataPts.BackColor = Color.LightPink;
            }
        }

        private void btnSenReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        private void btnConReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        private void btnChartReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }
#endregion

        /// <summary>
        /// Both ports share one status label, so red does not tell which port reported the error.
        /// Nothing here resets it. The event comes on a thread-pool thread, so the label is set on
        /// the UI thread.
        /// </summary>
        private void SerialPort1_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            BeginInvoke((MethodInvoker)(() => lblCOMPortStatus.BackColor = Color.Red));
        }

        private void SerialPort2_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            BeginInvoke((MethodInvoker)(() => lblCOMPortStatus.BackColor = Color.Red));
        }

        /// <summary>
        /// The tray icon is visible only while the window is minimized. Any other window state
        /// hides it.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (this.WindowState == FormWindowState.Minimized)
            {
                notifyIcon1.Visible = true;
            }
            else
            {
                notifyIcon1.Visible = false;
            }
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            // Setting WindowState back to Normal raises Resize, and Form1_Resize then hides the
            // tray icon again.
            Show();
            WindowState = FormWindowState.Normal;
        }


        /// <summary>
        /// All six series check boxes call SelectChartSeries with no arguments, so which box
        /// changed is not passed on.
        /// </summary>
        private void cbDispX1_CheckedChanged(object sender, EventArgs e)
        {
            SelectChartSeries();
        }

        private void cbDispY1_CheckedChanged(object sender, EventArgs e)
        {
            SelectChartSeries();
        }

        private void cbDispZ1_CheckedChanged(object sender, EventArgs e)
        {
            SelectChartSeries();
        }

        private void cbDispX2_CheckedChanged(object sender, EventArgs e)
        {
            SelectChartSeries();
        }

        private void cbDispY2_CheckedChanged(object sender, EventArgs e)
        {
            SelectChartSeries();
        }

        private void cbDispZ2_CheckedChanged(object sender, EventArgs e)
        {
            SelectChartSeries();
        }

        // -----------------Probe Initialization-----------------
        private void btnInitProbeReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(1);
        }


        /// <summary>
        /// Resets the probe init tab. The database name goes back to USBMagDB.csv with a white
        /// background, and every sensor, offset, coefficient and matrix field is emptied. All valid
        /// check boxes are cleared, the first probe type is chosen and the update button is
        /// disabled.
        /// </summary>
        private void ProbeInitWindowInit()
        {
            txtInitDBName.Text = "USBMagDB.csv";
            txtInitSensorID.Text = "";
            txtInitFirmware.Text = "";
            txtInitDate.Text = "";
            txtInitTime.Text = "";
            txtInitSenX.Text = "";
            txtInitSenY.Text = "";
            txtInitSenZ.Text = "";
            txtInitOffX.Text = "";
            txtInitOffY.Text = "";
            txtInitOffZ.Text = "";
            txtInitA0X.Text = "";
            txtInitA0Y.Text = "";
            txtInitA0Z.Text = "";
            txtInitA1X.Text = "";
            txtInitA1Y.Text = "";
            txtInitA1Z.Text = "";
            txtInitA2X.Text = "";
            txtInitA2Y.Text = "";
            txtInitA2Z.Text = "";
            txtInitA3X.Text = "";
            txtInitA3Y.Text = "";
            txtInitA3Z.Text = "";
            txtInitA4X.Text = "";
            txtInitA4Y.Text = "";
            txtInitA4Z.Text = "";
            txtInitA5X.Text = "";
            txtInitA5Y.Text = "";
            txtInitA5Z.Text = "";
            txtInitXX.Text = "";
            txtInitXY.Text = "";
            txtInitXZ.Text = "";
            txtInitYX.Text = "";
            txtInitYY.Text = "";
            txtInitYZ.Text = "";
            txtInitZX.Text = "";
            txtInitZY.Text = "";
            txtInitZZ.Text = "";
            cbCalValidX.Checked = false;
            cbCalValidY.Checked = false;
            cbCalValidZ.Checked = false;
            cbLinValidX.Checked = false;
            cbLinValidY.Checked = false;
            cbLinValidZ.Checked = false;
            cbInitOrthoValid.Checked = false;
            cboInitProbeType.SelectedIndex = 0;
            btnInitUpdateDB.Enabled = false;
            txtInitDBName.BackColor = Color.White;
        }

        /// <summary>
        /// The fields are cleared and colored before tab 23 is selected, so the tab opens already
        /// reset.
        /// </summary>
        private void btnMainFileInitProbe_Click(object sender, EventArgs e)
        {
            //init database button
            ProbeInitWindowInit();
            InitProbeSensorColor(Color.AntiqueWhite, Color.Transparent);
            // open init tab
            tabTopLevel.SelectTab(23);
        }


        /// <summary>
        /// Reads one memory value from a probe by sending "rf addr" and waiting for a line holding
        /// "RF[addr]: ". E.g. addr 12 sends "rf 12" and looks for "RF[12]: ". Up to 200 rounds of
        /// write, 100 ms wait and ReadLine can run, so a silent probe holds the caller for at least
        /// 20 s.
        /// </summary>
        string GetMemString(SerialPort SP, int addr)
        {
            string strCoef;
            string temp="";
            int iter = 0;
            string strlook = "";
            string strout = "";
            bool temp2;

            strCoef = "error";

            ParseDataTimer.Stop();
            temp2 = bBufferCOM;
            // While bBufferCOM is false the receive handler reads nothing, so it cannot take the
            // reply before ReadLine sees it. The old value is restored before returning.
            bBufferCOM = false;
            strout = "rf " + addr.ToString();
            strlook = "RF[" + addr.ToString()+"]: ";
            // The match is checked at the top of each round, so the loop stops before writing
            // again once a line holds the key. A failed write or read sets temp to "\r", which
            // holds no key, and the next round tries again.
            for (iter = 0; iter < 200; iter++)
            {
                if (temp.Contains(strlook))
                {
                    break;
                }
                try
                {
                    SP.WriteLine(strout);
                    Waitms(100);
                    // ReadLine returns the line without its NewLine text. Appending "\r" makes
                    // sure every line carries the "\r" end marker that is passed to getBetween.
                    temp = SP.ReadLine()+"\r";
                    strCoef = getBetween(temp, strlook, "\r");
                }
                catch
                {
                    temp = "\r";
                }
            }
            bBufferCOM = temp2;
            // "error" comes back when no read succeeded. Otherwise strCoef holds what getBetween
            // returned for the last line read, which is the matching line when the loop stopped on
            // the key.
            return strCoef;
        }
   
        /// <summary>
        /// Turns a stored value into 1000 divided by that value, e.g. a stored 2.5 returns "400".
        /// An address of 0 or less, or text float.Parse rejects (including "error"), returns
        /// "error". A stored 0 gives float infinity rather than an exception.
        /// </summary>
        string GetSenFromMem(SerialPort SP, int addr)
        {
            string strCoeff = "error";
            if (addr > 0)
            {
                try
                {
                    strCoeff = (1000.0f / float.Parse(GetMemString(SP, addr))).ToString();
               }
                catch
                {
                }
            }
            return strCoeff;
        }
        /// <summary>
        /// Only a stored value that parses to exactly 1 gives true. 0, any other number, "error" or
        /// unparsable text all give false.
        /// </summary>
        bool GetBoolFromMem(SerialPort SP, int addr)
        {
            string strCoef;

            strCoef = GetMemString(SP, addr);
            bool retval = false;

            try
            {
                if (float.Parse(strCoef) == 1)
                {
                    retval = true;
                }
            }
            catch
            {

            }
            return retval;
        }

        /// <summary>
        /// Colors txtbox and shows a message when its number lies outside LCL..UCL: red above UCL,
        /// pink below LCL. Text that does not parse counts as 1.0E+30, so it fails as too high for
        /// any limit below that. A value in range leaves the color as it was. The two checks are
        /// separate, so limits with LCL above UCL can raise both messages.
        /// </summary>
        public void CheckRange(TextBox txtbox, float LCL, float UCL, string strRngName)
        {
            float temp = (float)0.0;
            try
            {
                try
                {
                    temp = float.Parse(txtbox.Text);
                }
                catch
                {
                    temp = (float)1.0E+30;
                }
                if (temp > UCL)
                {
                    try
                    {
                        txtbox.BackColor = Color.Red;
                        MessageBox.Show("FAILURE:  " + strRngName + " too high");
                    }
                    catch
                    {
                    }
                }
                if (temp < LCL)
                {
                    try
                    {
                        txtbox.BackColor = Color.Pink;
                        MessageBox.Show("FAILURE:  " + strRngName + " too low");
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
                txtbox.BackColor = Color.Yellow;
            }
        }


    }

}
