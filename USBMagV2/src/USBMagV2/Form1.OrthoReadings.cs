/*
 * Writes calibration coefficients from the form's fields to the device over the serial port,
 * verifying each write, then lets the operator switch the device's orthogonal correction off and
 * take averaged three-axis readings into text boxes. The write sequence pauses both GUI timers,
 * drains pending serial input, and runs a fixed list of write-and-verify calls. Each field turns
 * green when its write verifies. ManualRead polls the device with "RM" and averages the parsed
 * replies. OCRead wraps ManualRead for the many reading buttons. InitOCVect turns three text boxes
 * back into numbers with a validity flag for each.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using System.Resources;
using System.IO.Ports;
using System.Drawing.Text;

using System.Windows.Forms.DataVisualization.Charting;


namespace USBMagV2
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs the whole coefficient download on the UI thread, one verified write per field,
        /// stepping the progress bar once per field. The button stays yellow while it runs and
        /// turns DarkTurquoise when the port was open.
        /// </summary>
        private void btnSenCalCoefInit_Click(object sender, EventArgs e)
        {
            SerialPort mySp = SerialPort1;
            string strCmd = "";
            int i = 0;

            btnSenCalCoefInit.BackColor = System.Drawing.Color.Yellow;

            pbrInitProg.Visible = true;
            // The X part always takes 13 steps and the 3D branch adds 30 more. Because Value
            // starts at 1, it ends at 14 or 44, so the range returned here must be at least as
            // large.
            pbrInitProg.Maximum = InitMeterRange();
            pbrInitProg.BackColor = System.Drawing.Color.Red;
            pbrInitProg.Value = 1;

            if (mySp.IsOpen)
            {
                // After "QQ" and a one second pause, both timers are stopped so their handlers
                // cannot run between the write and verify exchanges. Pending port data and SP1Buf
                // are then discarded so old text is not mistaken for a reply.
                mySp.WriteLine("QQ");
                Waitms(1000);
                ParseDataTimer.Stop();
                GUITimer.Stop();
                mySp.ReadExisting();
                SP1Buf = "";


                // 161 characters to trim: codes 0 to 32, which are the controls and space, then
                // 0x80 to 0xFF.
                char[] charsToTrim = new char[33 + 128];

                for (i = 0; i < 33; i++)
                {
                    charsToTrim[i] = (char)i;
                }
                // j picks up at 33, where the first loop stopped, so the high range fills slots 33
                // to 160.
                int j = i;

                for (i = 0x80; i < 0x100; i++)
                {
                    charsToTrim[j] = (char)i;
                    j++;
                }

                // Only the end is trimmed, so "ABC12 \r\n" becomes "ABC12" while leading spaces
                // and inner characters stay.
                // A field turns green only when its write verifies. A failed write leaves the
                // colour as it was.
                if (true == WriteVerifySoftwareID(mySp, txtInitSensorID.Text.TrimEnd(charsToTrim)))
                {
                    txtInitSensorID.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyEEPROM(mySp, 26, txtInitDate.Text))
                {
                    txtInitDate.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyEEPROM(mySp, 27, txtInitTime.Text))
                {
                    txtInitTime.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                // X coefficients use slots 0 to 9: 0 is the calibration flag, 1 the offset, 2 the
                // sensitivity, 3 the linearity flag and 4 to 9 the terms A0 to A5. Y and Z repeat
                // this layout from slots 30 and 40.
                try
                {
                    // The stored value is 1000 divided by the entry, so "250" is written as "4". A
                    // non-numeric entry throws FormatException and turns the box red. A zero entry
                    // does not throw, because float division gives infinity and that text is
                    // written instead.
                    strCmd = ((1000 / float.Parse(txtInitSenX.Text)).ToString());
                    if (true == WriteVerifyFltEEPROM(mySp, 2, strCmd))
                    {
                        txtInitSenX.BackColor = System.Drawing.Color.LightGreen;
                    }
                }
                catch
                {
                    txtInitSenX.BackColor = System.Drawing.Color.Red;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 1, txtInitOffX.Text))
                {
                    txtInitOffX.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 4, txtInitA0X.Text))
                {
                    txtInitA0X.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 5, txtInitA1X.Text))
                {
                    txtInitA1X.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 6, txtInitA2X.Text))
                {
                    txtInitA2X.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 7, txtInitA3X.Text))
                {
                    txtInitA3X.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 8, txtInitA4X.Text))
                {
                    txtInitA4X.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == WriteVerifyFltEEPROM(mySp, 9, txtInitA5X.Text))
                {
                    txtInitA5X.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                // Checkbox states are sent as the text "1" or "0", the same as any other value.
                if (true == cbCalValidX.Checked)
                {
                    strCmd = "1";
                }
                else
                {
                    strCmd = "0";
                }
                if (true == WriteVerifyEEPROM(mySp, 0, strCmd))
                {
                    cbCalValidX.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                if (true == cbLinValidX.Checked)
                {
                    strCmd = "1";
                }
                else
                {
                    strCmd = "0";
                }
                if (true == WriteVerifyEEPROM(mySp, 3, strCmd))
                {
                    cbLinValidX.BackColor = System.Drawing.Color.LightGreen;
                }
                pbrInitProg.Value++;

                // The Y, Z, orthogonality and matrix writes only happen when the firmware text
                // contains this substring. Otherwise the sequence ends after the 13 X steps.
                if (txtInitFirmware.Text.Contains("MDTUSBMAG3D"))
                {
                    try
                    {
                        // The reciprocal rule matches X, but Y and Z values go through
                        // WriteVerifyEEPROM, while X offsets, sensitivity and terms use
                        // WriteVerifyFltEEPROM.
                        strCmd = ((1000 / float.Parse(txtInitSenY.Text)).ToString());
                        if (true == WriteVerifyEEPROM(mySp, 32, strCmd))
                        {
                            txtInitSenY.BackColor = System.Drawing.Color.LightGreen;
                        }
                    }
                    catch
                    {
                        txtInitSenY.BackColor = System.Drawing.Color.Red;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 31, txtInitOffY.Text))
                    {
                        txtInitOffY.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 34, txtInitA0Y.Text))
                    {
                        txtInitA0Y.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 35, txtInitA1Y.Text))
                    {
                        txtInitA1Y.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 36, txtInitA2Y.Text))
                    {
                        txtInitA2Y.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 37, txtInitA3Y.Text))
                    {
                        txtInitA3Y.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 38, txtInitA4Y.Text))
                    {
                        txtInitA4Y.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 39, txtInitA5Y.Text))
                    {
                        txtInitA5Y.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    try
                    {
                        strCmd = ((1000 / float.Parse(txtInitSenZ.Text)).ToString());
                        if (true == WriteVerifyEEPROM(mySp, 42, strCmd))
                        {
                            txtInitSenZ.BackColor = System.Drawing.Color.LightGreen;
                        }
                    }
                    catch
                    {
                        txtInitSenZ.BackColor = System.Drawing.Color.Red;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 41, txtInitOffZ.Text))
                    {
                        txtInitOffZ.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 44, txtInitA0Z.Text))
                    {
                        txtInitA0Z.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 45, txtInitA1Z.Text))
                    {
                        txtInitA1Z.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 46, txtInitA2Z.Text))
                    {
                        txtInitA2Z.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 47, txtInitA3Z.Text))
                    {
                        txtInitA3Z.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 48, txtInitA4Z.Text))
                    {
                        txtInitA4Z.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 49, txtInitA5Z.Text))
                    {
                        txtInitA5Z.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == cbCalValidY.Checked)
                    {
                        strCmd = "1";
                    }
                    else
                    {
                        strCmd = "0";
                    }
                    if (true == WriteVerifyEEPROM(mySp, 30, strCmd))
                    {
                        cbCalValidY.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == cbLinValidY.Checked)
                    {
                        strCmd = "1";
                    }
                    else
                    {
                        strCmd = "0";
                    }
                    if (true == WriteVerifyEEPROM(mySp, 33, strCmd))
                    {
                        cbLinValidY.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == cbCalValidZ.Checked)
                    {
                        strCmd = "1";
                    }
                    else
                    {
                        strCmd = "0";
                    }
                    if (true == WriteVerifyEEPROM(mySp, 40, strCmd))
                    {
                        cbCalValidZ.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == cbLinValidZ.Checked)
                    {
                        strCmd = "1";
                    }
                    else
                    {
                        strCmd = "0";
                    }
                    if (true == WriteVerifyEEPROM(mySp, 43, strCmd))
                    {
                        cbLinValidZ.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    // Slot 50 holds the orthogonality flag, and slots 51 to 59 hold the nine
                    // matrix entries row by row, from XX through ZZ.
                    if (true == cbInitOrthoValid.Checked)
                    {
                        strCmd = "1";
                    }
                    else
                    {
                        strCmd = "0";
                    }
                    if (true == WriteVerifyEEPROM(mySp, 50, strCmd))
                    {
                        cbInitOrthoValid.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 51, txtInitXX.Text))
                    {
                        txtInitXX.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 52, txtInitXY.Text))
                    {
                        txtInitXY.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 53, txtInitXZ.Text))
                    {
                        txtInitXZ.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 54, txtInitYX.Text))
                    {
                        txtInitYX.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 55, txtInitYY.Text))
                    {
                        txtInitYY.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 56, txtInitYZ.Text))
                    {
                        txtInitYZ.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 57, txtInitZX.Text))
                    {
                        txtInitZX.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 58, txtInitZY.Text))
                    {
                        txtInitZY.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;

                    if (true == WriteVerifyEEPROM(mySp, 59, txtInitZZ.Text))
                    {
                        txtInitZZ.BackColor = System.Drawing.Color.LightGreen;
                    }
                    pbrInitProg.Value++;
                }
                // The timers restart only on this path. On the not-open path they were never
                // stopped.
                ParseDataTimer.Start();
                GUITimer.Start();
                btnSenCalCoefInit.BackColor = System.Drawing.Color.DarkTurquoise;
            }
            else
            {
                // When the port is closed, no writes are made. An attempt is made to open the port
                // and any failure is swallowed, so the user has to click again to run the
                // sequence.
                MessageBox.Show("Serial Port is not open.");
                try
                {
                    mySp.Open();
                }
                catch { }
            }

            // Hidden on both paths, whether or not any write ran.
            pbrInitProg.Visible = false;
        }

        /// <summary>
        /// Shows the orthogonal-correction page and asks the device to turn the correction off with
        /// "OV 0", repeating the command until the reply is seen. All serial errors are swallowed,
        /// so a closed port just ends with the green state after the retries.
        /// </summary>
        private void btnSenCalCoefOrtho_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(24);

            // Clears any earlier green or red marking on the nine matrix boxes before a new
            // session.
            txtOCXX.BackColor = System.Drawing.Color.White;
            txtOCXY.BackColor = System.Drawing.Color.White;
            txtOCXZ.BackColor = System.Drawing.Color.White;
            txtOCYX.BackColor = System.Drawing.Color.White;
            txtOCYY.BackColor = System.Drawing.Color.White;
            txtOCYZ.BackColor = System.Drawing.Color.White;
            txtOCZX.BackColor = System.Drawing.Color.White;
            txtOCZY.BackColor = System.Drawing.Color.White;
            txtOCZZ.BackColor = System.Drawing.Color.White;

            try
            {
                SerialPort1.WriteLine("QQ");
            }
            catch {}
            Waitms(500);
            string sResp = "";
            int maxCnt = 20;
            int i;
            // Each pass sends "OV 0", waits 100 ms and appends whatever has arrived. Because sResp
            // accumulates, a reply split across several reads still matches. The loop ends as soon
            // as the text appears or after 20 passes.
            for (i = 0; (i < maxCnt) && (!sResp.Contains("Ortho Disabled")); i++)
            {
                try
                {
                    SerialPort1.WriteLine("OV 0");
                }
                catch { }

                try
                {
                    Waitms(100);
                    sResp += ReadCOMAsync(SerialPort1);
                }
                catch { }
            }
            // The colour shows the correction state: Red once the reply text was seen, also on the
            // last try, and LightGreen after 20 tries without it.
            if (sResp.Contains("Ortho Disabled"))
            {
                txtOCOrthoStat.BackColor = System.Drawing.Color.Red;
            }
            else
            {
                txtOCOrthoStat.BackColor = System.Drawing.Color.LightGreen;
            }
        }

        /// <summary>
        /// Goes back to the page that the ortho button left, tab 23.
        /// </summary>
        private void btnOCReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(23);
        }

        /// <summary>
        /// Averages iCnt readings of the three axes. Each reading is taken by sending "RM" and
        /// parsing the comma-separated reply. Readings that cannot be parsed are left out of the
        /// divisor, and if none parse the zero vector is returned. The SP.WriteLine calls are not
        /// guarded, so a closed port throws to the caller.
        /// </summary>
        public Vector ManualRead(SerialPort SP, int iCnt)
        {
            Vector v = new Vector();
            v.x = 0.0f;
            v.y = 0.0f;
            v.z = 0.0f;

            /* Drain anything in the SerialPort Buffer */
            int i;
            string sRes;
            float x = 0.0f, y = 0.0f, z = 0.0f;
            float fCnt = (float)iCnt;
            // The reply to this first "RM" is read and discarded, so stale data in the buffer does
            // not become the first sample.
            SP.WriteLine("RM");
            Waitms(200);
            sRes = ReadCOMAsync(SP);

            for (i = 0; i < iCnt; i++)
            {
                sRes = "";
                SP.WriteLine("RM");
                Waitms(200);
                // Reads up to 10 times with 100 ms gaps and stops early once at least 20
                // characters have gathered. The loop body always runs once, because sRes starts
                // empty.
                for (int j = 0; (j < 10) && (sRes.Length < 20); j++)
                {
                    
                    sRes += ReadCOMAsync(SP);
                    Waitms(100);
                }
                try
                {
                    // The first three characters are skipped and the rest is split on commas.
                    // Every field must parse, and the first three feed x, y and z. For example, a
                    // reply with "1.5,-2,0.25" from its fourth character adds 1.5, -2 and 0.25.
                    // float.Parse accepts trailing whitespace, so a line ending after the last
                    // number still parses.
                    float[] fa = Array.ConvertAll(sRes.Substring(3).Split(','), float.Parse);

                    x += fa[0];
                    y += fa[1];
                    z += fa[2];
                }
                catch
                {
                    // A reply that is too short, holds a field that is not a number, or has fewer
                    // than three fields lowers the divisor. For example, 10 requests with 2
                    // failures divide the sums by 8.
                    fCnt--;
                }
            }

            // fCnt reaches 0 only when every sample failed, and then the zero vector is returned
            // instead of dividing by zero.
            if (fCnt > 0)
            {
                v.x = x / fCnt;
                v.y = y / fCnt;
                v.z = z / fCnt;
            }
            else
            {
                v.x = 0.0f;
                v.y = 0.0f;
                v.z = 0.0f;
            }

            return v;
        }

        /// <summary>
        /// Takes one averaged reading and shows it in three boxes, keeping the button yellow while
        /// the read blocks. With a closed port it only shows a message and leaves the boxes
        /// unchanged.
        /// </summary>
        private void OCRead(SerialPort SP, Button btn, TextBox txtX, TextBox txtY, TextBox txtZ)
        {
            btn.BackColor = System.Drawing.Color.Yellow;

            if (SP.IsOpen == true)
            {
                // Ten samples request at least 3.2 s of waits: 200 ms for the drain, then 200 ms
                // plus at least one 100 ms read for each sample.
                Vector v = ManualRead(SerialPort1, 10);
                // ToString uses the current culture, so the decimal separator follows system
                // settings. InitOCVect parses the same way.
                txtX.Text = v.x.ToString();
                txtY.Text = v.y.ToString();
                txtZ.Text = v.z.ToString();
            }
            else
            {
                MessageBox.Show("SerialPort1 is not Open.  Please Init COM1");
            }

            btn.BackColor = System.Drawing.Color.DarkTurquoise;
        }

        /// <summary>
        /// Each of these click handlers only binds one button and its three result boxes to OCRead,
        /// and every one passes SerialPort1.
        /// </summary>
        private void btnOCXpX_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpXZup, txtOCXpXHxZup, txtOCXpXHyZup, txtOCXpXHzZup);
        }

        private void btnOCXnX_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnXZup, txtOCXnXHxZup, txtOCXnXHyZup, txtOCXnXHzZup);
        }

        private void btnOCXpY_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpYZup, txtOCXpYHxZup, txtOCXpYHyZup, txtOCXpYHzZup);
        }

        private void btnOCXnY_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnYZup, txtOCXnYHxZup, txtOCXnYHyZup, txtOCXnYHzZup);
        }

        private void btnOCZpX_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCZpXXdwn, txtOCZpXHxXdwn, txtOCZpXHyXdwn, txtOCZpXHzXdwn);
        }

        private void btnOCZnX_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCZnXXdwn, txtOCZnXHxXdwn, txtOCZnXHyXdwn, txtOCZnXHzXdwn);
        }

        private void btnOCZpY_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCZpYXdwn, txtOCZpYHxXdwn, txtOCZpYHyXdwn, txtOCZpYHzXdwn);
        }

        private void btnOCZnY_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCZnYXdwn, txtOCZnYHxXdwn, txtOCZnYHyXdwn, txtOCZnYHzXdwn);
        }

        private void btnOCXpXYup_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpXYup, txtOCXpXHxYup, txtOCXpXHyYup, txtOCXpXHzYup);
        }

        private void btnOCXnXYup_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnXYup, txtOCXnXHxYup, txtOCXnXHyYup, txtOCXnXHzYup);
        }

        private void btnOCXpYYup_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpYYup, txtOCXpYHxYup, txtOCXpYHyYup, txtOCXpYHzYup);
        }

        private void btnOCXnYYup_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnYYup, txtOCXnYHxYup, txtOCXnYHyYup, txtOCXnYHzYup);
        }

        private void btnOCXpXZdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpXZdwn, txtOCXpXHxZdwn, txtOCXpXHyZdwn, txtOCXpXHzZdwn);
        }

        private void btnOCXnXZdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnXZdwn, txtOCXnXHxZdwn, txtOCXnXHyZdwn, txtOCXnXHzZdwn);
        }

        private void btnOCXpYZdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpYZdwn, txtOCXpYHxZdwn, txtOCXpYHyZdwn, txtOCXpYHzZdwn);
        }

        private void btnOCXnYZdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnYZdwn, txtOCXnYHxZdwn, txtOCXnYHyZdwn, txtOCXnYHzZdwn);
        }


        private void btnOCXpXYdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpXYdwn, txtOCXpXHxYdwn, txtOCXpXHyYdwn, txtOCXpXHzYdwn);
        }

        private void btnOCXnXYdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnXYdwn, txtOCXnXHxYdwn, txtOCXnXHyYdwn, txtOCXnXHzYdwn);
        }

        private void btnOCXpYYdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXpYYdwn, txtOCXpYHxYdwn, txtOCXpYHyYdwn, txtOCXpYHzYdwn);
        }

        private void btnOCXnYYdwn_Click(object sender, EventArgs e)
        {
            OCRead(SerialPort1, btnOCXnYYdwn, txtOCXnYHxYdwn, txtOCXnYHyYdwn, txtOCXnYHzYdwn);
        }

        /// <summary>
        /// Parses three boxes into a vector and records for each axis whether its parse succeeded.
        /// A failed axis keeps 0 with its flag false, and the other axes are unaffected. For
        /// example, "1.2", "" and "3" give x 1.2 and z 3 with both flags true, and y 0 with by
        /// false.
        /// </summary>
        private VectValid InitOCVect(TextBox txtX, TextBox txtY, TextBox txtZ)
        {
            VectValid v = new VectValid();
            v.x = 0.0f;
            v.y = 0.0f;
            v.z = 0.0f;
            v.bx = false;
            v.by = false;
            v.bz = false;

            try
            {
                v.x = float.Parse(txtX.Text);
                v.bx = true;
            }
            catch
            { }

            try
            {
                v.y = float.Parse(txtY.Text);
                v.by = true;
            }
            catch
            { }

            try
            {
                v.z = float.Parse(txtZ.Text);
                v.bz = true;
            }
            catch
            { }

            return v;
        }
          
          
          
        /// <summary>
        /// Pads with length spaces and then cuts to length, so the result always has exactly length
        /// characters. For example, ("AB", 4) becomes "AB  " and ("ABCDEF", 4) becomes "ABCD". A
        /// negative length makes Substring throw.
        /// </summary>
        private string SetStrLen(string instr, int length)
        {
            for (int i = 0; i < length; i++)
            {
                instr += " ";
            }

            return instr.Substring(0, length);
        }
    }
}
