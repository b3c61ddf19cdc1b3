// Small data types shared by the Form1 pieces: a probe's configuration, field vectors, the
// byte/float union used to decode binary stream records, and the SetText marshalling delegate.
using System.Runtime.InteropServices;

namespace USBMagV2
{
    /// <summary>
    /// Configuration of one probe. A struct on purpose: Probe1, Probe2 and GUIProbe are used
    /// without being created, are copied (GUIProbe = Probe1) and are passed and returned by value.
    /// </summary>
    public struct ProbeConfig
    {
        /// <summary>
        /// Full-scale range of the gauges in Oe (probe float address 20).
        /// </summary>
        public float MeterRng;

        /// <summary>
        /// 0 = English, 1 = Chinese (probe float address 21).
        /// </summary>
        public int language;

        /// <summary>
        /// 1 = dynamic range (PGA gain 1), 0 = low noise (gain 8) (probe float address 22).
        /// </summary>
        public int DynRange;

        /// <summary>
        /// Number of axes: 3 for a three-axis probe, 1 for a single-axis probe, 0 before detection.
        /// </summary>
        public int type;

        /// <summary>
        /// 1 when the ADC runs in fast mode.
        /// </summary>
        public int ADCFast;

        /// <summary>
        /// 1 when the ADC runs in normal mode.
        /// </summary>
        public int ADCNormal;

        /// <summary>
        /// PGA gain.
        /// </summary>
        public int gain;

        /// <summary>
        /// 1 when the low-noise gain is selected.
        /// </summary>
        public int LowNoise;
    }

    /// <summary>
    /// A field vector in Oe.
    /// </summary>
    public struct Vector
    {
        public float x;
        public float y;
        public float z;
    }

    /// <summary>
    /// A field vector with one flag per component telling whether that component is valid
    /// (its text box parsed).
    /// </summary>
    public struct VectValid
    {
        public float x;
        public float y;
        public float z;
        public bool bx;
        public bool by;
        public bool bz;
    }

    /// <summary>
    /// The four bytes of a float. The probe sends each float least-significant byte first, so the
    /// bytes are stored in arrival order from b0 (offset 0) and read back through val.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct binfloat
    {
        [FieldOffset(0)] public float val;
        [FieldOffset(0)] public byte b0;
        [FieldOffset(1)] public byte b1;
        [FieldOffset(2)] public byte b2;
        [FieldOffset(3)] public byte b3;
    }

    /// <summary>
    /// Lets SetText be invoked on the UI thread from a serial-port thread.
    /// </summary>
    public delegate void SetTextCallback(string text);
}
