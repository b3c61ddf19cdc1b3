/*
 * Writes sensitivity and offset calibration to a probe, either into its running settings only or
 * also into its EEPROM with read-back checking, and flips the sign of a stored sensitivity. The
 * probe comes from cboCalSelProbe: index 2 is SerialPort2 and any other index is SerialPort1. The
 * axis comes from cboCalSelComp, which also picks EEPROM sensitivity/offset addresses 2/1, 32/31
 * or 42/41 for axes 0, 1 and 2. Each handler sends "PE" before its other commands. The EEPROM
 * handlers stop CalTimer and GUITimer and restart them on every exit path. Sensitivity is stored
 * in EEPROM as 1000 divided by the entered value.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace USBMagV2
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Applies the entered slope and/or offset through SetAxisSensitivity and SetManualOffset
        /// without touching EEPROM, and logs "SM" and "OM" lines.
        /// </summary>
        private void btnCalSetSensor_Click(object sender, EventArgs e)
        {
            btnCalSetSensor.BackColor = Color.OrangeRed;
            Waitms(250);
            txtCalReadBuffer.Text = "";

            float fCalSlope = 0;
            String strSerialSendError;
            System.IO.Ports.SerialPort PC;

            switch (cboCalSelProbe.SelectedIndex)
            {
                case 0:
                    PC = SerialPort1;
                    strSerialSendError = "Serial Port 1 is not open.\r\nCannot calibrate.";
                    break;
                case 2:
                    PC = SerialPort2;
                    strSerialSendError = "Serial Port 2 is not open.\r\nCannot calibrate.";
                    break;
                default:
                    PC = SerialPort1;
                    strSerialSendError = "Serial Port 1 is not open.\r\nCannot calibrate.";
                    break;
            }
            if (PC.IsOpen)
            {
                PC.WriteLine("PE");
                Waitms(200);
                // The slope is handled before the offset. A parse failure in either returns at
                // once, and an offset failure replaces the "SM" log line with "ERROR!" even though
                // the slope was already sent.
                if (cbCalSlope.Checked == true)
                {
                    try
                    {
                        fCalSlope = float.Parse(txtCalSlope.Text);
                    }
                    catch
                    {
                        fCalSlope = 0;
                        txtCalReadBuffer.Text = "ERROR!";
                        btnCalSetSensor.BackColor = Color.DarkTurquoise;
                        return;
                    }
                    SetAxisSensitivity(PC, cboCalSelComp.SelectedIndex, fCalSlope);
                    PC.WriteLine("PE");
                    txtCalReadBuffer.Text += "SM " + txtCalSlope.Text + Environment.NewLine;
                    Waitms(200);
                }
                if (cbCalOffset.Checked == true)
                {
                    try
                    {
                        // fCalSlope is reused here to hold the offset value.
                        fCalSlope = float.Parse(txtCalOffset.Text);
                    }
                    catch
                    {
                        fCalSlope = 0;
                        txtCalReadBuffer.Text = "ERROR!";
                        btnCalSetSensor.BackColor = Color.DarkTurquoise;
                        return;
                    }
                    SetManualOffset(PC, cboCalSelComp.SelectedIndex, fCalSlope);
                    PC.WriteLine("PE");
                    txtCalReadBuffer.Text += "OM " + txtCalOffset.Text + Environment.NewLine;
                    Waitms(200);
                }
            }
            else
            {
                txtCalReadBuffer.Text = strSerialSendError;
            }
            btnCalSetSensor.BackColor = Color.DarkTurquoise;
        }

        /// <summary>
        /// Reads the float at memory address addr with "RF". While the read-back lies outside ±5%
        /// of value, it rewrites it with "WF" and reads again, up to 100 times. Returns true only
        /// when the final read is inside the band. Example: value 400 accepts readings from 380
        /// to 420, and value -400 those from -420 to -380.
        /// </summary>
        private bool WrtEEPROMVerify(System.IO.Ports.SerialPort SP, int addr, float value)
        {
            // Both timers stay stopped for the whole exchange and are restarted before returning.
            // This also happens when SP is closed, in which case the result is false.
            ParseDataTimer.Stop();
            GUITimer.Stop();
            bool bRead = false;
            float fTemp;
            string strReply;
            string strReadCmd;
            string strWriteCmd;
            int iTries = 0;
            int ilc = 0;         // loop counter
            float fLowBound, fHighBound;
            // The bounds keep the sign of value, so a read-back with the opposite sign fails. With
            // value 0 both bounds are 0, and only a read-back of 0 passes.
            fHighBound = Math.Max(1.05f * value, 0.95f * value);
            fLowBound = Math.Min(1.05f * value, 0.95f * value);

            strReadCmd = "RF " + addr.ToString();
            // value.ToString uses the current culture, so the written number follows the machine's
            // decimal separator.
            strWriteCmd = "WF " + addr.ToString() + " " + value.ToString();
            // check the board
            if (SP.IsOpen == true)
            {
                SP.WriteLine("PE");
                Waitms(200);
                SP.WriteLine("PE");
                Waitms(200);
                SP.WriteLine(strReadCmd);
                Waitms(1000);
                strReply = "";
                ilc = 0;
                // Collects at least 4 characters, trying up to 10 reads 10 ms apart after the 1 s
                // wait. The value is the text between "]: " and the next carriage return.
                while (strReply.Length < 4 && ilc < 10)
                {
                    Waitms(10);
                    strReply = strReply + ReadCOMAsync(SP);
                    ilc++;
                }
                // One more read is appended before extraction, so a reply cut off by the polling
                // loop can still reach its carriage return.
                strReply = getBetween(strReply + ReadCOMAsync(SP), "]: ", "\r");
                try
                {
                    fTemp = float.Parse(strReply);
                }
                catch
                {
                    // A missing or unparsable reply becomes NaN, which falls outside every band and
                    // forces a write.
                    fTemp = float.NaN;
                }
                // Each pass writes, waits 500 ms and reads back. With at least 600 ms of waits per
                // pass and up to 100 passes, a value that never verifies keeps this method running
                // for over a minute.
                while (!(fTemp >= fLowBound && fTemp <= fHighBound) && iTries < 100)
                {
                    SP.WriteLine(strWriteCmd);
                    Waitms(500);
                    // This read command gets an extra "\r\n" on top of the line ending that
                    // WriteLine adds.
                    SP.WriteLine(strReadCmd+"\r\n");
                    Waitms(100);
                    strReply = "";
                    ilc = 0;
                    while (strReply.Length < 4 && ilc < 10)
                    {
                        strReply = strReply + ReadCOMAsync(SP);
                        ilc++;
                        Waitms(10);
                    }
                    // Unlike the first read, no extra read is appended before extraction here.
                    strReply = getBetween(strReply, "]: ", "\r");
                    try
                    {
                        fTemp = float.Parse(strReply);
                    }
                    catch
                    {
                        fTemp = float.NaN;
                    }
                    iTries++;
                }
                // Running out of passes with a bad read-back leaves bRead false.
                if (fTemp >= fLowBound && fTemp <= fHighBound) bRead = true;
            }
            ParseDataTimer.Start();
            GUITimer.Start();
            return bRead;
        }
        /// <summary>
        /// Applies the entered values to the running settings as btnCalSetSensor_Click does, then
        /// stores them in EEPROM through WrtEEPROMVerify. It logs "SW"/"OW" on success or a failure
        /// line otherwise.
        /// </summary>
        private void btnCalEEPROM_Click(object sender, EventArgs e)
        {
            btnCalEEPROM.BackColor = Color.Yellow;
            Waitms(250);
            CalTimer.Stop();
            GUITimer.Stop();
            txtCalReadBuffer.Text = "";

            float fCalSlope = 0;
            String strSerialSendError;
            int iCalSlopeSelect, iCalOffsetSelect;
            System.IO.Ports.SerialPort PC;

            // Axis 0 and any unknown index use addresses 2 and 1.
            switch (cboCalSelComp.SelectedIndex)
            {
                case 0:
                    iCalSlopeSelect = 2;
                    iCalOffsetSelect = 1;
                    break;
                case 1:
                    iCalSlopeSelect = 32;
                    iCalOffsetSelect = 31;
                    break;
                case 2:
                    iCalSlopeSelect = 42;
                    iCalOffsetSelect = 41;
                    break;
                default:
                    iCalSlopeSelect = 2;
                    iCalOffsetSelect = 1;
                    break;
            }
            switch (cboCalSelProbe.SelectedIndex)
            {
                case 0:
                    PC = SerialPort1;
                    strSerialSendError = "Serial Port 1 is not open.\r\nCannot calibrate.";
                    break;
                case 2:
                    PC = SerialPort2;
                    strSerialSendError = "Serial Port 2 is not open.\r\nCannot calibrate.";
                    break;
                default:
                    PC = SerialPort1;
                    strSerialSendError = "Serial Port 1 is not open.\r\nCannot calibrate.";
                    break;
            }
            if (PC.IsOpen == true)
            {
                PC.WriteLine("PE");
                Waitms(200);
                if (cbCalSlope.Checked == true)
                {
                    try
                    {
                        fCalSlope = float.Parse(txtCalSlope.Text);
                    }
                    catch
                    {
                        fCalSlope = 0;
                        txtCalReadBuffer.Text = "ERROR!";
                        CalTimer.Start();
                        GUITimer.Start();
                        btnCalEEPROM.BackColor = Color.DarkTurquoise;
                        return;
                    }
                    SetAxisSensitivity(PC, cboCalSelComp.SelectedIndex, fCalSlope);
                    Waitms(200);
                    PC.WriteLine("PE");
                    Waitms(200);
                    PC.WriteLine("PE");
                    // Now re-verify
                    if (WrtEEPROMVerify(PC, iCalSlopeSelect, 1000/fCalSlope) == true)
                    {
                        // This assignment replaces the buffer while the offset result below is
                        // appended, so both lines remain when both boxes are ticked.
                        txtCalReadBuffer.Text = "SW " + txtCalSlope.Text + Environment.NewLine;
                    }
                    else
                    {
                        txtCalReadBuffer.Text = "Failed to write sensitivity value to EEPROM\r\n";
                    }
                    Waitms(200);
                }
                if (cbCalOffset.Checked == true)
                {
                    try
                    {
                        fCalSlope = float.Parse(txtCalOffset.Text);
                    }
                    catch
                    {
                        fCalSlope = 0;
                        txtCalReadBuffer.Text = "ERROR!";
                        btnCalEEPROM.BackColor = Color.DarkTurquoise;
                        CalTimer.Start();
                        GUITimer.Start();
                        return;
                    }
                    SetManualOffset(PC, cboCalSelComp.SelectedIndex, fCalSlope);
                    Waitms(200);
                    PC.WriteLine("PE");
                    Waitms(200);
                    PC.WriteLine("PE");
                    // Now re-verify
                    if (WrtEEPROMVerify(PC, iCalOffsetSelect, fCalSlope) == true)
                    {
                        txtCalReadBuffer.Text += "OW " + txtCalOffset.Text + "\r\n";
                    }
                    else
                    {
                        txtCalReadBuffer.Text += "Failed to write offset value to EEPROM\r\n";
                    }
                }
            }
            else
            {
                txtCalReadBuffer.Text = strSerialSendError;
            }
            CalTimer.Start();
            GUITimer.Start();
            btnCalEEPROM.BackColor = Color.DarkTurquoise;
        }

        /// <summary>
        /// Reverses the sign of the selected axis's sensitivity. It reads the current value s from
        /// its EEPROM address, writes 1000/(-s) back with WriteVerifyFltEEPROM, then applies -s to
        /// the running settings. Example: s = 2.5 writes -400 and sets -2.5.
        /// </summary>
        private void btnCalPolarity_Click(object sender, EventArgs e)
        {
            btnCalPolarity.BackColor = Color.Yellow;
            System.IO.Ports.SerialPort PC;
            String serialError;
            int iSensitivityAddr;
            float SensitivityVal = 0;

            CalTimer.Stop();
            GUITimer.Stop();
            switch (cboCalSelProbe.SelectedIndex)
            {
                case 0:
                    PC = SerialPort1;
                    serialError = "Serial Port 1 is not open.\r\nCannot calibrate.";
                    break;
                case 2:
                    PC = SerialPort2;
                    serialError = "Serial Port 2 is not open.\r\nCannot calibrate.";
                    break;
                default:
                    PC = SerialPort1;
                    serialError = "Serial Port 1 is not open.\r\nCannot calibrate.";
                    break;
            }
            // These are the same sensitivity addresses as in btnCalEEPROM_Click.
            switch (cboCalSelComp.SelectedIndex)
            {
                case 0:
                    iSensitivityAddr = 2;
                    break;
                case 1:
                    iSensitivityAddr = 32;
                    break;
                case 2:
                    iSensitivityAddr = 42;
                    break;
                default:
                    iSensitivityAddr = 2;
                    break;
            }
            if (PC.IsOpen == true)
            {
                PC.WriteLine("PE");
                Waitms(200);
                // Read EEPROM in cal mode
                try
                {
                    // A read or parse failure returns before any write, leaving the EEPROM
                    // unchanged.
                    txtCalSlope.Text = GetSenFromMem(PC, iSensitivityAddr);
                    SensitivityVal = float.Parse(txtCalSlope.Text);
                    txtCalReadBuffer.Text = "Old Cal:  " + txtCalSlope.Text;
                    SensitivityVal = -SensitivityVal;
                }
                catch
                {
                    txtCalReadBuffer.Text = "Error";
                    btnCalPolarity.BackColor = Color.Red;
                    CalTimer.Start();
                    GUITimer.Start();
                    return;
                }
                // Write to EEPROM in cal mode
                try
                {
                    // The value goes to WriteVerifyFltEEPROM as a string formatted with the
                    // current culture; this handler does not call WrtEEPROMVerify.
                    if (WriteVerifyFltEEPROM(PC, iSensitivityAddr, (1000 / SensitivityVal).ToString()) == true)
                    {
                        btnCalPolarity.BackColor = Color.LightGreen;
                    }
                    else
                    {
                        btnCalPolarity.BackColor = Color.Red;
                    }
                }
                catch
                {
                    txtCalReadBuffer.Text = "Error writing to EEPROM";
                    btnCalPolarity.BackColor = Color.Red;
                    CalTimer.Start();
                    GUITimer.Start();
                    return;
                }
                // Change in regular mode
                try
                {
                    // On success this step sets the button LightGreen, whatever colour the EEPROM
                    // step above left.
                    SetAxisSensitivity(PC, cboCalSelComp.SelectedIndex, SensitivityVal);
                    txtCalReadBuffer.Text += "\r\nNew Cal:  " + SensitivityVal.ToString();
                    txtCalSlope.Text = SensitivityVal.ToString();
                    btnCalPolarity.BackColor = Color.LightGreen;
                }
                catch
                {
                    txtCalReadBuffer.Text = "Error changing presently used calibration\r\nTry restarting the program";
                    btnCalPolarity.BackColor = Color.Red;
                    CalTimer.Start();
                    GUITimer.Start();
                    return;
                }
            }
            else
            {
                // A closed port shows the error and skips straight to restarting the timers.
                txtCalReadBuffer.Text = serialError;
            }
            CalTimer.Start();
            GUITimer.Start();
        }
    }
}
