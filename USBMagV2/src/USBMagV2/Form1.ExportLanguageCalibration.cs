/*
 * Exports the probe data buffers to a comma-separated text file, switches the interface between
 * English and Chinese text, and runs the field calibration screen. The export copies the shared
 * Probe1/Probe2 time and field lists into local lists of equal length, then writes one table with
 * relative times. A language change sets lng, and SetCntlText then pulls nearly every caption
 * through GetResourceString. Calibration starts with btnCalStart_Click, which configures the open
 * ports and swaps GUITimer for CalTimer. Each CalTimer tick parses the selected probe, plots new
 * points and recomputes offset and slope, until btnCalStop_Click or btnCalReturn_Click restarts
 * GUITimer.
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
    public partial class Form1 : Form
    {
        /// <summary>
        /// Handles the export button. The button shows a wait state, the shared probe lists are
        /// copied, and the file dialog is shown. On OK, one of three layouts is written, depending
        /// on which probes have data. The cleanup and the switch to tab 2 run whether the dialog
        /// was accepted or cancelled.
        /// </summary>
        private void btnFileExport_Click(object sender, EventArgs e)
        {
            // Declarations
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            // The filter offers text files first and all files second.
            saveFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            saveFileDialog1.RestoreDirectory = true;
            // The button caption and colour act as the busy indicator until the cleanup at the end
            // restores them.
            btnFileExport.Text = GetResourceString("Please_Wait");
            btnFileExport.BackColor = Color.Yellow;
            int i;
            StringBuilder DataString = new StringBuilder();
            // The A lists hold probe 1 and the B lists hold probe 2. They are filled in step, so
            // index i of a time list and of each field list describe the same sample.
            ArrayList Axdata = new ArrayList();
            ArrayList Aydata = new ArrayList();
            ArrayList Azdata = new ArrayList();
            ArrayList Atime = new ArrayList();
            ArrayList Bxdata = new ArrayList();
            ArrayList Bydata = new ArrayList();
            ArrayList Bzdata = new ArrayList();
            ArrayList Btime = new ArrayList();

            // Copy Arraylist Data to export to local copy
            if (Probe1Times.Count > 0)
            {
                // The copy layout depends on whether Probe1FieldY holds any entries. With none,
                // only time and X are copied; otherwise time, X, Y and Z are copied.
                if (Probe1FieldY.Count < 1) // Probe's Axis count lists will be the same as Time
                {
                    for (i = 0; i < Probe1Times.Count; i++)
                    {

                        // copy Arraylists /values 
                        try
                        {
                            // Indexing past the end of a shorter source list throws, which leaves
                            // the local lists one entry apart; the catch trims whichever list got
                            // the extra entry. Example: with 5 times and 4 X values, at i = 4
                            // Atime gets its fifth entry, Axdata throws, and Atime is trimmed back
                            // to 4.
                            Atime.Add(Probe1Times[i]);
                            Axdata.Add(Probe1FieldX[i]);
                        }
                        catch // handle if too Arraylists are different lengths
                        {
                            if (Atime.Count > Axdata.Count) { Atime.RemoveAt(Atime.Count - 1); }
                            if (Axdata.Count > Atime.Count) { Axdata.RemoveAt(Axdata.Count - 1); }
                        }
                    }
                }
                else // Probe1FieldY.Count >= 1 -> Probe has 3 axis
                {
                    // The loop runs to Probe1Times.Count, but every index past the shortest source
                    // list fails and is trimmed the same way. Nothing is added after that point,
                    // so all four lists end at the shortest source length.
                    for (i = 0; i < Probe1Times.Count; i++)
                    {

                        // copy Arraylists /values 
                        try
                        {
                            Atime.Add(Probe1Times[i]);
                            Axdata.Add(Probe1FieldX[i]);
                            Aydata.Add(Probe1FieldY[i]);
                            Azdata.Add(Probe1FieldZ[i]);
                        }
                        catch // handle if too Arraylists are different lengths
                        {
                            // The checks run in order, and each one sees the trims made before it.
                            // Example: if Z is shortest, Atime, Axdata and Aydata each got one
                            // entry Azdata did not. Atime is trimmed first; Axdata and Aydata are
                            // then longer than the trimmed Atime and are trimmed too; Azdata is
                            // left as is.
                            if (Atime.Count > Axdata.Count || Atime.Count > Aydata.Count || Atime.Count > Azdata.Count)
                            { Atime.RemoveAt(Atime.Count - 1); }
                            if (Axdata.Count > Atime.Count || Axdata.Count > Aydata.Count || Axdata.Count > Azdata.Count)
                            { Axdata.RemoveAt(Axdata.Count - 1); }
                            if (Aydata.Count > Atime.Count || Aydata.Count > Axdata.Count || Aydata.Count > Azdata.Count)
                            { Aydata.RemoveAt(Aydata.Count - 1); }
                            if (Azdata.Count > Atime.Count || Azdata.Count > Aydata.Count || Azdata.Count > Axdata.Count)
                            { Azdata.RemoveAt(Azdata.Count - 1); }
                        }
                    }
                } // else
            }

            // Probe 2 is copied into the B lists by the same rules, again chosen by whether
            // Probe2FieldY has entries.
            if (Probe2Times.Count > 0)
            {
                if (Probe2FieldY.Count < 1) // Probe's Axis count lists will be the same as Time
                {
                    for (i = 0; i < Probe2Times.Count; i++)
                    {

                        // copy Arraylists /values 
                        try
                        {
                            Btime.Add(Probe2Times[i]);
                            Bxdata.Add(Probe2FieldX[i]);
                        }
                        catch // handle if too Arraylists are different lengths
                        {
                            if (Btime.Count > Bxdata.Count) { Btime.RemoveAt(Btime.Count - 1); }
                            if (Bxdata.Count > Btime.Count) { Bxdata.RemoveAt(Bxdata.Count - 1); }
                        }
                    }
                }
                else // Probe2FieldY.Count >= 1 -> Probe has 3 axis
                {
                    for (i = 0; i < Probe2Times.Count; i++)
                    {
                        try
                        {
                            Btime.Add(Probe2Times[i]);
                            Bxdata.Add(Probe2FieldX[i]);
                            Bydata.Add(Probe2FieldY[i]);
                            Bzdata.Add(Probe2FieldZ[i]);
                        }
                        catch // handle if too Arraylists are different lengths
                        {
                            // Uses the same order as the probe 1 catch: each list that is longer
                            // than any other loses its last entry, so all four end equal.
                            if (Btime.Count > Bxdata.Count || Btime.Count > Bydata.Count || Btime.Count > Bzdata.Count)
                            { Btime.RemoveAt(Btime.Count - 1); }
                            if (Bxdata.Count > Btime.Count || Bxdata.Count > Bydata.Count || Bxdata.Count > Bzdata.Count)
                            { Bxdata.RemoveAt(Bxdata.Count - 1); }
                            if (Bydata.Count > Btime.Count || Bydata.Count > Bxdata.Count || Bydata.Count > Bzdata.Count)
                            { Bydata.RemoveAt(Bydata.Count - 1); }
                            if (Bzdata.Count > Btime.Count || Bzdata.Count > Bydata.Count || Bzdata.Count > Bxdata.Count)
                            { Bzdata.RemoveAt(Bzdata.Count - 1); }
                        } // catch
                    }
                } // else

            }

            // Find time series with longest time 
            int PntsMax = Atime.Count;
            int Apnts = Atime.Count;
            int Bpnts = Btime.Count;
            // PntsMax ends as the larger of the two counts and sets how many rows are written.
            // Apnts stays the probe 1 count and Bpnts the probe 2 count. Example: 120 probe 1
            // points and 300 probe 2 points give 300 rows, and rows 120 to 299 carry blanks for
            // probe 1.
            if (Bpnts > Apnts) { PntsMax = Bpnts; }

            // Add header line with program name, version, time and date 
            string dateTime = DateTime.Now.ToString("_dd-MM-yyyy_HH:mm:ss");
            // The header line is strProdName, then "_V", strProdVersion and the local time in the
            // "_dd-MM-yyyy_HH:mm:ss" pattern. It is built before the dialog opens, so on cancel it
            // is discarded with the rest of the builder.
            DataString.Append(strProdName + "_V" + strProdVersion + dateTime + "\r\n");


            // Cancelling the dialog skips all writing, but the cleanup below still runs.
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // When neither probe has points, nothing is written, not even the header line,
                // even though the dialog returned OK.
                if (PntsMax > 0)
                {
                    // The bar tracks the row loop of whichever branch below runs.
                    pbarFileExport.Visible = true;
                    // The bar value runs from 0 to PntsMax - 1, so it stays within Maximum.
                    pbarFileExport.Maximum = PntsMax;
                    pbarFileExport.Value = 0;

                    // The three branches below exclude each other: both probes, probe 1 only, or
                    // probe 2 only.
                    if (Apnts > 0 && Bpnts > 0)
                    {
                        // time series w/ more than 0 counts and encode header
                        try
                        {
                            // SelProbeString is given the one-axis and the three-axis column
                            // names. The probe 1 part has no line break because the probe 2 part,
                            // which begins with a comma, completes the same header row.
                            DataString.Append(SelProbeString(Probe1.type, "t1,B1x", "t1,B1x,B1y,B1z"));
                            DataString.Append(SelProbeString(Probe2.type, ",t2,B2x\r\n", ",t2,B2x,B2y,B2z\r\n"));

                            // Writes one row per index up to the longer series. A probe whose
                            // series has ended contributes empty columns, so the probe 2 columns
                            // stay aligned under their header.
                            for (i = 0; i < PntsMax; i++)
                            {
                                pbarFileExport.Value = i;
                                // Marks where the row starts, so a failed row can be cut back out
                                // of the builder by resetting Length.
                                int iRowStart = DataString.Length;

                                // Probe1
                                try
                                {
                                    if (i < Apnts)
                                    {
                                        // Times are written relative to that probe's first sample,
                                        // so each time column starts at 0. Example: stamps 12.5
                                        // and 13.0 give 0 and 0.5. The (float) cast unboxes, so an
                                        // element that is not a boxed float throws and the catch
                                        // drops the row. A filled probe 1 part ends with a comma
                                        // that separates it from probe 2.
                                        DataString.Append((((float)Atime[i]) - ((float)Atime[0])).ToString() + "," + Axdata[i].ToString() + ",");
                                        // Y and Z are written only when Probe1.type is 3. Aydata
                                        // and Azdata must then hold index i, or the catch drops
                                        // the row.
                                        if (Probe1.type == 3) { DataString.Append(Aydata[i].ToString() + "," + Azdata[i].ToString() + ","); }
                                    }
                                    else
                                    {
                                        // This filler stands in for an ended probe 1 series. Each
                                        // option has one comma per probe 1 column (two or four),
                                        // covering the values plus the separator a filled part
                                        // ends with.
                                        DataString.Append(SelProbeString(Probe1.type, ",,", " ,,,,"));
                                    }

                                    // Probe2
                                    if (i < Bpnts)
                                    {
                                        // The probe 2 part has no trailing comma because it ends
                                        // the row.
                                        DataString.Append((((float)Btime[i]) - ((float)Btime[0])).ToString() + "," + Bxdata[i].ToString());
                                        if (Probe2.type == 3) { DataString.Append("," + Bydata[i].ToString() + "," + Bzdata[i].ToString()); }

                                    }
                                    else
                                    {
                                        // This filler stands in for an ended probe 2 series. It
                                        // has one comma fewer than the column count: two columns
                                        // give one comma, four give three.
                                        DataString.Append(SelProbeString(Probe2.type, ",", ",,,"));
                                    }

                                    // next line
                                    DataString.Append("\r\n");
                                }
                                catch
                                {
                                    // End of Data DataString: a row cut short is dropped whole
                                    DataString.Length = iRowStart;
                                }
                            }

                            // write to disk
                            try
                            {
                                // The second argument replaces an existing file, whose overwrite the
                                // dialog has confirmed. WriteLine also adds one more line break after
                                // the last row.
                                using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false, Encoding.UTF8, 1024 * 64))
                                {
                                    // The whole table is held in memory and written in one call. A
                                    // failure here, such as the file being open elsewhere, only
                                    // posts a message through SetText.
                                    sw.WriteLine(DataString.ToString());
                                }
                            }
                            catch
                            {
                                // Handle file in use, other files
                                SetText("Error writing datalog file" + "\r\n");
                            }
                        }
                        catch
                        {
                            // Reached when something fails outside the row catch, such as building
                            // the header. The file is then not written.
                            SetText("Error logging data" + "\r\n");
                        }
                    } // if Apnts & Bpnts > 0

                    // Only A data series exist -> save now
                    if (Apnts > 0 && Bpnts < 1)
                    {
                        // In the probe-1-only layout, the header carries its own line break and
                        // rows have no trailing comma, because no probe 2 columns follow.
                        DataString.Append(SelProbeString(Probe1.type, "t1,B1x\r\n", "t1,B1x,B1y,B1z\r\n"));

                        for (i = 0; i < Apnts; i++)
                        {
                            // The progress bar maximum is PntsMax, which equals Apnts here, so the
                            // last value set is Apnts - 1.
                            pbarFileExport.Value = i;
                            int iRowStart = DataString.Length;
                            try
                            {
                                // Uses the same relative-time rule as the combined layout: each
                                // time minus Atime[0].
                                DataString.Append((((float)Atime[i]) - ((float)Atime[0])).ToString() + "," + Axdata[i].ToString());
                                if (Probe1.type == 3) { DataString.Append("," + Aydata[i].ToString() + "," + Azdata[i].ToString()); }
                                DataString.Append("\r\n");
                            }
                            catch
                            {
                                // End of Data DataString: a row cut short is dropped whole
                                DataString.Length = iRowStart;
                            }
                        }

                        // Write to Disk
                        try
                        {
                            // This is the same write as the combined layout and replaces any
                            // existing file.
                            using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false, Encoding.UTF8, 1024 * 64))
                            {
                                sw.WriteLine(DataString.ToString());
                            }
                        }
                        catch
                        {
                            // Handle file in use, other files
                            SetText("Error writing datalog file" + "\r\n");
                        }
                    } //Apnts

                    if (Apnts < 1 && Bpnts > 0)
                    {
                        // The probe-2-only layout mirrors the probe-1-only branch, using t2 and B2
                        // column names.
                        DataString.Append(SelProbeString(Probe2.type, "t2,B2x\r\n", "t2,B2x,B2y,B2z\r\n"));
                        for (i = 0; i < Bpnts; i++)
                        {
                            pbarFileExport.Value = i;
                            int iRowStart = DataString.Length;
                            try
                            {
                                // Times are relative to Btime[0], and Y and Z follow only when
                                // Probe2.type is 3.
                                DataString.Append((((float)Btime[i]) - ((float)Btime[0])).ToString() + "," + Bxdata[i].ToString());
                                if (Probe2.type == 3) { DataString.Append("," + Bydata[i].ToString() + "," + Bzdata[i].ToString()); }
                                DataString.Append("\r\n");
                            }
                            catch
                            {
                                // End of Data DataString: a row cut short is dropped whole
                                DataString.Length = iRowStart;
                            }
                        }

                        // Write Data Series B to Disk
                        try
                        {
                            using (StreamWriter sw = new StreamWriter(saveFileDialog1.FileName, false, Encoding.UTF8, 1024 * 64))
                            {
                                sw.WriteLine(DataString.ToString());
                            }
                        }
                        catch
                        {
                            // Handle file in use, other files
                            SetText("Error writing datalog file" + "\r\n");
                        }
                    }// Apnts < 1 && Bpnts > 0   
                } // A & B time series >= 1
            }// Export if ShowDialog() = Ok  File Dialog result

            // Clean up Export Routine

            DataString.Clear();

            // Empties the local copies. The shared Probe1/Probe2 lists are only read by the export
            // and are left unchanged.
            if (Axdata.Count > 0) { Axdata.Clear(); }
            if (Aydata.Count > 0) { Aydata.Clear(); }
            if (Azdata.Count > 0) { Azdata.Clear(); }
            if (Atime.Count > 0) { Atime.Clear(); }

            if (Bxdata.Count > 0) { Bxdata.Clear(); }
            if (Bydata.Count > 0) { Bydata.Clear(); }
            if (Bzdata.Count > 0) { Bzdata.Clear(); }
            if (Btime.Count > 0) { Btime.Clear(); }

            // Caption and colour return to their idle state, and the progress bar is hidden and
            // reset, ending the busy state set at the start.
            btnFileExport.Text = GetResourceString("Export_Chart_Data");
            btnFileExport.BackColor = Color.DarkTurquoise;
            pbarFileExport.Visible = false;
            pbarFileExport.Value = 0;

            // Exit to Controls Mode
            tabTopLevel.SelectTab(2);
        }

        /// <summary>
        /// Maps the checkbox to a language code: checked gives "zh", unchecked gives "en".
        /// </summary>
        private void cbChinese_CheckedChanged(object sender, EventArgs e)
        {
            // Select/Unselect from CheckBox to change languages and change text
            if (cbChinese.Checked) { lng = "zh"; }
            else { lng = "en"; }

            // bCntrlTxtValid stays false while SetCntlText rewrites the captions, and SetCntlText
            // sets it back to true as its last step.
            bCntrlTxtValid = false;

            SetCntlText();
        }

        /// <summary>
        /// Looks up a caption by key for the current lng. "zh" reads the USBMagV3.Resource.zh set,
        /// and every other value, including "en", reads USBMagV3.Resource.en. A new ResourceManager
        /// is created on each call. GetString returns null for a key the set does not contain, and
        /// that null is passed back to the caller.
        /// </summary>
        public string GetResourceString(String search)
        {
            string strReturn;

            switch (lng)
            {
                case "en":
                default:  // English
                    strReturn = new System.Resources.ResourceManager("USBMagV3.Resource.en", typeof(Form1).Assembly).GetString(search);
                    break;

                case "zh":  // Chinese
                    strReturn = new System.Resources.ResourceManager("USBMagV3.Resource.zh", typeof(Form1).Assembly).GetString(search);
                    break;
            }//switch

            return strReturn;
        }   //GetResourceString

        /// <summary>
        /// Rewrites the captions, chart axis titles, form title and logos for the language in lng.
        /// Most texts come from GetResourceString; a few are fixed text chosen in code.
        /// </summary>
        public void SetCntlText()
        {
            // Set all text to language chosen (english/chinese) 
            // called after any language changed or at end of Form1 constructor
            // to set up defaults

            Bitmap bm;

            // The checkbox caption is fixed text chosen here, not a resource lookup. Any lng value
            // other than "zh" takes the English branch.
            switch (lng)
            {
                case "en":  // English
                default:
                    cbChinese.Text = "中文";
                    break;

                case "zh":  // Chinese
                    cbChinese.Text = "Chinese";
                    break;
            }


            // Set text to language selected
            if (bSmoothData) { DataCntrlMeter.txtBotLeft = "PP On"; }
            else { DataCntrlMeter.txtBotLeft = "PP Off"; }

            // The meter's bottom-left text set above is fixed English chosen only by bSmoothData,
            // whatever lng is.
            btnFileExport.Text = GetResourceString("Export_Chart_Data");
            btFileExit.Text = GetResourceString("Exit_Program");
            btnFileDataLog.Text = GetResourceString("Data_Logger");
            btnMainFileInitProbe.Text = GetResourceString("Initialize_Probe");

            // Data Control Display Controls
            lblDataCntrlsReadBuffer.Text = GetResourceString("Read_Buffer");
            lblCOMPortStatus.Text = GetResourceString("COM_Port_Status");
            btnDataCntrlsCal.Text = GetResourceString("Calibrate_to_Field");
            btnDataCntrlsRelOff.Text = GetResourceString("Relative_Offset");
            btnDataCntrlsManTrig.Text = GetResourceString("Manual_Trigger");
            btnDataCntrlsConTrig.Text = GetResourceString("Continuous");
            btnDataCtrlsDynRange.Text = GetResourceString("Dynamic_Range");
            btnDataCntrlsLowNoise.Text = GetResourceString("Low_Noise");
            btnDataCntrlsADCFast.Text = GetResourceString("ADC_Fast");
            btnDataCntrlsADCNormal.Text = GetResourceString("ADC_Normal");
            btnDataCntrolsAutoScaleOn.Text = GetResourceString("Autoscale_On");
            btnDataCntrolsAutoScaleOnce.Text = GetResourceString("Autoscale_Once");
            btnDataCntrolsAutoScaleOff.Text = GetResourceString("Autoscale_Off");
            btnClrChart.Text = GetResourceString("Clear_Chart");

            // The pause button caption follows bPaused: a language change shows Resume while
            // paused and Pause otherwise.
            if (bPaused) { btnDataCntrlsPause.Text = GetResourceString("Resume"); }
            else { btnDataCntrlsPause.Text = GetResourceString("Pause"); }

            btnDataCntrolsExit.Text = GetResourceString("Exit_Program");
            lblDataCntrlsHi.Text = GetResourceString("H");
            lblDataCntrlsLow.Text = GetResourceString("L");

            // COM Abort
            btCOMAbort.Text = GetResourceString("Exit_Program");
            btContinueCOM.Text = GetResourceString("Continue");

            // Config COM Controls
            lblComTab.Text = GetResourceString("Config_COM");
            btOptimizePorts.Text = GetResourceString("Optimize_Ports");
            lblCCReadBuffer.Text = GetResourceString("Read_Buffer");
            lblComSelPort1.Text = GetResourceString("Select_Port_1");
            lblComSelPort2.Text = GetResourceString("Select_Port_2");
            btnOpen1.Text = GetResourceString("Open_Port");
            btnOpen2.Text = GetResourceString("Open_Port");
            btnClose1.Text = GetResourceString("Close_Port");
            btnClose2.Text = GetResourceString("Close_Port");
            lblPortStatus.Text = GetResourceString("Port_Status");
            cbFilterPorts.Text = GetResourceString("Filter_COM_Ports");

            lblBitsSet1.Text = GetResourceString("Probe1_Bits");
            lblBitsSet2.Text = GetResourceString("Probe2_Bits");
            btnBitsSet1.Text = GetResourceString("Set");
            btnBitsSet2.Text = GetResourceString("Set");
            btnADCBitsReturn.Text = GetResourceString("Return");

            lblSamples1.Text = GetResourceString("Probe1_Samples");
            lblSamples2.Text = GetResourceString("Probe2_Samples");
            btnSamples1.Text = GetResourceString("Set");
            btnSamples2.Text = GetResourceString("Set");
            btnSamplesReturn.Text = GetResourceString("Return");

            btnConTabCOM.Text = GetResourceString("Configure_COM");
            btnConAnalogGauge.Text = GetResourceString("Configure_Analog_Gauges");
            btnConCharts.Text = GetResourceString("Configure_Charts");
            btnConReturn.Text = GetResourceString("Return");

            // Control  Gauge and Chart Display
            btnViewDataControls.Text = GetResourceString("Data_and_Controls");
            btnChartOnly.Text = GetResourceString("Chart_Display");
            btnAnGaugeOnlyDisplay.Text = GetResourceString("Analog_Gauge_Display");
            btnDigitalDisplay.Text = GetResourceString("Digital_Meter_Display");

            // Calibrate Control
            lblCalReadBuffer.Text = GetResourceString("Read_Buffer");
            lblCalSelProbe.Text = GetResourceString("Select_Probe");
            lblCalSelComp.Text = GetResourceString("Select_Axis");
            cbCalSlope.Text = GetResourceString("Calibrate_Slope");
            cbCalOffset.Text = GetResourceString("Calibrate_Offset");

            lblCalField.Text = GetResourceString("Cal_Field_Oersted");
            lblCalNegV.Text = GetResourceString("Most_Neg_Voltage");
            lblCalPosV.Text = GetResourceString("Most_Pos_Voltage");
            lblCalOffset.Text = GetResourceString("Offset_Voltage");
            btnCalSetSensor.Text = GetResourceString("Set_Sensor_Only");
            btnCalEEPROM.Text = GetResourceString("Save_In_EEPROM");
            btnCalResetChart.Text = GetResourceString("Reset_Chart");
            btnCalReturn.Text = GetResourceString("Return");
            btnCalStart.Text = GetResourceString("Calibrate_Selected");
            btnCalStop.Text = GetResourceString("Stop");
            btnCalPolarity.Text = GetResourceString("Invert_Polarity");

            // Sensor Parameters Control
            lblSensorProbe.Text = GetResourceString("Select_Probe_and_Axis");
            lblSensorFirmware.Text = GetResourceString("Firmware");
            lblSensorID.Text = GetResourceString("Sensor_ID");
            lblSensorCal.Text = GetResourceString("Calibration");
            lblSensorLin.Text = GetResourceString("Linearization");
            lblSensorADC.Text = GetResourceString("ADC_Settings");
            txtSenCalCalValidLED.Text = GetResourceString("EEPROM_Valid");
            txtSenCalLinValidLED.Text = GetResourceString("EEPROM_Valid");
            lblSensorSens.Text = GetResourceString("Sensitivity_mV_V_Oe");
            lblSensorOffset.Text = GetResourceString("Offset_V");
            lblSensorSamples.Text = GetResourceString("Number_of_Samples");
            lblSensorNumBits.Text = GetResourceString("Number_of_Bits");
            lblSensorVRef.Text = GetResourceString("Reference_V");
            btnSenCalReturn.Text = GetResourceString("Return");
            btnSenCalCoefGo.Text = GetResourceString("Go");
            btnSenDispCalCoeff.Text = GetResourceString("Display_Calibration_Coefficients");

            // Command Line Control
            lblCLPort.Text = GetResourceString("Select_COM_Port");
            lblCLSend.Text = GetResourceString("Write_Buffer");
            lblCLRcv.Text = GetResourceString("Read_Buffer");
            btnCLSend.Text = GetResourceString("Send");
            cboCLImportScript.Text = GetResourceString("Import_Script");
            btnCLExport.Text = GetResourceString("Export_Rcv");
            btnCLClrRcv.Text = GetResourceString("Clear_Rcv");
            btnCLReturn.Text = GetResourceString("Return");

            // Digitizer Control
            btnDigReturn.Text = GetResourceString("Return");
            btnDigDynRange.Text = GetResourceString("Dynamic_Range");
            btnDigLowNoise.Text = GetResourceString("Low_Noise");
            btnDigADCFast.Text = GetResourceString("ADC_Fast");
            btnDigADCNorm.Text = GetResourceString("ADC_Normal");
            btnDigADCSamples.Text = GetResourceString("Set_ADC_Samples");
            btnDigCommLine.Text = GetResourceString("Command_Line");
            btnDigDisableLPF.Text = GetResourceString("Disable_LPF");
            btnDigEnableLPF.Text = GetResourceString("Enable_LPF");
            btnDigSetADCBits.Text = GetResourceString("Set_ADC_Bits");
            btnDigitizerGetSampFreq.Text = GetResourceString("SAMP_FREQ");
            btnDigBinEnc.Text = GetResourceString("BINARY_ENCODE");

            // Analog Gauge Display Control
            btnAGageSetChartMax.Text = GetResourceString("Set_to_Chart_Maximum");
            btnAnGaugeDefault.Text = GetResourceString("Analog_Gauge_Default");
            btnAnGaugeForce.Text = GetResourceString("Analog_Gauge_Force_Range");

            // Chart Display Control
            if (lng == "en") { lblDataCntrlsMagField.Text = "Magnetic Field (Oe)"; }
            else { lblDataCntrlsMagField.Text = GetResourceString("Magnetic_Field_Oe"); }


            // For "en", the magnetic field label above is fixed text; only other languages read
            // the Magnetic_Field_Oe resource.
            btnChartAutoscaleOn.Text = GetResourceString("Autoscale_On");
            btnChartAutoscaleOnce.Text = GetResourceString("Autoscale_Once");
            btnChartAutoscaleOff.Text = GetResourceString("Autoscale_Off");
            lblChartDataPts.Text = GetResourceString("Data_Points");
            btnChartClearChart.Text = GetResourceString("Clear_Chart");
            btnChartRollingBuffer.Text = GetResourceString("Rolling_Buffer");
            btnChartFillBuffStop.Text = GetResourceString("Fill_Buffer_Stop");
            btnChartSmoothData.Text = GetResourceString("Smooth_Data");
            btnChartReturn.Text = GetResourceString("Return");

            // Digital Magnetic Meter Field
            btnDM1Stats.Text = GetResourceString("Statistics");
            lblDM1Avg.Text = GetResourceString("Average");
            lblDM1Max.Text = GetResourceString("Maximum");
            lblDM1Min.Text = GetResourceString("Minimum");
            lblDM1RMS.Text = GetResourceString("RMS");
            lblDM1StDev.Text = GetResourceString("Std_Dev");
            lblDM1dt.Text = GetResourceString("Time");

            // Manual Senstivity Control 
            lblManSenSelect.Text = GetResourceString("Select_Probe_and_Axis");
            btManSenUpdate.Text = GetResourceString("Update");
            lblManSenPresent.Text = GetResourceString("Present_Sensitivity");
            lblManSenDesired.Text = GetResourceString("Desired_Sensitivity");
            btnManSenSet.Text = GetResourceString("Set");
            btnManSenReturn.Text = GetResourceString("Return");

            // Manual Offset Control
            lblManOffsetProbeAxis.Text = GetResourceString("Select_Probe_and_Axis");
            lblManOffsetDesired.Text = GetResourceString("Desired_Offset");
            lblManOffsetPresent.Text = GetResourceString("Present_Offset");
            btnManOffsetUpdate.Text = GetResourceString("Update");
            btnManOffsetReturn.Text = GetResourceString("Return");
            btnManOffsetSet.Text = GetResourceString("Set");

            // Auto Offset Control
            lblAOSelectAxis.Text = GetResourceString("Select_Axis");
            lblAOSelProbe.Text = GetResourceString("Select_Probe");
            btnAutoOffset.Text = GetResourceString("Automatic_Offset");
            btnAORemoveOffset.Text = GetResourceString("Remove_Offset");
            btnAOReturn.Text = GetResourceString("Return");

            // Sensor Dialog Setup
            btnSenAutoOffset.Text = GetResourceString("Automatic_Offset");
            btnSenManualOffset.Text = GetResourceString("Manual_Offset");
            btnManualSensitivity.Text = GetResourceString("Manual_Sensitivity");
            btnSenReturn.Text = GetResourceString("Return");
            btnCalToField.Text = GetResourceString("Calibrate_to_Field");

            btnSenACDC.Text = GetResourceString("AC_Magnetic_Measurement");
            btnSenReadDelay.Text = GetResourceString("Read_Delay_ms");
            btnSenCoupleAC.Text = GetResourceString("AC_Coupling");

            // About Control
            btnAboutReturn.Text = GetResourceString("Return");
            txtAbout.Text = GetResourceString("About_Desc");
            btnHelpSerialCmds.Text = GetResourceString("BTN_HELP_SERIAL_CMDS");

            // Read Delay Control
            btnSenReadDelayReturn.Text = GetResourceString("Return");
            lblProbe1Delay.Text = GetResourceString("P1_Delay_ms");
            lblProbe2Delay.Text = GetResourceString("P2_Delay_ms");
            btnSetProbe1Delay.Text = GetResourceString("Set");
            btnSetProbe2Delay.Text = GetResourceString("Set");

            // Couple AC Control
            btnCoupleACReturn.Text = GetResourceString("Return");
            lblCoupleACP1.Text = GetResourceString("P1");
            lblCoupleACP2.Text = GetResourceString("P2");
            btnCoupleACSetAC1.Text = GetResourceString("AC_Coupling");
            btnCoupleACSetAC2.Text = GetResourceString("AC_Coupling");
            btnCoupleACSetDC1.Text = GetResourceString("DC_Coupling");
            btnCoupleACSetDC2.Text = GetResourceString("DC_Coupling");

            // Form Title
            this.Text = GetResourceString("CytaVio_Technology_USB_Magnetometer") + " V" + strProdVersion;

            // Menu Bars Top
            btn_MenuFile.Text = GetResourceString("File");
            // The form title set above appends " V" and strProdVersion to the looked-up product
            // name, the same version used in the export header.
            btnCOM.Text = GetResourceString("Configure");
            btnDigitizer.Text = GetResourceString("Digitizer");
            btnAbout.Text = GetResourceString("About");
            btnSensor.Text = GetResourceString("Sensor");
            btnView.Text = GetResourceString("View");

            // Set Probe Delays to Zero if not defined 
            if (!IsAllDigits(txtProbe1Delay.Text)) { txtProbe1Delay.Text = "0"; }
            // Both delay boxes, this one and txtProbe1Delay above, are reset to "0" whenever
            // IsAllDigits rejects their text. This check runs on every call, so a language change
            // also normalizes them.
            if (!IsAllDigits(txtProbe2Delay.Text)) { txtProbe2Delay.Text = "0"; }

            // Set Texts
            DataCntrlsChart.ChartAreas[0].AxisX.Title = GetResourceString("Time_s");

            // The Y axis title depends on iSetProbeAC: 0 selects Magnetic_Field_Oe and any other
            // value selects Magnetic_Field_Oe_AC. The chart-only view makes the same choice below.
            if (iSetProbeAC == 0) { DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe"); }
            else { DataCntrlsChart.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe_AC"); }

            // The X title is copied from the main chart instead of being looked up again, so both
            // charts show the same text.
            chChartOnly.ChartAreas[0].AxisX.Title = DataCntrlsChart.ChartAreas[0].AxisX.Title;

            if (iSetProbeAC == 0) { chChartOnly.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe"); }
            else { chChartOnly.ChartAreas[0].AxisY.Title = GetResourceString("Magnetic_Field_Oe_AC"); }

            // Set Logo
            bm = GetLogo(lng);

            // When GetLogo returns null, every picture box keeps its previous image.
            if (bm != null)
            {
                pbDataCntrolsLogo.Image = bm;
                pbFileLogo.Image = bm;
                pbCOMLogo.Image = bm;
                pbCalLogo.Image = bm;
                pbSensorLogo.Image = bm;
                pbDigitizerLogo.Image = bm;
                pbAnalogGaugeLogo.Image = bm;
                pbChartLogo.Image = bm;
                pbViewLogo.Image = bm;
                pbAnalogGauge1Logo.Image = bm;
                pbDigMeter1Logo.Image = bm;
                pbAboutLogo.Image = bm;
                pbSenLogo.Image = bm;
                pbReadDelayLogo.Image = bm;

                pbConTabLogo.Image = bm;
                pbManOffsetLogo.Image = bm;
                pbSamplesLogo.Image = bm;
                pbBitsLogo.Image = bm;
                pbCommandLineLogo.Image = bm;
                pbAOLogo.Image = bm;
                pbManSenLogo.Image = bm;
                pbCoupleACLogo.Image = bm;
            }

            // Set last, so the flag turns true only after every text above has been assigned.
            bCntrlTxtValid = true;
        }   // SetCntlText()
        /// <summary>
        /// Leaves the calibration screen. CalTimer is stopped before the chart is cleared, "RC" is
        /// sent to each open port, tab 2 is shown and GUITimer resumes, reversing the timer swap
        /// made in btnCalStart_Click.
        /// </summary>
        private void btnCalReturn_Click(object sender, EventArgs e)
        {
            // Stop the Calibration Loop
            CalTimer.Stop();
            CalTimer.Enabled = false;
            bCalMode = false;
            ClearChart();
            if (SerialPort1.IsOpen) { SerialPort1.WriteLine("RC"); }
            if (SerialPort2.IsOpen) { SerialPort2.WriteLine("RC"); }
            tabTopLevel.SelectTab(2);
            GUITimer.Start();
        }

        /// <summary>
        /// Runs on each CalTimer interval during calibration. It parses new data for the chosen
        /// probe and axis, plots only the new points, and refreshes the minimum, maximum, offset
        /// and slope boxes from all of Vraw.
        /// </summary>
        private void CalTimer_Tick(object sender, EventArgs e)
        {
            int i;
            float fmax = -1000000F;
            float fmin = 1000000F;
            float ftemp, foffset, fslope;

            // Calibration timer ticks events         
            switch (cboCalSelProbe.SelectedIndex)
            {
                // Index 0, index 1 and any unlisted index read probe 1 through Cal1_parse. Nothing
                // is parsed while the matching port is closed.
                case 0:
                case 1:
                default:
                    if (SerialPort1.IsOpen)
                    {
                        // A three-axis probe passes the selected axis index; every other probe
                        // type passes 0.
                        if (Probe1.type == 3)
                        {
                            // 3-axis probe 
                            Cal1_parse(cboCalSelComp.SelectedIndex);
                        }
                        else
                        {
                            Cal1_parse(0);
                        }

                    }
                    break;

                case 2:
                    if (SerialPort2.IsOpen)
                    {
                        if (Probe2.type == 3)
                        {
                            // 3-axis probe
                            Cal2_parse(cboCalSelComp.SelectedIndex);
                        }
                        else
                        {
                            Cal2_parse(0);
                        }

                    }
                    break;
            }//switch

            // add data to chart only if new
            i = CalChart.Series[0].Points.Count;
            // Starting at the current point count means only samples not yet on the chart are
            // plotted. Example: with 10 points plotted and 13 entries in Vraw, indices 10, 11 and
            // 12 are added. DataPt must hold at least as many entries as Vraw, since both are read
            // at the same index.
            while (CalChart.Series[0].Points.Count < Vraw.Count)
            {
                CalChart.Series[0].Points.AddXY(DataPt[i], Vraw[i]);
                i++;
            }

            // Update Calculations
            try
            {
                // Scans all of Vraw on every tick. The starting values of plus and minus 1000000
                // are replaced by the first sample.
                for (i = 0; i < Vraw.Count; i++)
                {
                    ftemp = (float)Vraw[i];
                    if (fmin > ftemp) { fmin = ftemp; }
                    if (fmax < ftemp) { fmax = ftemp; }
                }
                txtCalNegV.Text = fmin.ToString("F6");
                txtCalPosV.Text = fmax.ToString("F6");
                // The offset is the midpoint of the extremes. The slope is the span divided by the
                // field in txtCalField, times 500. Example: max 2.5, min 0.5 and field 10 give
                // offset 1.5 and slope 2.0 / 10 * 500 = 100. A non-numeric field text makes
                // float.Parse throw, and the catch leaves the offset and slope boxes as they were.
                foffset = (fmax + fmin) / 2;
                fslope = (fmax - fmin) / float.Parse(txtCalField.Text) * 500;
                txtCalOffset.Text = foffset.ToString("F6");
                txtCalSlope.Text = fslope.ToString("F6");

            }
            catch
            {
                // do not crash if no data recieved for stats calc
            }

        }//CalTimer_Tick

        /// <summary>
        /// Starts calibration. It locks probe and axis selection and the other calibration buttons
        /// so the choice can't change during a run. It then sends setup commands to each open port,
        /// clears the chart and serial text buffers, and hands the screen from GUITimer to
        /// CalTimer.
        /// </summary>
        private void btnCalStart_Click(object sender, EventArgs e)
        {
            // Set object states and controls
            bCalMode = true;
            btnCalStart.Enabled = false;
            btnCalStop.Enabled = true;
            cboCalSelProbe.Enabled = false;
            cboCalSelComp.Enabled = false;
            btnCalSetSensor.Enabled = false;
            btnCalEEPROM.Enabled = false;
            btnCalReturn.Enabled = false;

            if (SerialPort1.IsOpen) 
            { 
                // "AB 0" is sent to every open port. Only port 1 gets the 100 ms pause and the
                // btnDigBinEnc colour change.
                SerialPort1.WriteLine("AB 0");
                Waitms(100);
                btnDigBinEnc.BackColor = Color.DarkTurquoise;

            }
            if (SerialPort2.IsOpen) { SerialPort2.WriteLine("AB 0"); }

            // Clear Chart and prep for new data
            CalChart.Titles.Clear();
            CalChart.Titles.Add(GetResourceString("Calibration_of") + cboCalSelProbe.Text + "  " + cboCalSelComp.Text);
            // Only the chart points are cleared here. Vraw and DataPt keep earlier samples, so the
            // first tick re-plots them from index 0; btnCalResetChart_Click empties all three.
            CalChart.Series[0].Points.Clear();
            SP1Buf = "";
            SP2Buf = "";

            // Initialize Probes and Start Data Collection 
            txtCalReadBuffer.Text = "Calibrating ";

            // Uses the same probe mapping as CalTimer_Tick: index 2 is probe 2, and everything
            // else is probe 1.
            switch (cboCalSelProbe.SelectedIndex)
            {
                case 0:
                case 1:
                default:
                    txtCalReadBuffer.Text += "Probe1\r\n";
                    break;

                case 2:
                    txtCalReadBuffer.Text += "Probe2\r\n";
                    break;
            }

            if (SerialPort1.IsOpen)
            {
                // Each open port gets the same four commands in this order, each followed by a 200
                // ms Waitms, whichever probe is selected for calibration.
                SerialPort1.WriteLine("PE");
                Waitms(200);
                SerialPort1.WriteLine("NS 1");
                Waitms(200);
                SerialPort1.WriteLine("RE");  // raw data
                Waitms(200);
                SerialPort1.WriteLine("VC");  // clear buffer
                Waitms(200);
            }
            if (SerialPort2.IsOpen)
            {
                SerialPort2.WriteLine("PE");
                Waitms(200);
                SerialPort2.WriteLine("NS 1");
                Waitms(200);
                SerialPort2.WriteLine("RE");  // raw data
                Waitms(200);
                SerialPort2.WriteLine("VC");  // clear buffer
                Waitms(200);
            }
            // GUITimer is stopped before CalTimer starts, so the two timers never run together
            // during calibration.
            GUITimer.Stop();
            CalTimer.Start();
        }

        /// <summary>
        /// Ends a calibration run. CalTimer stops, the controls locked by btnCalStart_Click are
        /// re-enabled and GUITimer restarts. Vraw, DataPt and the chart are kept, so the last
        /// results stay on screen until reset.
        /// </summary>
        private void btnCalStop_Click(object sender, EventArgs e)
        {
            // Stop Calibration
            CalTimer.Stop();
            bCalMode = false;
            btnCalStart.Enabled = true;
            btnCalStop.Enabled = false;
            cboCalSelProbe.Enabled = true;
            cboCalSelComp.Enabled = true;
            btnCalSetSensor.Enabled = true;
            btnCalEEPROM.Enabled = true;
            btnCalReturn.Enabled = true;
            GUITimer.Start();

            // Stop Data Gathering Routine and Read Last Char in Buffer
            switch (cboCalSelProbe.SelectedIndex)
            {
                case 0:
                case 1:
                default:
                    txtCalReadBuffer.Text = "Probe 1";
                    // "PE" is also the first command sent when calibration starts.
                    // After the 200 ms pause, any bytes still waiting on the port are read and
                    // discarded along with the buffered text. Only the selected probe's port is
                    // handled, and only when it is open.
                    if (SerialPort1.IsOpen)
                    {
                        SerialPort1.WriteLine("PE");  // stop data gather
                        Waitms(200);
                        SerialPort1.ReadExisting();  // clear remaining buffer
                    }
                    SP1Buf = "";
                    break;

                case 2:
                    txtCalReadBuffer.Text = "Probe 2";
                    if (SerialPort2.IsOpen)
                    {
                        SerialPort2.WriteLine("PE");  // stop data gather
                        Waitms(200);
                        SerialPort2.ReadExisting();  // clear remaining buffer
                    }
                    SP2Buf = "";
                    break;
            }//switch

            // Cal Ctrl
            txtCalReadBuffer.Text += " calibration data acquired.\r\n";
            txtCalReadBuffer.Text += "Write probe or begin new calibration.";
        }//btnCalStop_Click


        /// <summary>
        /// Empties the chart points, Vraw and DataPt together. This keeps the plotted count equal
        /// to the data count that CalTimer_Tick uses as its start index. Clearing only Vraw would
        /// stop plotting until Vraw grew past the old point count; clearing only the chart would
        /// re-plot every stored sample.
        /// </summary>
        private void btnCalResetChart_Click(object sender, EventArgs e)
        {
            //Clear Data set and the chart for new calibration
            CalChart.Series[0].Points.Clear();
            Vraw.Clear();
            DataPt.Clear();
            SP1Buf = "";
            SP2Buf = "";
        }//btnCalResetChart_Click

    }// public partial class Form1  
}// USBMagV2


// end program
