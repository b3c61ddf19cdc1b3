namespace USBMagV2
{
    using System;
    using System.IO.Ports;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Threading;

    /// <summary>
    /// Two gaps of Mono's SerialPort that the program meets, filled under Mono alone (under .NET
    /// this does nothing). Mono never raises DataReceived, and the receive buffers are filled only
    /// by its handlers: a background thread raises each open port's DataReceived handlers whenever
    /// bytes wait, as .NET does. Mono's ReadExisting on an empty buffer waits for ReadTimeout and
    /// throws instead of returning "": each opened port's stream is wrapped so that a read of no
    /// bytes returns at once.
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
            FieldInfo stream = typeof(SerialPort).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance);

            Thread pump = new Thread(() =>
            {
                while (true)
                {
                    foreach (SerialPort SP in ports)
                    {
                        // A port closed between the two tests throws; it is skipped until reopened.
                        try
                        {
                            object s = stream.GetValue(SP);
                            if (s != null && !RemotingServices.IsTransparentProxy(s))
                            {
                                stream.SetValue(SP, new EmptyReadProxy(s, stream.FieldType).GetTransparentProxy());
                            }
                            if (SP.IsOpen && (SP.BytesToRead > 0)) { raise.Invoke(SP, args); }
                        }
                        catch { }
                    }
                    Thread.Sleep(10);
                }
            });
            pump.IsBackground = true;
            pump.Start();
        }

        /// <summary>
        /// Passes every call on to the port's own stream, but a Read of no bytes returns 0 at once.
        /// </summary>
        class EmptyReadProxy : RealProxy
        {
            readonly object target;

            public EmptyReadProxy(object target, Type type) : base(type) { this.target = target; }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                if (call.MethodName == "Read" && (int)call.Args[2] == 0) { return new ReturnMessage(0, null, 0, null, call); }
                try
                {
                    return new ReturnMessage(call.MethodBase.Invoke(target, call.Args), null, 0, null, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
            }
        }
    }
}
