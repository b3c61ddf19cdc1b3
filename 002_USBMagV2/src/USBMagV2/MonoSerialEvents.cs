namespace USBMagV2
{
    using System;
    using System.IO.Ports;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Mono's SerialPort never raises DataReceived, and the receive buffers are filled only by its
    /// handlers. Under Mono this raises each open port's DataReceived handlers from a background
    /// thread whenever bytes wait, as .NET does; under .NET it does nothing.
    /// </summary>
    static class MonoSerialEvents
    {
        public static void Start(params SerialPort[] ports)
        {
            if (Type.GetType("Mono.Runtime") == null) { return; }

            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            object[] args = { Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null) };

            Thread pump = new Thread(() =>
            {
                while (true)
                {
                    foreach (SerialPort SP in ports)
                    {
                        // A port closed between the two tests throws; it is skipped until reopened.
                        try { if (SP.IsOpen && (SP.BytesToRead > 0)) { raise.Invoke(SP, args); } }
                        catch { }
                    }
                    Thread.Sleep(10);
                }
            });
            pump.IsBackground = true;
            pump.Start();
        }
    }
}
