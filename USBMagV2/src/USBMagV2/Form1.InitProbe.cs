/*
 * Reads a probe's identity and stored calibration coefficients over the serial port into the
 * form's text boxes and check boxes, colours each value by its expected range, fills in a default
 * ID, date, time and linearity coefficients, and appends the shown values as one row of a CSV
 * database. Firmware text containing "MDTUSBMAG3D" widens every step from the X axis alone to X, Y
 * and Z plus a 3×3 matrix and its flag. The controls are the shared state: retrieval fills them,
 * the ID/linearity button edits them, and the database button writes whatever they show at that
 * moment. The database must first be opened with btnOpenDatabase_Click, which enables the update
 * button, and each append disables it again. Three write-and-verify helpers send a write command
 * and then poll a read command until a carriage return arrives. They pause ParseDataTimer and
 * GUITimer only when bBufferCOM is set, and they restore both afterward.
 */
using System;
using System.IO;
using System.IO.Ports;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;


namespace USBMagV2
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Fills the probe controls from the port, then colours them by range. The progress bar
        /// counts one step per value read, and its maximum is raised from 15 to 45 for 3D firmware.
        /// </summary>
        private void btnRetrieveCoeffs_Click(object sender, EventArgs e)
        {
            var SP = SerialPort1;
            var instr = "";
            int i;
            bool bHallSensor = false;
            pbrInitProg.Visible = true;
            pbrInitProg.Maximum = 15;
            pbrInitProg.BackColor = Color.Red;
            pbrInitProg.Value = 0;
            btnRetrieveCoeffs.BackColor = Color.Yellow;

            // Probe type indices 1 to 3 use the Hall limits below. Every other index, including -1
            // when nothing is selected, uses the wider limits. btnInitIDLin_Click uses the same
            // split to choose the Hall coefficient table.
            if ((cboInitProbeType.SelectedIndex > 0) && (cboInitProbeType.SelectedIndex < 4))
                bHallSensor = true;
            else
                bHallSensor = false;

            if (SP.IsOpen)
            {
                // PE and QQ are sent with fixed waits before the two timers stop, and this method
                // does not read their replies.
                SP.WriteLine("PE");
                Waitms(200);
                SP.WriteLine("QQ");
                Waitms(1000);
                ParseDataTimer.Stop();
                GUITimer.Stop();
                // PC is resent at most 10 times, about 1.1 seconds apart, until a reply holds the
                // run of asterisks. Each pass replaces instr rather than adding to it, so the
                // fields below are parsed from the last reply only, whether or not the asterisks
                // arrived.
                for (i = 0; ((i < 10) && (!instr.Contains("************************"))); i++)
                {
                    SP.WriteLine("PC");
                    Waitms(1000);
                    instr = ReadCOMAsync(SP);
                    Waitms(100);
                }

                // Each header field is the text between its label and the next carriage return.
                // The ID also loses any trailing spaces.
                txtInitSensorID.Text = getBetween(instr, "Sensor ID:  ", "\r").TrimEnd(new char[] { ' ' });
                txtInitFirmware.Text = getBetween(instr, "Software Version:  ", "\r");
                // From here on, the firmware text decides the layout used by validation, the
                // database row and the coefficient copying.
                if (txtInitFirmware.Text.Contains("MDTUSBMAG3D"))
                    pbrInitProg.Maximum = 45;
                // The header read counts as 3 steps. Date, time, six coefficients, sensitivity,
                // offset and two flags add 12 more to reach 15. Y, Z and the matrix each add 10 to
                // reach 45.
                pbrInitProg.Value = 3;

                // Date and time keep only the text before the first '.', so a stored 123456.000
                // shows as 123456.
                txtInitDate.Text = GetMemString(SP, 26).Split(new char[] { '.' })[0];
                pbrInitProg.Value++;
                txtInitTime.Text = GetMemString(SP, 27).Split(new char[] { '.' })[0];
                pbrInitProg.Value++;

                // X values sit at memory addresses 0 to 9: validity flags at 0 and 3, offset at 1,
                // sensitivity at 2 and A0 to A5 at 4 to 9. Y and Z repeat this layout shifted by
                // 30 and 40.
                txtInitSenX.Text = GetSenFromMem(SP, 2);
                pbrInitProg.Value++;
                txtInitOffX.Text = GetMemString(SP, 1);
                pbrInitProg.Value++;
                txtInitA0X.Text = GetMemString(SP, 4);
                pbrInitProg.Value++;
                txtInitA1X.Text = GetMemString(SP, 5);
                pbrInitProg.Value++;
                txtInitA2X.Text = GetMemString(SP, 6);
                pbrInitProg.Value++;
                txtInitA3X.Text = GetMemString(SP, 7);
                pbrInitProg.Value++;
                txtInitA4X.Text = GetMemString(SP, 8);
                pbrInitProg.Value++;
                txtInitA5X.Text = GetMemString(SP, 9);
                pbrInitProg.Value++;
                cbCalValidX.Checked = GetBoolFromMem(SP, 0);
                pbrInitProg.Value++;
                cbLinValidX.Checked = GetBoolFromMem(SP, 3);
                pbrInitProg.Value++;

                if (txtInitFirmware.Text.Contains("MDTUSBMAG3D"))
                {
                    txtInitSenY.Text = GetSenFromMem(SP, 32);
                    pbrInitProg.Value++;
                    txtInitOffY.Text = GetMemString(SP, 31);
                    pbrInitProg.Value++;
                    txtInitA0Y.Text = GetMemString(SP, 34);
                    pbrInitProg.Value++;
                    txtInitA1Y.Text = GetMemString(SP, 35);
                    pbrInitProg.Value++;
                    txtInitA2Y.Text = GetMemString(SP, 36);
                    pbrInitProg.Value++;
                    txtInitA3Y.Text = GetMemString(SP, 37);
                    pbrInitProg.Value++;
                    txtInitA4Y.Text = GetMemString(SP, 38);
                    pbrInitProg.Value++;
                    txtInitA5Y.Text = GetMemString(SP, 39);
                    pbrInitProg.Value++;

                    cbCalValidY.Checked = GetBoolFromMem(SP, 30);
                    pbrInitProg.Value++;
                    cbLinValidY.Checked = GetBoolFromMem(SP, 33);
                    pbrInitProg.Value++;

                    txtInitSenZ.Text = GetSenFromMem(SP, 42);
                    pbrInitProg.Value++;
                    txtInitOffZ.Text = GetMemString(SP, 41);
                    pbrInitProg.Value++;
                    txtInitA0Z.Text = GetMemString(SP, 44);
                    pbrInitProg.Value++;
                    txtInitA1Z.Text = GetMemString(SP, 45);
                    pbrInitProg.Value++;
                    txtInitA2Z.Text = GetMemString(SP, 46);
                    pbrInitProg.Value++;
                    txtInitA3Z.Text = GetMemString(SP, 47);
                    pbrInitProg.Value++;
                    txtInitA4Z.Text = GetMemString(SP, 48);
                    pbrInitProg.Value++;
                    txtInitA5Z.Text = GetMemString(SP, 49);
                    pbrInitProg.Value++;

                    cbCalValidZ.Checked = GetBoolFromMem(SP, 40);
                    pbrInitProg.Value++;
                    cbLinValidZ.Checked = GetBoolFromMem(SP, 43);
                    pbrInitProg.Value++;

                    // Matrix entries XX to ZZ are read in row order from addresses 51 to 59, and
                    // their single validity flag comes from 50.
                    txtInitXX.Text = GetMemString(SP, 51);
                    pbrInitProg.Value++;
                    txtInitXY.Text = GetMemString(SP, 52);
                    pbrInitProg.Value++;
                    txtInitXZ.Text = GetMemString(SP, 53);
                    pbrInitProg.Value++;
                    txtInitYX.Text = GetMemString(SP, 54);
                    pbrInitProg.Value++;
                    txtInitYY.Text = GetMemString(SP, 55);
                    pbrInitProg.Value++;
                    txtInitYZ.Text = GetMemString(SP, 56);
                    pbrInitProg.Value++;
                    txtInitZX.Text = GetMemString(SP, 57);
                    pbrInitProg.Value++;
                    txtInitZY.Text = GetMemString(SP, 58);
                    pbrInitProg.Value++;
                    txtInitZZ.Text = GetMemString(SP, 59);
                    pbrInitProg.Value++;
                    cbInitOrthoValid.Checked = GetBoolFromMem(SP, 50);
                    pbrInitProg.Value++;

                }
            }
            else
                System.Windows.Forms.MessageBox.Show("This serial port has not been opened.\r\nPlease select another.");

            // Everything from here runs whether or not the port was open, so the checks colour
            // whatever text the controls already held.
            btnRetrieveCoeffs.BackColor = Color.DarkTurquoise;


            // Every box is reset to white and every check box to transparent first, so colours
            // from an earlier retrieval are cleared before the checks below set new ones.
            InitProbeSensorColor(Color.White, Color.Transparent);
            // Sensitivity and offset are always checked. Their limits follow the probe type chosen
            // in cboInitProbeType, not anything read from the probe.
            if (bHallSensor == false)
            {
                CheckRange(txtInitSenX, 7.0F, 25.0F, "X Sensitivity");
                CheckRange(txtInitOffX, -0.03f, 0.03f, "X Offset");
            }
            else
            {
                CheckRange(txtInitSenX, 0.017F, 0.060F, "Hall X Sensitivity");
                CheckRange(txtInitOffX, -0.001f, 0.001f, "Hall X Offset");
            }

            // Coefficients are range-checked only when the linearity flag read from the probe is
            // set. Otherwise they are painted BlanchedAlmond without a check. No check consults
            // the calibration flags.
            if (cbLinValidX.Checked)
            {
                CheckRange(txtInitA0X, -100f, 100, "A0X");
                CheckRange(txtInitA1X, -100f, 100, "A1X");
                CheckRange(txtInitA2X, -100f, 100, "A2X");
                CheckRange(txtInitA3X, -100f, 100, "A3X");
                CheckRange(txtInitA4X, -100f, 100, "A4X");
                CheckRange(txtInitA5X, -100f, 100, "A5X");
            }
            else
            {
                txtInitA0X.BackColor = Color.BlanchedAlmond;
                txtInitA1X.BackColor = Color.BlanchedAlmond;
                txtInitA2X.BackColor = Color.BlanchedAlmond;
                txtInitA3X.BackColor = Color.BlanchedAlmond;
                txtInitA4X.BackColor = Color.BlanchedAlmond;
                txtInitA5X.BackColor = Color.BlanchedAlmond;
            }

            // Y, Z and the matrix are checked only for 3D firmware, using the same per-axis rules
            // as X.
            if (txtInitFirmware.Text.Contains("MDTUSBMAG3D"))
            {
                if (bHallSensor == false)
                {
                    CheckRange(txtInitSenY, 7.0F, 25.0F, "Y Sensitivity");
                    CheckRange(txtInitOffY, -0.03f, 0.03f, "Y Offset");
                    CheckRange(txtInitSenZ, 7.0F, 25.0F, "Z Sensitivity");
                    CheckRange(txtInitOffZ, -0.03f, 0.03f, "Z Offset");
                }
                else
                {
                    CheckRange(txtInitSenY, 0.017F, 0.060F, "Hall Y Sensitivity");
                    CheckRange(txtInitOffY, -0.001f, 0.001f, "Hall Y Offset");
                    CheckRange(txtInitSenZ, 0.017F, 0.060F, "Hall Z Sensitivity");
                    CheckRange(txtInitOffZ, -0.001f, 0.001f, "Hall Z Offset");
                }

                if (cbLinValidY.Checked)
                {
                    CheckRange(txtInitA0Y, -100f, 100, "A0Y");
                    CheckRange(txtInitA1Y, -100f, 100, "A1Y");
                    CheckRange(txtInitA2Y, -100f, 100, "A2Y");
                    CheckRange(txtInitA3Y, -100f, 100, "A3Y");
                    CheckRange(txtInitA4Y, -100f, 100, "A4Y");
                    CheckRange(txtInitA5Y, -100f, 100, "A5Y");
                }
                else
                {
                    txtInitA0Y.BackColor = Color.BlanchedAlmond;
                    txtInitA1Y.BackColor = Color.BlanchedAlmond;
                    txtInitA2Y.BackColor = Color.BlanchedAlmond;
                    txtInitA3Y.BackColor = Color.BlanchedAlmond;
                    txtInitA4Y.BackColor = Color.BlanchedAlmond;
                    txtInitA5Y.BackColor = Color.BlanchedAlmond;
                }

                if (cbLinValidZ.Checked)
                {
                    CheckRange(txtInitA0Z, -100f, 100, "A0Z");
                    CheckRange(txtInitA1Z, -100f, 100, "A1Z");
                    CheckRange(txtInitA2Z, -100f, 100, "A2Z");
                    CheckRange(txtInitA3Z, -100f, 100, "A3Z");
                    CheckRange(txtInitA4Z, -100f, 100, "A4Z");
                    CheckRange(txtInitA5Z, -100f, 100, "A5Z");
                }
                else
                {
                    txtInitA0Z.BackColor = Color.BlanchedAlmond;
                    txtInitA1Z.BackColor = Color.BlanchedAlmond;
                    txtInitA2Z.BackColor = Color.BlanchedAlmond;
                    txtInitA3Z.BackColor = Color.BlanchedAlmond;
                    txtInitA4Z.BackColor = Color.BlanchedAlmond;
                    txtInitA5Z.BackColor = Color.BlanchedAlmond;
                }

                // Diagonal terms may lie between -1 and 1, and off-diagonal terms between -0.5 and
                // 0.5.
                if (cbInitOrthoValid.Checked)
                {
                    CheckRange(txtInitXX, -1.0F, 1.0F, "XX ORTHO CAL");
                    CheckRange(txtInitXY, -0.5F, 0.5F, "XY ORTHO CAL");
                    CheckRange(txtInitXZ, -0.5F, 0.5F, "XZ ORTHO CAL");
                    CheckRange(txtInitYX, -0.5F, 0.5F, "YX ORTHO CAL");
                    CheckRange(txtInitYY, -1.0F, 1.0F, "YY ORTHO CAL");
                    CheckRange(txtInitYZ, -0.5F, 0.5F, "YZ ORTHO CAL");
                    CheckRange(txtInitZX, -0.5F, 0.5F, "ZX ORTHO CAL");
                    CheckRange(txtInitZY, -0.5F, 0.5F, "ZY ORTHO CAL");
                    CheckRange(txtInitZZ, -1.0F, 1.0F, "ZZ ORTHO CAL");
                }
                else
                {
                    txtInitXX.BackColor = Color.BlanchedAlmond;
                    txtInitXY.BackColor = Color.BlanchedAlmond;
                    txtInitXZ.BackColor = Color.BlanchedAlmond;
                    txtInitYX.BackColor = Color.BlanchedAlmond;
                    txtInitYY.BackColor = Color.BlanchedAlmond;
                    txtInitYZ.BackColor = Color.BlanchedAlmond;
                    txtInitZX.BackColor = Color.BlanchedAlmond;
                    txtInitZY.BackColor = Color.BlanchedAlmond;
                    txtInitZZ.BackColor = Color.BlanchedAlmond;
                }
            }
        }

        // #######################################
        // ############# DATABASE START  #########
        // #######################################

        private void btnOpenDatabase_Click(object sender, EventArgs e)
        {
            // Lets the user pick or name the CSV database. OverwritePrompt is off because an
            // existing file is never rewritten: only a missing file is created, and it holds just
            // the 44-column header line.
            var instr = "";
            var sfd = new System.Windows.Forms.SaveFileDialog();
            
            
            sfd.Filter = "csv files (*.csv)|*.csv|All files (*.*)|*.*";
            sfd.RestoreDirectory = true;
            sfd.FileName = txtInitDBName.Text;
            sfd.Title = "Find your database file.  It's ok to overwrite.  Data won't be lost.";
            sfd.OverwritePrompt = false;
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)  // Test result.
            {
                // The chosen path becomes the name that btnInitUpdateDB_Click appends to.
                txtInitDBName.Text = sfd.FileName;
                /*
                CAL DATABASE FILE FORMAT
                    Sensor ID, date, firmware, time, 
                    slopeX,offsetX,A0X,A1X,A2X,A3X,A4X,A5X,CalValidX,LinValidX,
                    slopeY,offsetY,A0Y,A1Y,A2Y,A3Y,A4Y,A5Y,CalValidY,LinValidY,
                    slopeZ,offsetZ,A0Z,A1Z,A2Z,A3Z,A4Z,A5Z,CalValidZ,LinValidZ,
                    XX,XY,XZ,YX,YY,YZ,ZX,ZY,ZZ,OrthoValid
                */
                if (System.IO.File.Exists(sfd.FileName) == false)
                {
                    // The header has 4 identity columns, then 10 per axis (slope, offset, A0 to A5
                    // and two flags), then the 9 matrix terms and OrthoValid.
                    instr = "Sensor ID,date,firmware,time,";
                    instr = instr + "slopeX,offsetX,A0X,A1X,A2X,A3X,A4X,A5X,CalValidX,LinValidX,";
                    instr = instr + "slopeY,offsetY,A0Y,A1Y,A2Y,A3Y,A4Y,A5Y,CalValidY,LinValidY,";
                    instr = instr + "slopeZ,offsetZ,A0Z,A1Z,A2Z,A3Z,A4Z,A5Z,CalValidZ,LinValidZ,";
                    instr = instr + "XX,XY,XZ,YX,YY,YZ,ZX,ZY,ZZ,OrthoValid\r\n";
                    File.WriteAllText(sfd.FileName, instr);
                }
            }

            // This test also runs after a cancelled dialog, using sfd.FileName as it stands. The
            // update button is enabled only while that file exists.
            if (System.IO.File.Exists(sfd.FileName))
            {
                txtInitDBName.BackColor = Color.LightGreen;
                btnInitUpdateDB.Enabled = true;
            }
            else
            {
                txtInitDBName.BackColor = Color.White;
                btnInitUpdateDB.Enabled = false;
            }
        }

        /// <summary>
        /// Appends one CSV row built from the current control text, in the header's column order.
        /// Flags become Y or N. Fields are joined exactly as typed, with no quoting.
        /// </summary>
        private void btnInitUpdateDB_Click(object sender, EventArgs e)
        {
            var instr = "";
            // The path is checked again at click time. A missing file turns the name red and
            // disables the button without writing anything.
            if (System.IO.File.Exists(txtInitDBName.Text) == true)
            {
                instr = txtInitSensorID.Text + "," + txtInitDate.Text;
                instr = instr + "," + txtInitFirmware.Text + "," + txtInitTime.Text;

                instr = instr + "," + txtInitSenX.Text + "," + txtInitOffX.Text;
                instr = instr + "," + txtInitA0X.Text + "," + txtInitA1X.Text;
                instr = instr + "," + txtInitA2X.Text + "," + txtInitA3X.Text;
                instr = instr + "," + txtInitA4X.Text + "," + txtInitA5X.Text;
                if (cbCalValidX.Checked)
                    instr = instr + ",Y";
                else
                    instr = instr + ",N";
                if (cbLinValidX.Checked)
                    instr = instr + ",Y";
                else
                    instr = instr + ",N";

                // Single-axis firmware ends the row after LinValidX with 14 fields, leaving the
                // remaining header columns empty. 3D firmware fills all 44.
                if (txtInitFirmware.Text.Contains("MDTUSBMAG3D"))
                {
                    instr = instr + "," + txtInitSenY.Text + "," + txtInitOffY.Text;
                    instr = instr + "," + txtInitA0Y.Text + "," + txtInitA1Y.Text;
                    instr = instr + "," + txtInitA2Y.Text + "," + txtInitA3Y.Text;
                    instr = instr + "," + txtInitA4Y.Text + "," + txtInitA5Y.Text;

                    if (cbCalValidY.Checked)
                        instr = instr + ",Y";
                    else
                        instr = instr + ",N";
                    if (cbLinValidY.Checked)
                        instr = instr + ",Y";
                    else
                        instr = instr + ",N";

                    instr = instr + "," + txtInitSenZ.Text + "," + txtInitOffZ.Text;
                    instr = instr + "," + txtInitA0Z.Text + "," + txtInitA1Z.Text;
                    instr = instr + "," + txtInitA2Z.Text + "," + txtInitA3Z.Text;
                    instr = instr + "," + txtInitA4Z.Text + "," + txtInitA5Z.Text;
                    if (cbCalValidZ.Checked)
                        instr = instr + ",Y";
                    else
                        instr = instr + ",N";
                    if (cbLinValidZ.Checked)
                        instr = instr + ",Y";
                    else
                        instr = instr + ",N";

                    instr = instr + "," + txtInitXX.Text + "," + txtInitXY.Text + "," + txtInitXZ.Text;
                    instr = instr + "," + txtInitYX.Text + "," + txtInitYY.Text + "," + txtInitYZ.Text;
                    instr = instr + "," + txtInitZX.Text + "," + txtInitZY.Text + "," + txtInitZZ.Text;
                    if (cbInitOrthoValid.Checked)
                        instr = instr + ",Y";
                    else
                        instr = instr + ",N";
                }
                instr = instr + "\r\n";
                // After each append the button is disabled and the name loses its green, so
                // another row needs btnOpenDatabase_Click to run again.
                System.IO.File.AppendAllText(txtInitDBName.Text, instr);
                txtInitDBName.BackColor = Color.White;
                btnInitUpdateDB.Enabled = false;
                return;
            }
            txtInitDBName.BackColor = Color.Red;
            btnInitUpdateDB.Enabled = false;

        }

        /// <summary>
        /// Fills in date, time, sensor ID and default linearity coefficients on screen only, and
        /// nothing is sent to the probe here. Values that look already programmed prompt before
        /// they are replaced.
        /// </summary>
        private void btnInitIDLin_Click(object sender, EventArgs e)
        {

            // One timestamp is taken so that date, time and the ID suffix all come from the same
            // moment.
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0));
            // A date or time counts as programmed when it has more than one character and holds
            // neither U+00FF nor "nan". Anything else is replaced without asking.
            if (txtInitDate.Text.Length > 1 & !txtInitDate.Text.Contains("\u00FF") & !txtInitDate.Text.Contains("nan"))
            {
                if (System.Windows.Forms.MessageBox.Show("Date previously programmed, overwrite?", "Warning!", System.Windows.Forms.MessageBoxButtons.YesNo)  == DialogResult.Yes)
                    txtInitDate.Text = now.ToString("yyyyMMdd");
            }
            else
                txtInitDate.Text = now.ToString("yyyyMMdd");

            if (txtInitTime.Text.Length > 1 & !txtInitTime.Text.Contains("\u00FF") & !txtInitTime.Text.Contains("nan"))
            {
                if (System.Windows.Forms.MessageBox.Show("Time previously programmed, overwrite?", "Warning!", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                    txtInitTime.Text = now.ToString("HHmmss");
            }
            else
                txtInitTime.Text = now.ToString("HHmmss");

            // The ID test differs: the ID must be empty, contain two U+00FF characters in a row,
            // or be exactly "nan". A new ID is the probe type's text, a dash and the whole seconds
            // since the Unix epoch counted from local time. The invariant culture keeps '.' as the
            // separator, so 12345.678 seconds gives "-12345".
            if ((txtInitSensorID.Text.Length < 1) || (txtInitSensorID.Text.Contains("\u00FF\u00FF")) || (txtInitSensorID.Text == "nan"))
                txtInitSensorID.Text = cboInitProbeType.Text + "-" + timeSpan.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(new char[] { '.' })[0];
            else
            {
                if (System.Windows.Forms.MessageBox.Show("Sensor ID previously programmed, overwrite?", "Warning!", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                    txtInitSensorID.Text = cboInitProbeType.Text + "-" + timeSpan.TotalSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(new char[] { '.' })[0];
            }

            // The default coefficients {0,1,0,0,0,0} stay in use when the selected index is
            // outside 0 to 4.
            float[] linCoeffs = new float[] { 0, 1, 0, 0, 0, 0 };
            int i;
            bool bXLinWritten = false;

            // Indices 0 and 4 take tmr2705Linearization and indices 1 to 3 take HallCYSJ106C,
            // which matches the Hall index range in btnRetrieveCoeffs_Click. Six entries are read
            // from either table.
            switch (cboInitProbeType.SelectedIndex)
            {
                case 0:
                case 4:
                    for (i = 0; i < 6; i++)
                        linCoeffs[i] = tmr2705Linearization[i];
                    break;
                case 1:
                case 2:
                case 3:
                    for (i = 0; i < 6; i++)
                        linCoeffs[i] = HallCYSJ106C[i];
                    break;
            }

            // Existing X coefficients are judged by A0X alone: any text other than empty or "nan"
            // triggers the prompt.
            if ((txtInitA0X.Text.Length > 0) && (txtInitA0X.Text != "nan"))
            {
                if (System.Windows.Forms.MessageBox.Show("Linearity previously programmed, overwrite?", "Warning!", System.Windows.Forms.MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    txtInitA0X.Text = linCoeffs[0].ToString();
                    txtInitA1X.Text = linCoeffs[1].ToString();
                    txtInitA2X.Text = linCoeffs[2].ToString();
                    txtInitA3X.Text = linCoeffs[3].ToString();
                    txtInitA4X.Text = linCoeffs[4].ToString();
                    txtInitA5X.Text = linCoeffs[5].ToString();
                    // True only when X coefficients were written in this call. It gates copying
                    // them to Y and Z.
                    bXLinWritten = true;
                }
            }
            else
            {
                txtInitA0X.Text = linCoeffs[0].ToString();
                txtInitA1X.Text = linCoeffs[1].ToString();
                txtInitA2X.Text = linCoeffs[2].ToString();
                txtInitA3X.Text = linCoeffs[3].ToString();
                txtInitA4X.Text = linCoeffs[4].ToString();
                txtInitA5X.Text = linCoeffs[5].ToString();
                bXLinWritten = true;
            }
            // Both X flags are set even when the user declined to overwrite.
            cbCalValidX.Checked = true;
            cbLinValidX.Checked = true;

            // Y and Z get copies of the X text only on 3D firmware and only when X was written in
            // this call. Declining the prompt leaves Y, Z and their flags unchanged.
            if ((txtInitFirmware.Text.Contains("MDTUSBMAG3D") == true) & (bXLinWritten == true))
            {
                txtInitA0Y.Text = txtInitA0X.Text;
                txtInitA1Y.Text = txtInitA1X.Text;
                txtInitA2Y.Text = txtInitA2X.Text;
                txtInitA3Y.Text = txtInitA3X.Text;
                txtInitA4Y.Text = txtInitA4X.Text;
                txtInitA5Y.Text = txtInitA5X.Text;
                txtInitA0Z.Text = txtInitA0X.Text;
                txtInitA1Z.Text = txtInitA1X.Text;
                txtInitA2Z.Text = txtInitA2X.Text;
                txtInitA3Z.Text = txtInitA3X.Text;
                txtInitA4Z.Text = txtInitA4X.Text;
                txtInitA5Z.Text = txtInitA5X.Text;
                cbCalValidY.Checked = true;
                cbLinValidY.Checked = true;
                cbCalValidZ.Checked = true;
                cbLinValidZ.Checked = true;
            }
        }


        //FUNCTION NAME:  bool WriteVerifyEEPROM(SerialPort SP, int addr, string value)
        //PURPOSE:  Check for com port activity OFF.  
        //                    Turn off event timers.  
        //                    Attempt to write a value to the specified address.  
        //                    Wait for return.
        //                    Check the value of the return.
        //                    Turn on event timers.
        //TAKES:  serial port
        //               EEPROM address to write value
        //               value to write
        //RETURNS:  true - write happened and echo back same value
        //                  false - something didn't match
        //CALLED BY:  when I need to write an EEPROM. Added to simplify code.
        private bool WriteVerifyEEPROM(SerialPort SP, int addr, string value)
        {
            var boolReturn = false;
            // A value containing "nan" or an empty value, or a closed port, is rejected before
            // anything is sent, so no port traffic or timer change happens.
            if (value.Contains("nan") || (value == "") || !SP.IsOpen)
                return false;  // don't bother trying because bad data.

            bool bEventsStoppedForWrite = false;
            // Timers are paused only if bBufferCOM was set. bEventsStoppedForWrite records this so
            // they are restarted at the end only in that case, and a caller that had already
            // cleared bBufferCOM keeps control of them.
            if (bBufferCOM == true)
            {
                ParseDataTimer.Stop();
                GUITimer.Stop();
                bBufferCOM = false;
                Waitms(100);
                bEventsStoppedForWrite = true;
            }

            // This if has no braces, so it guards only the try statement that follows.
            if (SP.IsOpen)

            try
	        {	        
                SP.ReadExisting();  // clear the com port
	        }
	        catch
	        {
	        }

            // wf takes the address and the value separated by spaces. After 100 ms, rf is sent
            // every 100 ms, at most 100 times, until the collected text holds a carriage return,
            // so a silent probe costs about 10 seconds.
            SP.WriteLine("wf " + addr.ToString() + " " + value);
            Waitms(100);
            var s = "";
            for (int i = 0; ((i < 100) && (s.Contains("\r") == false)); i++)
            {
                SP.WriteLine("rf " + addr.ToString());
                Waitms(100);
                s += SP.ReadExisting();
            }
            // Tolerance is because 13 digit numbers
            // come back as 12 or 11 digits, even though it
            // is correct.  Need to remove the last 2 to 3
            // characters of the value because it has
            // "\r" after it.
            value = value.Trim();
            var lReturn = value.Length;
            // Values longer than 4 characters lose their last 2 before the match, so "1.234567" is
            // matched as "1.2345". Values of up to 4 characters are compared whole, and spaces
            // around a value do not count.
            if (lReturn > 4)
                value = value.Remove(lReturn - 2);
            // Only the stored text of the reply counts, not the address in "rf[n]:", and it must
            // begin with the value. A short or partial stored text that is a piece of the written
            // value also counts as verified.
            s = getBetween(s, "]:", "\r").Trim();
            if (s.StartsWith(value))
                boolReturn = true;
            else if ((s.Length > 0) && value.Contains(s))
                boolReturn = true;

            // The timers restart only if this call stopped them.
            if (bEventsStoppedForWrite == true)
            {
                bBufferCOM = true;
                ParseDataTimer.Start();
                GUITimer.Start();
            }
            return boolReturn;
        }

        private bool WriteVerifyFltEEPROM(SerialPort SP, int addr, string instr)
        {
            //FUNCTION NAME:  bool WriteVerifyFltEEPROM(SerialPort SP, int addr, string instr)
            //PURPOSE:  Check for com port activity OFF.  
            //                    Turn off event timers.  
            //                    Attempt to write a value to the specified address.  
            //                    Wait for return.
            //                    Check the value of the return.
            //                    Turn on event timers.
            //TAKES:  serial port
            //               EEPROM address to write value
            //               input string to write
            //RETURNS:  true - write happened and echo back same value
            //                  false - something didn't match
            //CALLED BY:  when I need to write an EEPROM.  Simplification.
            //
            // flt instead of value because unknown.

            float flt = 0.0F;
            try
            {
                // Text that float.Parse rejects returns false before the port, the timers or
                // bBufferCOM are touched.
                flt = float.Parse(instr);
            }
            catch
            {
                return false;
            }
            // So does a closed port.
            if (!SP.IsOpen) return false;

            // addressResponded becomes the result on every path that gets a number back.
            bool addressResponded = false;
            bool bEventsStoppedForWrite = false;
            if (bBufferCOM == true)
            {
                ParseDataTimer.Stop();
                GUITimer.Stop();
                bBufferCOM = false;
                Waitms(100);
                bEventsStoppedForWrite = true;
            }

            // Without braces, this if covers only the clearing try.
            if (SP.IsOpen)
            try
	        {	        
                SP.ReadExisting();  // clear the com port
	        }
	        catch
	        {
	        }
            // Unlike WriteVerifyEEPROM, a further 100 ms passes after clearing before wf is sent.
            // The probe receives instr as given, not the parsed number.
            Waitms(100);
            SP.WriteLine("wf " + addr.ToString() + " " + instr);
            Waitms(100);
            var s = "";
            // Polling works as in WriteVerifyEEPROM: rf every 100 ms, at most 100 times, until a
            // carriage return is collected.
            for (int i = 0; ((i < 100) && (s.Contains("\r") == false)); i++)
            {
                SP.WriteLine("rf " + addr.ToString());
                Waitms(100);
                s += SP.ReadExisting();
            }
            float flt2 = 0.0F;
            try
            {
                // The read-back is the text between "]:" followed by two spaces and the next
                // carriage return. If that text does not parse, the timers are restored before
                // returning false, so every exit after the pause restarts them when this call
                // stopped them.
                flt2 = float.Parse(getBetween(s, "]:  ", "\r"));
            }
            catch
            {
                if (bEventsStoppedForWrite == true)
                {
                    bBufferCOM = true;
                    ParseDataTimer.Start();
                    GUITimer.Start();
                }
                return false;
            }

            // A read-back of the same sign passes when the written magnitude is at most 1.1 times,
            // and at least 0.9 times, the read-back magnitude. Writing 10.0 passes on 9.5 (10.45 >=
            // 10) and fails on 9.0 (9.9 < 10), on 11.5 (10.35 > 10) and on -10.
            float tolerance = 1.10F;
            float deadZone = 0.90F;
            if (Math.Abs(tolerance * flt2) >= Math.Abs(flt) && Math.Abs(deadZone * flt2) <= Math.Abs(flt) && (flt2 < 0) == (flt < 0))
            {
                addressResponded = true;
            }
            else
            {
                addressResponded = false;
            }
            // A zero on one side only fails. Writing 0 against a read-back of 0.5 fails the 0.9
            // bound, and writing 2 against 0 fails the 1.1 bound.
            if(flt == 0.0F && flt2 == 0.0F)
            {
                addressResponded = true;
            }

            if (bEventsStoppedForWrite == true)
            {
                bBufferCOM = true;
                ParseDataTimer.Start();
                GUITimer.Start();
            }
            return addressResponded;
        }


        private bool WriteVerifySoftwareID(SerialPort SP, string name)
        {
            // Exists because SS / SN are both fixed length of 32 with spaces.
            // Reason the Verify is different than standard is because SS doesn't remove anything on read.
            var boolReturn = false;
            // An empty name returns false before the timers or the port are touched.
            if (name == "")
                return false;

            bool bEventsStoppedForWrite = false;
            if (bBufferCOM == true)
            {
                ParseDataTimer.Stop();
                GUITimer.Stop();
                bBufferCOM = false;
                Waitms(100);
                bEventsStoppedForWrite = true;
            }
            var name2 = name;
            // Names shorter than 32 characters are padded with spaces to 32 for sending, and
            // longer names go out unchanged. The reply is compared with the unpadded name.
            if (name.Length < 32)
            {
                int i;
                for (i= name.Length; i < 32; i++)
                    name2 = name2 + " ";
            }
                


            if (SP.IsOpen)
            try
	        {	        
                SP.ReadExisting();  // clear the com port
	        }
	        catch
	        {
	        }

            // SS is followed by two spaces and the padded name. GS is then polled like rf in the
            // other helpers, up to 100 times at 100 ms.
            SP.WriteLine("SS  " + name2);
            Waitms(100);
            var s = "";
            for (int i = 0; ((i < 100) && (s.Contains("\r") == false)); i++)
            {
                SP.WriteLine("GS");
                Waitms(100);
                s += SP.ReadExisting();
            }
            // The end of the name is dropped before comparing: 2 characters beyond length 4, 1 for
            // lengths 3 and 4, none for 1 or 2. So "PROBE-17" is matched as "PROBE-". The whole
            // raw reply is searched with no label removed, and a nonempty reply that lies inside
            // the name also passes.
            var lReturn = name.Length;
            if (lReturn > 4)
                name = name.Remove(lReturn - 2);
            else if (lReturn > 2)
                name = name.Remove(lReturn - 1);
            
            if (s.Contains(name))
                boolReturn = true;
            else if ((s.Length > 0) && name.Contains(s))
                boolReturn = true;

            // The timers restart only if this call stopped them.
            if (bEventsStoppedForWrite == true)
            {
                bBufferCOM = true;
                ParseDataTimer.Start();
                GUITimer.Start();
            }
            return boolReturn;
        }
        /// <summary>
        /// Returns 14 for single-axis firmware, 34 for 3D firmware with an empty XX box, and 44
        /// when XX has text. 14 and 44 equal the field counts of the single-axis and 3D rows
        /// written by btnInitUpdateDB_Click, and 34 is the 3D count without the matrix and its
        /// flag.
        /// </summary>
        public int InitMeterRange()
        {
            int range = 0;
            if (txtInitFirmware.Text.Contains("MDTUSBMAG3D"))
            {
                range = 34;                                         //  3 *uB fields - 11
                if (txtInitXX.Text.Length > 0)
                    range = range + 10;                             //  3 * 9 matrix - 1 last char = 34.
            }
            else
                range = 14;                                         // 1 * 6 range.  Firmware doesn't always have last field.
            return range;
        }
        /// <summary>
        /// Sets every identity, coefficient and matrix text box to one colour and every validity
        /// check box to another. This includes the Y, Z and matrix controls on single-axis
        /// firmware, and btnRetrieveCoeffs_Click calls it with white and transparent before its
        /// range checks.
        /// </summary>
        private void InitProbeSensorColor(Color TextBoxClr, Color CheckBoxClr)
        {
            txtInitSensorID.BackColor = TextBoxClr;
            txtInitDate.BackColor = TextBoxClr;
            txtInitTime.BackColor = TextBoxClr;
            txtInitSenX.BackColor = TextBoxClr;
            txtInitOffX.BackColor = TextBoxClr;
            txtInitA0X.BackColor = TextBoxClr; 
            txtInitA1X.BackColor = TextBoxClr;
            txtInitA2X.BackColor = TextBoxClr;
            txtInitA3X.BackColor = TextBoxClr;
            txtInitA4X.BackColor = TextBoxClr;
            txtInitA5X.BackColor = TextBoxClr;
            cbCalValidX.BackColor = CheckBoxClr;
            cbLinValidX.BackColor = CheckBoxClr;
            txtInitSenY.BackColor = TextBoxClr;
            txtInitOffY.BackColor = TextBoxClr; 
            txtInitA0Y.BackColor = TextBoxClr; 
            txtInitA1Y.BackColor = TextBoxClr;
            txtInitA2Y.BackColor = TextBoxClr;
            txtInitA3Y.BackColor = TextBoxClr;
            txtInitA4Y.BackColor = TextBoxClr;
            txtInitA5Y.BackColor = TextBoxClr;
            txtInitSenZ.BackColor = TextBoxClr;
            txtInitOffZ.BackColor = TextBoxClr;
            txtInitA0Z.BackColor = TextBoxClr;
            txtInitA1Z.BackColor = TextBoxClr;
            txtInitA2Z.BackColor = TextBoxClr;
            txtInitA3Z.BackColor = TextBoxClr;
            txtInitA4Z.BackColor = TextBoxClr;
            txtInitA5Z.BackColor = TextBoxClr;
            cbCalValidY.BackColor = CheckBoxClr;
            cbLinValidY.BackColor = CheckBoxClr;
            cbCalValidZ.BackColor = CheckBoxClr;
            cbLinValidZ.BackColor = CheckBoxClr;
            cbInitOrthoValid.BackColor = CheckBoxClr;
            txtInitXX.BackColor = TextBoxClr;
            txtInitXY.BackColor = TextBoxClr;
            txtInitXZ.BackColor = TextBoxClr;
            txtInitYX.BackColor = TextBoxClr; 
            txtInitYY.BackColor = TextBoxClr;
            txtInitYZ.BackColor = TextBoxClr;
            txtInitZX.BackColor = TextBoxClr;
            txtInitZY.BackColor = TextBoxClr;
            txtInitZZ.BackColor = TextBoxClr; 
        }
    }
}
