/*
 * Copies the time stamps and field readings held in the shared probe lists into local lists, then
 * appends them as one CSV block to the file named by DataLoggerFileDialog. It also handles buttons
 * that send text commands to the two probe serial ports to switch AC measurement, AC or DC
 * coupling, binary encoding and trigger delay. Settings that need it are framed by "PE" before and
 * "RE" after, with Waitms pauses between commands. A further handler estimates each probe's sample
 * rate from its time stamps. The flag iSetProbeAC, the binary-encoding button's colour and the
 * shared probe lists carry state between calls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace USBMagV2
{
    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Nothing happens unless bDataLog is set. This method never removes items from the shared
        /// probe lists, so each call copies and writes whatever they hold at that moment.
        /// </summary>
        private void DataLogger()
        {
            // Copies the shared probe lists into local lists and writes them as one CSV block. The
            // shared lists are only read here. The layout depends on which probes have data: two,
            // one or none; with none, nothing is written.
            if (bDataLog)
            {
                // One index serves all four copy loops, and each loop resets it to 0.
                int iSample = 0;
                StringBuilder DataLogStrBuild = new StringBuilder();
                // These local lists take the copied samples. Later casts unbox each time stamp as
                // a float.
                ArrayList t1array = new ArrayList();
                ArrayList B1xarray = new ArrayList();
                ArrayList B1yarray = new ArrayList();
                ArrayList B1zarray = new ArrayList();
                ArrayList t2array = new ArrayList();
                ArrayList B2xarray = new ArrayList();
                ArrayList B2yarray = new ArrayList();
                ArrayList B2zarray = new ArrayList();
                // A probe with no time stamps leaves its local lists empty, and that count of zero
                // later picks the CSV layout.
                if (Probe1Times.Count > 0)
                {
                    // An empty Y list marks probe 1 as single-axis, so only its time and X values
                    // are copied.
                    if (Probe1FieldY.Count < 1)
                    {
                        for (iSample = 0; iSample < Probe1Times.Count; iSample++)
                        {
                            // If X holds fewer items than the time list, the indexer throws
                            // partway through a pair. The catch then trims the longer list so each
                            // row keeps a matching time and X.
                            try
                            {
                                t1array.Add(Probe1Times[iSample]);
                                B1xarray.Add(Probe1FieldX[iSample]);
                            }
                            catch
                            {
                                // Example: times hold 5 items and X holds 4. At index 4 the time
                                // is added but the X read throws, so t1array has 5 items and
                                // B1xarray has 4. The extra time is removed, and the loop then
                                // ends with 4 pairs.
                                if (t1array.Count > B1xarray.Count)
                                {
                                    t1array.RemoveAt(t1array.Count - 1);
                                }
                                if (B1xarray.Count > t1array.Count)
                                {
                                    B1xarray.RemoveAt(B1xarray.Count - 1);
                                }

                            }
                        }
                    }
                    else
                    {
                        // Three-axis copy: the time and all three field components are added
                        // together as one sample.
                        for (iSample = 0; iSample < Probe1Times.Count; iSample++)
                        {
                            try
                            {
                                t1array.Add(Probe1Times[iSample]);
                                B1xarray.Add(Probe1FieldX[iSample]);
                                B1yarray.Add(Probe1FieldY[iSample]);
                                B1zarray.Add(Probe1FieldZ[iSample]);
                            }
                            catch
                            {
                                // Each check runs against counts already changed by the checks
                                // before it. Example: time and X are added, then Y throws, giving
                                // counts n+1, n+1, n, n. The time list is trimmed because it is
                                // longer than Y, and X is then trimmed because it is longer than
                                // the trimmed time list. All four lists end at n.
                                if (t1array.Count > B1xarray.Count || t1array.Count > B1yarray.Count || t1array.Count > B1zarray.Count)
                                {
                                    t1array.RemoveAt(t1array.Count - 1);
                                }
                                if (B1xarray.Count > t1array.Count || B1xarray.Count > B1yarray.Count || B1xarray.Count > B1zarray.Count)
                                {
                                    B1xarray.RemoveAt(B1xarray.Count - 1);
                                }
                                if (B1yarray.Count > t1array.Count || B1yarray.Count > B1xarray.Count || B1yarray.Count > B1zarray.Count)
                                {
                                    B1yarray.RemoveAt(B1yarray.Count - 1);
                                }
                                if (B1zarray.Count > t1array.Count || B1zarray.Count > B1yarray.Count || B1zarray.Count > B1xarray.Count)
                                {
                                    B1zarray.RemoveAt(B1zarray.Count - 1);
                                }
                            }
                        }
                    }
                }
                // Probe 2 is copied by the same rules as probe 1, into its own set of local lists.
                if (Probe2Times.Count > 0)
                {
                    if (Probe2FieldY.Count < 1)
                    {
                        for (iSample = 0; iSample < Probe2Times.Count; iSample++)
                        {
                            try
                            {
                                t2array.Add(Probe2Times[iSample]);
                                B2xarray.Add(Probe2FieldX[iSample]);
                            }
                            catch
                            {
                                if (t2array.Count > B2xarray.Count)
                                {
                                    t2array.RemoveAt(t2array.Count - 1);
                                }
                                if (B2xarray.Count > t2array.Count)
                                {
                                    B2xarray.RemoveAt(B2xarray.Count - 1);
                                }
                            }
                        }
                    }
                    else
                    {
                        for (iSample = 0; iSample < Probe2Times.Count; iSample++)
                        {
                            try
                            {
                                t2array.Add(Probe2Times[iSample]);
                                B2xarray.Add(Probe2FieldX[iSample]);
                                B2yarray.Add(Probe2FieldY[iSample]);
                                B2zarray.Add(Probe2FieldZ[iSample]);
                            }
                            catch
                            {
                                if (t2array.Count > B2xarray.Count || t2array.Count > B2yarray.Count || t2array.Count > B2zarray.Count)
                                {
                                    t2array.RemoveAt(t2array.Count - 1);
                                }
                                if (B2xarray.Count > t2array.Count || B2xarray.Count > B2yarray.Count || B2xarray.Count > B2zarray.Count)
                                {
                                    B2xarray.RemoveAt(B2xarray.Count - 1);
                                }
                                if (B2yarray.Count > t2array.Count || B2yarray.Count > B2xarray.Count || B2yarray.Count > B2zarray.Count)
                                {
                                    B2yarray.RemoveAt(B2yarray.Count - 1);
                                }
                                if (B2zarray.Count > t2array.Count || B2zarray.Count > B2yarray.Count || B2zarray.Count > B2xarray.Count)
                                {
                                    B2zarray.RemoveAt(B2zarray.Count - 1);
                                }
                            }
                        }
                    }
                }
                //set the number of rows to write
                int iMaxArrayRows = t1array.Count;
                // The file gets as many rows as the longer probe has samples, and the shorter
                // probe is padded.
                int iRows1 = t1array.Count;
                int iRows2 = t2array.Count;
                if (iRows2 > iRows1)
                { iMaxArrayRows = iRows2; }
                // The format gives an underscore, then day-month-year, another underscore and a
                // 24-hour time with colons, joined onto the product name in the title line.
                string strDateTime = DateTime.Now.ToString("_dd-MM-yyyy_HH:mm:ss");
                // Write a string containing first row header. 
                DataLogStrBuild.Append(strProdName + "_V" + strProdVersion + strDateTime + "\r\n");
                // The title line is already in the builder, but it is only written out by one of
                // the branches below, so with no samples nothing reaches the file.
                if (iMaxArrayRows > 0)
                {
                    // Both probes write side by side on each row, with probe 1's columns first,
                    // then a comma, then probe 2's columns.
                    if (iRows1 > 0 && iRows2 > 0)
                    {
                        try
                        {

                            // The header must list the same columns as the rows below, which add Y
                            // and Z only when the probe type is 3.
                            DataLogStrBuild.Append(SelProbeString(Probe1.type, "t1,B1x", "t1,B1x,B1y,B1z"));
                            DataLogStrBuild.Append(SelProbeString(Probe2.type, ",t2,B2x\r\n", ",t2,B2x,B2y,B2z\r\n"));
                            // Write rows in a loop.
                            for (int iRow = 0; iRow < iMaxArrayRows; iRow++)
                            {
                                // A row can fail when the probe type is 3 but the Y list was empty
                                // at copy time. Then B1yarray has no items, the index throws, and
                                // the row is rolled back.
                                int iRowStart = DataLogStrBuild.Length;
                                try
                                {
                                    // Once probe 1 runs out of rows, the else branch writes empty
                                    // cells with the same comma count as a data row. That count is
                                    // two for "t,x," and four for "t,x,y,z,", so probe 2 stays
                                    // under its headers.
                                    if (iRow < iRows1)
                                    {
                                        // Times are written relative to probe 1's first sample, so
                                        // times of 12.5 and 12.6 become 0 and about 0.1. The
                                        // subtraction runs before the string join because + and -
                                        // bind left to right.
                                        DataLogStrBuild.Append((float)t1array[iRow] - (float)t1array[0] + "," + B1xarray[iRow] + ",");
                                        if (Probe1.type == 3)
                                        {
                                            // The trailing comma separates probe 1's last column
                                            // from probe 2's first.
                                            DataLogStrBuild.Append(B1yarray[iRow] + "," + B1zarray[iRow] + ",");
                                        }
                                    }
                                    else
                                    { DataLogStrBuild.Append(SelProbeString(Probe1.type, ",,", " ,,,,")); }

                                    // Probe 2's padding is "," for single-axis, giving two empty
                                    // cells after the separator, or ",,," for four empty cells.
                                    // Probe 2's values carry no trailing comma.
                                    if (iRow < iRows2)
                                    {
                                        DataLogStrBuild.Append((float)t2array[iRow] - (float)t2array[0] + "," + B2xarray[iRow]);
                                        if (Probe2.type == 3)
                                        {
                                            DataLogStrBuild.Append("," + B2yarray[iRow] + "," + B2zarray[iRow]);
                                        }
                                    }
                                    else { DataLogStrBuild.Append(SelProbeString(Probe2.type, ",", ",,,")); }
                                    // Each row ends with CRLF, whichever branch filled its cells.
                                    DataLogStrBuild.Append("\r\n");

                                }
                                // A row cut short is dropped whole.
                                catch { DataLogStrBuild.Length = iRowStart; }
                            }
                            // The file is opened in append mode with UTF-8 and a 64 KiB buffer.
                            // Disposing the writer flushes and closes the file on every call, so
                            // each block is complete on disk. WriteLine adds one more line break
                            // after the last row.
                            try
                            {
                                using (StreamWriter DataLogStreamWriter = new StreamWriter(DataLoggerFileDialog.FileName, true, Encoding.UTF8, 65536))
                                {
                                    DataLogStreamWriter.WriteLine(DataLogStrBuild.ToString());
                                }
                            }
                            catch
                            {
                                // A failed write only reports the error. The block is not kept,
                                // because the builder is cleared below.
                                SetText("Error writing datalog file\r\n");
                            }
                        }
                        catch
                        {
                            // This outer catch reports any failure in the header or row building
                            // that the per-row catch did not handle.
                            SetText("Error logging data\r\n");
                        }
                    }

                    // Probe 1 only: its columns start the row and carry no trailing comma.
                    if (iRows1 > 0 && iRows2 < 1)
                    {
                        DataLogStrBuild.Append(SelProbeString(Probe1.type, "t1,B1x\r\n", "t1,B1x,B1y,B1z\r\n"));
                        // Write rows in a loop.
                        for (int iRow = 0; iRow < iRows1; iRow++)
                        {
                            int iRowStart = DataLogStrBuild.Length;
                            try
                            {
                                // Times are written relative to this probe's first sample, as in
                                // the two-probe layout.
                                DataLogStrBuild.Append((float)t1array[iRow] - (float)t1array[0] + "," + B1xarray[iRow]);
                                if (Probe1.type == 3)
                                {
                                    DataLogStrBuild.Append("," + B1yarray[iRow] + "," + B1zarray[iRow]);
                                }
                                DataLogStrBuild.Append("\r\n");
                            }
                            catch { DataLogStrBuild.Length = iRowStart; }
                        }
                        // The file is appended to in the same way as in the two-probe branch.
                        try
                        {
                            using (StreamWriter DataLogStreamWriter = new StreamWriter(DataLoggerFileDialog.FileName, true, Encoding.UTF8, 65536))
                            {
                                DataLogStreamWriter.WriteLine(DataLogStrBuild.ToString());
                            }
                        }
                        catch
                        {
                            SetText("Error writing datalog file\r\n");
                        }
                    }
                    // Probe 2 only: its columns begin at the first column of the file.
                    if (iRows1 < 1 && iRows2 > 0)
                    {
                        DataLogStrBuild.Append(SelProbeString(Probe2.type, "t2,B2x\r\n", "t2,B2x,B2y,B2z\r\n"));
                        // Write rows in a loop.
                        for (int iRow = 0; iRow < iRows2; iRow++)
                        {
                            int iRowStart = DataLogStrBuild.Length;
                            try
                            {
                                DataLogStrBuild.Append((float)t2array[iRow] - (float)t2array[0] + "," + B2xarray[iRow]);
                                if (Probe2.type == 3)
                                {
                                    DataLogStrBuild.Append("," + B2yarray[iRow] + "," + B2zarray[iRow]);
                                }
                                DataLogStrBuild.Append("\r\n");
                            }
                            catch { DataLogStrBuild.Length = iRowStart; }
                        }
                        // Same append-and-close step as the other two layouts.
                        try
                        {
                            using (StreamWriter DataLogStreamWriter = new StreamWriter(DataLoggerFileDialog.FileName, true, Encoding.UTF8, 65536))
                            {
                                DataLogStreamWriter.WriteLine(DataLogStrBuild.ToString());
                            }
                        }
                        catch
                        {
                            SetText("Error writing datalog file\r\n");
                        }
                    }
                }

                //clear stringbuilder
                DataLogStrBuild.Clear();

                // The local lists are emptied here; the shared probe lists are left untouched.
                if (t1array.Count > 0) { t1array.Clear(); }
                if (B1xarray.Count > 0) { B1xarray.Clear(); }
                if (B1yarray.Count > 0) { B1yarray.Clear(); }
                if (B1zarray.Count > 0) { B1zarray.Clear(); }
                if (t2array.Count > 0) { t2array.Clear(); }
                if (B2xarray.Count > 0) { B2xarray.Clear(); }
                if (B2yarray.Count > 0) { B2yarray.Clear(); }
                if (B2zarray.Count > 0) { B2zarray.Clear(); }
            }
        }

        /// <summary>
        /// Toggles AC magnetic measurement on every open probe port, using iSetProbeAC as the
        /// state: 0 means off and 1 means on. The button's colour shows the result: turquoise for
        /// off, light green for on, and yellow when a switch-off write failed.
        /// </summary>
        private void btnSenACDC_Click(object sender, EventArgs e)
        {
            // Resetting the text first clears any "port not open" note left by an earlier click.
            btnSenACDC.Text = GetResourceString("AC_Magnetic_Measurement");
            btnSenACDC.BackColor = System.Drawing.Color.DarkTurquoise;
            // With the flag at 0 this click turns AC measurement on, and the flag is set before
            // any port is tried. It stays 1 even when neither port is open.
            if (iSetProbeAC == 0)
            {
                iSetProbeAC = 1;
                if (SerialPort1.IsOpen)
                {
                    try
                    {
                        // "CA 0", which the coupling handlers use to turn off AC coupling, is sent
                        // first. A 200 ms pause separates it from "AC 1".
                        SerialPort1.WriteLine("CA 0");
                        Waitms(200);
                        SerialPort1.WriteLine("AC 1");
                        // Green is set only after both writes succeed. An exception puts the flag
                        // back to 0 and the colour back to turquoise.
                        btnSenACDC.BackColor = System.Drawing.Color.LightGreen;
                    }
                    catch
                    { iSetProbeAC = 0; btnSenACDC.BackColor = System.Drawing.Color.DarkTurquoise; }
                }
                else
                { btnSenACDC.Text = GetResourceString("AC_Magnetic_Measurement") + " - " + GetResourceString("Port_Not_Open"); }

                // Port 2 is handled whether or not port 1 is open. Its outcome sets the flag and
                // colour last, so a failure here leaves the flag at 0 even when port 1 was
                // switched.
                if (SerialPort2.IsOpen)
                {
                    try
                    {
                        SerialPort2.WriteLine("CA 0");
                        Waitms(200);
                        SerialPort2.WriteLine("AC 1");
                        btnSenACDC.BackColor = System.Drawing.Color.LightGreen;
                    }
                    catch
                    { iSetProbeAC = 0; btnSenACDC.BackColor = System.Drawing.Color.DarkTurquoise; }
                }
            }
            else
            {
                // Turning off clears the flag before any write, so a failed write changes only the
                // colour to yellow.
                iSetProbeAC = 0;

                if (SerialPort1.IsOpen)
                {
                    try
                    {
                        SerialPort1.WriteLine("AC 0");
                        btnSenACDC.BackColor = System.Drawing.Color.DarkTurquoise;
                    }
                    catch
                    { iSetProbeAC = 0; btnSenACDC.BackColor = System.Drawing.Color.Yellow; }
                }
                else
                { btnSenACDC.Text = GetResourceString("AC_Magnetic_Measurement") + " - " + GetResourceString("Port_Not_Open"); }
                if (SerialPort2.IsOpen)
                {
                    try
                    {
                        SerialPort2.WriteLine("AC 0");
                        btnSenACDC.BackColor = System.Drawing.Color.DarkTurquoise;
                    }
                    catch
                    { iSetProbeAC = 0; btnSenACDC.BackColor = System.Drawing.Color.Yellow; }
                }
            }

            // The Y-axis title follows the final flag value, so it reflects any fallback made in
            // the catches above.
            if (iSetProbeAC == 0)
            { this.DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe"); }
            else
            { this.DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe_AC"); }
            // The chart-only view copies the title so that both charts show the same unit text.
            this.chChartOnly.ChartAreas[0].AxisY.Title = this.DataCntrlsChart.ChartAreas[0].AxisY.Title;
        }

        /// <summary>
        /// Shows the list of serial-port commands, taken from resources, in the about box.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            txtAbout.Text = GetResourceString("SERIALPORT_COMMANDS");
        }

        /// <summary>
        /// Estimates each probe's sample rate as the inverse of the mean positive gap between time
        /// stamps. Example: stamps 0.00, 0.01, 0.02 and so on give a mean gap of 0.01 and a rate of
        /// 100.000 Hz. Port 1 must be open for anything to be computed. Probe 2 is added only when
        /// port 2 is open, and each probe needs more than 10 samples.
        /// </summary>
        private void btnDigitizerGetSampFreq_Click(object sender, EventArgs e)
        {
            int iSampleCount;
            int iSMPend;
            int iDIVcnt;
            float fSMP;
            string strDisplayText = string.Empty;

            int iStartOfArray = 0;
            int iChartPts;

            if (SerialPort1.IsOpen)
            {
                if (Probe1Times.Count > 10)
                {
                    iSampleCount = Probe1Times.Count;
                    if (int.TryParse(txtChartDataPts.Text, out iChartPts) && iSampleCount > iChartPts)
                    {
                        // Each step uses the previous sample, so the start index is at least 1.
                        // When more samples than N exist, the start index is Count - N, which
                        // gives N steps. A point count that is no number takes every sample.
                        iStartOfArray = iSampleCount - iChartPts;
                    }
                    else { iStartOfArray = 1; }
                    // The sum and count are reset before each probe's pass.
                    fSMP = 0; iDIVcnt = 0;
                    for (iSMPend = iStartOfArray; iSMPend < (iSampleCount); iSMPend++)
                    {
                        // Zero or backward steps, such as repeated stamps, are skipped and not
                        // counted, so they do not pull the mean down.
                        if ((float)Probe1Times[iSMPend] - (float)Probe1Times[iSMPend - 1] > 0)
                        {
                            fSMP += (float)Probe1Times[iSMPend] - (float)Probe1Times[iSMPend - 1];
                            iDIVcnt = iDIVcnt + 1;
                        }
                    }
                    // When no step was positive, 0f divided by a count of 0 gives NaN. NaN fails
                    // the test below, so the rate is shown as 0.
                    fSMP = fSMP / iDIVcnt;
                    if (fSMP > 0.0f)
                    { fSMP = 1.0f / fSMP; }
                    else { fSMP = 0.0f; }
                    strDisplayText = strDisplayText + GetResourceString("P1_FS");
                    // F3 shows the rate with three decimals.
                    strDisplayText = strDisplayText + " = " + fSMP.ToString("F3");
                    strDisplayText = strDisplayText + " " + GetResourceString("HZ") + "\r\n";
                }
                else
                {
                    strDisplayText = strDisplayText + GetResourceString("P1_FS") + " ";
                    strDisplayText = strDisplayText + GetResourceString("CALC_ERROR") + ".\r\n";
                    strDisplayText = strDisplayText + GetResourceString("P_T_A") + ".\r\n";
                }
                // The start index is worked out again for probe 2 from its own sample count and
                // the same point count.
                if (SerialPort2.IsOpen)
                {
                    if (Probe2Times.Count > 10)
                    {
                        iSampleCount = Probe2Times.Count;
                        if (int.TryParse(txtChartDataPts.Text, out iChartPts) && iSampleCount > iChartPts)
                        {
                            iStartOfArray = iSampleCount - iChartPts;
                        }
                        else { iStartOfArray = 1; }
                        fSMP = 0; iDIVcnt = 0;
                        for (iSMPend = iStartOfArray; iSMPend < (iSampleCount); iSMPend++)
                        {
                            if ((float)Probe2Times[iSMPend] - (float)Probe2Times[iSMPend - 1] > 0)
                            {
                                fSMP += (float)Probe2Times[iSMPend] - (float)Probe2Times[iSMPend - 1];
                                iDIVcnt = iDIVcnt + 1;
                            }
                        }
                        fSMP = fSMP / iDIVcnt;
                        if (fSMP > 0.0f)
                        { fSMP = 1.0f / fSMP; }
                        else { fSMP = 0.0f; }
                        strDisplayText = strDisplayText + GetResourceString("P2_FS");
                        strDisplayText = strDisplayText + " = " + fSMP.ToString("F3");
                        strDisplayText = strDisplayText + " " + GetResourceString("HZ") + "\r\n";
                    }
                    else
                    {
                        strDisplayText = strDisplayText + GetResourceString("P2_FS") + " ";
                        strDisplayText = strDisplayText + GetResourceString("CALC_ERROR") + ".\r\n";
                        strDisplayText = strDisplayText + GetResourceString("P_T_A") + ".\r\n";
                    }
                }
                // Both probes' results or error notes appear in one message box.
                MessageBox.Show(strDisplayText);
            }
            else
            {
                MessageBox.Show(GetResourceString("ERROR_OPEN_COM"));
            }
        }

        /// <summary>
        /// The button's colour is the toggle state: turquoise sends "AB 1" and turns green, any
        /// other colour sends "AB 0" and turns turquoise. The colour changes only when port 1 is
        /// open, so with only port 2 open every click sends "AB 1".
        /// </summary>
        private void btnDigBinEnc_Click(object sender, EventArgs e)
        {
            if (btnDigBinEnc.BackColor != System.Drawing.Color.DarkTurquoise)
            {
                if (SerialPort1.IsOpen)
                {
                    SerialPort1.WriteLine("AB 0");
                    Waitms(100);
                    btnDigBinEnc.BackColor = System.Drawing.Color.DarkTurquoise;
                }
                if (SerialPort2.IsOpen)
                {
                    SerialPort2.WriteLine("AB 0");
                }
            }
            else
            {
                if (SerialPort1.IsOpen)
                {
                    SerialPort1.WriteLine("AB 1");
                    Waitms(100);
                    btnDigBinEnc.BackColor = System.Drawing.Color.LightGreen;
                }
                if (SerialPort2.IsOpen)
                {
                    SerialPort2.WriteLine("AB 1");
                }
            }
        }

        /// <summary>
        /// A "port not open" text left in a delay box is replaced by 0 for each open port, so the
        /// set buttons can parse it. Then the delay page at tab index 25 is shown.
        /// </summary>
        private void btnSenReadDelay_Click(object sender, EventArgs e)
        {
            if (SerialPort1.IsOpen) { if (txtProbe1Delay.Text == GetResourceString("Port_Not_Open")) { txtProbe1Delay.Text = "0"; } }
            if (SerialPort2.IsOpen) { if (txtProbe2Delay.Text == GetResourceString("Port_Not_Open")) { txtProbe2Delay.Text = "0"; } }
            tabTopLevel.SelectTab(25);
        }
        /// <summary>
        /// Returns to the page at tab index 2, the same one the coupling page returns to.
        /// </summary>
        private void btnSenReadDelayReturn_Click(object sender, EventArgs e)
        {
            this.tabTopLevel.SelectTab(2);
        }
        /// <summary>
        /// Sends probe 1's trigger delay. The button turns yellow while it works and goes back to
        /// turquoise at the end.
        /// </summary>
        private void btnSetProbe1Delay_Click(object sender, EventArgs e)
        {
            int iDelayVal = 0;
            btnSetProbe1Delay.BackColor = System.Drawing.Color.Yellow;
            if (SerialPort1.IsOpen)
            {
                try
                {
                    // A text that is not a number sets the sentinel -1. Because only values above
                    // -1 are sent, typed negative numbers are refused too: "-5" shows Error, while
                    // "250" is sent.
                    iDelayVal = int.Parse(txtProbe1Delay.Text);
                    Waitms(200);
                }
                catch
                {
                    txtProbe1Delay.Text = GetResourceString("Error");
                    iDelayVal = -1;
                }

                if (iDelayVal > -1)
                {
                    // "PE" comes first and "RE" last. The "TD" command with the box text as typed
                    // is sent twice in between, with 200 ms between each command.
                    SerialPort1.WriteLine("PE");
                    Waitms(200);
                    SerialPort1.WriteLine("TD " + txtProbe1Delay.Text);
                    Waitms(200);
                    SerialPort1.WriteLine("TD " + txtProbe1Delay.Text);
                    Waitms(200);
                    SerialPort1.WriteLine("RE");
                }
                else
                {
                    txtProbe1Delay.Text = GetResourceString("Error");
                }
            }
            else
            {
                txtProbe1Delay.Text = GetResourceString("Port_Not_Open");
            }
            btnSetProbe1Delay.BackColor = System.Drawing.Color.DarkTurquoise;
        }
        /// <summary>
        /// Same steps as the probe 1 handler, sent on SerialPort2 with probe 2's text box.
        /// </summary>
        private void btnSetProbe2Delay_Click(object sender, EventArgs e)
        {
            int iDelayVal = 0;
            btnSetProbe2Delay.BackColor = System.Drawing.Color.Yellow;
            if (SerialPort2.IsOpen)
            {
                try
                {
                    iDelayVal = int.Parse(txtProbe2Delay.Text);
                    Waitms(200);
                }
                catch
                {
                    txtProbe2Delay.Text = GetResourceString("Error");
                    iDelayVal = -1;
                }

                if (iDelayVal > -1)
                {
                    SerialPort2.WriteLine("PE");
                    Waitms(200);
                    SerialPort2.WriteLine("TD " + txtProbe2Delay.Text);
                    Waitms(200);
                    SerialPort2.WriteLine("TD " + txtProbe2Delay.Text);
                    Waitms(200);
                    SerialPort2.WriteLine("RE");
                }
                else
                {
                    txtProbe2Delay.Text = GetResourceString("Error");
                }
            }
            else
            {
                txtProbe2Delay.Text = GetResourceString("Port_Not_Open");
            }
            btnSetProbe2Delay.BackColor = System.Drawing.Color.DarkTurquoise;
        }
        /// <summary>
        /// Restores the four coupling button labels that error paths may have replaced, then shows
        /// the coupling page at tab index 26.
        /// </summary>
        private void btnSenCoupleAC_Click(object sender, EventArgs e)
        {
            btnCoupleACSetDC1.Text = GetResourceString("DC_Coupling");
            btnCoupleACSetDC2.Text = GetResourceString("DC_Coupling");
            btnCoupleACSetAC1.Text = GetResourceString("AC_Coupling");
            btnCoupleACSetAC2.Text = GetResourceString("AC_Coupling");
            tabTopLevel.SelectTab(26);
        }
        private void btnCoupleACReturn_Click(object sender, EventArgs e)
        {
            this.tabTopLevel.SelectTab(2);
        }
        /// <summary>
        /// Sets DC coupling on probe 1 by sending "PE", "CA 0" twice and "RE", with 200 ms between
        /// them. A write failure writes Error into the button text, which stays until the coupling
        /// page is opened again.
        /// </summary>
        private void btnCoupleACSetDC1_Click(object sender, EventArgs e)
        {
            btnCoupleACSetDC1.BackColor = System.Drawing.Color.Yellow;
            if (SerialPort1.IsOpen)
            {
                try
                {
                    SerialPort1.WriteLine("PE");
                    Waitms(200);
                    SerialPort1.WriteLine("CA 0"); //turn off AC coupling
                    Waitms(200);
                    SerialPort1.WriteLine("CA 0"); //turn off AC coupling
                    Waitms(200);
                    SerialPort1.WriteLine("RE");
                }
                catch
                {
                    btnCoupleACSetDC1.Text = GetResourceString("Error");
                }
            }
            else
            {
                btnCoupleACSetDC1.Text = GetResourceString("Port_Not_Open");
            }
            btnCoupleACSetDC1.BackColor = System.Drawing.Color.DarkTurquoise;
        }
        /// <summary>
        /// Same sequence with "CA 1", which turns AC coupling on for probe 1.
        /// </summary>
        private void btnCoupleACSetAC1_Click(object sender, EventArgs e)
        {
            btnCoupleACSetAC1.BackColor = System.Drawing.Color.Yellow;
            if (SerialPort1.IsOpen)
            {
                try
                {
                    SerialPort1.WriteLine("PE");
                    Waitms(200);
                    SerialPort1.WriteLine("CA 1"); //turn on AC coupling
                    Waitms(200);
                    SerialPort1.WriteLine("CA 1"); //turn on AC coupling
                    Waitms(200);
                    SerialPort1.WriteLine("RE");
                }
                catch
                {
                    btnCoupleACSetAC1.Text = GetResourceString("Error");
                }
            }
            else
            {
                btnCoupleACSetAC1.Text = GetResourceString("Port_Not_Open");
            }
            btnCoupleACSetAC1.BackColor = System.Drawing.Color.DarkTurquoise;
        }
        /// <summary>
        /// Same as the probe 1 DC handler, sent on SerialPort2.
        /// </summary>
        private void btnCoupleACSetDC2_Click(object sender, EventArgs e)
        {
            btnCoupleACSetDC2.BackColor = System.Drawing.Color.Yellow;
            if (SerialPort2.IsOpen)
            {
                try
                {
                    SerialPort2.WriteLine("PE");
                    Waitms(200);
                    SerialPort2.WriteLine("CA 0"); //turn off AC coupling
                    Waitms(200);
                    SerialPort2.WriteLine("CA 0"); //turn off AC coupling
                    Waitms(200);
                    SerialPort2.WriteLine("RE");
                }
                catch
                {
                    btnCoupleACSetDC2.Text = GetResourceString("Error");
                }
            }
            else
            {
                btnCoupleACSetDC2.Text = GetResourceString("Port_Not_Open");
            }
            btnCoupleACSetDC2.BackColor = System.Drawing.Color.DarkTurquoise;
        }
        /// <summary>
        /// Same as the probe 1 AC handler, sent on SerialPort2.
        /// </summary>
        private void btnCoupleACSetAC2_Click(object sender, EventArgs e)
        {
            btnCoupleACSetAC2.BackColor = System.Drawing.Color.Yellow;
            if (SerialPort2.IsOpen)
            {
                try
                {
                    SerialPort2.WriteLine("PE");
                    Waitms(200);
                    SerialPort2.WriteLine("CA 1"); //turn on AC coupling
                    Waitms(200);
                    SerialPort2.WriteLine("CA 1"); //turn on AC coupling
                    Waitms(200);
                    SerialPort2.WriteLine("RE");
                }
                catch
                {
                    btnCoupleACSetAC2.Text = GetResourceString("Error");
                }
            }
            else
            {
                btnCoupleACSetAC2.Text = GetResourceString("Port_Not_Open");
            }
            btnCoupleACSetAC2.BackColor = System.Drawing.Color.DarkTurquoise;
        }
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only on an explicit Dispose, when
            // disposing is true. The base form's cleanup always runs last.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
