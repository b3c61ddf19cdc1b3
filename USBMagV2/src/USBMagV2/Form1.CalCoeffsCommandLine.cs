/*
 * Reads a probe's calibration report over a serial port and shows its fields for one axis on the
 * calibration tab. It also runs a command-line tab that sends typed or imported lines to a port
 * and polls the replies into a receive box. The report is fetched by sending "PE" and then
 * repeating "PC". getBetween cuts each field out using its label and the carriage return that
 * follows it, then GetFloatFromField splits the per-axis lists and strCalValid splits the validity
 * lines. Entering the command-line tab starts CLTimer, each tick stops ParseDataTimer, and leaving
 * the tab stops CLTimer and restarts GUITimer and ParseDataTimer. Combo index 2 picks SerialPort2
 * and every other index picks SerialPort1.
 */
using System;
using System.Windows.Forms;

namespace USBMagV2
{
    public partial class Form1
    {
        /// <summary>
        /// Returns the text after the first strStart up to the next strEnd, or an empty string when
        /// either marker is missing. Example: source "Voff:  1.2,3.4,5.6\r\n" with "Voff:  " and
        /// "\r" gives "1.2,3.4,5.6". Only the first strStart counts, so a repeated label later in
        /// the source is ignored.
        /// </summary>
        public static string getBetween(string strSource, string strStart, string strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                // The end marker is searched only from Start onward. A strEnd that occurs only
                // before the label passes the Contains test above but gives End = -1, which is
                // handled next.
                End = strSource.IndexOf(strEnd, Start);
                if (End < 0) return "";
                return strSource.Substring(Start, End - Start);
            }
            else
            {
                return "";
            }
        }
        
        private string GetFloatFromField(string instr, int index)
        {
            // Converts fields from comma-separated lists to floats
            try
            {
                // Every comma field must parse or the whole call returns "parse exception". An
                // empty input also lands there, because float.Parse rejects an empty string.
                float[] values1 = Array.ConvertAll(instr.Split(','), float.Parse);
                // Example: "1.5,2,3" with index 1 returns "2". An index at or past the field count
                // gives "ind out of rng". A negative index passes this test, throws on the array
                // access and returns "parse exception".
                if (values1.Length > index)
                {
                    // The value is reformatted with float.ToString rather than copied from the
                    // input, so "2.50" comes back as "2.5".
                    return values1[index].ToString();
                }
                else return "ind out of rng";
            }
            catch
            {
                return "parse exception";
            }
        }

        /// <summary>
        /// Picks the iAxis-th comma field of a validity line, or returns the whole line when that
        /// field does not exist. Example: "Valid,Not Valid" with axis 1 gives "Not Valid". With
        /// axis 2 the whole line comes back, so a "Not Valid" anywhere in it marks the axis
        /// invalid.
        /// </summary>
        private string strCalValid(string instr, int iAxis)
        {
            string retstring = instr;
            try
            {
                retstring = instr.Split(',')[iAxis];
            }
            catch
            {
                // Do nothing, leave as is
            }
            return retstring;
        }
        private void btnSenCalCoefGo_Click(object sender, EventArgs e)
        {
            System.IO.Ports.SerialPort PC;
            string s = "", scaltemp = "";
            int icount, iSelectedAxis;
            iSelectedAxis = cboCalCoefSensorAxis.SelectedIndex;
            btnSenCalCoefGo.BackColor = System.Drawing.Color.Green;
            // Axis indexes outside 0..2, including -1 when nothing is selected, fall back to axis
            // 0.
            if (iSelectedAxis > 2 || iSelectedAxis < 0)
            {
                iSelectedAxis = 0;
            }
            // Both indicators start red, so they stay red when the port is closed.
            txtSenCalCalValidLED.BackColor = System.Drawing.Color.DarkRed;
            txtSenCalLinValidLED.BackColor = System.Drawing.Color.DarkRed;
            switch (cboSensorSelProbe.SelectedIndex)
            {
                case 0:
                    PC = SerialPort1;
                    break;
                case 2:
                    PC = SerialPort2;
                    break;
                default:
                    PC = SerialPort1;
                    break;
            }
            if (PC.IsOpen == true)
            {
                PC.WriteLine("PE");
                Waitms(200);
                // Polls up to 10 times, about 1.1 s per pass, until the reply holds a row of 24
                // asterisks. s is overwritten on each pass, not appended to, so only the last read
                // is parsed below. After 10 failed passes that last partial reply is parsed
                // anyway.
                for (icount = 0; icount < 10 && s.Contains("************************") == false; icount++)
                {
                    PC.WriteLine("PC");
                    Waitms(1000);
                    s = ReadCOMAsync(PC);       // Get any hanging serial port value
                    Waitms(100);
                }
                // Each label is matched with its exact two trailing spaces. A missing label leaves
                // the box empty, and for per-axis fields GetFloatFromField turns the empty text
                // into "parse exception".
                txtSensorID.Text = getBetween(s, "Sensor ID:  ", "\r");
                txtSensorFirmware.Text = getBetween(s, "Software Version:  ", "\r");
                txtSenCalSensitivity.Text = GetFloatFromField(getBetween(s, "mV/Vref/Oe:  ", "\r"), iSelectedAxis);
                txtSenCalOffset.Text = GetFloatFromField(getBetween(s, "Voff:  ", "\r"), iSelectedAxis);
                txtSenCalNumSamps.Text = getBetween(s, "ADC samples:  ", "\r");
                txtSenCalNumBits.Text = getBetween(s, "ADC Bits:  ", "\r");
                txtSenCalRefV.Text = getBetween(s, "ADC Vref:  ", "\r");
                // 6-term linearization coefficients
                txtSenCalA0.Text = GetFloatFromField(getBetween(s, "A0:  ", "\r"), iSelectedAxis);
                txtSenCalA1.Text = GetFloatFromField(getBetween(s, "A1:  ", "\r"), iSelectedAxis);
                txtSenCalA2.Text = GetFloatFromField(getBetween(s, "A2:  ", "\r"), iSelectedAxis);
                txtSenCalA3.Text = GetFloatFromField(getBetween(s, "A3:  ", "\r"), iSelectedAxis);
                txtSenCalA4.Text = GetFloatFromField(getBetween(s, "A4:  ", "\r"), iSelectedAxis);
                txtSenCalA5.Text = GetFloatFromField(getBetween(s, "A5:  ", "\r"), iSelectedAxis);
                // Check calibration of A0
                scaltemp = getBetween(s, "EEPROM Cal", "\r");
                // Green unless the selected axis's field of the EEPROM Cal line says "Not Valid".
                // A missing line gives an empty string, which also counts as valid here.
                if (strCalValid(scaltemp, iSelectedAxis).Contains("Not Valid"))
                {
                    txtSenCalCalValidLED.BackColor = System.Drawing.Color.DarkRed;
                }
                else
                {
                    txtSenCalCalValidLED.BackColor = System.Drawing.Color.Green;
                }
                // check calibration of A1 - A5
                scaltemp = getBetween(s, "EEPROM Lin", "\r");
                if (strCalValid(scaltemp, iSelectedAxis).Contains("Not Valid"))
                {
                    txtSenCalLinValidLED.BackColor = System.Drawing.Color.DarkRed;
                }
                else
                {
                    txtSenCalLinValidLED.BackColor = System.Drawing.Color.Green;
                }
                // These checks run after the EEPROM tests and override them: a sensitivity or A0
                // list too short for the selected axis forces the matching indicator red.
                if (txtSenCalSensitivity.Text.Contains("ind out of rng")) {
                    txtSenCalCalValidLED.BackColor = System.Drawing.Color.DarkRed;
                }
                if (txtSenCalA0.Text.Contains("ind out of rng")) {
                    txtSenCalLinValidLED.BackColor = System.Drawing.Color.DarkRed;
                }
                // Ends with RE, as the Get... readers in Form1.Digitizer.cs do after their PE.
                PC.WriteLine("RE");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("This serial port has not been opened.\r\nPlease select another.");
            }
            btnSenCalCoefGo.BackColor = System.Drawing.Color.DarkTurquoise;
        }

        /// <summary>
        /// Clears every field on the calibration tab and resets both indicators to red before
        /// switching to tab 6, so no values from an earlier read stay on screen.
        /// </summary>
        private void DispCalCoeff()
        {
            txtSenCalCalValidLED.BackColor = System.Drawing.Color.DarkRed;
            txtSenCalLinValidLED.BackColor = System.Drawing.Color.DarkRed;
            txtSensorID.Text = "";
            txtSensorFirmware.Text = "";
            txtSenCalSensitivity.Text = "";
            txtSenCalOffset.Text = "";
            txtSenCalNumSamps.Text = "";
            txtSenCalNumBits.Text = "";
            txtSenCalRefV.Text = "";
            // 6-term linearization coefficients
            txtSenCalA0.Text = "";
            txtSenCalA1.Text = "";
            txtSenCalA2.Text = "";
            txtSenCalA3.Text = "";
            txtSenCalA4.Text = "";
            txtSenCalA5.Text = "";
            tabTopLevel.SelectTab(6);
        }
        private void btnSenDispCalCoeff_Click(object sender, EventArgs e)
        {
            DispCalCoeff();
        }

        /// <summary>
        /// Performs the same clearing as DispCalCoeff but returns to tab 2.
        /// </summary>
        private void btnSenCalReturn_Click(object sender, EventArgs e)
        {
            txtSenCalCalValidLED.BackColor = System.Drawing.Color.DarkRed;
            txtSenCalLinValidLED.BackColor = System.Drawing.Color.DarkRed;
            txtSensorID.Text = "";
            txtSensorFirmware.Text = "";
            txtSenCalSensitivity.Text = "";
            txtSenCalOffset.Text = "";
            txtSenCalNumSamps.Text = "";
            txtSenCalNumBits.Text = "";
            txtSenCalRefV.Text = "";
            // 6-term linearization coefficients
            txtSenCalA0.Text = "";
            txtSenCalA1.Text = "";
            txtSenCalA2.Text = "";
            txtSenCalA3.Text = "";
            txtSenCalA4.Text = "";
            txtSenCalA5.Text = "";
            tabTopLevel.SelectTab(2);
        }

        private void CommandLine()
        {
            CommandLine();
        }

        /// <summary>
        /// From here on CLTimer polls every 10 ms, and index 0 points the tab at SerialPort1.
        /// </summary>
        private void btnDCommandLine_Click(object sender, EventArgs e)
        {
            txtCLReceive.Text = "";
            CLTimer.Enabled = true;
            CLTimer.Interval = 10;
            CLTimer.Start();
            Waitms(10);
            cboCLPort.Text = "Default";
            cboCLPort.SelectedIndex = 0;
            tabTopLevel.SelectTab(8);
        }

        /// <summary>
        /// Hands the ports back from CLTimer to GUITimer and ParseDataTimer, which CLTimer_Tick
        /// kept stopped.
        /// </summary>
        private void btnCLReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
            CLTimer.Stop();
            CLTimer.Enabled = false;
            GUITimer.Enabled = true;
            GUITimer.Start();
            ParseDataTimer.Enabled = true;
            ParseDataTimer.Start();
        }
        private void btn_MenuFile_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(0);
        }
        private void cboCLImportScript_Click(object sender, EventArgs e)
        {
            // The chosen text file is loaded into the message box unchanged; nothing is sent until
            // btnCLSend_Click runs.
            OpenFileDialog myopen = new OpenFileDialog();
            myopen.Title = "Open Text File";
            myopen.Filter = "TXT files|*.txt";
            myopen.InitialDirectory = null;
            if (myopen.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    txtCLMessage.Text = System.IO.File.ReadAllText(myopen.FileName);
                    myopen.Dispose();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }
        }

        private void btnCLSend_Click(object sender, EventArgs e)
        {
            int index, linecount;
            System.IO.Ports.SerialPort PC;
            int delay;
            linecount = txtCLMessage.Lines.Length;
            // Multi-line scripts wait 1000 ms after every line and single commands wait 200 ms.
            // Example: a 3-line script holds this handler for about 3 s.
            if (linecount > 1)
            {
                delay = 1000;
            }
            else
            {
                delay = 200;
            }
            switch (cboCLPort.SelectedIndex)
            {
                case 0:
                    PC = SerialPort1;
                    break;
                case 2:
                    PC = SerialPort2;
                    break;
                default:
                    PC = SerialPort1;
                    break;
            }
            try
            {
                // When the port is closed nothing is sent and the message box keeps its text. A
                // failed write jumps to the catch before Clear, so the text also stays.
                if (PC.IsOpen)
                {
                    for (index = 0; index < linecount; index++)
                    {
                        // Each line of the message box goes out as its own command.
                        PC.WriteLine(txtCLMessage.Lines[index]);
                        Waitms(delay);
                    }
                    txtCLMessage.Clear();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void CLTimer_Tick(object sender, EventArgs e)
        {
            // Stopped on every tick, so ParseDataTimer stays stopped while this tab is active even
            // if something else starts it.
            ParseDataTimer.Stop();
            switch (cboCLPort.SelectedIndex)
            {
                case 0:
                    txtCLReceive.Text += ReadCOMAsync(SerialPort1);
                    break;
                case 2:
                    txtCLReceive.Text += ReadCOMAsync(SerialPort2);
                    break;
                default:
                    txtCLReceive.Text += ReadCOMAsync(SerialPort1);  
                    break;
            }
            // The receive box is emptied once it passes 1000 characters, so earlier output is lost
            // unless exported first.
            if (txtCLReceive.Text.Length > 1000) txtCLReceive.Clear();
        }

        private void cboCLPort_DropDown(object sender, EventArgs e)
        {
            // Opening the port list clears old replies, so output from two ports does not mix in
            // one box.
            txtCLReceive.Text = "";
        }

        private void btnCLClrRcv_Click(object sender, EventArgs e)
        {
            txtCLReceive.Text = "";
        }

        private void btnCLExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog fd = new SaveFileDialog();

            fd.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            fd.RestoreDirectory = true;

            if (fd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Only the receive box is saved, as plain text, and File.WriteAllText
                    // overwrites an existing file.
                    System.IO.File.WriteAllText(fd.FileName, txtCLReceive.Text);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
        }
    }
}
