/*
 * Turns text arriving on two serial ports into per-probe lists of sample times and X, Y and Z
 * field values, and resets those lists, the two charts, the gauges and the text buffers. The
 * DataReceived handlers append port text to SP1Buf or SP2Buf under SP1Bufflock or SP2Bufflock.
 * sp1_parse and sp2_parse later take frames off the front of those buffers: "RD " text lines
 * ending in \r\n, or binary frames between two "BH4" or two "BH2" markers. They append the
 * clamped, optionally smoothed values to the Probe1 or Probe2 lists under B1lock or B2lock. When a
 * probe's X list grows past MAXELEMENTS, the parser calls ClearChart, which empties all eight
 * probe lists, both buffers and both charts and rebuilds the gauges. Cal1_parse and Cal2_parse
 * read "RV" lines from the same buffers into Vraw and DataPt for one chosen axis, and the pause
 * button sends "PE" or "RE" to the open ports and discards whatever is pending.
 */
using System;
using System.IO.Ports;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using System.Drawing.Drawing2D;
using System.Linq;

namespace USBMagV2
{
    public partial class Form1 : Form
    {
        // Format a number with decimals chosen by its magnitude
        private string Number5Digits(float num)
        {
            string outStr;
            // The format is chosen from the magnitude, but num itself is formatted, so a negative
            // value keeps its minus sign in the output.
            float aNum = Math.Abs(num);
            // Zero is caught first because Log10(0) is negative infinity. The (int) cast truncates
            // toward zero, so everything from 0.1 up to just under 10 maps to 0 and gets F5. For
            // example, 0.5 gives -0.30, then 0, then "0.50000". 123.456 gives 2.09, then 2, then
            // F3, then "123.456". 0.05 gives -1.30, then -1, which matches no branch and falls
            // through to F5, then "0.05000". Magnitudes of 1e10 and above also go back to F5.
            if (aNum == 0) { outStr = "0.00000"; }
            else if ((int)Math.Log10(aNum) == 0) { outStr = num.ToString("F5"); }
            else if ((int)Math.Log10(aNum) == 1) { outStr = num.ToString("F4"); }
            else if ((int)Math.Log10(aNum) == 2) { outStr = num.ToString("F3"); }
            else if ((int)Math.Log10(aNum) == 3) { outStr = num.ToString("F2"); }
            else if ((int)Math.Log10(aNum) == 4) { outStr = num.ToString("F1"); }
            else if ((int)Math.Log10(aNum) == 5 || (int)Math.Log10(aNum) == 6 || (int)Math.Log10(aNum) == 7 || (int)Math.Log10(aNum) == 8 || (int)Math.Log10(aNum) == 9) { outStr = num.ToString("F0"); }
            else if ((int)Math.Log10(aNum) > 9) { outStr = num.ToString("F5"); }
            else outStr = num.ToString("F5");
            return outStr;
        }
        // Clear all the charts, guages and arrays
        private void btnClrChart_Click(object sender, EventArgs e)
        {
            // ClearChart calls DataLogger first whenever bDataLog is set, so logging is switched
            // off around the call to skip that step for a manual clear, then switched back on.
            if (bDataLog)
            {
                bDataLog = false;
                ClearChart();
                bDataLog = true;
            }
            else
            {
                ClearChart();
            }                       
        }

        // Empty all the data arrays
        public void EmptyDataArrays()
        {
            // These eight lists are the ones sp1_parse and sp2_parse append to. Clearing the time
            // list together with the three field lists of each probe puts every list back at count
            // zero. The Count checks only skip Clear on a list that is already empty.
            if (Probe1Times.Count > 0)
                Probe1Times.Clear();

            if (Probe1FieldX.Count > 0)
                Probe1FieldX.Clear();
            
            if (Probe1FieldY.Count > 0)
                Probe1FieldY.Clear();
            
            if (Probe1FieldZ.Count > 0)
                Probe1FieldZ.Clear();

            if (Probe2Times.Count > 0)
                Probe2Times.Clear();
            
            if (Probe2FieldX.Count > 0)
                Probe2FieldX.Clear();
            
            if (Probe2FieldY.Count > 0)
                Probe2FieldY.Clear();
            
            if (Probe2FieldZ.Count > 0)
                Probe2FieldZ.Clear();

        }

        // Empty all the chart series buffers
        public void EmptyChartSeries()
        {
            // Each chart is expected to hold six series at indexes 0 to 5. If an index is missing,
            // the exception stops clearing that chart at that series, and the message goes to
            // SetText.
            try
            {
                if (DataCntrlsChart.Series[0].Points.Count > 0)
                    DataCntrlsChart.Series[0].Points.Clear();
                if (DataCntrlsChart.Series[1].Points.Count > 0)
                    DataCntrlsChart.Series[1].Points.Clear();
                if (DataCntrlsChart.Series[2].Points.Count > 0)
                    DataCntrlsChart.Series[2].Points.Clear();
                if (DataCntrlsChart.Series[3].Points.Count > 0)
                    DataCntrlsChart.Series[3].Points.Clear();
                if (DataCntrlsChart.Series[4].Points.Count > 0)
                    DataCntrlsChart.Series[4].Points.Clear();
                if (DataCntrlsChart.Series[5].Points.Count > 0)
                    DataCntrlsChart.Series[5].Points.Clear();
            }
            catch { SetText("error clearing DataCntrlsChart\r\n"); }

            // A separate try, so a failure on DataCntrlsChart does not stop chChartOnly from being
            // cleared.
            try
            {
                if (chChartOnly.Series[0].Points.Count > 0)
                    chChartOnly.Series[0].Points.Clear();
                if (chChartOnly.Series[1].Points.Count > 0)
                    chChartOnly.Series[1].Points.Clear();
                if (chChartOnly.Series[2].Points.Count > 0)
                    chChartOnly.Series[2].Points.Clear();
                if (chChartOnly.Series[3].Points.Count > 0)
                    chChartOnly.Series[3].Points.Clear();
                if (chChartOnly.Series[4].Points.Count > 0)
                    chChartOnly.Series[4].Points.Clear();
                if (chChartOnly.Series[5].Points.Count > 0)
                    chChartOnly.Series[5].Points.Clear();
            }
            catch { SetText("error clearing chChartOnly\r\n"); }

        }
    
        // Empty the COM port character stream buffers
        private void EmptyCOMBuffers()
        {
            try
            {                
                // Only the partially received text kept by this form is dropped. Bytes still
                // waiting in the ports' own input buffers arrive on the next DataReceived.
                SP1Buf = "";
                SP2Buf = "";
                  
            }
            catch { SetText("error clearing SP1Buf and SP2Buf\r\n"); }           
        }

        // Wrapper for the clear charts
        public void ClearChart()
        {            
            // Runs before the lists are emptied, so DataLogger is called while the probe lists
            // still hold their values. Any exception from it is ignored so the clear still goes
            // ahead.
            try { if (bDataLog) DataLogger(); }
            catch { }
            try { EmptyDataArrays(); }
            catch { SetText("error clearing data arrays\r\n"); }
            // The text buffers are emptied too. When a parser calls ClearChart because an X list
            // passed MAXELEMENTS, this empties the very buffer that parser is walking, which ends
            // its loop.
            EmptyCOMBuffers();            
            EmptyChartSeries(); 
            // tman is the time value the parsers store for each manual-trigger sample, so it
            // restarts at zero along with the emptied lists.
            tman = 0;
            t2shift = 0;
            ResetAnGuages();
            SampFreq1 = 0;
            SampFreq2 = 0; 
        }        

        // Wrapper to reset the guages
        public void ResetAnGuages()
        {   
            try
            {
                // A new gauge object replaces the old one each time. Its scale is symmetric about
                // zero from GUIProbe.MeterRng, so a MeterRng of 100 gives -100 to 100.
                DataCntrlsGauge = new AnalogGauge();
                DataCntrlsGauge.BorderColor = Color.Silver;
                DataCntrlsGauge.LabelFontSize = 14;
                DataCntrlsGauge.ScaleMin = -GUIProbe.MeterRng;
                DataCntrlsGauge.ScaleMax = GUIProbe.MeterRng;
                DataCntrlsGaugeResize();
            }
            catch { SetText("Exception Reallocating DataCntrlsGauge\r\n"); }

            // Kept in its own try so a failure building the first gauge still lets AnalogGauge1 be
            // rebuilt.
            try
            {
                AnalogGauge1 = new AnalogGauge();
                AnalogGauge1.BorderColor = Color.Silver;
                AnalogGauge1.LabelFontSize = 18;
                AnalogGauge1.ScaleMin = -GUIProbe.MeterRng;
                AnalogGauge1.ScaleMax = GUIProbe.MeterRng;
                AnalogGauge1Resize();
            }
            catch { SetText("Exception Reallocating AnalogGauge1\r\n"); }            
            try
            {
                // Asks both charts to repaint so the series emptied by EmptyChartSeries show as
                // blank.
                DataCntrlsChart.Invalidate();
                chChartOnly.Invalidate();
            }
            catch { } 
        }

        #region Serial Port
        /// <summary>
        /// DataReceived is raised on a thread-pool thread, so the append to SP1Buf is done under
        /// SP1Bufflock and the status light is set on the UI thread. When bBufferCOM is false,
        /// nothing is read and bytes stay in the port's input buffer.
        /// </summary>
        private void SerialPort1_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (bBufferCOM)
            {                
                try
                {
                    // In manual-trigger mode ReadLine blocks for one line and drops the port's
                    // NewLine text, so "\r\n" is added back to give the parser the terminator it
                    // searches for. Otherwise everything available is read until BytesToRead
                    // reaches zero.
                    string a = "";
                    if (bManTrigger) { a = (SerialPort1.ReadLine()) + "\r\n"; }
                    else { while (SerialPort1.BytesToRead > 0) { a += (SerialPort1.ReadExisting()); } }

                    lock (SP1Bufflock) { SP1Buf += a; }
                    // The label belongs to the UI thread, so its colour is set through
                    // BeginInvoke. On any exception the light turns red, the handler waits 500 ms,
                    // discards pending port input and empties both SP1Buf and SP2Buf, so the data
                    // collected for either port is lost.
                    BeginInvoke((MethodInvoker)(() => lblCOMPortStatus.BackColor = Color.LightGreen));
                }
                catch { BeginInvoke((MethodInvoker)(() => lblCOMPortStatus.BackColor = Color.Red)); Waitms(500); try { SerialPort1.ReadExisting(); } catch { } SP1Buf = ""; SP2Buf = "";  SetText("#1 Data Received Exception\r\n"); }
            }
        }
        /// <summary>
        /// Same steps as the port 1 handler, but it appends to SP2Buf under SP2Bufflock. Both
        /// handlers share the one status label, and an exception here also empties SP1Buf.
        /// </summary>
        private void SerialPort2_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (bBufferCOM)
            {                
                try
                {
                    string a = "";
                    if (bManTrigger) { a = (SerialPort2.ReadLine()) + "\r\n"; }
                    else { while (SerialPort2.BytesToRead > 0) { a += (SerialPort2.ReadExisting()); } }

                    lock (SP2Bufflock) { SP2Buf += a; }
                    BeginInvoke((MethodInvoker)(() => lblCOMPortStatus.BackColor = Color.LightGreen));
                }
                catch { BeginInvoke((MethodInvoker)(() => lblCOMPortStatus.BackColor = Color.Red)); Waitms(500); try { SerialPort2.ReadExisting(); } catch { } SP1Buf = ""; SP2Buf = "";  SetText("#2 Data Received Exception\r\n"); }
            }
        }       

        // Zero out values that are too big
        public void CorrNumsRange(ref float[] nums,int len)
        {
            // Any of the first len entries whose magnitude is above 1e9 becomes 0. For example,
            // 2.5e9 gives 0, while exactly 1e9 is kept because the test is strictly greater. NaN
            // fails the comparison and is left as it is. A len beyond the array length throws.
            for (int i = 0; i < len; i++)
            { if (Math.Abs(nums[i]) > (1.0E9)) { nums[i] = 0; } }
        }

        // Convert binary bytes to numbers
        public int BinToFltArray(ref float[] nums, string instr,int offset)
        {
            // k counts the floats written so far and is the return value. At most five are read,
            // each from four consecutive chars after offset. Each char is cast to byte, so only
            // its low 8 bits are used, one byte per char.
            int k=0;
            binfloat myfloat = new binfloat {val = 0};
            try
            {
                instr = instr.Substring(offset);
                while ((instr.Length > 3) && (k < 5))
                {
                    if (instr.Length > 3)
                    {
                        // The four chars are stored as b0 to b3 of myfloat in string order, and
                        // the float read back from val is what goes into nums[k].
                        myfloat.b0 = (byte)instr[0];
                        myfloat.b1 = (byte)instr[1];
                        myfloat.b2 = (byte)instr[2];
                        myfloat.b3 = (byte)instr[3];
                        nums[k] = myfloat.val; 
                    }     
                    // Drops the four chars just used. When fewer than four chars are left, the
                    // loop ends, so trailing bytes are ignored.
                    if (instr.Length > 4)
                    {
                        instr = instr.Substring(4);
                    }
                    else
                    {
                        instr = "";
                    }
                    k++;
                }
                return k;
            }
            catch
            {
                // Reached when offset is past the end of instr, or when k reaches the length of
                // nums (a fifth group with the four-element arrays the parsers pass). The message
                // reports how many values were written before the failure, and -1 tells the caller
                // the frame was not read.
                SetText("BinToFloatArray Exception.  Cnt = " + k.ToString() + "\r\n");
                return -1;
            }
        }

        private void sp1_parse()
        {

            int startLoc, endLoc;
            string temp;
            // Caps the work done in one call at 500 passes. When the cap is hit, the check at the
            // end of the loop empties SP1Buf.
            int nestedLoopCnt = 0;
            int MAXNESTEDLOOPS = 500;

            // A pass runs only while some "\r\n" is in the buffer, so the binary branches below
            // are also reached only after a "\r\n" has arrived.
            while ((SP1Buf.Contains("\r\n")) && (nestedLoopCnt < MAXNESTEDLOOPS))              // is there anything in the queue
            {
                nestedLoopCnt++;
                // The branches are tested in order, so any "RD" in the buffer sends the pass down
                // the text path, even if "BH4" or "BH2" frames are also present.
                if (SP1Buf.Contains("RD"))    // find the RD Substring this is tied exactly to the V3 Magnetometer         
                {
                    // The search is for "RD " with a space. If the buffer holds "RD" but no "RD ",
                    // startLoc is -1, no frame is parsed, and the trim below drops text through
                    // the first "\r".
                    startLoc = SP1Buf.IndexOf("RD ");

                    try { endLoc = SP1Buf.IndexOf("\r\n", startLoc + 1); }
                    catch { endLoc = -1; }

                    // A complete text frame runs from "RD " up to, but not including, the next
                    // "\r\n". If no "\r\n" follows startLoc, endLoc is -1 and the frame waits for
                    // more data.
                    if ((endLoc > startLoc) && startLoc > -1)                        // found a valid data ring \r\n in buffer
                    {
                        // In manual-trigger mode the whole buffer is used as the frame rather than
                        // the slice. The end-of-loop check then empties the buffer, so one frame
                        // is handled per call.
                        if (bManTrigger) { temp = SP1Buf; } else { temp = SP1Buf.Substring(startLoc, endLoc - startLoc); }
                        SetText("#1:  " + temp + "\r\n");

                        // In streaming mode the slice starts at "RD " by construction. The check
                        // matters in manual-trigger mode, where a buffer that does not begin with
                        // "RD" is skipped.
                        if ((temp[0] == 'R') && (temp[1] == 'D'))            //this is a valid data msg
                        {

                            try
                            {
                                // Splits the text after "RD " on commas and parses every field, so
                                // "RD 12.5,0.1,0.2,0.3" gives {12.5, 0.1, 0.2, 0.3}. One field
                                // that fails float.Parse throws, and the empty catch drops the
                                // whole frame.
                                float[] valsf = Array.ConvertAll(temp.Substring(3).Split(','), float.Parse);
                                
                                
                                float val = 0;                               

                                CorrNumsRange(ref valsf, valsf.Length);
                                lock (B1lock)
                                {
                                    // Manual-trigger frames carry X, Y, Z in fields 0 to 2 and
                                    // take tman as their time. A frame with fewer than three
                                    // values adds only X, so the Y and Z lists end up shorter than
                                    // X.
                                    if (bManTrigger)
                                    {
                                        if (valsf.Length > 2)
                                        {
                                            Probe1FieldX.Add(valsf[0]);
                                            Probe1FieldY.Add(valsf[1]);
                                            Probe1FieldZ.Add(valsf[2]);
                                        }
                                        else
                                        {
                                            Probe1FieldX.Add(valsf[0]);
                                        }
                                        Probe1Times.Add(tman);
                                    }
                                    else
                                    {

                                        // Streaming frames carry time in field 0 and X, Y, Z in
                                        // fields 1 to 3. Smoothing averages the new value with the
                                        // last stored one, which is itself smoothed: a stored 10
                                        // and a new 14 give 12. It starts only once the list holds
                                        // more than three values.
                                        if (bSmoothData && (Probe1FieldX.Count > 3))                  // Smoothing Filter
                                            val = 0.5f * ((float)Probe1FieldX[Probe1FieldX.Count - 1] + valsf[1]);
                                        else
                                            val = valsf[1];
                                        
                                        // A value is added only in rolling-buffer mode or while
                                        // the list is below the count typed in txtChartDataPts.
                                        // Otherwise new samples are dropped once that count is
                                        // reached. Text that int.Parse cannot read throws, and the
                                        // empty catch drops the frame.
                                        if (bRollingBuffer || (Probe1FieldX.Count < int.Parse(txtChartDataPts.Text)))    // Scroll like a rolling buffer for high rate data in stripchart mode
                                        {
                                            Probe1FieldX.Add(val);                                            
                                            Probe1Times.Add(valsf[0]);
                                        }
                                        // Y and Z need all four fields (time, X, Y, Z). A frame
                                        // with two or three values updates only time and X, and a
                                        // one-value frame throws at valsf[1] and is dropped.
                                        if (valsf.Length > 3)
                                        {

                                            if (bSmoothData && (Probe1FieldY.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe1FieldY[Probe1FieldY.Count - 1] + valsf[2]);
                                            else
                                                val = valsf[2];
                                              
                                            if (bRollingBuffer || (Probe1FieldY.Count < int.Parse(txtChartDataPts.Text))) 
                                            { Probe1FieldY.Add(val); }

                                            if (bSmoothData && (Probe1FieldZ.Count > 3))                  // Smoothing Filter
                                            val = 0.5f * ((float)Probe1FieldZ[Probe1FieldZ.Count - 1] + valsf[3]);
                                        else
                                            val = valsf[3];

                                            if (bRollingBuffer || (Probe1FieldZ.Count < int.Parse(txtChartDataPts.Text))) { Probe1FieldZ.Add(val); }
                                        }                                        
                                    }
                                }
                            }
                            catch { }
                        }
                             
                        // When the X list passes MAXELEMENTS, ClearChart empties the lists and
                        // SP1Buf, so the loop test fails and this call ends after the trim.
                        try { if (Probe1FieldX.Count > MAXELEMENTS) { ClearChart(); } }
                        catch {SetText("Exception clear B1x\r\n"); }
                    }
                    // Keeps everything after the frame's '\r'. The leftover '\n' stays in front of
                    // the next frame. An unfinished frame is kept from its "RD ", and a buffer that
                    // the clear above has emptied is left as it is.
                    if (endLoc < 0) { temp = SP1Buf.Substring(startLoc); }
                    else if (endLoc < SP1Buf.Length) { temp = SP1Buf.Substring(endLoc + 1); }
                    else { temp = SP1Buf; }
                    SP1Buf = temp;
                }

                else if (SP1Buf.Contains("BH4"))                  
                {
                    // Binary frames start at a "BH4" marker and end where the next "BH4" begins.
                    // The second search starts two chars in, so it cannot match the first marker
                    // again.
                    startLoc = -1;
                    endLoc = -1;
                    try
                    {
                        startLoc = SP1Buf.IndexOf("BH4");
                        endLoc = SP1Buf.IndexOf("BH4", startLoc + 2);
                    }
                    catch {break;}

                    // A frame is taken only when a second marker exists and at least one char
                    // follows it in the buffer.
                    if ((endLoc > (startLoc + 2)) && (startLoc > -1) && endLoc < (SP1Buf.Length - 1))  // find the 2nd BH4 Substring for CV5 2 Header frame format       
                    {
                        temp = "\0";
                        if (bManTrigger) { temp = SP1Buf; }
                        
                        else
                        {
                            try { 
                                temp = SP1Buf.Substring(startLoc, endLoc - startLoc);
                                SetText("#1:  " + temp);
                            }
                            catch { startLoc = 0; endLoc = 0; } 
                        }                        

                        // After the 3-char header, the binary reader needs exactly four groups of
                        // four bytes. Only 21 or 22 chars between the markers give that. A
                        // Substring failure above sets both positions to 0, which fails this test.
                        if ((endLoc - startLoc) > 20)
                        {
                            float[] valsf = new float[4] { 0, 0, 0, 0 };                            
                            float val = 0;
                            // The four values are time, X, Y and Z. They get the same clamp,
                            // smoothing and list cap as the text path.
                            if (4 == BinToFltArray(ref valsf, temp, 3 )) 
                            {
                                CorrNumsRange(ref valsf, 4);                               
                                try
                                {
                                    lock (B1lock)
                                    {
                                        if (bSmoothData && (Probe1FieldX.Count > 3))                  // Smoothing Filter
                                            val = 0.5f * ((float)Probe1FieldX[Probe1FieldX.Count - 1] + valsf[1]);
                                        else
                                            val = valsf[1];

                                        if (bRollingBuffer || (Probe1FieldX.Count < int.Parse(txtChartDataPts.Text))) { Probe1FieldX.Add(val); Probe1Times.Add(valsf[0]); }


                                        if (bSmoothData && (Probe1FieldY.Count > 3))                  // Smoothing Filter
                                            val = 0.5f * ((float)Probe1FieldY[Probe1FieldY.Count - 1] + valsf[2]);
                                        else
                                            val = valsf[2];

                                        if (bRollingBuffer || (Probe1FieldY.Count < int.Parse(txtChartDataPts.Text))) { Probe1FieldY.Add(val); }

                                        if (bSmoothData && (Probe1FieldZ.Count > 3))                  // Smoothing Filter
                                            val = 0.5f * ((float)Probe1FieldZ[Probe1FieldZ.Count - 1] + valsf[3]);
                                        else
                                            val = valsf[3];

                                        if (bRollingBuffer || (Probe1FieldZ.Count < int.Parse(txtChartDataPts.Text))) { Probe1FieldZ.Add(val); }
                                    }
                                }
                                catch { SetText("#1:  Error filling B1 arrays\r\n"); }
                             }
                            else
                            {
                                // Any other count discards the whole buffer. Setting endLoc to -1
                                // keeps the trim below from running on the now empty buffer.
                                SetText("#1:  binary parser returned too few cols\r\n");
                                SP1Buf = "";
                                endLoc = -1;
                            }
                        }
                        // A clear here empties SP1Buf. The trim below then sees an endLoc that is
                        // not less than the zero length and leaves the buffer empty.
                        try { if (Probe1FieldX.Count > MAXELEMENTS) { ClearChart(); } }
                        catch { SetText("Exception clear B1x\r\n"); }
                    }
                    // Drops the frame just read and keeps the buffer from the second marker, which
                    // becomes the start of the next frame. With no second marker the buffer is
                    // unchanged, so later passes repeat this branch until a marker arrives or the
                    // 500-pass limit empties the buffer.
                    if ((endLoc < SP1Buf.Length) && (endLoc > (startLoc + 3)) && (startLoc > -1)) { SP1Buf = SP1Buf.Substring(endLoc); }
                    
                }                

                else if (SP1Buf.Contains("BH2"))                  
                {
                    // Same marker handling as the BH4 branch, but each frame carries only time and
                    // X.
                    startLoc = -1;
                    endLoc = -1;
                    try
                    {
                        startLoc = SP1Buf.IndexOf("BH2");
                        endLoc = SP1Buf.IndexOf("BH2", startLoc + 2);
                    }
                    catch { break; }

                        // As with BH4, a second "BH2" and at least one char after it are needed
                        // before the frame is read.
                        if ((endLoc > (startLoc + 2)) && (startLoc > -1) && endLoc < (SP1Buf.Length - 1))  // find the 2nd BH2 Substring for CV5 2 Header frame format       
                        {
                            temp = "\0";
                            if (bManTrigger) { temp = SP1Buf; }

                            else
                            {
                                try {
                                    temp = SP1Buf.Substring(startLoc, endLoc - startLoc);
                                    SetText("#1:  " + temp);
                                }
                                catch { startLoc = 0; endLoc = 0; } 
                            }

                            // Exactly two values are needed. With 13 or 14 chars between the
                            // markers, 10 or 11 chars remain after the header, giving two groups.
                            // With 15 or more chars the count differs, and the frame is rejected
                            // below.
                            if ((endLoc - startLoc) > 12)
                            {
                                float[] valsf = new float[4] { 0, 0, 0, 0 };                            
                                float val = 0;
                                if (2 == BinToFltArray(ref valsf, temp, 3 )) 
                                {
                                    CorrNumsRange(ref valsf, 2);                                    
                                    try
                                    {
                                        lock (B1lock)
                                        {
                                            if (bSmoothData && (Probe1FieldX.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe1FieldX[Probe1FieldX.Count - 1] + valsf[1]);
                                            else
                                                val = valsf[1];

                                            // Only time and X are appended, so the Y and Z lists
                                            // do not grow for this frame type.
                                            if (bRollingBuffer || (Probe1FieldX.Count < int.Parse(txtChartDataPts.Text))) { Probe1FieldX.Add(val); Probe1Times.Add(valsf[0]); }
                                        }
                                    }
                                    catch { SetText("#1:  Error filling B1 arrays\r\n"); }
                                }
                                else
                                {
                                    SetText("#1:  binary parser returned too few cols\r\n");                                    
                                    SP1Buf = "";
                                    endLoc = -1;
                                }
                            }
                            try { if (Probe1FieldX.Count > MAXELEMENTS) { ClearChart(); } }
                            catch { SetText("Exception clear B1x\r\n"); }

                        }
                        // As in the BH4 branch, the buffer is kept from the second "BH2". An
                        // unchanged buffer loops until the pass limit.
                        if ((endLoc < SP1Buf.Length) && (endLoc > (startLoc + 3)) && (startLoc > -1)) { SP1Buf = SP1Buf.Substring(endLoc); }
                        
                    }
                                

                // In manual-trigger mode everything left is dropped after one pass. Reaching the
                // 500-pass limit also drops the rest, so a fast stream cannot keep this loop
                // running indefinitely.
                if (bManTrigger || (nestedLoopCnt >= MAXNESTEDLOOPS)) { SP1Buf = ""; temp = ""; } // stop looping for the fast data rates
                
             }
    }

            /// <summary>
            /// Works exactly like sp1_parse, but on SP2Buf, the Probe2 lists and B2lock, with "#2"
            /// in the echoed text.
            /// </summary>
            private void sp2_parse()
            {
                int startLoc, endLoc;
                string temp;
                int nestedLoopCnt = 0;
                int MAXNESTEDLOOPS = 500;

                // The same 500-pass cap applies to this port on its own, so heavy traffic on one
                // port does not shorten the other's parse.
                while ((SP2Buf.Contains("\r\n")) && (nestedLoopCnt < MAXNESTEDLOOPS))              // is there anything in the queue
                {
                    nestedLoopCnt++;
                    if (SP2Buf.Contains("RD"))    // find the RD Substring this is tied exactly to the V3 Magnetometer         
                    {
                        startLoc = SP2Buf.IndexOf("RD ");

                        try { endLoc = SP2Buf.IndexOf("\r\n", startLoc + 1); }
                        catch { endLoc = -1; }

                        if ((endLoc > startLoc) && startLoc > -1)                        // found a valid data ring \r\n in buffer
                        {
                            if (bManTrigger) { temp = SP2Buf; } else { temp = SP2Buf.Substring(startLoc, endLoc - startLoc); }
                            SetText("#2:  " + temp + "\r\n");

                            if ((temp[0] == 'R') && (temp[1] == 'D'))            //this is a valid data msg
                            {

                                try
                                {
                                    // Fields after "RD " are parsed the same way as for port 1. A
                                    // bad number or an unreadable txtChartDataPts drops the frame
                                    // through the empty catch.
                                    float[] valsf = Array.ConvertAll(temp.Substring(3).Split(','), float.Parse);
                                    float val = 0;                               

                                    CorrNumsRange(ref valsf, valsf.Length);
                                    lock (B2lock)
                                    {
                                        // In manual-trigger mode, time comes from tman, the same
                                        // counter port 1 uses.
                                        if (bManTrigger)
                                        {
                                            if (valsf.Length > 2)
                                            {
                                                Probe2FieldX.Add(valsf[0]);
                                                Probe2FieldY.Add(valsf[1]);
                                                Probe2FieldZ.Add(valsf[2]);
                                            }
                                            else
                                            {
                                                Probe2FieldX.Add(valsf[0]);
                                            }
                                            Probe2Times.Add(tman);
                                        }
                                        else
                                        {

                                            if (bSmoothData && (Probe2FieldX.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe2FieldX[Probe2FieldX.Count - 1] + valsf[1]);
                                            else
                                                val = valsf[1];
                                            
                                            // X and its time are appended together, so Probe2Times
                                            // always has the same count as Probe2FieldX.
                                            if (bRollingBuffer || (Probe2FieldX.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldX.Add(val); Probe2Times.Add(valsf[0]); }

                                            if (valsf.Length > 3)
                                            {

                                                if (bSmoothData && (Probe2FieldY.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe2FieldY[Probe2FieldY.Count - 1] + valsf[2]);
                                            else
                                                val = valsf[2];

                                                if (bRollingBuffer || (Probe2FieldY.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldY.Add(val); }

                                                if (bSmoothData && (Probe2FieldZ.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe2FieldZ[Probe2FieldZ.Count - 1] + valsf[3]);
                                            else
                                                val = valsf[3];

                                                if (bRollingBuffer || (Probe2FieldZ.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldZ.Add(val); }
                                            }
                                        }
                                    }
                                }
                                catch { }
                            }

                            // A full Probe2 X list calls the same ClearChart, which also empties
                            // port 1's lists and buffer.
                            try { if (Probe2FieldX.Count > MAXELEMENTS) { ClearChart(); } }
                            catch { SetText("Exception clear B2x\r\n"); }
                        }
                        if (endLoc < 0) { temp = SP2Buf.Substring(startLoc); }
                        else if (endLoc < SP2Buf.Length) { temp = SP2Buf.Substring(endLoc + 1); }
                        else { temp = SP2Buf; }
                        SP2Buf = temp;
                    }

                    else if (SP2Buf.Contains("BH4"))                  
                    {
                        startLoc = -1;
                        endLoc = -1;
                        try
                        {
                            startLoc = SP2Buf.IndexOf("BH4");
                            endLoc = SP2Buf.IndexOf("BH4", startLoc + 2);
                        }
                        catch { break; }

                        // The same two-marker test as port 1: a frame is read only when the next
                        // "BH4" has arrived, with at least one char after it.
                        if ((endLoc > (startLoc + 2)) && (startLoc > -1) && endLoc < (SP2Buf.Length - 1))  // find the 2nd BH4 Substring for CV5 2 Header frame format       
                        {
                            temp = "\0";
                            if (bManTrigger) { temp = SP2Buf; }

                            else
                            {
                                try { 
                                    temp = SP2Buf.Substring(startLoc, endLoc - startLoc);
                                    SetText("#2:  " + temp);
                                }
                                catch { startLoc = 0; endLoc = 0; } 
                            }                        

                            if ((endLoc - startLoc) > 20)
                            {
                                float[] valsf = new float[4] { 0, 0, 0, 0 };                            
                                float val = 0;
                                // Needs exactly four values (time, X, Y, Z), which only 21 or 22
                                // chars between the markers produce.
                                if (4 == BinToFltArray(ref valsf, temp, 3)) 
                                {
                                    CorrNumsRange(ref valsf, 4);
                                    try
                                    {
                                        lock (B2lock)
                                        {
                                            if (bSmoothData && (Probe2FieldX.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe2FieldX[Probe2FieldX.Count - 1] + valsf[1]);
                                            else
                                                val = valsf[1];

                                            if (bRollingBuffer || (Probe2FieldX.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldX.Add(val); Probe2Times.Add(valsf[0]); }


                                            if (bSmoothData && (Probe2FieldY.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe2FieldY[Probe2FieldY.Count - 1] + valsf[2]);
                                            else
                                                val = valsf[2];

                                            if (bRollingBuffer || (Probe2FieldY.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldY.Add(val); }

                                            if (bSmoothData && (Probe2FieldZ.Count > 3))                  // Smoothing Filter
                                                val = 0.5f * ((float)Probe2FieldZ[Probe2FieldZ.Count - 1] + valsf[3]);
                                            else
                                                val = valsf[3];

                                            if (bRollingBuffer || (Probe2FieldZ.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldZ.Add(val); }
                                        }
                                    }
                                    catch { SetText("#2:  Error filling B1 arrays\r\n"); }
                                 }
                                else
                                {
                                    SetText("#2:  binary parser returned too few cols\r\n");
                                    SP2Buf = "";
                                    endLoc = -1;
                                }
                            }
                            try { if (Probe2FieldX.Count > MAXELEMENTS) { ClearChart(); } }
                            catch { SetText("Exception clear B1x\r\n"); }
                        }
                        // Keeps the buffer from the second marker. If no second marker has
                        // arrived, the buffer stays as it is.
                        if ((endLoc < SP2Buf.Length) && (endLoc > (startLoc + 3)) && (startLoc > -1)) { SP2Buf = SP2Buf.Substring(endLoc); }

                    }                

                    else if (SP2Buf.Contains("BH2"))                  
                    {
                        startLoc = -1;
                        endLoc = -1;
                        try
                        {
                            startLoc = SP2Buf.IndexOf("BH2");
                            endLoc = SP2Buf.IndexOf("BH2", startLoc + 2);
                        }
                        catch { break; }

                            if ((endLoc > (startLoc + 2)) && (startLoc > -1) && endLoc < (SP2Buf.Length - 1))  // find the 2nd BH2 Substring for CV5 2 Header frame format       
                            {
                                temp = "\0";
                                if (bManTrigger) { temp = SP2Buf; }

                                else
                                {
                                    try { 
                                        temp = SP2Buf.Substring(startLoc, endLoc - startLoc);
                                        SetText("#2:  " + temp);
                                    }
                                    catch { startLoc = 0; endLoc = 0; } 
                                }                        

                                if ((endLoc - startLoc) > 12)
                                {
                                    float[] valsf = new float[4] { 0, 0, 0, 0 };                            
                                    float val = 0;
                                    // Exactly two values (time and X), read from 13 or 14 chars
                                    // between the markers.
                                    if (2 == BinToFltArray(ref valsf, temp, 3)) 
                                    {
                                        CorrNumsRange(ref valsf, 2);
                                        try
                                        {
                                            lock (B2lock)
                                            {
                                                if (bSmoothData && (Probe2FieldX.Count > 3))                  // Smoothing Filter
                                                    val = 0.5f * ((float)Probe2FieldX[Probe2FieldX.Count - 1] + valsf[1]);
                                                
                                                else
                                                    val = valsf[1];

                                                if (bRollingBuffer || (Probe2FieldX.Count < int.Parse(txtChartDataPts.Text))) { Probe2FieldX.Add(val); Probe2Times.Add(valsf[0]); }
                                            }
                                        }
                                        catch { SetText("#2:  Error filling B1 arrays\r\n"); }
                                    }
                                    else
                                    {
                                        SetText("#2:  binary parser returned too few cols\r\n");                                    
                                        SP2Buf = "";
                                        endLoc = -1;
                                    }
                                }
                                try { if (Probe2FieldX.Count > MAXELEMENTS) { ClearChart(); } }
                                catch { SetText("Exception clear B2x\r\n"); }

                            }
                            // Keeps the buffer from the second "BH2" for the next pass.
                            if ((endLoc < SP2Buf.Length) && (endLoc > (startLoc + 3)) && (startLoc > -1)) { SP2Buf = SP2Buf.Substring(endLoc); }
                        
                        }
                    

                    // Port 2 follows the same rule as port 1: one pass in manual-trigger mode, and
                    // the buffer is dropped at the pass limit.
                    if (bManTrigger || (nestedLoopCnt >= MAXNESTEDLOOPS)) { SP2Buf = ""; temp = ""; } // stop looping for the fast data rates

                }
            }

            // Parse queued calibration readings for one axis
        private void Cal1_parse(int iAxis)
            {
            
            // Each pass handles the text from the first 'R' to the first '\r'. A line is complete
            // only once its '\r' has arrived.
            while (SP1Buf.Contains('\r'))
            {
                int startLoc, endLoc;
                endLoc = SP1Buf.IndexOf('\r');
                // This is the first 'R' anywhere in the buffer, so it can lie after endLoc when
                // leftover text ends in '\r'. That case is handled by the trim at the end of the
                // pass.
                startLoc = SP1Buf.IndexOf('R');
                string temp;

                if ((endLoc > startLoc) && (startLoc > -1))
                {

                    temp = SP1Buf.Substring(startLoc, endLoc - startLoc);
                    // The box shows each complete line as it is read, so after the loop it holds
                    // the last one.
                    txtCalReadBuffer.Text = temp;

                    // Only lines starting "RV" are counted. Other lines ending at this '\r' are
                    // dropped by the trim.
                    if ((temp[0] == 'R') && (temp[1] == 'V'))        //this is a valid data trig msg
                    {
                        try
                        {
                            // Field 0 is skipped, and iAxis picks field iAxis + 1: "RV
                            // 1,2.5,3.5,4.5" with iAxis 2 stores 4.5. A line too short for that
                            // axis stores 0, so Vraw still advances. A parse failure adds nothing
                            // to either list.
                            float[] valsf = Array.ConvertAll(temp.Substring(3).Split(','), float.Parse);
                            if (valsf.Length > (iAxis + 1))
                            {
                                Vraw.Add(valsf[iAxis + 1]);                       
                            }
                            else { Vraw.Add(0d); }
                            // DataPt gets the running sample number, 1, 2, 3 and so on, so it
                            // always has one entry per Vraw value added here.
                            DataPt.Add(Vraw.Count);
                            
                        }
                        catch { }
                    }                
                    
                }
                // When the 'R' comes after the '\r', everything before the 'R' is dropped.
                // Otherwise everything through the '\r' is dropped, including the case where there
                // is no 'R' at all.
                if (startLoc > endLoc) { temp = SP1Buf.Substring(startLoc); SP1Buf = temp; }
                else { temp = SP1Buf.Substring(endLoc+1); SP1Buf = temp; }
            }
            // Once no complete line is left, the buffer is kept only if it still holds the start
            // of an "RV" line. Anything else is discarded.
            if (!SP1Buf.Contains("RV"))
            {
                SP1Buf = "";
            }
        }

        /// <summary>
        /// Same as Cal1_parse but reads SP2Buf. It adds to the same Vraw and DataPt lists and
        /// writes to the same text box.
        /// </summary>
        private void Cal2_parse(int iAxis)
        {            
            while (SP2Buf.Contains('\r'))
            {
                int startLoc, endLoc;
                endLoc = SP2Buf.IndexOf('\r');
                startLoc = SP2Buf.IndexOf('R');
                string temp;
                
                if ((endLoc > startLoc) && (startLoc > -1))
                {
                    temp = SP2Buf.Substring(startLoc, endLoc - startLoc);
                    txtCalReadBuffer.Text = temp;

                    if ((temp[0] == 'R') && (temp[1] == 'V'))        //this is a valid data trig msg
                    {
                        try
                        {
                            float[] valsf = Array.ConvertAll(temp.Substring(3).Split(','), float.Parse);
                            if (valsf.Length > (iAxis + 1))
                            {
                                Vraw.Add(valsf[iAxis + 1]);                        
                            }
                            else { Vraw.Add(0d); }
                            DataPt.Add(Vraw.Count);
                            
                        }
                        catch { }
                    }                
                    
                }
                // Same trim as port 1: text before a later 'R' is dropped, or everything through
                // the '\r'.
                if (startLoc > endLoc) { temp = SP2Buf.Substring(startLoc); SP2Buf = temp; }
                else { temp = SP2Buf.Substring(endLoc+1); SP2Buf = temp; }
            }

            // A buffer with no partial "RV" line left is discarded.
            if (!SP2Buf.Contains("RV"))
            {
                SP2Buf = "";
            }
        }
        #endregion

        #region Input Event Handlers

        #region Buttons

        //  Datacontrols 
        private void btnDataCntrolsExit_Click(object sender, EventArgs e)
        {
            ExitProgram();
        }

        private void btnDataCntrlsPause_Click(object sender, EventArgs e)
            {
            // The button shows the next action, so it reads Resume once paused. The text is set
            // from the state at the end, so a press that changes nothing (port 1 closed, a failed
            // write) leaves it as it was.
            // Nothing is sent unless port 1 is open, even if port 2 is.
            if (SerialPort1.IsOpen)
            {
                // An exception from any write or read is ignored. If it happens before bPaused is
                // set, the pause state and the button text stay as they were.
                try
                {
                    if (!bPaused)   
                    {
                        // "PE" is sent to each open port. The 500 ms wait lets replies still in
                        // transit arrive, so the reads below discard them, and the text buffers
                        // are cleared so the parser sees no pre-pause data.
                        if (SerialPort1.IsOpen) { SerialPort1.Write("PE"); }
                        if (SerialPort2.IsOpen) { SerialPort2.Write("PE"); }
                        if (SerialPort1.IsOpen) { Waitms(500); }
                        if (SerialPort1.IsOpen) { SerialPort1.ReadExisting(); }
                        if (SerialPort2.IsOpen) { SerialPort2.ReadExisting(); }
                        if (SerialPort1.IsOpen) { SP1Buf = ""; }
                        if (SerialPort2.IsOpen) { SP2Buf = ""; }
                        bPaused = true;
                    }
                    else
                    {
                        // Flush Buffer
                        if (SerialPort1.IsOpen) { SerialPort1.ReadExisting(); }
                        // On resume, stale input is discarded before "RE" is sent, so only data
                        // produced after resuming reaches the buffers.
                        if (SerialPort2.IsOpen) { SerialPort2.ReadExisting(); }
                        // Resume Collecting Data
                        if (SerialPort1.IsOpen) { SerialPort1.Write("RE"); }
                        if (SerialPort2.IsOpen) { SerialPort2.Write("RE"); }
                        bPaused = false;
                    }

                }
                catch { }

            }
            btnDataCntrlsPause.Text = GetResourceString(bPaused ? "Resume" : "Pause");
        }

        #endregion
        #endregion
    }
}
