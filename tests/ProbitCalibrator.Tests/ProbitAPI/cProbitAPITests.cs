// cProbitAPI's jobs (issue 4), each through the real cProbitAPI, cCOMPort with the WMI stand-in, Mono's
// SerialPort and a bench Probit device plugged in in a temporary directory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using GalvoDex;
using GalvoDex.Communication;
using ProbitBench;
using ProbitConstants.Probit.Defines;
using Xunit;
using Defines = GalvoDex.Global.Defines;
using Info = ProbitConstants.Probit.Defines.cInformationDataEnums.eInformationType;
using Cat = ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataCategory;
using Rw = ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_ReadWrite;
using Answer = GalvoDex.Communication.cProbitFrame.eProbitAnswerAndUpdate;

namespace ProbitCalibrator.Tests.ProbitAPI
{
    /// <summary>
    /// In the same collection as cMeasurementAPITests, so the two never run at once; with no class
    /// fixture, xUnit builds a new instance for each fact, so each fact has its own directory, API
    /// and devices.
    /// </summary>
    [Collection("Bench")]
    public class cProbitAPITests : IDisposable
    {
        private readonly string m_old_directory = Directory.GetCurrentDirectory();
        /// <summary>
        /// A fresh random temporary directory for each fact, deleted in Dispose after the previous
        /// current directory is restored.
        /// </summary>
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// Every device that Plug creates is recorded here so that Dispose unplugs it even when a
        /// test fails.
        /// </summary>
        private readonly List<cProbitDevice> m_devices = new List<cProbitDevice>();
        private readonly cProbitAPI m_api = new cProbitAPI();
        /// <summary>
        /// All events, tagged with their source, in one queue, so Next can filter by source while
        /// keeping the order of arrival.
        /// </summary>
        private readonly BlockingCollection<Tuple<string, Defines.eProbitAnswerResult, List<object>>> m_events =
            new BlockingCollection<Tuple<string, Defines.eProbitAnswerResult, List<object>>>();

        public cProbitAPITests()
        {
            Directory.CreateDirectory(m_directory);
            Directory.SetCurrentDirectory(m_directory);
            Assert.True(m_api.Init());
            // Answer, update and special events are tagged "answer", "update" and "special"; these
            // tags are the source strings that Next and the tests match.
            m_api.AddAnswerReceiveEvent((result, values) => m_events.Add(Tuple.Create("answer", result, values)));
            m_api.AddUpdateReceiveEvent((result, values) => m_events.Add(Tuple.Create("update", result, values)));
            m_api.AddSpecialReceiveEvent((result, values) => m_events.Add(Tuple.Create("special", result, values)));
        }

        public void Dispose()
        {
            // The API is uninitialised before the devices are unplugged.
            m_api.Uninit();
            m_devices.ForEach(device => device.Unplug());
            Directory.SetCurrentDirectory(m_old_directory);
            Directory.Delete(m_directory, true);
        }

        private cProbitDevice Plug(Defines.eHardwareDeviceType type)
        {
            cProbitDevice device = new cProbitDevice(type);
            device.PlugIn();
            m_devices.Add(device);
            return device;
        }

        private List<cProbitConnectionInfo> List()
        {
            List<cProbitConnectionInfo> list = new List<cProbitConnectionInfo>();
            // The port list is read again on each call, so it includes every device plugged in so
            // far.
            Assert.True(m_api.GetProbitList(list));
            return list;
        }

        /// <summary>
        /// Plugs a device of the given type, PROBIT_LAB2 by default, and connects to its entry;
        /// Single fails if the port is not listed exactly once.
        /// </summary>
        private cProbitDevice Connect(Defines.eHardwareDeviceType type = Defines.eHardwareDeviceType.PROBIT_LAB2)
        {
            cProbitDevice device = Plug(type);
            Assert.True(m_api.ConnectToProbit(List().Single(info => info.m_device_comport_name == device.m_port_name), ""));
            return device;
        }

        // The next event from source (answer, update or special), past the device's idle DEBUG_DATA; a lost packet fails the test.
        private Tuple<string, Defines.eProbitAnswerResult, List<object>> Next(string source)
        {
            Tuple<string, Defines.eProbitAnswerResult, List<object>> item;
            // Each take waits up to 3 s; events of other sources are consumed and dropped,
            // STREAM_LOST and DEBUG_DATA are passed over, and PACKET_LOST fails the test at once.
            while (m_events.TryTake(out item, 3000))
            {
                Assert.NotEqual(Defines.eProbitAnswerResult.PACKET_LOST, item.Item2);
                if (item.Item1 == source && item.Item2 != Defines.eProbitAnswerResult.STREAM_LOST && item.Item2 != Defines.eProbitAnswerResult.DEBUG_DATA)
                    return item;
            }
            // Reached only when no event at all arrives for 3 s.
            throw new TimeoutException("no " + source);
        }

        // Sends a command under frame id and returns the frame of its OK answer.
        private cProbitFrame Command(ushort frame_id, Func<Defines.eProbitResult> command, Answer expected = Answer.ACKNOWLEDGE)
        {
            // The frame id is set before the command so that the command carries it; the answer's
            // first two parameters must be 0 and that id as an int.
            m_api.SetFrameID(frame_id);
            Assert.Equal(Defines.eProbitResult.OK, command());
            Tuple<string, Defines.eProbitAnswerResult, List<object>> answer = Next("answer");
            Assert.Equal(Defines.eProbitAnswerResult.OK, answer.Item2);
            Assert.Equal(new object[] { 0, (int)frame_id }, answer.Item3.Take(2));
            cProbitFrame frame = (cProbitFrame)answer.Item3[2];
            // ACKNOWLEDGE by default; commands that return data pass the answer header they
            // expect.
            Assert.Equal(expected, frame.GetAnswerHeader());
            return frame;
        }

        private static ulong[] Values(IEnumerable<aProbitDataType> values)
        {
            // Each value is widened to ulong, with a bool as 1 or 0; any type other than the four
            // named ones is cast to cULongLong.
            return values.Select(value => value is cUChar ? ((cUChar)value).m_value : value is cUShort ? ((cUShort)value).m_value
                : value is cULong ? ((cULong)value).m_value : value is cBool ? (((cBool)value).m_value ? 1UL : 0UL) : ((cULongLong)value).m_value).ToArray();
        }

        [Fact]
        public void ListsEveryProbitKindOnItsPort()
        {
            Defines.eHardwareDeviceType[] types = { Defines.eHardwareDeviceType.QUAVARIA, Defines.eHardwareDeviceType.PROBIT_LAB2,
                Defines.eHardwareDeviceType.PROBIT_DIAGNOSTIC, Defines.eHardwareDeviceType.PROBIT_SNIFFER };
            // Devices are plugged in the order of types; the expected side stays in that order
            // while the list is sorted by port name, so the assertion relies on port names rising
            // in plug order. No port may be in use.
            List<cProbitDevice> devices = types.Select(Plug).ToList();
            Assert.Equal(devices.Select(device => Tuple.Create(device.m_hardware_type, device.m_port_name, false)),
                List().Select(info => Tuple.Create(info.m_device_type, info.m_device_comport_name, info.m_device_comport_in_use)).OrderBy(info => info.Item2));
        }

        [Fact]
        public void ConnectsAndDisconnects()
        {
            Connect(Defines.eHardwareDeviceType.QUAVARIA);
            Assert.Equal(Defines.eHardwareDeviceType.QUAVARIA, m_api.IsConnectedWith());
            Command(1, m_api.FlushCommunicationPipe);
            Assert.True(m_api.DisconnectFromProbit());
            // After disconnecting, the connected type reads as PROBIT_UNKNOWN and commands return
            // EXECUTION_ERROR.
            Assert.Equal(Defines.eHardwareDeviceType.PROBIT_UNKNOWN, m_api.IsConnectedWith());
            Assert.Equal(Defines.eProbitResult.EXECUTION_ERROR, m_api.FlushCommunicationPipe());
        }

        [Fact]
        public void ReadsTheInformationThatTheNvmFramesWrote()
        {
            Connect();
            // the NVM frames as the calibrator writes them (system, dongle, evaluation information)
            foreach (aProbitDataType[] nvm in new[] {
                new aProbitDataType[] { new cUChar(0), new cUChar(3), new cUShort(2026), new cUChar(12), new cUChar(10), new cUShort(4711), new cUShort(0) },
                new aProbitDataType[] { new cUChar(1), new cUChar(4), new cUChar(5), new cUChar(16), new cULongLong(7), new cULongLong(8), new cULongLong(9),
                    new cULong(0), new cUShort(0), new cUChar(2), new cULongLong(0), new cULong(0), new cUShort(0), new cUChar(0), new cUChar(3),
                    new cULongLong(11), new cULong(0), new cUShort(0), new cUChar(0) },
                new aProbitDataType[] { new cUChar(2), new cUChar(5), new cULong(100), new cULong(200) } })
            {
                // Each frame is built as an NVM_WRITE with id 0xCACA, made valid, serialised and
                // sent raw through SendDataDirectMode, alongside the ordinary connection.
                cProbitFrame frame = new cProbitFrame(cProbitDevice.NVM_WRITE, 0xCACA, 0, 0, 0, nvm.ToList());
                frame.SetFrameValid(0);
                List<byte> bytes = new List<byte>();
                frame.ToBytes(bytes);
                Assert.True(m_api.SendDataDirectMode(bytes));
            }
            // Several of the expected values come straight from the frames above: 2026, 12, 10 and
            // 4711 from the first, 7, 8, 9, 2 and 11 from the second, and 100 and 200 from the
            // third.
            Dictionary<Info, ulong[]> expected = new Dictionary<Info, ulong[]> {
                { Info.API_INFO_HARDWARE, new ulong[] { 5, 58, 2026, 12, 10, 4711, 0, 65535 } },
                { Info.DEV_INFO_SUPPORTED, new ulong[] { 16, 7, 8, 9 } },
                { Info.DEV_INFO_NUM_APP_CTRL, new ulong[] { 2 } },
                { Info.DEV_INFO_NUM_INPUT_DEV, new ulong[] { 3, 11 } },
                { Info.TEST_EVALUATION_TIME, new ulong[] { 100, 200 } } };
            foreach (KeyValuePair<Info, ulong[]> information in expected)
            {
                // Each information answer must carry exactly one cInformationData of the requested
                // type.
                cInformationData data = (cInformationData)Command(0xCACA, () => m_api.GetDeviceInformation(information.Key), Answer.DEVICE_INFORMATION).m_frame_data.Single();
                Assert.True(cInformationDataEnums.IsValid(data));
                Assert.Equal(information.Key, data.m_info_type);
                Assert.Equal(information.Value, Values(data.m_info_values));
            }
        }

        [Fact]
        public void ReadsBackTheDeviceDataItWasWritten()
        {
            cProbitDevice device = Connect();
            // The level has no parameter and one double; switch 2 gets two bools.
            cDeviceData level = cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_BPS_VOLTAGE_LEVEL, null, new List<object> { 12.5 });
            cDeviceData digital_switch = cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_DIGITAL_SWITCH, 2, new List<object> { true, false });
            Command(1, () => m_api.SetDeviceDataValue(level, digital_switch));
            // Reads back switch 2 and the level, plus switch 3, which was never written.
            List<aProbitDataType> data = Command(2, () => m_api.GetDeviceDataValue(digital_switch.m_data_type, level.m_data_type,
                new cDeviceDataType(Cat.READ_WRITE, (ushort)Rw.DATA_DIGITAL_SWITCH, 3)), Answer.DEVICE_DATA_VALUE).m_frame_data;
            Assert.All(data, item => Assert.True(((cDeviceData)item).IsValid()));
            // The level's null parameter reads back as 0.
            Assert.Equal(new ushort[] { 2, 0, 3 }, data.Select(item => ((cDeviceData)item).m_data_type.m_parameters));
            Assert.Equal(new ulong[] { 1, 0 }, Values(((cDeviceData)data[0]).m_values));
            Assert.Equal(12.5, ((cVoltage)((cDeviceData)data[1]).m_values[0]).Voltage);
            // The switch that was never written reads as two zeros.
            Assert.Equal(new ulong[] { 0, 0 }, Values(((cDeviceData)data[2]).m_values));

            Command(3, () => m_api.SetCalibrationOutputMode(true));
            Assert.True(device.m_calibration_output_mode);
        }

        [Fact]
        public void AnswersATimingSessionWithWhatItsReceiverSaw()
        {
            Connect();
            // Each 50 and 300 of the same level add up to 350 in the update below, giving two
            // low/high pairs.
            cTimingData[] pulse = { new cTimingData(50, false), new cTimingData(300, false), new cTimingData(50, true), new cTimingData(300, true) };
            Command(1, () => m_api.BuildSessionBufferTiming(true, new cSessionControl(7, 0), pulse));
            Command(2, () => m_api.BuildSessionBufferTiming(false, new cSessionControl(7, 1), pulse));
            Tuple<string, Defines.eProbitAnswerResult, List<object>> update = Next("update");
            // The update carries −1 and then the 7 given to the session control, instead of 0 and
            // a frame id.
            Assert.Equal(new object[] { -1, 7 }, update.Item3.Take(2));
            List<aProbitDataType> timings = ((cProbitFrame)update.Item3[2]).m_frame_data;
            // The first data item is skipped; the remaining items are cTimingData.
            Assert.Equal(new[] { "350L", "350H", "350L", "350H" }, timings.Skip(1).Cast<cTimingData>().Select(t => t.m_duration + (t.m_high ? "H" : "L")));

            cBitFrameData bit_frame = new cBitFrameData(416, 416, 0, 0, true, 0x11, 0xFF00, 4, false);
            // Each bit-frame and generator command is only checked for its acknowledgement, in
            // this order, ending with the session buffer and pipe cleared.
            Command(3, () => m_api.BuildSessionBufferBitFrame(true, new cSessionControl(7, 1), bit_frame));
            Command(4, () => m_api.AddSessionPipeBitFrame(true, true, new cSessionControl(7, 1), bit_frame));
            Command(5, () => m_api.SetupConditionalFrameGenerator(new cSessionControl(7, 1), bit_frame, 1, 0, 10, 0, 0, 20, 0));
            Command(6, m_api.StartConditionalFrameGenerator);
            Command(7, m_api.StopConditionalFrameGenerator);
            Command(8, m_api.StopCurrentSessionTransmission);
            Command(9, m_api.ClearSessionBufferAndSessionPipe);
        }

        [Fact]
        public void ReadsBackTheGearDataItWasWritten()
        {
            Connect();
            // The gear simulation is locked before gear data is written.
            Command(1, () => m_api.LockGearsSimulation(true));
            Command(2, () => m_api.SetGearDataValue(1, new cGearsAddressMask(0x0A), new cGearData(new cGearDataType(7), new List<aProbitDataType> { new cULong(42) })));
            // The answer starts with the gear number 3, followed by one cGearData per requested
            // type: 42 for type 7 and an empty value list for type 8, which was never written.
            List<aProbitDataType> gear = Command(3, () => m_api.GetGearDataValue(3, new cGearDataType(7), new cGearDataType(8)), Answer.GEAR_DATA_VALUE).m_frame_data;
            Assert.Equal(3, ((cUChar)gear[0]).m_value);
            Assert.Equal(new ulong[] { 7, 8 }, Values(gear.Skip(1).Select(item => ((cGearData)item).m_data_type)));
            Assert.Equal(new ulong[] { 42 }, Values(((cGearData)gear[1]).m_values));
            Assert.Empty(((cGearData)gear[2]).m_values);
            // Resetting with mask 0x08, which lies within the 0x0A used to write, empties what
            // gear 3 held for type 7.
            Command(4, () => m_api.ResetGear(new cGearsAddressMask(0x08)));
            gear = Command(5, () => m_api.GetGearDataValue(3, new cGearDataType(7)), Answer.GEAR_DATA_VALUE).m_frame_data;
            Assert.Empty(((cGearData)gear[1]).m_values);
        }

        [Fact]
        public void AcknowledgesTriggerCommands()
        {
            Connect();
            Command(1, () => m_api.SetupTriggerAction(0, new cTriggerActionTarget(1), new cTriggerActionParameter(2), new cTriggerCondition(3)));
            Command(2, () => m_api.SetSoftTriggerCondition(4));
            // The three trigger commands are checked for their acknowledgement only.
            Command(3, () => m_api.SetupPulseTrigger(1, 100, 200, 12.5));
        }

        [Fact]
        public void AcknowledgesMacroCommands()
        {
            Connect();
            // The macro commands are checked for their acknowledgement only.
            Command(1, () => m_api.SetupMacroMode(0));
            Command(2, () => m_api.AddWaitToMacro(100));
            Command(3, () => m_api.AddDeviceDataToMacro(cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_SUPPLY_ON_DUT, null, new List<object> { true }), 10));
        }

        [Fact]
        public void SendsIOExtensionDataOutAndReportsWhatCameBack()
        {
            cProbitDevice device = Connect();
            byte[] sent = null;
            // The device's IO-extension port records what it is given and feeds it back reversed,
            // so the update must show 3, 2, 1.
            device.m_io_extension_port = bytes => { sent = bytes; device.ReceiveIOExtension(bytes.Reverse()); };
            Command(0xCACA, () => m_api.SetupIOExtensionData(cIOExtensionDataEnums.eMode.ACTIVE, cIOExtensionDataEnums.eBaudrate.BAUD_460800));
            Assert.Equal((byte)cIOExtensionDataEnums.eMode.ACTIVE, device.m_io_extension_mode);
            Command(0xCACC, () => m_api.TransmitIOExtensionData(3, 100, 1, 2, 3));
            Assert.Equal(new byte[] { 1, 2, 3 }, sent);
            Tuple<string, Defines.eProbitAnswerResult, List<object>> update = Next("update");
            // The update carries −1 and the id 0xCACC of the transmit command.
            Assert.Equal(new object[] { -1, 0xCACC }, update.Item3.Take(2));
            Assert.Equal(new ulong[] { 3, 2, 1 }, Values(((cProbitFrame)update.Item3[2]).m_frame_data));
        }

        [Fact]
        public void ResetAndRebootEndInBootCompleteAndFlushIsAcknowledged()
        {
            Connect();
            foreach (Func<Defines.eProbitResult> command in new Func<Defines.eProbitResult>[] { m_api.ResetDevice, m_api.RebootDevice })
            {
                // Reset and reboot are each acknowledged under 0xCACA and then followed by a
                // special BOOT_COMPLETE event.
                Command(0xCACA, command);
                Assert.Equal(Defines.eProbitAnswerResult.BOOT_COMPLETE, Next("special").Item2);
            }
            Command(1, m_api.FlushCommunicationPipe);
            new GalvoDex.StreamTransceiver.cStreamTransceiver(null, null, null, null, null).FlushStreams(); // no stream, nothing to flush
        }

        [Fact]
        public void DirectModeCarriesRawBytes()
        {
            Plug(Defines.eHardwareDeviceType.QUAVARIA);
            // Only one device is plugged in, so the list has exactly one entry.
            cProbitConnectionInfo info = List().Single();
            BlockingCollection<List<byte>> frames = new BlockingCollection<List<byte>>();
            List<byte> received = new List<byte>();
            // The receiver gets every byte, and complete frames when frame_bytes is not null; only
            // frames whose first byte is the DEVICE_INFORMATION header are queued.
            Assert.True(m_api.ConnectToProbitDirectMode(info, "", 115200, Parity.None, null, (next, frame_bytes) =>
            {
                received.Add(next);
                if (frame_bytes != null && frame_bytes[0] == (byte)Answer.DEVICE_INFORMATION) frames.Add(frame_bytes);
            }, true));
            // The command is built by hand with id 0x1234, made valid and serialised, and its
            // bytes are sent raw.
            cProbitFrame command = cProbitFrame.CreateProbitCommand(cProbitFrame.eProbitCommand.GET_DEVICE_INFORMATION, 0x1234, new List<aProbitDataType> { new cUChar(0) });
            command.SetFrameValid(0);
            List<byte> bytes = new List<byte>();
            command.ToBytes(bytes);
            Assert.True(m_api.SendDataDirectMode(bytes));
            List<byte> answer;
            Assert.True(frames.TryTake(out answer, 3000));
            // The frame's bytes must be the last bytes received.
            Assert.Equal(answer, received.Skip(received.Count - answer.Count));
            bool enough_data, checksum_error;
            cProbitFrame frame = cProbitFrame.FromBytes(answer, false, out enough_data, out checksum_error);
            Assert.Equal(Answer.DEVICE_INFORMATION, frame.GetAnswerHeader());
            Assert.Equal(0x1234, frame.m_frame_id);
            // In direct mode the answer reaches only the raw receiver and raises no answer event.
            Assert.False(m_events.Any(item => item.Item1 == "answer"));
        }

        [Fact]
        public void BlockIsAnsweredOnceForAllItsFrames()
        {
            Connect();
            // The commands in the block take frame id 5, the same id that the flush is sent under
            // below.
            m_api.SetFrameID(5);
            m_api.BeginBlock();
            Assert.Equal(Defines.eProbitResult.OK, m_api.SetSoftTriggerCondition(1));
            Assert.Equal(Defines.eProbitResult.OK, m_api.SetSoftTriggerCondition(2));
            // The block is still open before EndBlock.
            Assert.True(m_api.IsBlockActive());
            m_api.EndBlock();
            // Command takes one answer with id 5; the pause then gives any further answer time to
            // arrive, and none may.
            Command(5, m_api.FlushCommunicationPipe);
            System.Threading.Thread.Sleep(500);
            Assert.False(m_events.Any(item => item.Item1 == "answer"));
        }
    }
}
