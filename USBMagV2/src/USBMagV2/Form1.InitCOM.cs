/*
 * Sets up to two serial-connected probes and the chart controls that show their readings. InitCOM
 * goes through fixed stages: it sends "QQ", loads each probe's defaults, sends "PG", "LP 1" and
 * "NS 1", and queries each port with "PC" to choose a three-axis or single-axis layout. It then
 * starts GUITimer, sends "RC", starts ParseDataTimer, clears the chart and calls ConTrigger. In
 * every stage port 1 is handled before port 2, and each port is used only while its IsOpen is
 * true. btContinueCOM_Click runs InitCOM and then picks the component selection and the tab from
 * Probe1's type.
 */
using System;
using System.Drawing;
using System.Linq;

namespace USBMagV2
{
    public partial class Form1
    {
        private void InitCOM()
        {
            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("QQ");
                Waitms(200);
            }

            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("QQ");
                Waitms(200);
            }
            // This extra 200 ms pause runs even when neither port is open.
            Waitms(200);

            if (SerialPort1.IsOpen == true)
            {
                // Probe1 is replaced by the value GetProbeDefaults returns, so the DynRange test
                // below reads the freshly loaded defaults.
                Probe1 = GetProbeDefaults(SerialPort1, Probe1);
            }
            if (SerialPort2.IsOpen == true)
            {
                Probe2 = GetProbeDefaults(SerialPort2, Probe2);
            }

            if (SerialPort1.IsOpen == true)
            {
                // A DynRange of 1 sends "PG 1", and any other value, including 0, sends "PG 8".
                if (Probe1.DynRange == 1)
                    SerialPort1.WriteLine("PG 1");
                else
                    SerialPort1.WriteLine("PG 8");
                Waitms(500);
            }
            if (SerialPort2.IsOpen == true)
            {
                if (Probe2.DynRange == 1)
                    SerialPort2.WriteLine("PG 1");
                else
                    SerialPort2.WriteLine("PG 8");
                Waitms(500);
            }

            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("LP 1");
                Waitms(200);
            }

            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("LP 1");
                Waitms(200);
            }
            // bLPF is set to true even when no port is open and nothing was sent.
            bLPF = true;

            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("NS 1");
                Waitms(200);
            }

            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("NS 1");
                Waitms(200);
            }

            // All six checkboxes start unchecked and disabled. A closed port's channels therefore
            // stay hidden, and only the "PC" branches below turn channels back on.
            cbDispX1.Checked = false;
            cbDispX1.Enabled = false;
            cbDispY1.Checked = false;
            cbDispY1.Enabled = false;
            cbDispZ1.Checked = false;
            cbDispZ1.Enabled = false;
            cbDispX2.Checked = false;
            cbDispX2.Enabled = false;
            cbDispY2.Checked = false;
            cbDispY2.Enabled = false;
            cbDispZ2.Checked = false;
            cbDispZ2.Enabled = false;
            // The legends are reset on every call because the single-axis branches below rename
            // series 0 or 3 to "default1" or "default2". Without the reset, a later three-axis
            // probe would keep that name.
            DataCntrlsChart.Series[0].LegendText = "X1";
            chChartOnly.Series[0].LegendText = "X1";

            DataCntrlsChart.Series[1].LegendText = "Y1";
            chChartOnly.Series[1].LegendText = "Y1";

            DataCntrlsChart.Series[2].LegendText = "Z1";
            chChartOnly.Series[2].LegendText = "Z1";

            DataCntrlsChart.Series[3].LegendText = "X2";
            chChartOnly.Series[3].LegendText = "X2";

            DataCntrlsChart.Series[4].LegendText = "Y2";
            chChartOnly.Series[4].LegendText = "Y2";

            DataCntrlsChart.Series[5].LegendText = "Z2";
            chChartOnly.Series[5].LegendText = "Z2";

            btnDigBinEnc.BackColor = Color.DarkTurquoise;

            if (SerialPort1.IsOpen == true)
            {
                SerialPort1.WriteLine("PC");
                Waitms(500);
                
                // The reply only has to contain "MDTUSBMAG3D" somewhere. When it does, the probe
                // becomes type 3 with X, Y and Z shown. Any other reply, including an empty one,
                // gives type 1 with only X shown.
                if (ReadCOMAsync(SerialPort1).Contains("MDTUSBMAG3D") == true)
                {
                    cbDispX1.Checked = true;
                    cbDispX1.Enabled = true;
                    cbDispY1.Checked = true;
                    cbDispY1.Enabled = true;
                    cbDispZ1.Checked = true;
                    cbDispZ1.Enabled = true;
                    Probe1.type = 3;
                } 
                else
                {
                    cbDispX1.Checked = true;
                    cbDispX1.Enabled = true;
                    cbDispY1.Checked = false;
                    cbDispY1.Enabled = false;
                    cbDispZ1.Checked = false;
                    cbDispZ1.Enabled = false;
                    DataCntrlsChart.Series[0].LegendText = "default1";
                    chChartOnly.Series[0].LegendText = "default1";
                    Probe1.type = 1;
                }
            }

            if (SerialPort2.IsOpen == true)
            {
                SerialPort2.WriteLine("PC");
                Waitms(500);

                // Port 2 follows the same test as port 1, but its renamed legend is series 3.
                if (ReadCOMAsync(SerialPort2).Contains("MDTUSBMAG3D") == true)
                {
                    cbDispX2.Checked = true;
                    cbDispX2.Enabled = true;
                    cbDispY2.Checked = true;
                    cbDispY2.Enabled = true;
                    cbDispZ2.Checked = true;
                    cbDispZ2.Enabled = true;
                    Probe2.type = 3;
                } 
                else
                {
                    cbDispX2.Checked = true;
                    cbDispX2.Enabled = true;
                    cbDispY2.Checked = false;
                    cbDispY2.Enabled = false;
                    cbDispZ2.Checked = false;
                    cbDispZ2.Enabled = false;
                    DataCntrlsChart.Series[3].LegendText = "default2";
                    chChartOnly.Series[3].LegendText = "default2";
                    Probe2.type = 1;
                }
            }
            // SelectChartSeries is called only after every checkbox has reached its final state
            // for this run.
            SelectChartSeries();

            // GUIProbe is set to Probe1 even when only port 2 is open.
            GUIProbe = Probe1;
            GUITimer.Enabled = true;
            GUITimer.Start();
            ConfigGUI();

            // Any exception thrown while writing "RC" is swallowed, so the parse timer and the
            // chart reset below still run.
            try
            {
                Waitms(5);
                if (SerialPort1.IsOpen == true)
                {
                    SerialPort1.WriteLine("RC");
                }
                Waitms(5);
                if (SerialPort2.IsOpen == true)
                {
                    SerialPort2.WriteLine("RC");
                }
            }
            catch
            {
            }

            // ParseDataTimer starts only after the "RC" writes have been attempted.
            ParseDataTimer.Enabled = true;
            ParseDataTimer.Start();

            Waitms(100);
            ClearChart();
            Waitms(100);

            ConTrigger();
        }
        #region btContinueCOM_Click
        /// <summary>
        /// InitCOM runs synchronously on the click, so the "Initializing" text stays on the button
        /// until it returns. Only Probe1's type picks the selection: type 3 gives index 4, and any
        /// other type gives index 0. Afterwards the third tab (index 2) is shown and t2shift is
        /// reset to 0.
        /// </summary>
        private void btContinueCOM_Click(object sender, System.EventArgs e)
        {
            btContinueCOM.Text = GetResourceString("Initializing");
            InitCOM();
            if (Probe1.type == 3)
            {
                cboDataCntrlsSelComp.SelectedIndex = 4;
            }
            else
            {
                cboDataCntrlsSelComp.SelectedIndex = 0;
            }
            tabTopLevel.SelectTab(2);
            btContinueCOM.Text = GetResourceString("Continue");
            t2shift = 0;
        }
        #endregion
    }
}
