/*
 * Handles the data-controls page of the main form. Buttons there set the chart's Y-axis scaling,
 * send text commands to whichever of the two serial ports is open, switch between manual and
 * continuous triggering, and apply or remove a relative offset; the rest of the file lays out the
 * gauges and digital meters. Each mode group keeps its paired buttons on two pages in step by
 * painting the active one LightGreen and the others DarkTurquoise, and the relative-offset
 * button's color is itself the toggle state. Commands go to SerialPort1 and SerialPort2
 * independently, each guarded by IsOpen, with blocking Waitms pauses between steps. Shared state
 * includes bManTrigger and tman for triggering, GUIProbe for the gauge range, and the chart's
 * first ChartArea, whose Y2 limits are copied from AxisY whenever fixed limits are applied.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;
using    System.Resources;
using System.Windows.Forms.DataVisualization.Charting;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace USBMagV2
{
	public partial class Form1 : System.Windows.Forms.Form
	{
		/// <summary>
		/// Freezes the Y axes at their present limits. GetYAxisMax and GetYAxisMin recalculate
		/// first, so if autoscale was on, the limits it last computed become the fixed range.
		/// </summary>
		private void AutoScaleOff()
		{
			bAutoScaleChart = false;
			ChartArea area = DataCntrlsChart.ChartAreas[0];
			area.AxisY.Maximum = GetYAxisMax();
			// AxisY2 is copied from AxisY rather than computed, so both axes always show the same
			// range after this call.
			area.AxisY2.Maximum = area.AxisY.Maximum;
			area.AxisY.Minimum = GetYAxisMin();
			area.AxisY2.Minimum = area.AxisY.Minimum;
			btnDataCntrolsAutoScaleOff.BackColor = Color.LightGreen;
			btnDataCntrolsAutoScaleOn.BackColor = Color.DarkTurquoise;
			btnDataCntrolsAutoScaleOnce.BackColor = Color.DarkTurquoise;
			btnChartAutoscaleOff.BackColor = Color.LightGreen;
			btnChartAutoscaleOn.BackColor = Color.DarkTurquoise;
			btnChartAutoscaleOnce.BackColor = Color.DarkTurquoise;
		}

		private void btnDataCntrolsAutoScaleOff_Click(object sender, EventArgs e)
		{
			AutoScaleOff();
			tabTopLevel.SelectTab(2);
		}

		private void btnChartAutoscaleOff_Click(object sender, EventArgs e)
		{
			AutoScaleOff();
			tabTopLevel.SelectTab(2);
		}

		/// <summary>
		/// Setting the limits to NaN hands them back to the charting library's automatic scaling,
		/// and RecalculateAxesScale applies that immediately rather than on the next paint.
		/// </summary>
		private void AutoScaleOn()
		{
			ChartArea area = DataCntrlsChart.ChartAreas[0];
			area.AxisY.Maximum = double.NaN;
			area.AxisY2.Maximum = double.NaN;
			area.AxisY.Minimum = double.NaN;
			area.AxisY2.Minimum = double.NaN;
			area.RecalculateAxesScale();
			btnDataCntrolsAutoScaleOff.BackColor = Color.DarkTurquoise;
			btnDataCntrolsAutoScaleOn.BackColor = Color.LightGreen;
			btnDataCntrolsAutoScaleOnce.BackColor = Color.DarkTurquoise;
			btnChartAutoscaleOff.BackColor = Color.DarkTurquoise;
			btnChartAutoscaleOn.BackColor = Color.LightGreen;
			btnChartAutoscaleOnce.BackColor = Color.DarkTurquoise;
		}

		private void btnDataCntrolsAutoScaleOn_Click(object sender, EventArgs e)
		{
			AutoScaleOn();
			tabTopLevel.SelectTab(2);
		}

		private void btnChartAutoscaleOn_Click(object sender, EventArgs e)
		{
			AutoScaleOn();
			tabTopLevel.SelectTab(2);
		}

		/// <summary>
		/// Lets the chart rescale once to the data now plotted, then pins the result. Only AxisY is
		/// released here; AxisY2 is overwritten from AxisY afterwards, so it ends up matching
		/// anyway.
		/// </summary>
		private void AutoScaleOnce()
		{
			ChartArea area = DataCntrlsChart.ChartAreas[0];
			area.AxisY.Maximum = double.NaN;
			area.AxisY.Minimum = double.NaN;
			area.RecalculateAxesScale();
			// Waitms(100) runs between the automatic recalculation and reading the limits back;
			// GetYAxisMax then recalculates again before returning the value.
			Waitms(100);
			area.AxisY.Maximum = GetYAxisMax();
			area.AxisY2.Maximum = area.AxisY.Maximum;
			area.AxisY.Minimum = GetYAxisMin();
			area.AxisY2.Minimum = area.AxisY.Minimum;
			btnDataCntrolsAutoScaleOff.BackColor = Color.DarkTurquoise;
			btnDataCntrolsAutoScaleOn.BackColor = Color.DarkTurquoise;
			btnDataCntrolsAutoScaleOnce.BackColor = Color.LightGreen;
			btnChartAutoscaleOff.BackColor = Color.DarkTurquoise;
			btnChartAutoscaleOn.BackColor = Color.DarkTurquoise;
			btnChartAutoscaleOnce.BackColor = Color.LightGreen;
		}

		private void btnDataCntrolsAutoScaleOnce_Click(object sender, EventArgs e)
		{
			AutoScaleOnce();
			tabTopLevel.SelectTab(2);
		}

		private void btnChartAutoscaleOnce_Click(object sender, EventArgs e)
		{
			AutoScaleOnce();
			tabTopLevel.SelectTab(2);
		}

		/// <summary>
		/// RecalculateAxesScale runs before the read so the returned value reflects the current
		/// data when the axis is automatic; when the axis is fixed it simply returns the fixed
		/// value.
		/// </summary>
		public double GetYAxisMax()
		{
			DataCntrlsChart.ChartAreas[0].RecalculateAxesScale();
			return DataCntrlsChart.ChartAreas[0].AxisY.Maximum;
		}

		public double GetYAxisMin()
		{
			DataCntrlsChart.ChartAreas[0].RecalculateAxesScale();
			return DataCntrlsChart.ChartAreas[0].AxisY.Minimum;
		}

		/// <summary>
		/// Both ADC buttons set the same timer intervals and differ only in the command text, DB 12
		/// here and DB 16 in the normal handler. A failed write on one port shows a message box and
		/// does not stop the other port from being tried.
		/// </summary>
		private void btnDataCntrlsADCFast_Click(object sender, EventArgs e)
		{
			GUITimer.Interval = 100;
			ParseDataTimer.Interval = 35;
			if (SerialPort1.IsOpen)
			{
				try
				{
					SerialPort1.Write("DB 12\r\n");
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			if (SerialPort2.IsOpen)
			{
				try
				{
					SerialPort2.Write("DB 12\r\n");
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			// The button pair on this page and the pair on the digital page are painted together
			// so both show the same active choice.
			btnDataCntrlsADCNormal.BackColor = Color.DarkTurquoise;
			btnDataCntrlsADCFast.BackColor = Color.LightGreen;
			btnDigADCFast.BackColor = Color.LightGreen;
			btnDigADCNorm.BackColor = Color.DarkTurquoise;
		}

		private void btnDataCntrlsADCNormal_Click(object sender, EventArgs e)
		{
			GUITimer.Interval = 100;
			ParseDataTimer.Interval = 35;
			if (SerialPort1.IsOpen)
			{
				try
				{
					SerialPort1.Write("DB 16\r\n");
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			if (SerialPort2.IsOpen)
			{
				try
				{
					SerialPort2.Write("DB 16\r\n");
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, "Message", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
			btnDataCntrlsADCNormal.BackColor = Color.LightGreen;
			btnDataCntrlsADCFast.BackColor = Color.DarkTurquoise;
			btnDigADCNorm.BackColor = Color.LightGreen;
			btnDigADCFast.BackColor = Color.DarkTurquoise;
		}

		/// <summary>
		/// Sends PG 1 and records DynRange = 1 on each probe object. The empty catch swallows write
		/// errors, so a failure on port 1 does not skip port 2. DynRange is set even when the port
		/// is closed, but not when the write throws, because the assignment comes after it.
		/// </summary>
		private void btnDataCtrlsDynRange_Click(object sender, EventArgs e)
		{
			try
			{
				if (SerialPort1.IsOpen)
				{
					SerialPort1.Write("PG 1\r\n");
				}
				Probe1.DynRange = 1;
			}
			catch
			{
			}
			try
			{
				if (SerialPort2.IsOpen)
				{
					SerialPort2.Write("PG 1\r\n");
				}
				Probe2.DynRange = 1;
			}
			catch
			{
			}
			btnDataCtrlsDynRange.BackColor = Color.LightGreen;
			btnDataCntrlsLowNoise.BackColor = Color.DarkTurquoise;
			btnDigDynRange.BackColor = Color.LightGreen;
			btnDigLowNoise.BackColor = Color.DarkTurquoise;
		}

		/// <summary>
		/// Mirror of the dynamic-range handler: sends PG 8 and records DynRange = 0 for each probe.
		/// </summary>
		private void btnDataCntrlsLowNoise_Click(object sender, EventArgs e)
		{
			try
			{
				if (SerialPort1.IsOpen)
				{
					SerialPort1.Write("PG 8\r\n");
				}
				Probe1.DynRange = 0;
			}
			catch
			{
			}
			try
			{
				if (SerialPort2.IsOpen)
				{
					SerialPort2.Write("PG 8\r\n");
				}
				Probe2.DynRange = 0;
			}
			catch
			{
			}
			btnDataCtrlsDynRange.BackColor = Color.DarkTurquoise;
			btnDataCntrlsLowNoise.BackColor = Color.LightGreen;
			btnDigDynRange.BackColor = Color.DarkTurquoise;
			btnDigLowNoise.BackColor = Color.LightGreen;
		}

		/// <summary>
		/// The first press (bManTrigger false) starts a fresh manual run: it clears the chart,
		/// resets tman to 0 and sends AB 0. Every later press only advances tman by one. Each press
		/// then sends RM.
		/// </summary>
		private void btnDataCntrlsManTrig_Click(object sender, EventArgs e)
		{
			if (!bManTrigger)
			{
				ClearChart();
				tman = 0f;
				if (SerialPort1.IsOpen)
				{
					// WriteLine ends the command with the port's NewLine setting, unlike the
					// explicit \r\n used with Write elsewhere in this file.
					SerialPort1.WriteLine("AB 0");
					Waitms(100);
					btnDigBinEnc.BackColor = Color.DarkTurquoise;
				}
				if (SerialPort2.IsOpen)
				{
					SerialPort2.WriteLine("AB 0");
				}
			}
			else
			{
				tman++;
			}
			try
			{
				if (SerialPort1.IsOpen)
				{
					SerialPort1.Write("RM\r\n");
					Waitms(50);
					// On the first press only, anything already received is read and thrown away
					// and SP1Buf is emptied. This way the new manual run does not start with data
					// left over from continuous mode.
					if (!bManTrigger)
					{
						SerialPort1.ReadExisting();
						Waitms(50);
						SP1Buf = "";
					}
				}
			}
			catch
			{
			}
			try
			{
				if (SerialPort2.IsOpen)
				{
					SerialPort2.Write("RM\r\n");
					Waitms(50);
					if (!bManTrigger)
					{
						SerialPort2.ReadExisting();
						Waitms(50);
						SP2Buf = "";
					}
				}
			}
			catch
			{
			}
			// Set only after both ports are handled, so the first-press branches above see the old
			// value for both ports.
			bManTrigger = true;
			btnDataCntrlsManTrig.BackColor = Color.Yellow;
			btnDataCntrlsConTrig.BackColor = Color.DarkTurquoise;
		}

		/// <summary>
		/// Returns to continuous mode: it clears bManTrigger and tman first, sends RC to each open
		/// port, waits 100 ms and only then clears the chart.
		/// </summary>
		private void ConTrigger()
		{
			bManTrigger = false;
			tman = 0f;
			Waitms(50);
			try
			{
				if (SerialPort1.IsOpen)
				{
					SerialPort1.WriteLine("RC");
				}
			}
			catch
			{
			}
			try
			{
				if (SerialPort2.IsOpen)
				{
					SerialPort2.WriteLine("RC");
				}
			}
			catch
			{
			}
			Waitms(100);
			ClearChart();
			btnDataCntrlsManTrig.BackColor = Color.DarkTurquoise;
			btnDataCntrlsConTrig.BackColor = Color.LightGreen;
		}

		private void btnDataCntrlsConTrig_Click(object sender, EventArgs e)
		{
			ConTrigger();
		}

		/// <summary>
		/// Resets both selectors to their first entry, switches to tab 3 and sets bCalMode. It then
		/// sends PE to each open port with a 500 ms wait after each, and finally empties the Vraw
		/// and DataPt collections.
		/// </summary>
		private void btnDataCntrlsCal_Click(object sender, EventArgs e)
		{
			cboCalSelProbe.SelectedIndex = 0;
			cboDataCntrlsSelComp.SelectedIndex = 0;
			txtCalReadBuffer.Text = "";
			tabTopLevel.SelectTab(3);
			bCalMode = true;
			if (SerialPort1.IsOpen)
			{
				SerialPort1.WriteLine("PE");
				Waitms(500);
			}
			if (SerialPort2.IsOpen)
			{
				SerialPort2.WriteLine("PE");
				Waitms(500);
			}
			Vraw.Clear();
			DataPt.Clear();
		}

		/// <summary>
		/// Toggles the relative offset. The button's current color decides the command:
		/// DarkTurquoise sends RS and turns the button green, any other color sends RO and turns it
		/// turquoise. The sample count is dropped to 1 around the command and then restored. The
		/// whole sequence blocks the UI thread, for at least 2.4 s when neither port needs its
		/// count changed.
		/// </summary>
		private void btnDataCntrlsRelOff_Click(object sender, EventArgs e)
		{
			// Both counts default to 1, so a closed port never takes the drop-and-restore branches
			// below.
			int samples1 = 1;
			int samples2 = 1;
			string reply = "";
			int attempt = 0;
			string offsetCommand;

			if (SerialPort1.IsOpen)
			{
				SerialPort1.WriteLine("PE");
			}
			if (SerialPort2.IsOpen)
			{
				SerialPort2.WriteLine("PE");
			}
			Waitms(200);
			txtDataCntrlsReadBuffer.Clear();
			txtDataCntrlsReadBuffer.Text = "setting offset, please wait.\r\n";

			// The toggle flips even if neither port is open, since it depends only on the color.
			if (btnDataCntrlsRelOff.BackColor == Color.DarkTurquoise)
			{
				btnDataCntrlsRelOff.BackColor = Color.LightGreen;
				offsetCommand = "RS";
			}
			else
			{
				btnDataCntrlsRelOff.BackColor = Color.DarkTurquoise;
				offsetCommand = "RO";
			}

			if (SerialPort1.IsOpen)
			{
				SerialPort1.WriteLine("PE");
				Waitms(200);
			}
			if (SerialPort2.IsOpen)
			{
				SerialPort2.WriteLine("PE");
				Waitms(200);
			}
			if (SerialPort1.IsOpen)
			{
				samples1 = GetADCSamples(SerialPort1);
			}
			if (SerialPort2.IsOpen)
			{
				samples2 = GetADCSamples(SerialPort2);
			}

			// Offset is taken with single ADC samples
			if (SerialPort1.IsOpen && samples1 > 1)
			{
				// Sends NS 1 every 200 ms until the reply contains "ADC Samples: 1", giving up
				// after 20 tries (about 4 s). If it gives up, the sequence carries on regardless.
				for (attempt = 0; !reply.Contains("ADC Samples: 1") && attempt < 20; attempt++)
				{
					SerialPort1.WriteLine("NS 1");
					Waitms(200);
					reply = SerialPort1.ReadExisting();
				}
			}
			if (SerialPort2.IsOpen && samples2 > 1)
			{
				// Cleared because reply may still hold the matching text from port 1's loop, which
				// would end port 2's loop before any command is sent.
				reply = "";
				for (attempt = 0; !reply.Contains("ADC Samples: 1") && attempt < 20; attempt++)
				{
					SerialPort2.WriteLine("NS 1");
					Waitms(200);
					reply = SerialPort2.ReadExisting();
				}
			}

			if (SerialPort1.IsOpen)
			{
				SerialPort1.WriteLine(offsetCommand);
			}
			if (SerialPort2.IsOpen)
			{
				SerialPort2.WriteLine(offsetCommand);
			}
			// The offset command gets a fixed 2 s before the original sample count is sent back,
			// for example NS 4 if GetADCSamples returned 4.
			Waitms(2000);

			if (SerialPort1.IsOpen && samples1 > 1)
			{
				SerialPort1.WriteLine("NS " + samples1.ToString());
				Waitms(200);
			}
			if (SerialPort2.IsOpen && samples2 > 1)
			{
				SerialPort2.WriteLine("NS " + samples2.ToString());
				Waitms(200);
			}
			if (SerialPort1.IsOpen)
			{
				SerialPort1.WriteLine("RE");
			}
			if (SerialPort2.IsOpen)
			{
				SerialPort2.WriteLine("RE");
			}
			Waitms(200);

			txtDataCntrlsReadBuffer.Clear();
			txtDataCntrlsReadBuffer.Text = GetResourceString("Offset_Applied") + "\r\n";
		}

		/// <summary>
		/// Sizes the gauge from its picture box, then corrects for extreme aspect ratios and
		/// applies fixed styling before initGauge rebuilds it. For non-negative sizes at most one
		/// correction branch runs, because width &gt; 2 × height and height &gt; 0.65 × width
		/// cannot both hold.
		/// </summary>
		private void DataCntrlsGaugeResize()
		{
			DataCntrlsGauge.bDrawGaugeHousing = false;
			DataCntrlsGauge.bmpWidth = pbDataCntrlsGauge.Width;
			DataCntrlsGauge.bmpHeight = pbDataCntrlsGauge.Height;
			DataCntrlsGauge.GaugeWidth = DataCntrlsGauge.bmpWidth;
			DataCntrlsGauge.GaugeHeight = DataCntrlsGauge.bmpHeight;
			DataCntrlsGauge.NeedleCntr.X = DataCntrlsGauge.bmpWidth / 2;
			// The needle pivot sits 85% of the way down the bitmap, near the bottom of the dial.
			DataCntrlsGauge.NeedleCntr.Y = DataCntrlsGauge.bmpHeight * 85 / 100;
			DataCntrlsGauge.DialWidth = DataCntrlsGauge.bmpWidth * 90 / 100;
			DataCntrlsGauge.DialHeight = DataCntrlsGauge.bmpHeight * 75 / 100;
			DataCntrlsGauge.ScaleArcRadius = DataCntrlsGauge.DialHeight * 80 / 100;
			DataCntrlsGauge.NeedleLen = DataCntrlsGauge.ScaleArcRadius + 20;

			// Box too wide: limit width to twice the height
			if (pbDataCntrlsGauge.Width > 2 * pbDataCntrlsGauge.Height)
			{
				DataCntrlsGauge.bmpWidth = 2 * pbDataCntrlsGauge.Height;
				DataCntrlsGauge.bmpHeight = pbDataCntrlsGauge.Height;
				DataCntrlsGauge.GaugeHeight = DataCntrlsGauge.bmpHeight;
				DataCntrlsGauge.DialWidth = DataCntrlsGauge.bmpWidth * 90 / 100;
				DataCntrlsGauge.ScaleArcRadius = DataCntrlsGauge.DialHeight * 75 / 100;
				DataCntrlsGauge.NeedleLen = DataCntrlsGauge.ScaleArcRadius + 20;
				DataCntrlsGauge.NeedleCntr.X = DataCntrlsGauge.bmpWidth / 2;
			}
			// Box too tall: limit height to 65% of the width
			if (pbDataCntrlsGauge.Height > pbDataCntrlsGauge.Width * 0.65)
			{
				DataCntrlsGauge.bmpWidth = pbDataCntrlsGauge.Width;
				DataCntrlsGauge.bmpHeight = pbDataCntrlsGauge.Width * 65 / 100;
				DataCntrlsGauge.GaugeWidth = DataCntrlsGauge.bmpWidth;
				DataCntrlsGauge.GaugeHeight = DataCntrlsGauge.bmpHeight;
				DataCntrlsGauge.DialHeight = DataCntrlsGauge.bmpHeight * 75 / 100;
				DataCntrlsGauge.NeedleCntr.Y = DataCntrlsGauge.bmpHeight * 85 / 100;
				DataCntrlsGauge.ScaleArcRadius = DataCntrlsGauge.DialWidth / 2 * 85 / 100;
				DataCntrlsGauge.NeedleLen = DataCntrlsGauge.ScaleArcRadius + 20;
			}

			DataCntrlsGauge.LabelFontName = "Arial";
			DataCntrlsGauge.LabelFontSize = 12f;
			DataCntrlsGauge.LabelFormatString = "G";
			// The scale arc starts at -80 degrees and sweeps 160, so it ends at +80, symmetric
			// about the vertical.
			DataCntrlsGauge.ScaleArcMinAngle = -80f;
			DataCntrlsGauge.ScaleArcSweepAng = 160f;
			DataCntrlsGauge.MajTickNum = 11;
			DataCntrlsGauge.MidTickNum = 2;
			DataCntrlsGauge.MinTickNum = 4;
			DataCntrlsGauge.MajTickThick = 2f;
			DataCntrlsGauge.MidTickThick = 2f;
			DataCntrlsGauge.MinTickThick = 1f;
			DataCntrlsGauge.initGauge();
		}

		/// <summary>
		/// Same layout rules as the data-controls gauge, but the styling is set first. This order
		/// matters because NeedleLen adds the label font size (18) to the radius, so the size must
		/// already be set when the geometry is computed.
		/// </summary>
		private void AnalogGauge1Resize()
		{
			AnalogGauge1.bDrawGaugeHousing = false;
			AnalogGauge1.LabelFontName = "Arial";
			AnalogGauge1.LabelFontSize = 18f;
			AnalogGauge1.LabelFormatString = "G";
			AnalogGauge1.ScaleArcMinAngle = -80f;
			AnalogGauge1.ScaleArcSweepAng = 160f;
			AnalogGauge1.MajTickNum = 11;
			AnalogGauge1.MidTickNum = 2;
			AnalogGauge1.MinTickNum = 4;
			AnalogGauge1.MajTickThick = 2f;
			AnalogGauge1.MidTickThick = 2f;
			AnalogGauge1.MinTickThick = 1f;

			AnalogGauge1.bmpWidth = pbAnalogGauge1.Width;
			AnalogGauge1.bmpHeight = pbAnalogGauge1.Height;
			AnalogGauge1.GaugeWidth = AnalogGauge1.bmpWidth;
			AnalogGauge1.GaugeHeight = AnalogGauge1.bmpHeight;
			AnalogGauge1.NeedleCntr.X = AnalogGauge1.bmpWidth / 2;
			AnalogGauge1.NeedleCntr.Y = AnalogGauge1.bmpHeight * 85 / 100;
			AnalogGauge1.DialWidth = AnalogGauge1.bmpWidth * 90 / 100;
			AnalogGauge1.DialHeight = AnalogGauge1.bmpHeight * 75 / 100;
			AnalogGauge1.ScaleArcRadius = AnalogGauge1.DialHeight * 80 / 100;
			AnalogGauge1.NeedleLen = AnalogGauge1.ScaleArcRadius + (int)AnalogGauge1.LabelFontSize + 20;

			if (pbAnalogGauge1.Width > 2 * pbAnalogGauge1.Height)
			{
				AnalogGauge1.bmpWidth = 2 * pbAnalogGauge1.Height;
				AnalogGauge1.bmpHeight = pbAnalogGauge1.Height;
				AnalogGauge1.GaugeHeight = AnalogGauge1.bmpHeight;
				AnalogGauge1.DialWidth = AnalogGauge1.bmpWidth * 90 / 100;
				AnalogGauge1.ScaleArcRadius = AnalogGauge1.DialHeight * 75 / 100;
				AnalogGauge1.NeedleLen = AnalogGauge1.ScaleArcRadius + (int)AnalogGauge1.LabelFontSize + 20;
				AnalogGauge1.NeedleCntr.X = AnalogGauge1.bmpWidth / 2;
			}
			if (pbAnalogGauge1.Height > pbAnalogGauge1.Width * 0.65)
			{
				AnalogGauge1.bmpWidth = pbAnalogGauge1.Width;
				AnalogGauge1.bmpHeight = pbAnalogGauge1.Width * 65 / 100;
				AnalogGauge1.GaugeWidth = AnalogGauge1.bmpWidth;
				AnalogGauge1.GaugeHeight = AnalogGauge1.bmpHeight;
				AnalogGauge1.DialHeight = AnalogGauge1.bmpHeight * 75 / 100;
				AnalogGauge1.NeedleCntr.Y = AnalogGauge1.bmpHeight * 85 / 100;
				AnalogGauge1.ScaleArcRadius = AnalogGauge1.DialWidth / 2 * 85 / 100;
				AnalogGauge1.NeedleLen = AnalogGauge1.ScaleArcRadius + (int)AnalogGauge1.LabelFontSize + 20;
			}
			AnalogGauge1.initGauge();
		}

		private void pbDataCntrlsGauge_Resize(object sender, EventArgs e)
		{
			// The gauge is only laid out again while tab 2 is showing; resizes on other tabs are
			// ignored.
			if (tabTopLevel.SelectedIndex == 2)
			{
				DataCntrlsGaugeResize();
			}
		}

		private void pbAnalogGauge1_Resize(object sender, EventArgs e)
		{
			// Relayout happens only when tab 15 is selected.
			if (tabTopLevel.SelectedIndex == 15)
			{
				AnalogGauge1Resize();
			}
		}

		/// <summary>
		/// initMeter is called after the new bitmap size is set. The corner captions are then
		/// refreshed from the probe and component selectors.
		/// </summary>
		private void DataCntrlsMeterResize()
		{
			DataCntrlMeter.bmpHeight = pbDataCntrlsDigMeter.Height;
			DataCntrlMeter.bmpWidth = pbDataCntrlsDigMeter.Width;
			DataCntrlMeter.initMeter();
			DataCntrlMeter.txtTopLeft = cboDataCntrlsSelProbe.Text;
			DataCntrlMeter.txtTopRight = cboDataCntrlsSelComp.Text;
		}

		private void AnG1DigMeterResize()
		{
			AnG1DigMeter.bmpHeight = pbAnG1DigMeter.Height;
			AnG1DigMeter.bmpWidth = pbAnG1DigMeter.Width;
			AnG1DigMeter.initMeter();
			AnG1DigMeter.txtTopLeft = cbAG1Probe.Text;
			AnG1DigMeter.txtTopRight = cbAG1Axis.Text;
		}

		private void DigMeter1Resize()
		{
			DigMeter1.bmpHeight = pbDigitalMeter1.Height;
			DigMeter1.bmpWidth = pbDigitalMeter1.Width;
			DigMeter1.initMeter();
			DigMeter1.txtTopLeft = cbDigMeter1Probe.Text;
			DigMeter1.txtTopRight = cbDigMeter1Axis.Text;
		}

		private void pbDataCntrlsDigMeter_Resize(object sender, EventArgs e)
		{
			DataCntrlsMeterResize();
		}

		private void pbAnG1DigMeter_Resize(object sender, EventArgs e)
		{
			AnG1DigMeterResize();
		}

		/// <summary>
		/// Sets the gauge range to the larger magnitude of the chart's current Y limits. For
		/// example, limits of 3 and -5 give a range of 5.
		/// </summary>
		private void btnAGageSetChartMax_Click(object sender, EventArgs e)
		{
			float maxRange = Math.Abs((float)DataCntrlsChart.ChartAreas[0].AxisY.Maximum);
			float minRange = Math.Abs((float)DataCntrlsChart.ChartAreas[0].AxisY.Minimum);
			if (minRange > maxRange)
			{
				maxRange = minRange;
			}
			GUIProbe.MeterRng = maxRange;
			tabTopLevel.SelectTab(2);
		}

		/// <summary>
		/// The field is reset to white before parsing and turned pink if float.Parse fails. In that
		/// case MeterRng keeps its old value, while the range selector is still reset to its first
		/// entry.
		/// </summary>
		private void btnAnGaugeForce_Click(object sender, EventArgs e)
		{
			txtAnGaugeForceRange.BackColor = Color.White;
			try
			{
				GUIProbe.MeterRng = float.Parse(txtAnGaugeForceRange.Text);
			}
			catch
			{
				txtAnGaugeForceRange.BackColor = Color.LightPink;
			}
			cbDataCntrlsAGRange.SelectedIndex = 0;
			tabTopLevel.SelectTab(2);
		}

		/// <summary>
		/// Index 2 selects probe 2 and any other index selects probe 1. If the matching port is
		/// closed, the range is left unchanged.
		/// </summary>
		private void btnAnGaugeDefault_Click(object sender, EventArgs e)
		{
			switch (cboDataCntrlsSelProbe.SelectedIndex)
			{
				case 2:
					if (SerialPort2.IsOpen)
					{
						GUIProbe.MeterRng = Probe2.MeterRng;
					}
					break;
				default:
					if (SerialPort1.IsOpen)
					{
						GUIProbe.MeterRng = Probe1.MeterRng;
					}
					break;
			}
			tabTopLevel.SelectTab(2);
		}

		/// <summary>
		/// Uses the same index-to-probe mapping as the default-range button. When the matching port
		/// is closed, GUIProbe keeps whatever it pointed to before.
		/// </summary>
		private void cboDataCntrlsSelProbe_TextChanged(object sender, EventArgs e)
		{
			switch (cboDataCntrlsSelProbe.SelectedIndex)
			{
				case 2:
					if (SerialPort2.IsOpen)
					{
						GUIProbe = Probe2;
					}
					break;
				default:
					if (SerialPort1.IsOpen)
					{
						GUIProbe = Probe1;
					}
					break;
			}
		}

		/// <summary>
		/// Returns str3Axis only when probeType is exactly 3; every other value, including 0 or
		/// negative numbers, gets str1Axis.
		/// </summary>
		private string SelProbeString(int probeType, string str1Axis, string str3Axis)
		{
			string result;
			if (probeType == 3)
			{
				result = str3Axis;
			}
			else
			{
				result = str1Axis;
			}
			return result;
		}
	}
}
