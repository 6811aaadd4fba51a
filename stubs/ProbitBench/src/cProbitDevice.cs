// Stand-in for a Probit device (QuavaRia, QuavaRia2, ProbitDiagnostic, ProbitSniffer) behind its FTDI serial
// port. It speaks the Probit protocol with GalvoDex's own frame and data-type classes: one reply per command
// (an ACK or the data answer), its packet index counting up on every frame it sends, and answers computed
// from what it was sent. Its analog side is a set of fixed linear models (see Simulate): what the bench's
// instruments measure (cBench) and what its own inputs read follow from the device data written to it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using GalvoDex;
using GalvoDex.Communication;
using ProbitConstants.Probit.Defines;
using Defines = GalvoDex.Global.Defines;
using Command = GalvoDex.Communication.cProbitFrame.eProbitCommand;
using Answer = GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate;

namespace ProbitBench
{
    public class cProbitDevice : aSerialDevice
    {
        public const byte FIRMWARE_VERSION = 58;
        public const ushort NVM_WRITE = 0xDADE;
        public const int REBOOT_DURATION_MS = 200;

        private static readonly Type u8 = typeof(cUChar), u16 = typeof(cUShort), u32 = typeof(cULong), u64 = typeof(cULongLong);

        /// <summary>The NVM blocks that 0xDADE frames write: system, dongle and evaluation information.</summary>
        private static readonly Type[][] NVM_LAYOUTS = {
            new Type[] { u8, u8, u16, u8, u8, u16, u16 },
            new Type[] { u8, u8, u8, u8, u64, u64, u64, u32, u16, u8, u64, u32, u16, u8, u8, u64, u32, u16, u8 },
            new Type[] { u8, u8, u32, u32 } };

        private static readonly MethodInfo GetCommandDataTypes =
            typeof(cProbitFrame).GetMethod("GetCommandDataTypes", BindingFlags.NonPublic | BindingFlags.Static);

        public readonly Defines.eHardwareDeviceType m_hardware_type;

        // the simulated state
        public readonly List<aProbitDataType>[] m_nvm = new List<aProbitDataType>[NVM_LAYOUTS.Length];
        public readonly Dictionary<long, cDeviceData> m_device_data = new Dictionary<long, cDeviceData>();
        public bool m_calibration_output_mode;
        public byte m_io_extension_mode, m_io_extension_baudrate;
        /// <summary>The IO-extension port: where the device sends its bytes out (wired by the bench).</summary>
        public Action<byte[]> m_io_extension_port;
        private readonly List<byte> m_io_extension_received = new List<byte>();
        public readonly List<cTimingData> m_session_buffer = new List<cTimingData>();
        public bool m_gears_locked;
        public readonly Dictionary<long, cGearData> m_gear_data = new Dictionary<long, cGearData>();

        private readonly DateTime m_plugged_in = DateTime.Now;
        private DateTime m_last_sent;
        private uint m_commands_received, m_frames_sent;
        private readonly List<byte> m_received = new List<byte>();
        private readonly object m_frame_lock = new object();
        private byte m_packet_index;

        public cProbitDevice(Defines.eHardwareDeviceType hardware_type)
        {
            m_hardware_type = hardware_type;
            for (int i = 0; i < m_nvm.Length; i++)
                m_nvm[i] = Zero(NVM_LAYOUTS[i]);
        }

        protected override string[] GetPnpLines()
        {
            string pid = new Dictionary<Defines.eHardwareDeviceType, string> {
                { Defines.eHardwareDeviceType.QUAVARIA, "D043" }, { Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC, "D045" },
                { Defines.eHardwareDeviceType.PROBIT_SNIFFER, "D046" }, { Defines.eHardwareDeviceType.PROBIT_LAB2, "D047" } }[m_hardware_type];
            return new[] { cProbitConnectionInfo.GetHardwareName(m_hardware_type),
                string.Format("FTDIBUS\\VID_0403+PID_{0}+{1}A\\0000", pid, GetSerialNumber()) };
        }

        /// <summary>The FTDI serial number (8 characters) of this device.</summary>
        public string GetSerialNumber()
        {
            return string.Format("PB{0}{1:D5}", (int)m_hardware_type, int.Parse(m_port_name.Substring(3)));
        }

        /// <summary>Bytes arriving on the IO-extension port.</summary>
        public void ReceiveIOExtension(IEnumerable<byte> data)
        {
            lock (m_io_extension_received)
            {
                m_io_extension_received.AddRange(data);
                Monitor.PulseAll(m_io_extension_received);
            }
        }

        /// <summary>
        /// Like a running Probit, it sends a frame at least every second (DEBUG_DATA: uptime in ms, commands received,
        /// frames sent), but only once the program has read the last one.
        /// </summary>
        protected override void Idle()
        {
            if (DateTime.Now - m_last_sent >= TimeSpan.FromSeconds(1) && GetPendingBytes() == 0)
                SendFrame(Answer.DEBUG_DATA, 0, new cUChar(0), new cULong((uint)(DateTime.Now - m_plugged_in).TotalMilliseconds),
                    new cULong(m_commands_received), new cULong(m_frames_sent));
        }

        protected override void Receive(byte[] data)
        {
            m_received.AddRange(data);
            while (m_received.Count >= cProbitFrame.PROBIT_OVERHEAD_SIZE)
            {
                ushort header = (ushort)(m_received[0] | (m_received[1] << 8));
                int length = m_received[4] | (m_received[5] << 8);
                if ((!Enum.IsDefined(typeof(Command), (int)header) && header != NVM_WRITE) || length < cProbitFrame.PROBIT_OVERHEAD_SIZE)
                {
                    m_received.RemoveAt(0);
                    continue;
                }
                if (m_received.Count < length)
                    return;
                byte checksum = 0;
                for (int i = 0; i < length; i++)
                    if (i != 7) checksum += m_received[i];
                if (checksum != m_received[7])
                {
                    m_received.RemoveAt(0);
                    continue;
                }
                m_commands_received++;
                ushort frame_id = (ushort)(m_received[2] | (m_received[3] << 8));
                List<byte> payload = m_received.GetRange(cProbitFrame.PROBIT_OVERHEAD_SIZE, length - cProbitFrame.PROBIT_OVERHEAD_SIZE);
                m_received.RemoveRange(0, length);
                if (header == NVM_WRITE)
                {
                    List<aProbitDataType> block = payload.Count > 0 && payload[0] < NVM_LAYOUTS.Length ? Parse(payload, NVM_LAYOUTS[payload[0]]) : null;
                    if (block != null) m_nvm[payload[0]] = block;
                    continue;
                }
                object[] arguments = { header, new List<Type>() };
                GetCommandDataTypes.Invoke(null, arguments);
                List<aProbitDataType> values = Parse(payload, (List<Type>)arguments[1]);
                if (values == null || !Execute((Command)header, frame_id, values))
                    SendFrame(Answer.NOT_ACKNOWLEDGE, frame_id);
            }
        }

        /// <summary>Carries out one command; false to refuse it.</summary>
        private bool Execute(Command command, ushort frame_id, List<aProbitDataType> values)
        {
            switch (command)
            {
                case Command.GET_DEVICE_INFORMATION:
                {
                    cInformationDataEnums.eInformationType type = (cInformationDataEnums.eInformationType)((cUChar)values[0]).m_value;
                    List<aProbitDataType> information = GetInformation(type);
                    if (information == null) return false;
                    SendFrame(Answer.DEVICE_INFORMATION, frame_id, new cInformationData(type, information));
                    return true;
                }
                case Command.SET_DEVICE_DATA_VALUE:
                    foreach (cDeviceData data in values)
                    {
                        m_device_data[Key(data.m_data_type)] = data;
                        if (data.m_data_type.m_category == cDeviceDataEnums.eDeviceDataCategory.CALIBRATION)
                            m_last_calibration[data.m_data_type.m_id] = data.m_data_type.m_parameters;
                    }
                    Simulate();
                    break;
                case Command.GET_DEVICE_DATA_VALUE:
                {
                    List<aProbitDataType> answer = new List<aProbitDataType>();
                    foreach (cDeviceDataType type in values)
                    {
                        Type[] value_types = cDeviceDataEnums.GetValueTypes(type.m_category, type.m_id);
                        if (value_types == null) return false;
                        cDeviceData data;
                        // the inputs read now; calibration values not written yet are the ones the device ships with
                        answer.Add(new cDeviceData(type, Measure(type) ?? (m_device_data.TryGetValue(Key(type), out data) ? data.m_values
                            : type.m_category == CAL && value_types[0] == u32 ? new List<aProbitDataType> { new cULong(Nominal(type.m_id, type.m_parameters)) } : Zero(value_types))));
                    }
                    SendFrame(Answer.DEVICE_DATA_VALUE, frame_id, answer.ToArray());
                    return true;
                }
                case Command.SET_CALIBRATION_OUTPUT_MODE:
                    m_calibration_output_mode = ((cBool)values[0]).m_value;
                    Simulate();
                    break;
                case Command.SETUP_IO_EXTENSION_DATA:
                    m_io_extension_mode = ((cUChar)values[0]).m_value;
                    m_io_extension_baudrate = ((cUChar)values[1]).m_value;
                    break;
                case Command.TRANSMIT_IO_EXTENSION_DATA:
                    TransmitIOExtension(frame_id, values);
                    return true;
                case Command.BUILD_SESSION_BUFFER_TIMING:
                {
                    cSessionControl session_control = (cSessionControl)values[1];
                    if (((cBool)values[0]).m_value) m_session_buffer.Clear();
                    m_session_buffer.AddRange(values.GetRange(2, values.Count - 2).ConvertAll(value => (cTimingData)value));
                    SendFrame(Answer.ACKNOWLEDGE, frame_id);
                    for (int loop = 0; loop < session_control.m_session_loops; loop++)
                        SendFrame(Answer.TIMING_DATA, session_control.m_session_id, ReceiveSession((byte)loop).ToArray());
                    return true;
                }
                case Command.CLEAR_SESSION_BUFFER_AND_SESSION_PIPE:
                    m_session_buffer.Clear();
                    break;
                case Command.LOCK_GEARS_SIMULATION:
                    m_gears_locked = ((cBool)values[0]).m_value;
                    break;
                case Command.SET_GEAR_DATA_VALUE:
                    for (int gear = 0; gear < 64; gear++)
                        if ((((cGearsAddressMask)values[1]).m_value >> gear & 1) != 0)
                            for (int i = 2; i < values.Count; i++)
                                m_gear_data[Key(gear, ((cGearData)values[i]).m_data_type)] = (cGearData)values[i];
                    break;
                case Command.GET_GEAR_DATA_VALUE:
                {
                    byte gear = ((cUChar)values[0]).m_value;
                    List<aProbitDataType> answer = new List<aProbitDataType> { values[0] };
                    foreach (cGearDataType type in values.GetRange(1, values.Count - 1))
                    {
                        cGearData data;
                        answer.Add(new cGearData(type, m_gear_data.TryGetValue(Key(gear, type), out data) ? data.m_values : new List<aProbitDataType>()));
                    }
                    SendFrame(Answer.GEAR_DATA_VALUE, frame_id, answer.ToArray());
                    return true;
                }
                case Command.RESET_GEAR:
                    foreach (long key in new List<long>(m_gear_data.Keys))
                        if ((((cGearsAddressMask)values[0]).m_value >> (int)(key >> 16) & 1) != 0)
                            m_gear_data.Remove(key);
                    break;
                case Command.BUILD_SESSION_BUFFER_BIT_FRAME:
                    // the transmitter drives the frame onto the bus: what the scope sees
                    foreach (aProbitDataType value in values)
                        if (value is cBitFrameData)
                        {
                            cBitFrameData frame = (cBitFrameData)value;
                            cBench.s_signal_high = Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_HIGH_LEVEL, 0, 16);
                            cBench.s_signal_low = Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_LOW_LEVEL, 0, 0);
                            cBench.s_signal_frequency = 1e6 / (frame.m_halfbit_duration_1 + frame.m_halfbit_duration_2);
                            cBench.s_signal_duty = (double)frame.m_halfbit_duration_1 / (frame.m_halfbit_duration_1 + frame.m_halfbit_duration_2);
                            cBench.s_signal_edge = frame.m_slope_1 * 1e-6;
                        }
                    break;
                case Command.RESET_DEVICE:
                case Command.REBOOT_DEVICE:
                    m_calibration_output_mode = false;
                    m_last_calibration.Clear();
                    SendFrame(Answer.ACKNOWLEDGE, frame_id);
                    // a reset completes before the next command is answered; a reboot takes its time
                    if (command == Command.RESET_DEVICE)
                        SendFrame(Answer.BOOT_COMPLETE, 0);
                    else
                        ThreadPool.QueueUserWorkItem(state => { Thread.Sleep(REBOOT_DURATION_MS); SendFrame(Answer.BOOT_COMPLETE, 0); });
                    return true;
            }
            // the other commands (triggers, macros, bit frames, frame generator, flush) are taken as they are
            SendFrame(Answer.ACKNOWLEDGE, frame_id);
            return true;
        }

        private List<aProbitDataType> GetInformation(cInformationDataEnums.eInformationType type)
        {
            List<aProbitDataType> system = m_nvm[0], dongle = m_nvm[1], evaluation = m_nvm[2];
            switch (type)
            {
                case cInformationDataEnums.eInformationType.API_INFO_HARDWARE:
                    return new List<aProbitDataType> { new cUChar((byte)m_hardware_type), new cUChar(FIRMWARE_VERSION),
                        system[2], system[3], system[4], system[5], system[6], new cUShort(cProbitFrame.PROBIT_MAXIMUM_FRAME_SIZE) };
                case cInformationDataEnums.eInformationType.DEV_INFO_SUPPORTED:
                    return new List<aProbitDataType> { dongle[3], dongle[4], dongle[5], dongle[6] };
                case cInformationDataEnums.eInformationType.DEV_INFO_NUM_APP_CTRL:
                    return new List<aProbitDataType> { dongle[9] };
                case cInformationDataEnums.eInformationType.DEV_INFO_NUM_INPUT_DEV:
                    return new List<aProbitDataType> { dongle[14], dongle[15] };
                case cInformationDataEnums.eInformationType.TEST_EVALUATION_TIME:
                    return new List<aProbitDataType> { evaluation[2], evaluation[3] };
                case cInformationDataEnums.eInformationType.SPECIFIC_INFO:
                    return new List<aProbitDataType>(Array.ConvertAll(GetSerialNumber().ToCharArray(), c => (aProbitDataType)new cUChar((byte)c)));
            }
            return null;
        }

        /// <summary>The session buffer as the device's receiver sees it: levels, adjacent equal levels joined;
        /// nothing when its threshold lies outside the transmitted levels.</summary>
        private List<aProbitDataType> ReceiveSession(byte loop)
        {
            List<aProbitDataType> received = new List<aProbitDataType> { new cUChar(loop) };
            double high = Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_HIGH_LEVEL, 0, 16),
                low = Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_LOW_LEVEL, 0, 0);
            if (Threshold() <= low || Threshold() >= high)
                return received;
            cTimingData last = null;
            foreach (cTimingData timing in m_session_buffer)
            {
                if (last != null && last.m_high == timing.m_high)
                    last.m_duration = (ushort)Math.Min(ushort.MaxValue, last.m_duration + timing.m_duration);
                else
                    received.Add(last = new cTimingData(timing.m_duration, timing.m_high));
            }
            // a threshold below the middle of the transmitted levels sees the high phases longer (1 us per threshold count)
            int shift = (int)Math.Round(((high + low) / 2 - Threshold()) / THRESHOLD_VOLTS);
            foreach (aProbitDataType item in received.GetRange(1, received.Count - 1))
                ((cTimingData)item).m_duration = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, ((cTimingData)item).m_duration + (((cTimingData)item).m_high ? shift : -shift)));
            return received;
        }

        /// <summary>Sends the bytes out on the IO-extension port and answers with what comes back within the timeout.</summary>
        private void TransmitIOExtension(ushort frame_id, List<aProbitDataType> values)
        {
            byte expected = ((cUChar)values[0]).m_value;
            int timeout_ms = ((cUShort)values[1]).m_value;
            SendFrame(Answer.ACKNOWLEDGE, frame_id);
            lock (m_io_extension_received)
                m_io_extension_received.Clear();
            if (m_io_extension_port != null)
                m_io_extension_port(values.GetRange(2, values.Count - 2).ConvertAll(value => ((cUChar)value).m_value).ToArray());
            ThreadPool.QueueUserWorkItem(state =>
            {
                List<aProbitDataType> answer = new List<aProbitDataType>();
                lock (m_io_extension_received)
                {
                    DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
                    for (TimeSpan left; m_io_extension_received.Count < expected && (left = end - DateTime.Now) > TimeSpan.Zero; )
                        Monitor.Wait(m_io_extension_received, left);
                    for (int i = 0; i < Math.Min((int)expected, m_io_extension_received.Count); i++)
                        answer.Add(new cUChar(m_io_extension_received[i]));
                }
                SendFrame(Answer.IO_EXTENSION_DATA_ACKNOWLEDGE, frame_id, answer.ToArray());
            });
        }

        #region the analog side: fixed linear models
        /// <summary>Output stages: volts per DAC count and the volts at count 0 (BPS and transmitter), amperes per count of the
        /// current limit; the receiver threshold in volts per count; the ADC and scope inputs in volts per count.</summary>
        public const double DAC_VOLTS = 0.0305, DAC_ZERO = -7.5, DAC_AMPERES = 0.00035, THRESHOLD_VOLTS = 0.025, ADC_VOLTS = 0.01, SCOPE_VOLTS = 0.1;
        /// <summary>The short-circuit module on digital switch 0 and the reference load on the bus (ohms).</summary>
        public const double SHORT_OHMS = 1, LOAD_OHMS = 8000;
        /// <summary>The grid of the PBL2 BPS calibration: bus voltages (V) and current limits (mA).</summary>
        public static readonly double[] BPS_VOLTAGES = { 0, 0.5, 3, 4.5, 6.5, 8, 9.5, 12, 14, 16, 18, 20, 22.5, 23 }, BPS_CURRENTS = { 8, 25, 50, 100, 150, 200, 250, 300 };
        /// <summary>This device's own errors against the nominal models: what its calibration has to take out.</summary>
        public double m_voltage_error = 0.2, m_current_error = 0.002, m_threshold_error = 0.025;
        /// <summary>The analog inputs 1 and 2 (V).</summary>
        public readonly double[] m_analog_in = new double[2];
        /// <summary>Per calibration id, the parameter of the value written last: in calibration output mode the stages output it.</summary>
        private readonly Dictionary<ushort, ushort> m_last_calibration = new Dictionary<ushort, ushort>();

        private const cDeviceDataEnums.eDeviceDataCategory RW = cDeviceDataEnums.eDeviceDataCategory.READ_WRITE,
            WO = cDeviceDataEnums.eDeviceDataCategory.WRITE_ONLY, CAL = cDeviceDataEnums.eDeviceDataCategory.CALIBRATION;
        private const int BPS_VOLTAGE = (int)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_VOLTAGE,
            BPS_CURRENT = (int)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_CURRENT,
            RECEIVER_THRESHOLD = (int)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_RECEIVER_THRESHOLD_VOLTAGE,
            TRANSMITTER_VOLTAGE = (int)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_TRANSMITTER_VOLTAGE;

        /// <summary>The value written last (the first of its values), or the default.</summary>
        private double Number(cDeviceDataEnums.eDeviceDataCategory category, int id, int parameter, double default_value)
        {
            cDeviceData data;
            if (!m_device_data.TryGetValue(((long)category << 32) | ((long)id << 16) | (ushort)parameter, out data)) return default_value;
            aProbitDataType value = data.m_values[0];
            if (value is cBool) return ((cBool)value).m_value ? 1 : 0;
            if (value is cUChar) return ((cUChar)value).m_value;
            if (value is cUShort) return ((cUShort)value).m_value;
            if (value is cULong) return ((cULong)value).m_value;
            if (value is cVoltage) return ((cVoltage)value).Voltage;
            if (value is cTVoltage) return ((cTVoltage)value).Voltage;
            return value is cCurrent ? ((cCurrent)value).Current : default_value;
        }

        /// <summary>The calibration value the device ships with: the nominal models' count for the cell.</summary>
        private uint Nominal(int id, int parameter)
        {
            int low = parameter & 0xFF;
            bool pbl2 = m_hardware_type != Defines.eHardwareDeviceType.QUAVARIA;
            switch (id)
            {
                case BPS_VOLTAGE:
                    return (uint)Math.Round(((pbl2 ? BPS_VOLTAGES[Math.Min(low, 13)] : low / 2.0 - 6.5) - DAC_ZERO) / DAC_VOLTS);
                case TRANSMITTER_VOLTAGE:
                    return (uint)Math.Round((low / 2.0 - 6.5 - DAC_ZERO) / DAC_VOLTS);
                case BPS_CURRENT:
                    return (uint)Math.Round((pbl2 ? BPS_CURRENTS[Math.Min(low, 7)] : (low == 0 ? 100 : 250)) / 1000 / DAC_AMPERES);
                case RECEIVER_THRESHOLD:
                    return (uint)Math.Round(8 / THRESHOLD_VOLTS);
            }
            return 0;
        }

        private double Calibration(int id, int parameter)
        {
            return Number(CAL, id, parameter, Nominal(id, parameter));
        }

        /// <summary>The DAC count of a stage: in calibration output mode the value written last, otherwise the
        /// calibration table at the settings (BPS: interpolated over the level at the nearest current limit).</summary>
        private double Dac(int id)
        {
            ushort parameter;
            if (m_calibration_output_mode && m_last_calibration.TryGetValue((ushort)id, out parameter))
                return Calibration(id, parameter);
            double level = Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_VOLTAGE_LEVEL, 0, 16);
            double limit = Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_CURRENT_LIMIT, 0, 230);
            if (id == TRANSMITTER_VOLTAGE)
                level = Number(WO, (int)cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_TRANSMITTER_VOLTAGE_LEVEL, 0, 16);
            if (m_hardware_type == Defines.eHardwareDeviceType.QUAVARIA || id == TRANSMITTER_VOLTAGE)
                return (level - DAC_ZERO) / DAC_VOLTS;
            int c = Nearest(BPS_CURRENTS, limit), v = Nearest(BPS_VOLTAGES, level);
            if (id == BPS_CURRENT)
                return Calibration(id, c | (Math.Max(v, 2) << 8));
            int v0 = Math.Min(Math.Max(0, BPS_VOLTAGES[v] > level ? v - 1 : v), 12);
            double share = (level - BPS_VOLTAGES[v0]) / (BPS_VOLTAGES[v0 + 1] - BPS_VOLTAGES[v0]);
            return Calibration(id, v0 | (c << 8)) * (1 - share) + Calibration(id, (v0 + 1) | (c << 8)) * share;
        }

        private static int Nearest(double[] grid, double x)
        {
            int nearest = 0;
            for (int i = 1; i < grid.Length; i++)
                if (Math.Abs(grid[i] - x) < Math.Abs(grid[nearest] - x)) nearest = i;
            return nearest;
        }

        /// <summary>The receiver threshold (V): the calibration value written last in calibration output mode, else the level set.</summary>
        private double Threshold()
        {
            ushort parameter;
            if (m_calibration_output_mode && m_last_calibration.TryGetValue(RECEIVER_THRESHOLD, out parameter))
                return THRESHOLD_VOLTS * Calibration(RECEIVER_THRESHOLD, parameter) + m_threshold_error;
            return Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_RECEIVER_THRESHOLD_LEVEL, 0, 8);
        }

        /// <summary>The DUT bus from the stage selects, the DAC counts and the short circuit of digital switch 0.</summary>
        private void Simulate()
        {
            double voltage = 0, limit = double.MaxValue;
            if (Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_BPS_STAGE_SELECT, 0, 0) != 0)
            {
                voltage = DAC_ZERO + DAC_VOLTS * Dac(BPS_VOLTAGE) + m_voltage_error;
                limit = DAC_AMPERES * Dac(BPS_CURRENT) + m_current_error;
            }
            else if (Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_TRANSMITTER_STAGE_SELECT, 0, 1) != 0)
                voltage = DAC_ZERO + DAC_VOLTS * Dac(TRANSMITTER_VOLTAGE) + m_voltage_error;
            if (Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_SWITCH, 0, 0) != 0)
            {
                cBench.s_bus_current = Math.Min(limit, Math.Abs(voltage) / SHORT_OHMS);
                cBench.s_bus_voltage = cBench.s_bus_current * SHORT_OHMS;
            }
            else
            {
                cBench.s_bus_voltage = voltage;
                cBench.s_bus_current = voltage / LOAD_OHMS;
            }
        }

        /// <summary>What the device's own inputs read now (READ_ONLY data); null for other data.</summary>
        private List<aProbitDataType> Measure(cDeviceDataType type)
        {
            if (type.m_category != cDeviceDataEnums.eDeviceDataCategory.READ_ONLY) return null;
            int index = type.m_parameters & 0xFF;
            switch ((cDeviceDataEnums.eDeviceDataID_ReadOnly)type.m_id)
            {
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_DIGITAL_IN:
                    // the digital outputs are looped back to the inputs on the bench
                    return new List<aProbitDataType> { new cBool(true), new cBool(Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_DIGITAL_OUT, index, 0) != 0) };
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_ANALOG_IN:
                    double volts = index < m_analog_in.Length ? m_analog_in[index] : cBench.s_bus_voltage;
                    return new List<aProbitDataType> { new cBool(true), new cUShort((ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(volts / ADC_VOLTS)))) };
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_SCOPE:
                    return new List<aProbitDataType> { new cUChar((byte)Math.Max(0, Math.Min(255, Math.Round(cBench.s_bus_voltage / SCOPE_VOLTS)))) };
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_RECEIVER_LEVEL:
                    return new List<aProbitDataType> { new cBool(cBench.s_bus_voltage > Threshold()) };
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_MEASURE_PORT_USED:
                    return new List<aProbitDataType> { new cBool(Number(WO, (int)cDeviceDataEnums.eDeviceDataID_WriteOnly.DATA_CURRENT_MEASURE_PORT_FORCE_BRIDGE, 0, 0) != 0) };
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_MAINS_POWER:
                    return new List<aProbitDataType> { new cBool(true), new cBool(Number(RW, (int)cDeviceDataEnums.eDeviceDataID_ReadWrite.DATA_SUPPLY_ON_DUT, 0, 0) != 0) };
                case cDeviceDataEnums.eDeviceDataID_ReadOnly.DATA_CURRENT_TEMPERATURE:
                    // 25 degrees plus 20 degrees per watt on the bus
                    return new List<aProbitDataType> { new cTemperature(25 + 20 * Math.Abs(cBench.s_bus_voltage * cBench.s_bus_current)) };
            }
            return null;
        }
        #endregion

        /// <summary>Sends one frame to the program, with the next packet index.</summary>
        protected void SendFrame(Answer header, ushort frame_id, params aProbitDataType[] values)
        {
            lock (m_frame_lock)
            {
                cProbitFrame frame = new cProbitFrame((ushort)header, frame_id, 0, 0, 0, new List<aProbitDataType>(values));
                frame.SetFrameValid(m_packet_index++);
                m_frames_sent++;
                m_last_sent = DateTime.Now;
                List<byte> bytes = new List<byte>();
                frame.ToBytes(bytes);
                Send(bytes);
            }
        }

        /// <summary>Reads values of the given types; null unless they fill the payload exactly.</summary>
        private static List<aProbitDataType> Parse(List<byte> payload, IEnumerable<Type> types)
        {
            List<byte> rest = new List<byte>(payload);
            List<aProbitDataType> values = new List<aProbitDataType>();
            foreach (Type type in types)
            {
                bool is_list;
                object value = aProbitDataType.FromBytes(rest, true, type, out is_list);
                if (value == null) return null;
                if (is_list) values.AddRange((List<aProbitDataType>)value); else values.Add((aProbitDataType)value);
            }
            return rest.Count == 0 ? values : null;
        }

        private static List<aProbitDataType> Zero(Type[] types)
        {
            return new List<aProbitDataType>(Array.ConvertAll(types, type => (aProbitDataType)FormatterServices.GetUninitializedObject(type)));
        }

        private static long Key(cDeviceDataType type)
        {
            return ((long)type.m_category << 32) | ((long)type.m_id << 16) | type.m_parameters;
        }

        private static long Key(int gear, cGearDataType type)
        {
            return ((long)gear << 16) | type.m_value;
        }
    }
}
