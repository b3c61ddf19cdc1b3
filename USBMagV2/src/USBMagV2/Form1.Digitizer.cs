/*
 * Changes digitizer settings on both probes and reads configuration values back from one probe.
 * The setting handlers send their command to each open port among SerialPort1 and SerialPort2 and
 * return to tab 2. They keep the matching buttons on this tab and the data-controls tab in the
 * same colours. The Get... readers send "PE", clear the port's shared buffer SP1Buf or SP2Buf, and
 * repeat a query every 250 ms, up to 20 times, until the labelled field appears. They return 0
 * when the field is missing or unparsable, except GetADCBits, which throws. The four float readers
 * end with "RE"; GetADCBits and GetADCSamples do not send it.
 */
using System;
using System.Windows.Forms;

namespace USBMagV2
{
    public partial class Form1 : Form
    {
        private void btnDigReturn_Click(object sender, EventArgs e)
        {
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Same setup as btnDCommandLine_Click: CLTimer polling every 10 ms, port index 0 and tab
        /// 8.
        /// </summary>
        private void btnDigCommLine_Click(object sender, EventArgs e)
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
        /// Every open port gets "PE" before either gets "LP 1", and "RE" only after both, with 250
        /// ms after each command. ParseDataTimer stays stopped for the whole sequence.
        /// </summary>
        private void btnDigEnableLPF_Click(object sender, EventArgs e)
        {
            // Stops
            ParseDataTimer.Stop();
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("PE");
                Waitms(250);
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("PE");
                Waitms(250);
            }

            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("LP 1");
                Waitms(250);
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("LP 1");
                Waitms(250);
            }
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("RE");
                Waitms(250);
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("RE");
                Waitms(250);
            }
            // bLPF is set even when neither port is open.
            bLPF = true;
            ParseDataTimer.Start();
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Mirrors btnDigEnableLPF_Click with "LP 0" and clears bLPF.
        /// </summary>
        private void btnDigDisableLPF_Click(object sender, EventArgs e)
        {
            // Disable
            // Stops
            ParseDataTimer.Stop();
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("PE");
                Waitms(250);
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("PE");
                Waitms(250);
            }
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("LP 0");
                Waitms(250);
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("LP 0");
                Waitms(250);
            }
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("RE");
                Waitms(250);
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("RE");
                Waitms(250);
            }
            bLPF = false;
            ParseDataTimer.Start();
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Sends "PG 1" to each open port and sets DynRange to 1 on both probe objects. The
        /// assignment sits outside the IsOpen test, so the probe of a closed port is still marked.
        /// </summary>
        private void btnDigDynRange_Click(object sender, EventArgs e)
        {
            ParseDataTimer.Stop();
            try
            {
                if (SerialPort1.IsOpen == true)
                {
                    SerialPort1.Write("PG 1\r\n");
                }
                Probe1.DynRange = 1;
            }
            catch { }
            try
            {
                if (SerialPort2.IsOpen == true)
                {
                    SerialPort2.Write("PG 1\r\n");
                }
                Probe2.DynRange = 1;
            }
            catch { }
            btnDataCtrlsDynRange.BackColor = System.Drawing.Color.LightGreen;
            btnDataCntrlsLowNoise.BackColor = System.Drawing.Color.DarkTurquoise;

            btnDigLowNoise.BackColor = System.Drawing.Color.DarkTurquoise;
            btnDigDynRange.BackColor = System.Drawing.Color.LightGreen;
            ParseDataTimer.Start();
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Sends "DB 12" to each open port. A write error is shown in a message box and the other
        /// port is still tried.
        /// </summary>
        private void btnDigADCFast_Click(object sender, EventArgs e)
        {
            ParseDataTimer.Stop();
            if (SerialPort1.IsOpen == true)
            {
                try
                {
                    SerialPort1.Write("DB 12\r\n");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            if (SerialPort2.IsOpen == true)
            {
                try
                {
                    SerialPort2.Write("DB 12\r\n");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            btnDataCntrlsADCNormal.BackColor = System.Drawing.Color.DarkTurquoise;
            btnDataCntrlsADCFast.BackColor = System.Drawing.Color.LightGreen;

            btnDigADCFast.BackColor = System.Drawing.Color.LightGreen;
            btnDigADCNorm.BackColor = System.Drawing.Color.DarkTurquoise;
            ParseDataTimer.Start();
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Same as btnDigADCFast_Click with "DB 16", except ParseDataTimer is not stopped around
        /// it.
        /// </summary>
        private void btnDigADCNorm_Click(object sender, EventArgs e)
        {
            if (SerialPort1.IsOpen == true)
            {
                try
                {
                    SerialPort1.Write("DB 16\r\n");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            if (SerialPort2.IsOpen == true)
            {
                try
                {
                    SerialPort2.Write("DB 16\r\n");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            btnDataCntrlsADCNormal.BackColor = System.Drawing.Color.LightGreen;
            btnDataCntrlsADCFast.BackColor = System.Drawing.Color.DarkTurquoise;

            btnDigADCFast.BackColor = System.Drawing.Color.DarkTurquoise;
            btnDigADCNorm.BackColor = System.Drawing.Color.LightGreen;
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Counterpart of btnDigDynRange_Click: sends "PG 8" and sets DynRange 0, without stopping
        /// ParseDataTimer.
        /// </summary>
        private void btnDigLowNoise_Click(object sender, EventArgs e)
        {
            try
            {
                if (SerialPort1.IsOpen == true)
                {
                    SerialPort1.Write("PG 8\r\n");
                }
                Probe1.DynRange = 0;
            }
            catch { }
            try
            {
                if (SerialPort2.IsOpen == true)
                {
                    SerialPort2.Write("PG 8\r\n");
                }
                Probe2.DynRange = 0;
            }
            catch { }
            btnDataCtrlsDynRange.BackColor = System.Drawing.Color.DarkTurquoise;
            btnDataCntrlsLowNoise.BackColor = System.Drawing.Color.LightGreen;

            btnDigLowNoise.BackColor = System.Drawing.Color.LightGreen;
            btnDigDynRange.BackColor = System.Drawing.Color.DarkTurquoise;
            tabTopLevel.SelectTab(2);
        }

        
        /// <summary>
        /// Reads the "ADC Bits:  " field from the report that "PC" returns.
        /// </summary>
        public int GetADCBits(System.IO.Ports.SerialPort PC)
        {
            string strFromProbe = "";
            int iTries = 0;
            int iADCBits;
            PC.WriteLine("PE");
            Waitms(250);

            // Only the buffer belonging to PC is cleared; a port that is neither SerialPort1 nor
            // SerialPort2 clears none.
            if (PC == SerialPort1)
            {
                SP1Buf = "";
            }
            else if (PC == SerialPort2)
            {
                SP2Buf = "";
            }
            // Each pass replaces strFromProbe with the field cut from a single read, so the loop
            // ends on the first read that holds the whole labelled line. All 20 passes take at
            // least 5 s.
            while (strFromProbe == "" && iTries < 20)
            {
                PC.WriteLine("PC");
                Waitms(250);
                strFromProbe = ReadCOMAsync(PC);
                strFromProbe = getBetween(strFromProbe, "ADC Bits:  ", "\r");
                iTries++;
            }
            // If no field arrived, int.Parse of the empty string throws FormatException to the
            // caller.
            iADCBits = int.Parse(strFromProbe);
            Waitms(250);
            return iADCBits;
        }

        public int GetADCSamples(System.IO.Ports.SerialPort PC)
        {
            int iADCSamples = 0;
            string strFromProbe = "";
            int iTries = 0;
            PC.WriteLine("PE");
            Waitms(250);
            if (PC == SerialPort1)
            {
                SP1Buf = "";
            }
            else if (PC == SerialPort2)
            {
                SP2Buf = "";
            }
            while (strFromProbe == "" && iTries < 20)
            {
                PC.WriteLine("PC");
                Waitms(250);
                strFromProbe = ReadCOMAsync(PC);
                strFromProbe = getBetween(strFromProbe, "ADC samples:  ", "\r");
                iTries++;
            }
            try
            {
                // A parse failure leaves the initial 0 as the result.
                iADCSamples = int.Parse(strFromProbe);
            }
            catch { }
            Waitms(250);
            return iADCSamples; 
        }

        /// <summary>
        /// Reads the per-axis "Voff:  " list and returns the entry for iAxis; axes outside 0..2 use
        /// entry 0. Example: "0.1,0.2,0.3" with axis 2 gives 0.3.
        /// </summary>
        public float GetProbeOffset(System.IO.Ports.SerialPort PC, int iAxis)
        {
            float fOffset = 0;
            string strFromProbe = "";
            int iTries = 0;
            float[] values1;
            try
            {
                PC.WriteLine("PE");
                Waitms(250);
                if (PC == SerialPort1)
                {
                    SP1Buf = "";
                }
                else if (PC == SerialPort2)
                {
                    SP2Buf = "";
                }
                while (strFromProbe == "" && iTries < 20)
                {
                    PC.WriteLine("PC");
                    Waitms(250);
                    strFromProbe = ReadCOMAsync(PC);
                    strFromProbe = getBetween(strFromProbe, "Voff:  ", "\r");
                    iTries++;
                }
                // A missing field, an unparsable entry or a list too short for the axis throws
                // inside this try. fOffset then stays 0, and "RE" is still sent.
                try
                {
                    values1 = Array.ConvertAll(strFromProbe.Split(','), float.Parse);
                    switch (iAxis)
                    {
                        case 0:
                            fOffset = values1[0];
                            break;
                        case 1:
                            fOffset = values1[1];
                            break;
                        case 2:
                            fOffset = values1[2];
                            break;
                        default:
                            fOffset = values1[0];
                            break;
                    }
                }
                catch
                {
                }
                Waitms(250);
                PC.WriteLine("RE");
                Waitms(250);
            }
            catch
            { }
            // A failing serial write is caught by the outer catch, which skips "RE", and 0 is
            // returned.
            return fOffset;
        }

        /// <summary>
        /// Same flow as GetProbeOffset, taking the "mV/Vref/Oe:  " list instead.
        /// </summary>
        public float GetProbeSensitivity(System.IO.Ports.SerialPort PC, int iAxis)
        {
            float fSensitivity = 0;
            string strFromProbe = "";
            int iTries = 0;
            float[] values1;
            try
            {
                PC.WriteLine("PE");
                Waitms(250);
                if (PC == SerialPort1)
                {
                    SP1Buf = "";
                }
                else if (PC == SerialPort2)
                {
                    SP2Buf = "";
                }
                while (strFromProbe == "" && iTries < 20)
                {
                    PC.WriteLine("PC");
                    Waitms(250);
                    strFromProbe = ReadCOMAsync(PC);
                    strFromProbe = getBetween(strFromProbe, "mV/Vref/Oe:  ", "\r");
                    iTries++;
                }
                try
                {
                    values1 = Array.ConvertAll(strFromProbe.Split(','), float.Parse);
                    switch (iAxis)
                    {
                        case 0:
                            fSensitivity = values1[0];
                            break;
                        case 1:
                            fSensitivity = values1[1];
                            break;
                        case 2:
                            fSensitivity = values1[2];
                            break;
                        default:
                            fSensitivity = values1[0];
                            break;
                    }
                }
                catch
                {
                }
                Waitms(250);
                PC.WriteLine("RE");
                Waitms(250);
            }
            catch
            { }
            return fSensitivity;
        }

        /// <summary>
        /// Queries with "SR" instead of "PC" and parses a single "mV/V/Oe:  " value, not a per-axis
        /// list.
        /// </summary>
        public float GetProbeSensitivityEEPROM(System.IO.Ports.SerialPort PC)
        {
            float fSensitivity = 0;
            string strFromProbe = "";
            int iTries = 0;
            try
            {
                PC.WriteLine("PE");
                Waitms(250);
                if (PC == SerialPort1)
                {
                    SP1Buf = "";
                }
                else if (PC == SerialPort2)
                {
                    SP2Buf = "";
                }
                while (strFromProbe == "" && iTries < 20)
                {
                    PC.WriteLine("SR");
                    Waitms(250);
                    strFromProbe = ReadCOMAsync(PC);
                    strFromProbe = getBetween(strFromProbe, "mV/V/Oe:  ", "\r");
                    iTries++;
                }
                try
                {
                    fSensitivity = float.Parse(strFromProbe);
                }
                catch
                {
                }
                Waitms(250);
                PC.WriteLine("RE");
                Waitms(250);
            }
            catch
            { }
            return fSensitivity;
        }

        /// <summary>
        /// Queries with "OR" and parses the single value after "EEPROM: ", a label with one space
        /// after the colon where the report labels have two.
        /// </summary>
        public float GetProbeOffsetEEPROM(System.IO.Ports.SerialPort PC)
        {
            float fmOffset = 0;
            string strFromProbe = "";
            int iTries = 0;
            try
            {
                PC.WriteLine("PE");
                Waitms(250);
                if (PC == SerialPort1)
                {
                    SP1Buf = "";
                }
                else if (PC == SerialPort2)
                {
                    SP2Buf = "";
                }
                while (strFromProbe == "" && iTries < 20)
                {
                    PC.WriteLine("OR");
                    Waitms(250);
                    strFromProbe = ReadCOMAsync(PC);
                    strFromProbe = getBetween(strFromProbe, "EEPROM: ", "\r");
                    iTries++;
                }
                try
                {
                    fmOffset = float.Parse(strFromProbe);
                }
                catch
                {
                }
                Waitms(250);
                PC.WriteLine("RE");
                Waitms(250);
            }
            catch
            { }
            return fmOffset;
        }

        /// <summary>
        /// Sends "RE" to each open port without waiting between commands, then returns to tab 5.
        /// </summary>
        private void btnADCBitsReturn_Click(object sender, EventArgs e)
        {
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("RE");
            }
            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("RE");
            }
            tabTopLevel.SelectTab(5);
        }
    }
}
