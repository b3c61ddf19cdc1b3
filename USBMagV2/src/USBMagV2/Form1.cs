/*
 * Declares the instance state of one Windows Forms window built around two SerialPort components,
 * three Chart controls and many tab pages of one TabControl. Plain fields hold mode flags
 * (calibration, pause, autoscale, smoothing, legend, logging), per-probe saved text and a time
 * shift between the two probes, and running digital-meter statistics. Those statistics start
 * inverted, with maximum -9999 and minimum 9999, so the maximum stays below the minimum until
 * values are folded in. DMCount is a float, so once it reaches 16,777,216 adding 1 no longer
 * changes it. The port tables are parallel arrays of 12 slots: PortNames, PortVID, PortLatency and
 * each row of PortCD share one index per port, and PortCount starts at zero. Every field is only
 * declared, so each control and ProbeConfig reference is null until assigned, and as instance
 * fields they are shared by every handler of the same form instance.
 */
namespace USBMagV2
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Imaging;
    using System.IO.Ports;
    using System.Resources;
    using System.Windows.Forms;
    using System.Windows.Forms.DataVisualization.Charting;

    public partial class Form1 : System.Windows.Forms.Form
    {
        #region  Class declarations and initializations 

        /// <summary>
        /// Product name from USBGUI constants.
        /// </summary>
        public string strProdName = null;

        /// <summary>
        /// Product version from USBGUI constants.
        /// </summary>
        public string strProdVersion = null;

        /// <summary>
        /// Indicates if capabilities are enabled for super users.
        /// </summary>
        public bool bSuperUser = false;

        /// <summary>
        /// Indicates that Form is in calibration mode.
        /// </summary>
        private bool bCalMode = false;

        /// <summary>
        /// Indicates if data logging is In progress.
        /// </summary>
        public bool bPaused = false;

        /// <summary>
        /// Indicates if charts should be auto scaled.
        /// </summary>
        public bool bAutoScaleChart = true;

        /// <summary>
        /// Indicates manual sample time.
        /// </summary>
        public float tman = 0;

        /// <summary>
        /// Indicates if a manual trigger was done after bee ready.
        /// </summary>
        public bool bManTrigger = false;

        // Keep track of probe data and status
        /// <summary>
        /// Probe 1 configuration
        /// </summary>
        private ProbeConfig Probe1;

        /// <summary>
        /// Probe 2 configuration.
        /// </summary>
        private ProbeConfig Probe2;

        /// <summary>
        /// Currently used probe configuration.
        /// </summary>
        private ProbeConfig GUIProbe;

        /// <summary>
        /// Probe1 saved buffer data.
        /// </summary>
        private string SP1Buf = null;

        /// <summary>
        /// Probe 2 saved datay
        /// </summary>
        private string SP2Buf = null;

        /// <summary>
        /// Time shift between probe timers.
        /// </summary>
        private float t2shift = 0;

        /// <summary>
        /// Indicates if data should be smoothed.
        /// </summary>
        private Boolean bSmoothData = false;

        /// <summary>
        /// Indicates if chart legends are displayed.
        /// </summary>
        private Boolean bChartLegend = false;

        /// <summary>
        /// Indidcates if data logging is enabled.
        /// </summary>
        private bool bDataLog = false;

        /// <summary>
        /// Controls file selection for exported data.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog DataLoggerFileDialog;

        /// <summary>
        /// Maximum DMeter value.
        /// </summary>
        private float DM1Max = -9999;

        /// <summary>
        /// Minimum DMeter value.
        /// </summary>
        private float DM1Min = 9999;

        /// <summary>
        /// Average DMeter value.
        /// </summary>
        private float DM1Avg = 0;

        /// <summary>
        /// Number of DMeter points
        /// </summary>
        private float DMCount = 0;

        /// <summary>
        /// RMS DMeter value.
        /// </summary>
        private float DM1RMS = 0;

        /// <summary>
        /// DMeter standard deviation.
        /// </summary>
        private float DM1StDev = 0;

        /// <summary>
        /// First time value(timestamp)
        /// </summary>
        private float DM1Time0 = 0;

        /// <summary>
        /// Total time.
        /// </summary>
        private float DM1dt = 0;

        /// <summary>
        /// Indicates if DMeter stats should be taken.
        /// </summary>
        private bool bDM1Stats;

        /// <summary>
        /// Analog guage counter.
        /// </summary>
        private int iAnGuageCnt = 0;

        /// <summary>
        /// Indicates if AC or DC selected.
        /// </summary>
        private int iSetProbeAC = 0;

        /// <summary>
        /// Sample frequency of probe one.
        /// </summary>
        public float SampFreq1 = 0;

        /// <summary>
        /// Sample frequency of probe 2
        /// </summary>
        public float SampFreq2 = 0;



        #endregion  Class declarations and initializations 

        #region  Initialize Controls for use by Manual Offset Routines 

        /// <summary>
        /// Used to identify the COM ports connected to the shield bee.
        /// </summary>
        string[] PortNames = new string[12];

        /// <summary>
        /// Used to identify the COM ports' vendor ID.
        /// </summary>
        string[] PortVID = new string[12];

        /// <summary>
        /// Port latency value(msec.)
        /// </summary>
        int[] PortLatency = new int[12];

        /// <summary>
        /// Port Cd Line. 
        /// First index is for 0=No port, 1=Port exists
        /// Second index is for 0=No BEE, 1=BEE detected on port
        /// </summary>
        byte[,] PortCD = new byte[2, 12];

        /// <summary>
        /// Number of COM ports found on system
        /// </summary>
        int PortCount = 0;

        #endregion  Initialize Controls for use by Manual Offset Routines  

        #region Windows Generated Code

        /// <summary>
        /// Container for the form's non-visual components. Like every field in this region it is
        /// only declared, so it stays null until assigned, and any code that disposes through it
        /// has to allow for null first.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// The single TabControl whose pages are the TabPage fields below. A TabControl shows one
        /// page at a time, the one in SelectedTab, so moving between screens means changing its
        /// selection. A TabPage that is not in its TabPages collection cannot be shown by it.
        /// </summary>
        private System.Windows.Forms.TabControl tabTopLevel;

        /// <summary>
        /// tabMainCOM and tabMainFile are the first two TabPage fields. The other pages are
        /// declared further down among their own controls, and the order of these declarations has
        /// no effect on tab order, which follows the TabPages collection.
        /// </summary>
        private System.Windows.Forms.TabPage tabMainCOM;
        private System.Windows.Forms.TabPage tabMainFile;
        /// <summary>
        /// btCOMAbort, btContinueCOM and btFileExit use a bt prefix, while most buttons here use
        /// btn (btOptimizePorts is another bt case). A search for button fields has to cover both
        /// spellings.
        /// </summary>
        private System.Windows.Forms.Button btCOMAbort;
        private System.Windows.Forms.Button btContinueCOM;
        private System.Windows.Forms.Button btFileExit;
        private System.Windows.Forms.Button btnFileExport;
        private System.Windows.Forms.PictureBox pbFileLogo;
        /// <summary>
        /// The probe controls come in matching sets ending in 1 and 2: status box, open and close
        /// buttons, port combo and label. A change made to one set leaves the other unchanged
        /// unless it is repeated there.
        /// </summary>
        private System.Windows.Forms.TextBox txtProbeStatus1;
        private System.Windows.Forms.Button btnClose1;
        private System.Windows.Forms.Button btnOpen1;
        /// <summary>
        /// Port picker for probe 1. A ComboBox reports SelectedIndex -1 and SelectedItem null while
        /// nothing is chosen, so code reading it has to handle that case before using the value as
        /// a port name.
        /// </summary>
        private System.Windows.Forms.ComboBox cboPort1;
        private System.Windows.Forms.Label lblComSelPort1;
        /// <summary>
        /// SerialPort2 is declared before SerialPort1, so field order does not follow the number in
        /// the name. SerialPort raises DataReceived on a worker thread rather than the UI thread.
        /// Any handler that writes to this form's controls must therefore go through Invoke or
        /// BeginInvoke. A direct write throws InvalidOperationException while cross-thread checks
        /// are on, which is the default under a debugger.
        /// </summary>
        private System.IO.Ports.SerialPort SerialPort2;
        private System.Windows.Forms.Button btnClose2;
        private System.Windows.Forms.Button btnOpen2;
        private System.Windows.Forms.ComboBox cboPort2;
        private System.Windows.Forms.Label lblComSelPort2;
        /// <summary>
        /// First of three Chart fields (DataCntrlsChart, CalChart, chChartOnly). A chart series
        /// keeps every point added to it until points are removed, so streaming samples in without
        /// trimming makes memory use and redraw time grow with each sample.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart DataCntrlsChart;
        private System.Windows.Forms.Label lblDataCntrlsReadBuffer;
        private System.Windows.Forms.PictureBox pbDataCntrolsLogo;
        /// <summary>
        /// One of several TextBoxes that collect incoming text; the others are txtCalReadBuffer,
        /// txtCCReadBuffer and txtCLReceive. TextBox.MaxLength only limits what the user types, not
        /// text set or appended in code, so text appended by code keeps growing until it is
        /// cleared.
        /// </summary>
        private System.Windows.Forms.TextBox txtDataCntrlsReadBuffer;
        private System.Windows.Forms.Button btnClrChart;
        private System.Windows.Forms.Button btnDataCntrolsExit;
        private System.Windows.Forms.Button btnDataCntrlsPause;
        private System.Windows.Forms.Label lblCOMPortStatus;
        /// <summary>
        /// A CheckBox; its Checked value is the only state it holds, and each change of that value
        /// raises CheckedChanged.
        /// </summary>
        private System.Windows.Forms.CheckBox cbChinese;
        private System.Windows.Forms.Button btnDataCntrlsRelOff;
        private System.Windows.Forms.Button btnDataCntrlsCal;
        private System.Windows.Forms.Button btnDataCntrlsConTrig;
        private System.Windows.Forms.Button btnDataCntrlsManTrig;
        private System.Windows.Forms.Button btnDataCtrlsDynRange;
        private System.Windows.Forms.Button btnDataCntrlsLowNoise;
        private System.Windows.Forms.Button btnDataCntrlsADCNormal;
        private System.Windows.Forms.Button btnDataCntrlsADCFast;
        private System.Windows.Forms.Button btnDataCntrolsAutoScaleOnce;
        private System.Windows.Forms.Button btnDataCntrolsAutoScaleOn;
        private System.Windows.Forms.Button btnDataCntrolsAutoScaleOff;
        /// <summary>
        /// Probe selector on the data-controls page, separate from cboDataCntrlsSelComp declared
        /// below. The two choices can change independently, and either can be -1 (nothing
        /// selected).
        /// </summary>
        private System.Windows.Forms.ComboBox cboDataCntrlsSelProbe;
        private System.Windows.Forms.Label lblDataCntrlsMagField;
        /// <summary>
        /// The gauges and meters in this form are PictureBox fields (pbDataCntrlsGauge,
        /// pbDataCntrlsDigMeter, pbAnalogGauge1, pbDigitalMeter1 and others), so what they show
        /// must be supplied as an Image. A PictureBox does not dispose its old Image when a new one
        /// is assigned, so a bitmap that is replaced repeatedly must be disposed by the code that
        /// created it.
        /// </summary>
        private System.Windows.Forms.PictureBox pbDataCntrlsGauge;
        /// <summary>
        /// The second SerialPort field; the same threading rule as for SerialPort2 applies. Only
        /// one SerialPort object can hold a given COM port open at a time. Opening both fields on
        /// the same port name fails on the second Open with UnauthorizedAccessException.
        /// </summary>
        private System.IO.Ports.SerialPort SerialPort1;
        /// <summary>
        /// Calibration page; the controls that follow, up to txtCCReadBuffer, share the Cal prefix
        /// (lblCal, txtCal, cbCal, cboCal, btnCal, CalChart).
        /// </summary>
        private System.Windows.Forms.TabPage tabCalibrate;
        private System.Windows.Forms.ComboBox cboDataCntrlsSelComp;
        private System.Windows.Forms.PictureBox pbMenuBckGnd;
        private System.Windows.Forms.PictureBox pbDataCntrlsDigMeter;
        private System.Windows.Forms.TabPage tabChart;
        private System.Windows.Forms.TabPage tabDigitizer;
        private System.Windows.Forms.TabPage tabDataOnly;
        private System.Windows.Forms.Label lblChartDataPts;
        private System.Windows.Forms.TextBox txtChartDataPts;
        private System.Windows.Forms.PictureBox pbCOMLogo;
        private System.Windows.Forms.TextBox txtProbeStatus2;
        private System.Windows.Forms.Label lblPortStatus;
        private System.Windows.Forms.Label lblCalSelComp;
        private System.Windows.Forms.Label lblCalSelProbe;
        private System.Windows.Forms.Button btnCalReturn;
        private System.Windows.Forms.Button btnCalEEPROM;
        private System.Windows.Forms.Button btnCalResetChart;
        private System.Windows.Forms.Button btnCalSetSensor;
        private System.Windows.Forms.Label lblCalOffset;
        /// <summary>
        /// TextBox.Text is always a string, so the offset, slope, field and voltage values in these
        /// boxes must be parsed before use. Empty or non-numeric input has to be handled where it
        /// is parsed.
        /// </summary>
        private System.Windows.Forms.TextBox txtCalOffset;
        private System.Windows.Forms.Label lblCalSlope;
        private System.Windows.Forms.TextBox txtCalSlope;
        private System.Windows.Forms.Label lblCalField;
        private System.Windows.Forms.TextBox txtCalField;
        private System.Windows.Forms.Label lblCalPosV;
        private System.Windows.Forms.TextBox txtCalPosV;
        private System.Windows.Forms.Label lblCalNegV;
        private System.Windows.Forms.TextBox txtCalNegV;
        /// <summary>
        /// cbCalOffset and cbCalSlope are independent CheckBoxes, so both, one or neither can be
        /// checked at the same time.
        /// </summary>
        private System.Windows.Forms.CheckBox cbCalOffset;
        private System.Windows.Forms.CheckBox cbCalSlope;
        private System.Windows.Forms.ComboBox cboCalSelComp;
        private System.Windows.Forms.ComboBox cboCalSelProbe;
        private System.Windows.Forms.Label lblCalReadBuffer;
        private System.Windows.Forms.TextBox txtCalReadBuffer;
        private System.Windows.Forms.PictureBox pbCalLogo;
        private System.Windows.Forms.DataVisualization.Charting.Chart CalChart;
        private System.Windows.Forms.Button btnCalStop;
        private System.Windows.Forms.Button btnCalStart;
        private System.Windows.Forms.Label lblCCReadBuffer;
        private System.Windows.Forms.TextBox txtCCReadBuffer;
        /// <summary>
        /// Command-line page, with a port chooser, a message box and Send button, a receive box
        /// with its own clear button, an export button, an import button and a Return button.
        /// </summary>
        private System.Windows.Forms.TabPage tabComLine;
        /// <summary>
        /// Declared as a Button, despite the cbo prefix that other fields in this class use for
        /// ComboBoxes.
        /// </summary>
        private System.Windows.Forms.Button cboCLImportScript;
        private System.Windows.Forms.Button btnCLExport;
        private System.Windows.Forms.Button btnCLClrRcv;
        private System.Windows.Forms.Label lblCLRcv;
        private System.Windows.Forms.Label lblCLSend;
        private System.Windows.Forms.TextBox txtCLReceive;
        private System.Windows.Forms.Button btnCLSend;
        private System.Windows.Forms.TextBox txtCLMessage;
        private System.Windows.Forms.ComboBox cboCLPort;
        private System.Windows.Forms.Label lblCLPort;
        /// <summary>
        /// tabADCBits and tabADCSamples pair with the bits and samples controls below. Each page
        /// holds two matching label, ComboBox and Button sets suffixed 1 and 2, plus its own Return
        /// button.
        /// </summary>
        private System.Windows.Forms.TabPage tabADCBits;
        private System.Windows.Forms.TabPage tabADCSamples;
        private System.Windows.Forms.TabPage tabDataOnlyChart;
        private System.Windows.Forms.Button btnCLReturn;
        private System.Windows.Forms.PictureBox pbDigitizerLogo;
        private System.Windows.Forms.Button btnDigDynRange;
        private System.Windows.Forms.Button btnDigADCFast;
        private System.Windows.Forms.Button btnDigSetADCBits;
        private System.Windows.Forms.Button btnDigDisableLPF;
        private System.Windows.Forms.Button btnDigCommLine;
        private System.Windows.Forms.Button btnDigEnableLPF;
        private System.Windows.Forms.Button btnDigReturn;
        private System.Windows.Forms.Button btnDigLowNoise;
        private System.Windows.Forms.Button btnDigADCNorm;
        private System.Windows.Forms.Button btnDigADCSamples;
        private System.Windows.Forms.TabPage tabSensor;
        private System.Windows.Forms.TabPage tabAnalogGauge;
        private System.Windows.Forms.Button btnADCBitsReturn;
        private System.Windows.Forms.Button btnBitsSet2;
        private System.Windows.Forms.Button btnBitsSet1;
        private System.Windows.Forms.Label lblBitsSet2;
        private System.Windows.Forms.ComboBox cboBitsSet2;
        private System.Windows.Forms.Label lblBitsSet1;
        private System.Windows.Forms.ComboBox cboBitsSet1;
        private System.Windows.Forms.Button btnSamples2;
        private System.Windows.Forms.Button btnSamples1;
        private System.Windows.Forms.Label lblSamples2;
        private System.Windows.Forms.ComboBox cboSamples2;
        private System.Windows.Forms.Label lblSamples1;
        private System.Windows.Forms.ComboBox cboSamples1;
        private System.Windows.Forms.Button btnSamplesReturn;
        /// <summary>
        /// The third Chart field. It is a separate control from DataCntrlsChart and CalChart, so
        /// series shown on one do not appear on another unless they are added to it as well.
        /// </summary>
        private System.Windows.Forms.DataVisualization.Charting.Chart chChartOnly;
        private System.Windows.Forms.TabPage tabView;
        private System.Windows.Forms.TabPage tabAnalogGauge1View;
        private System.Windows.Forms.TabPage tabMainMenu;
        private System.Windows.Forms.TabPage tabDigMeter1;
        private System.Windows.Forms.TabPage tabAbout;
        private System.Windows.Forms.Button btnSenDispCalCoeff;
        private System.Windows.Forms.Button btnDCommandLine;
        private System.Windows.Forms.Button btn_MenuFile;
        private System.Windows.Forms.Button btnChartClearChart;
        /// <summary>
        /// The forced gauge range arrives as text, so it must be parsed. The forced-range and
        /// default buttons next to it are separate Buttons that share no state by themselves.
        /// </summary>
        private System.Windows.Forms.TextBox txtAnGaugeForceRange;
        private System.Windows.Forms.Button btnAnGaugeForce;
        private System.Windows.Forms.Button btnAnGaugeDefault;
        private System.Windows.Forms.Button btnAGageSetChartMax;
        private System.Windows.Forms.PictureBox pbAnalogGaugeLogo;
        private System.Windows.Forms.PictureBox pbChartLogo;
        private System.Windows.Forms.Button btnChartFillBuffStop;
        private System.Windows.Forms.Button btnChartSmoothData;
        private System.Windows.Forms.Button btnChartAutoscaleOnce;
        private System.Windows.Forms.Button btnChartAutoscaleOn;
        private System.Windows.Forms.Button btnChartAutoscaleOff;
        private System.Windows.Forms.Button btnChartRollingBuffer;
        private System.Windows.Forms.Button btnView;
        private System.Windows.Forms.PictureBox pbViewLogo;
        private System.Windows.Forms.Button btnViewDataControls;
        private System.Windows.Forms.Button btnChartOnly;
        private System.Windows.Forms.Label lblComTab;
        private System.Windows.Forms.Button btnDigitalDisplay;
        private System.Windows.Forms.Button btnAnGaugeOnlyDisplay;
        private System.Windows.Forms.TabPage tabManualOffset;
        private System.Windows.Forms.TabPage tabAutoOffset;
        private System.Windows.Forms.PictureBox pbAnG1DigMeter;
        private System.Windows.Forms.PictureBox pbAnalogGauge1Logo;
        /// <summary>
        /// Here the cb prefix names ComboBoxes (cbAG1Axis, cbAG1Probe, cbAG1Range, cbDigMeter1Axis,
        /// cbManOffsetAxis), while elsewhere cb names CheckBoxes (cbChinese, cbCalOffset,
        /// cbDispX1). Check the declared type rather than the prefix.
        /// </summary>
        private System.Windows.Forms.ComboBox cbAG1Axis;
        private System.Windows.Forms.ComboBox cbAG1Probe;
        private System.Windows.Forms.PictureBox pbAnalogGauge1;
        private System.Windows.Forms.ComboBox cbAG1Range;
        private System.Windows.Forms.PictureBox pbDigitalMeter1;
        private System.Windows.Forms.PictureBox pbDigMeter1Logo;
        private System.Windows.Forms.ComboBox cbDigMeter1Axis;
        private System.Windows.Forms.ComboBox cbDigMeter1Probe;
        /// <summary>
        /// There are six DM1 statistic boxes: Avg, Min and Max here, and dt, StDev and RMS a few
        /// lines below. Each matches a float field with the same suffix. Text shown in them comes
        /// from converting those floats, and the format used decides how many digits appear.
        /// </summary>
        private System.Windows.Forms.Label lblDM1Avg;
        private System.Windows.Forms.Label lblDM1Min;
        private System.Windows.Forms.Label lblDM1Max;
        private System.Windows.Forms.Button btnDM1Stats;
        private System.Windows.Forms.TextBox txtDM1Avg;
        private System.Windows.Forms.TextBox txtDM1Min;
        private System.Windows.Forms.TextBox txtDM1Max;
        private System.Windows.Forms.TabPage tabManSen;
        private System.Windows.Forms.Button btnAbout;
        private System.Windows.Forms.Button btnAboutReturn;
        private System.Windows.Forms.PictureBox pbAboutLogo;
        private System.Windows.Forms.TextBox txtAbout;
        private System.Windows.Forms.TextBox txtDM1dt;
        private System.Windows.Forms.TextBox txtDM1StDev;
        private System.Windows.Forms.TextBox txtDM1RMS;
        private System.Windows.Forms.Label lblDM1dt;
        private System.Windows.Forms.Label lblDM1StDev;
        private System.Windows.Forms.Label lblDM1RMS;
        private System.Windows.Forms.TabPage tabConfiguration;
        private System.Windows.Forms.TabPage tabCoupleAC;
        /// <summary>
        /// tabPage6 to tabPage9, tabPage12 to tabPage17 and tabPage18 keep generic names. Nothing
        /// in these declarations links them to a purpose, so their role has to be read from the
        /// controls placed on them.
        /// </summary>
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TabPage tabPage7;
        private System.Windows.Forms.TabPage tabPage8;
        private System.Windows.Forms.TabPage tabPage9;
        private System.Windows.Forms.TabPage tabOrthoCal;
        private System.Windows.Forms.TabPage tabSenReadDelay;
        private System.Windows.Forms.TabPage tabPage12;
        private System.Windows.Forms.TabPage tabPage13;
        private System.Windows.Forms.TabPage tabPage14;
        private System.Windows.Forms.TabPage tabPage15;
        private System.Windows.Forms.TabPage tabPage16;
        private System.Windows.Forms.TabPage tabPage17;
        /// <summary>
        /// Menu buttons for the sensor and digitizer screens; each is a separate Button with no
        /// state of its own beyond Enabled and Visible.
        /// </summary>
        private System.Windows.Forms.Button btnCOM;
        private System.Windows.Forms.Button btnDigitizer;
        private System.Windows.Forms.Button btnSensor;
        private System.Windows.Forms.Button btnCalToField;
        private System.Windows.Forms.Button btnManualSensitivity;
        private System.Windows.Forms.Button btnSenManualOffset;
        private System.Windows.Forms.Button btnSenAutoOffset;
        private System.Windows.Forms.TabPage tabPage18;
        private System.Windows.Forms.Button btnSenReturn;
        private System.Windows.Forms.PictureBox pbSenLogo;
        /// <summary>
        /// Probe-initialisation page. The txtInit, cbCalValid, cbLinValid and cbInitOrthoValid
        /// fields below, and the pbrInitProg progress bar, belong with it by name.
        /// </summary>
        private System.Windows.Forms.TabPage tabInitProbe;
        private System.Windows.Forms.PictureBox pbConTabLogo;
        private System.Windows.Forms.Button btnConTabCOM;
        private System.Windows.Forms.Button btnConAnalogGauge;
        private System.Windows.Forms.Button btnConCharts;
        private System.Windows.Forms.Button btnChartLegend;
        private System.Windows.Forms.PictureBox pbManOffsetLogo;
        private System.Windows.Forms.TextBox txtManOffsetDesired;
        private System.Windows.Forms.Label lblManOffsetDesired;
        private System.Windows.Forms.TextBox txtManOffsetPresent;
        private System.Windows.Forms.Button btnManOffsetSet;
        private System.Windows.Forms.Label lblManOffsetPresent;
        private System.Windows.Forms.Button btnManOffsetReturn;
        private System.Windows.Forms.Button btnManOffsetUpdate;
        private System.Windows.Forms.ComboBox cbManOffsetAxis;
        private System.Windows.Forms.Label lblManOffsetProbeAxis;
        private System.Windows.Forms.ComboBox cbManOffsetProbe;
        private System.Windows.Forms.PictureBox pbSamplesLogo;
        private System.Windows.Forms.PictureBox pbBitsLogo;
        private System.Windows.Forms.PictureBox pbCommandLineLogo;
        private System.Windows.Forms.Label lblAOSelProbe;
        private System.Windows.Forms.PictureBox pbAOLogo;
        private System.Windows.Forms.Label lblAOSelectAxis;
        private System.Windows.Forms.Button btnAOReturn;
        private System.Windows.Forms.Button btnAutoOffset;
        private System.Windows.Forms.ComboBox cbAOAxis;
        private System.Windows.Forms.ComboBox cbAOProbe;
        private System.Windows.Forms.Button btnAORemoveOffset;
        private System.Windows.Forms.Button btManSenUpdate;
        private System.Windows.Forms.ComboBox cbManSenAxis;
        private System.Windows.Forms.Label lblManSenSelect;
        private System.Windows.Forms.ComboBox cbManSenProbe;
        private System.Windows.Forms.PictureBox pbManSenLogo;
        private System.Windows.Forms.TextBox txtManSenDesired;
        private System.Windows.Forms.Label lblManSenDesired;
        private System.Windows.Forms.TextBox txtManSenPresent;
        private System.Windows.Forms.Button btnManSenSet;
        private System.Windows.Forms.Label lblManSenPresent;
        private System.Windows.Forms.Button btnManSenReturn;
        private System.Windows.Forms.Button btnConReturn;
        private System.Windows.Forms.Button btnChartReturn;
        /// <summary>
        /// A NotifyIcon stays in the notification area while Visible is true and the object is
        /// alive. It has to be hidden or disposed when the form closes, or its icon can remain
        /// until the area refreshes.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        /// <summary>
        /// Six display CheckBoxes: X, Y and Z, each with suffix 1 and suffix 2. CheckBoxes are
        /// independent, unlike RadioButtons, so any mix of the six can be checked at once,
        /// including none.
        /// </summary>
        private System.Windows.Forms.CheckBox cbDispZ2;
        private System.Windows.Forms.CheckBox cbDispY2;
        private System.Windows.Forms.CheckBox cbDispX2;
        private System.Windows.Forms.CheckBox cbDispZ1;
        private System.Windows.Forms.CheckBox cbDispY1;
        private System.Windows.Forms.CheckBox cbDispX1;
        /// <summary>
        /// A ProgressBar throws ArgumentOutOfRangeException when Value is set outside
        /// Minimum..Maximum, so any progress count has to be clamped or scaled into that range
        /// first. With the default 0..100, a value of 101 throws.
        /// </summary>
        private System.Windows.Forms.ProgressBar pbarFileExport;
        private System.Windows.Forms.Label lblInitProbeType;
        private System.Windows.Forms.ComboBox cboInitProbeType;
        private System.Windows.Forms.Button btnInitProbeReturn;
        private System.Windows.Forms.TabPage tabSenCC;
        private System.Windows.Forms.Button btnSenCalCoefGo;
        private System.Windows.Forms.ComboBox cboCalCoefSensorAxis;
        private System.Windows.Forms.PictureBox pbSensorLogo;
        private System.Windows.Forms.Label lblSensorADC;
        /// <summary>
        /// panel2 and panel1 are container Panels. Hiding or disabling a panel hides or disables
        /// every control inside it, whatever those controls' own settings are.
        /// </summary>
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Label lblSensorVRef;
        private System.Windows.Forms.TextBox txtSenCalRefV;
        private System.Windows.Forms.Label lblSensorNumBits;
        private System.Windows.Forms.TextBox txtSenCalNumBits;
        private System.Windows.Forms.Label lblSensorSamples;
        private System.Windows.Forms.TextBox txtSenCalNumSamps;
        private System.Windows.Forms.Label lblSensorLin;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Six coefficient TextBoxes named A0 to A5, declared from A5 down to A0. Their labels use
        /// generic names in the order label11, label12, label13, label10, so label numbers do not
        /// match coefficient indexes.
        /// </summary>
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtSenCalA5;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtSenCalA4;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtSenCalA3;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtSenCalA2;
        private System.Windows.Forms.Label lblA1;
        private System.Windows.Forms.TextBox txtSenCalA1;
        private System.Windows.Forms.Label lblA0;
        private System.Windows.Forms.TextBox txtSenCalA0;
        /// <summary>
        /// Both fields ending in ValidLED, here and txtSenCalCalValidLED below, are plain
        /// TextBoxes. Any status look they give comes from the properties code sets on them, such
        /// as Text or BackColor.
        /// </summary>
        private System.Windows.Forms.TextBox txtSenCalLinValidLED;
        private System.Windows.Forms.Label lblSensorCal;
        private System.Windows.Forms.Label lblSensorID;
        private System.Windows.Forms.TextBox txtSensorID;
        private System.Windows.Forms.Label lblSensorFirmware;
        private System.Windows.Forms.TextBox txtSensorFirmware;
        private System.Windows.Forms.Panel pnlSensorCal;
        private System.Windows.Forms.Label lblSensorOffset;
        private System.Windows.Forms.TextBox txtSenCalOffset;
        private System.Windows.Forms.Label lblSensorSens;
        private System.Windows.Forms.TextBox txtSenCalSensitivity;
        private System.Windows.Forms.TextBox txtSenCalCalValidLED;
        private System.Windows.Forms.Label lblSensorProbe;
        private System.Windows.Forms.ComboBox cboSensorSelProbe;
        private System.Windows.Forms.Button btnSenCalReturn;
        private System.Windows.Forms.Button btnMainFileInitProbe;
        private System.Windows.Forms.Button btnOpenDatabase;
        /// <summary>
        /// cbCalValidX and cbLinValidX are the X entries of two validity CheckBox sets. The Y and Z
        /// entries are declared further down (cbCalValidY/Z, cbLinValidY/Z).
        /// </summary>
        private System.Windows.Forms.CheckBox cbCalValidX;
        private System.Windows.Forms.CheckBox cbLinValidX;
        private System.Windows.Forms.Button btnInitUpdateDB;
        private System.Windows.Forms.Button btnInitIDLin;
        private System.Windows.Forms.Button btnRetrieveCoeffs;
        private System.Windows.Forms.Button btnSenCalCoefOrtho;
        private System.Windows.Forms.Button btnSenCalCoefInit;
        private System.Windows.Forms.TextBox txtInitTime;
        private System.Windows.Forms.Label lblInitTime;
        private System.Windows.Forms.TextBox txtInitDate;
        private System.Windows.Forms.Label lblInitDate;
        private System.Windows.Forms.TextBox txtInitFirmware;
        private System.Windows.Forms.Label lblInitFirmware;
        private System.Windows.Forms.TextBox txtInitSensorID;
        private System.Windows.Forms.Label lblInitSensorID;
        private System.Windows.Forms.Label lblInitZ;
        private System.Windows.Forms.TextBox txtInitSenZ;
        /// <summary>
        /// Declared as a Label despite its txt prefix; it sits between the Z and Y TextBoxes it is
        /// named beside.
        /// </summary>
        private System.Windows.Forms.Label txtInitY;
        private System.Windows.Forms.TextBox txtInitSenY;
        private System.Windows.Forms.Label lblInitX;
        private System.Windows.Forms.TextBox txtInitSenX;
        private System.Windows.Forms.Label lblInitSen;
        private System.Windows.Forms.TextBox txtInitOffZ;
        private System.Windows.Forms.TextBox txtInitOffY;
        private System.Windows.Forms.TextBox txtInitOffX;
        private System.Windows.Forms.Label lblInitOffset;
        /// <summary>
        /// Start of a grid of 18 TextBoxes named A0 to A5 for each of X, Y and Z. The X column is
        /// declared here and the Y and Z columns at the end of this block, so all three ranges must
        /// be edited when the grid changes.
        /// </summary>
        private System.Windows.Forms.TextBox txtInitA5X;
        private System.Windows.Forms.Label lblInitA5;
        private System.Windows.Forms.TextBox txtInitA4X;
        private System.Windows.Forms.Label lblInitA4;
        private System.Windows.Forms.TextBox txtInitA3X;
        private System.Windows.Forms.Label lblInitA3;
        private System.Windows.Forms.TextBox txtInitA2X;
        private System.Windows.Forms.Label lblInitA2;
        private System.Windows.Forms.TextBox txtInitA1X;
        private System.Windows.Forms.Label lblInitA1;
        private System.Windows.Forms.TextBox txtInitA0X;
        private System.Windows.Forms.Label lblInitA0;
        private System.Windows.Forms.CheckBox cbCalValidZ;
        private System.Windows.Forms.CheckBox cbLinValidZ;
        private System.Windows.Forms.CheckBox cbCalValidY;
        private System.Windows.Forms.CheckBox cbLinValidY;
        private System.Windows.Forms.TextBox txtInitDBName;
        private System.Windows.Forms.Label lblInitDBName;
        private System.Windows.Forms.TextBox txtInitA5Z;
        private System.Windows.Forms.TextBox txtInitA5Y;
        private System.Windows.Forms.TextBox txtInitA4Z;
        private System.Windows.Forms.TextBox txtInitA4Y;
        private System.Windows.Forms.TextBox txtInitA3Z;
        private System.Windows.Forms.TextBox txtInitA3Y;
        private System.Windows.Forms.TextBox txtInitA2Z;
        private System.Windows.Forms.TextBox txtInitA2Y;
        private System.Windows.Forms.TextBox txtInitA1Z;
        private System.Windows.Forms.TextBox txtInitA1Y;
        private System.Windows.Forms.TextBox txtInitA0Z;
        private System.Windows.Forms.TextBox txtInitA0Y;
        /// <summary>
        /// Six of the nine TextBoxes named by axis pair (XY, XZ, YX, YZ, ZX, ZY). The three
        /// matching pairs, XX, YY and ZZ, are declared much further down next to label21 to
        /// label23.
        /// </summary>
        private System.Windows.Forms.Label lblInitZY;
        private System.Windows.Forms.TextBox txtInitZY;
        private System.Windows.Forms.Label lblInitZX;
        private System.Windows.Forms.TextBox txtInitZX;
        private System.Windows.Forms.Label lblInitYZ;
        private System.Windows.Forms.TextBox txtInitYZ;
        private System.Windows.Forms.Label lblInitYX;
        private System.Windows.Forms.TextBox txtInitYX;
        private System.Windows.Forms.Label lblInitXZ;
        private System.Windows.Forms.TextBox txtInitXZ;
        private System.Windows.Forms.Label lblInitXY;
        private System.Windows.Forms.CheckBox cbInitOrthoValid;
        private System.Windows.Forms.TextBox txtInitXY;
        private System.Windows.Forms.Label lblInitOrtho;
        private System.Windows.Forms.Label lblInitValid;
        private System.Windows.Forms.Button btnOCReturn;
        /// <summary>
        /// Each row in this block is three TextBoxes (Hx, Hy, Hz) and one Button that share the
        /// same position part of the name, such as XpX with Zup. The block has 20 such rows, giving
        /// 20 buttons and 60 text boxes: four rows each for Zup, Xdwn, Ydwn, Yup and Zdwn. The Ydwn
        /// XnY row has its button a few lines below but its three text boxes near the end of the
        /// block, so declaration order does not keep every row together.
        /// </summary>
        private System.Windows.Forms.TextBox txtOCXpXHzZup;
        private System.Windows.Forms.TextBox txtOCXpXHyZup;
        private System.Windows.Forms.TextBox txtOCXpXHxZup;
        private System.Windows.Forms.Button btnOCXpXZup;
        private System.Windows.Forms.TextBox txtOCXnXHzZup;
        private System.Windows.Forms.TextBox txtOCXnXHyZup;
        private System.Windows.Forms.TextBox txtOCXnXHxZup;
        private System.Windows.Forms.Button btnOCXnXZup;
        private System.Windows.Forms.TextBox txtOCXpYHzZup;
        private System.Windows.Forms.TextBox txtOCXpYHyZup;
        private System.Windows.Forms.TextBox txtOCXpYHxZup;
        private System.Windows.Forms.Button btnOCXpYZup;
        private System.Windows.Forms.TextBox txtOCXnYHzZup;
        private System.Windows.Forms.TextBox txtOCXnYHyZup;
        private System.Windows.Forms.TextBox txtOCXnYHxZup;
        private System.Windows.Forms.Button btnOCXnYZup;
        private System.Windows.Forms.TextBox txtOCZpXHzXdwn;
        private System.Windows.Forms.TextBox txtOCZpXHyXdwn;
        private System.Windows.Forms.TextBox txtOCZpXHxXdwn;
        private System.Windows.Forms.Button btnOCZpXXdwn;
        private System.Windows.Forms.TextBox txtOCZnXHzXdwn;
        private System.Windows.Forms.TextBox txtOCZnXHyXdwn;
        private System.Windows.Forms.TextBox txtOCZnXHxXdwn;
        private System.Windows.Forms.Button btnOCZnXXdwn;
        private System.Windows.Forms.TextBox txtOCZpYHzXdwn;
        private System.Windows.Forms.TextBox txtOCZpYHyXdwn;
        private System.Windows.Forms.TextBox txtOCZpYHxXdwn;
        private System.Windows.Forms.Button btnOCZpYXdwn;
        private System.Windows.Forms.TextBox txtOCZnYHzXdwn;
        private System.Windows.Forms.TextBox txtOCZnYHyXdwn;
        private System.Windows.Forms.TextBox txtOCZnYHxXdwn;
        private System.Windows.Forms.Button btnOCZnYXdwn;
        private System.Windows.Forms.Label lblOCXZ;
        /// <summary>
        /// txtOCXX through txtOCZZ are nine TextBoxes named by axis pair. Six (YX to ZZ) are
        /// declared here and three (XX, XY, XZ) further down, so code handling the full set has to
        /// cover both places.
        /// </summary>
        private System.Windows.Forms.TextBox txtOCZZ;
        private System.Windows.Forms.TextBox txtOCZY;
        private System.Windows.Forms.TextBox txtOCZX;
        private System.Windows.Forms.TextBox txtOCYZ;
        private System.Windows.Forms.TextBox txtOCYY;
        private System.Windows.Forms.TextBox txtOCYX;
        private System.Windows.Forms.Button btnOCStoreEEPROM;
        private System.Windows.Forms.Button btnOCCalc;
        /// <summary>
        /// label1 to label23 and similar generic names carry no meaning of their own. Match each to
        /// its place on its page rather than to its number.
        /// </summary>
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOCXnYYdwn;
        private System.Windows.Forms.TextBox txtOCXpYHzYdwn;
        private System.Windows.Forms.TextBox txtOCXpYHyYdwn;
        private System.Windows.Forms.TextBox txtOCXpYHxYdwn;
        private System.Windows.Forms.Button btnOCXpYYdwn;
        private System.Windows.Forms.TextBox txtOCXnXHzYdwn;
        private System.Windows.Forms.TextBox txtOCXnXHyYdwn;
        private System.Windows.Forms.TextBox txtOCXnXHxYdwn;
        private System.Windows.Forms.Button btnOCXnXYdwn;
        private System.Windows.Forms.TextBox txtOCXpXHzYdwn;
        private System.Windows.Forms.TextBox txtOCXpXHyYdwn;
        private System.Windows.Forms.TextBox txtOCXpXHxYdwn;
        private System.Windows.Forms.Button btnOCXpXYdwn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtOCXnYHzYup;
        private System.Windows.Forms.TextBox txtOCXnYHyYup;
        private System.Windows.Forms.TextBox txtOCXnYHxYup;
        private System.Windows.Forms.Button btnOCXnYYup;
        private System.Windows.Forms.TextBox txtOCXpYHzYup;
        private System.Windows.Forms.TextBox txtOCXpYHyYup;
        private System.Windows.Forms.TextBox txtOCXpYHxYup;
        private System.Windows.Forms.Button btnOCXpYYup;
        private System.Windows.Forms.TextBox txtOCXnXHzYup;
        private System.Windows.Forms.TextBox txtOCXnXHyYup;
        private System.Windows.Forms.TextBox txtOCXnXHxYup;
        private System.Windows.Forms.Button btnOCXnXYup;
        private System.Windows.Forms.TextBox txtOCXpXHzYup;
        private System.Windows.Forms.TextBox txtOCXpXHyYup;
        private System.Windows.Forms.TextBox txtOCXpXHxYup;
        private System.Windows.Forms.Button btnOCXpXYup;
        private System.Windows.Forms.Label lblZDown;
        private System.Windows.Forms.TextBox txtOCXnYHzZdwn;
        private System.Windows.Forms.TextBox txtOCXnYHyZdwn;
        private System.Windows.Forms.TextBox txtOCXnYHxZdwn;
        private System.Windows.Forms.Button btnOCXnYZdwn;
        private System.Windows.Forms.TextBox txtOCXpYHzZdwn;
        private System.Windows.Forms.TextBox txtOCXpYHyZdwn;
        private System.Windows.Forms.TextBox txtOCXpYHxZdwn;
        private System.Windows.Forms.Button btnOCXpYZdwn;
        private System.Windows.Forms.TextBox txtOCXnXHzZdwn;
        private System.Windows.Forms.TextBox txtOCXnXHyZdwn;
        private System.Windows.Forms.TextBox txtOCXnXHxZdwn;
        private System.Windows.Forms.Button btnOCXnXZdwn;
        private System.Windows.Forms.TextBox txtOCXpXHzZdwn;
        private System.Windows.Forms.TextBox txtOCXpXHyZdwn;
        private System.Windows.Forms.TextBox txtOCXpXHxZdwn;
        private System.Windows.Forms.Button btnOCXpXZdwn;
        private System.Windows.Forms.Label lblOCXDown;
        private System.Windows.Forms.Label lblOCZUp;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtOCXZ;
        private System.Windows.Forms.TextBox txtOCXY;
        private System.Windows.Forms.TextBox txtOCXX;
        private System.Windows.Forms.Button btnGenData;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtOCXnYHzYdwn;
        private System.Windows.Forms.TextBox txtOCXnYHyYdwn;
        private System.Windows.Forms.TextBox txtOCXnYHxYdwn;
        /// <summary>
        /// Separate enable and disable Buttons rather than one toggle, with txtOCOrthoStat as a
        /// TextBox placed with them. Nothing in these declarations ties the three together, so
        /// their states only agree if code sets them together.
        /// </summary>
        private System.Windows.Forms.Button btnOCDisOrtho;
        private System.Windows.Forms.Button btnOCEnOrtho;
        private System.Windows.Forms.TextBox txtOCOrthoStat;
        private System.Windows.Forms.Label label21;
        /// <summary>
        /// The three matching-axis boxes (ZZ, YY, XX) that complete the nine-box axis-pair set
        /// started with txtInitXY, each with its own generic label.
        /// </summary>
        private System.Windows.Forms.TextBox txtInitZZ;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.TextBox txtInitYY;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.TextBox txtInitXX;
        /// <summary>
        /// A second ProgressBar, with the same rule: Value must stay within Minimum..Maximum or the
        /// setter throws.
        /// </summary>
        private System.Windows.Forms.ProgressBar pbrInitProg;
        
        /// <summary>
        /// Sets the analog gauge range.
        /// </summary>
        private System.Windows.Forms.ComboBox cbDataCntrlsAGRange;

        /// <summary>
        /// High and low chart limits arrive as text and must be parsed. After parsing, a low value
        /// that is not below the high value gives no valid axis range, because a chart axis needs
        /// Minimum below Maximum.
        /// </summary>
        private System.Windows.Forms.TextBox txtDataCntrlsChrtHi;
        private System.Windows.Forms.TextBox txtDataCntrlsChrtLow;
        private System.Windows.Forms.Label lblDataCntrlsHi;
        private System.Windows.Forms.Label lblDataCntrlsLow;
        /// <summary>
        /// A CheckBox placed with btOptimizePorts and the COM page. Its Checked value is read on
        /// demand, and nothing here stores it in the port arrays.
        /// </summary>
        private System.Windows.Forms.CheckBox cbFilterPorts;
        private System.Windows.Forms.Button btOptimizePorts;
        /// <summary>
        /// The data-log button and txtFileResult, a TextBox that appears beside it; the save dialog
        /// field DataLoggerFileDialog is declared in the first region, not among these controls.
        /// </summary>
        private System.Windows.Forms.Button btnFileDataLog;
        private System.Windows.Forms.TextBox txtFileResult;
        private System.Windows.Forms.Button btnCalPolarity;
        private System.Windows.Forms.Button btnSenACDC;
        private System.Windows.Forms.Button btnHelpSerialCmds;
        private System.Windows.Forms.Button btnDigitizerGetSampFreq;
        private System.Windows.Forms.Button btnDigBinEnc;
        private System.Windows.Forms.Button btnSenReadDelay;
        private System.Windows.Forms.Button btnSenReadDelayReturn;
        private System.Windows.Forms.PictureBox pbReadDelayLogo;
        /// <summary>
        /// Per-probe read delays arrive as text in txtProbe1Delay and txtProbe2Delay and have to be
        /// parsed before use. The set buttons are declared probe 2 first, which does not affect how
        /// they work.
        /// </summary>
        private System.Windows.Forms.Button btnSetProbe2Delay;
        private System.Windows.Forms.Button btnSetProbe1Delay;
        private System.Windows.Forms.Label lblProbe2Delay;
        private System.Windows.Forms.Label lblProbe1Delay;
        private System.Windows.Forms.TextBox txtProbe2Delay;
        private System.Windows.Forms.TextBox txtProbe1Delay;
        private System.Windows.Forms.Button btnSenCoupleAC;
        private System.Windows.Forms.Button btnCoupleACReturn;
        private System.Windows.Forms.PictureBox pbCoupleACLogo;
        /// <summary>
        /// Four set Buttons: AC and DC for each of suffix 1 and suffix 2. Each is independent, so
        /// pressing one does not change the look or state of its partner unless code does so.
        /// </summary>
        private System.Windows.Forms.Button btnCoupleACSetDC2;
        private System.Windows.Forms.Button btnCoupleACSetAC2;
        private System.Windows.Forms.Label lblCoupleACP2;
        private System.Windows.Forms.Button btnCoupleACSetDC1;
        private System.Windows.Forms.Button btnCoupleACSetAC1;
        private System.Windows.Forms.Label lblCoupleACP1;
        #endregion

    }
}
