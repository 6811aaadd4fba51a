// Stand-in for the bench: plugs in the requested serial devices in the current directory and serves
// them until Enter, Ctrl+C or SIGTERM.
using System;
using System.Collections.Generic;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;
using Defines = GalvoDex.Global.Defines;

namespace ProbitBench
{
    public static class Program
    {
        /// <summary>The device kinds, by the name given on the command line.</summary>
        public static readonly Dictionary<string, Func<aSerialDevice>> s_kinds = new Dictionary<string, Func<aSerialDevice>>
        {
            { "QuavaRia2", () => new cProbitDevice(Defines.eHardwareDeviceType.PROBIT_LAB2) },
            { "QuavaRia", () => new cProbitDevice(Defines.eHardwareDeviceType.QUAVARIA) },
            { "ProbitDiagnostic", () => new cProbitDevice(Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC) },
            { "ProbitSniffer", () => new cProbitDevice(Defines.eHardwareDeviceType.PROBIT_SNIFFER) },
            { "Fluke8808A", () => new cFlukeDevice("8808A") },
            { "Fluke45", () => new cFlukeDevice("45") },
            { "ExtechSDL400", () => new cExtechDevice() },
            { "TektronixTDS2014", () => new cTektronixDevice() },
            { "KoradKA3005P", () => new cKoradDevice() },
            { "RS232", () => new cRS232AdapterDevice() },
            { "BGLIB", () => new cBGLIBDevice() },
            { "TMCL", () => new cTMCLDevice() },
            { "STM32BootA", () => new cSTM32BootloaderDevice("STM32BL0A") },
            { "STM32BootB", () => new cSTM32BootloaderDevice("STM32BL0B") },
            { "AT91Boot", () => new cAT91BootloaderDevice() },
        };

        public static int Main(string[] args)
        {
            List<aSerialDevice> devices = new List<aSerialDevice>();
            foreach (string kind in args.Length > 0 ? args : new List<string>(s_kinds.Keys).ToArray())
            {
                if (!s_kinds.ContainsKey(kind))
                {
                    Console.Error.WriteLine("unknown device kind " + kind + "; known: " + string.Join(" ", s_kinds.Keys));
                    return 1;
                }
                aSerialDevice device = s_kinds[kind]();
                Console.WriteLine(kind + " on " + device.PlugIn());
                devices.Add(device);
            }
            // the RS232 adapter is wired to the IO-extension port of the (first) Probit device
            cProbitDevice dut = (cProbitDevice)devices.Find(device => device is cProbitDevice);
            foreach (aSerialDevice device in devices)
                if (device is cRS232AdapterDevice && dut != null) ((cRS232AdapterDevice)device).Wire(dut);

            ManualResetEvent stop = new ManualResetEvent(false);
            UnixSignal[] signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            new Thread(() => { UnixSignal.WaitAny(signals); stop.Set(); }) { IsBackground = true }.Start();
            new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();
            foreach (aSerialDevice device in devices)
                device.Unplug();
            return 0;
        }
    }
}
