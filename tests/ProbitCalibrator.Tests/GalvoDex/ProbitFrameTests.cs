/*
 * Checks the Probit frame code in both directions. Command frames are built and compared byte by
 * byte. Answer frames are assembled by Answer and parsed into typed data. A live receiver reading
 * from a LateStream must skip a frame with a bad checksum and some garbage, then deliver the next
 * good frame. Lists of cDeviceData are written to bytes and read back; Plain reduces each value to
 * a plain number so the two sides can be compared.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalvoDex.Communication;
using ProbitConstants.Probit.Defines;
using Xunit;
using Cat = ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataCategory;
using Rw = ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_ReadWrite;
using Ro = ProbitConstants.Probit.Defines.cDeviceDataEnums.eDeviceDataID_ReadOnly;

namespace ProbitCalibrator.Tests.GalvoDexTests
{
    // The Probit wire format: frames and the data types they carry.
    public class ProbitFrameTests
    {
        /// <summary>
        /// Shared by two tests; the receiver test changes its last byte in a copy.
        /// </summary>
        private static readonly byte[] ACK_CACA = { 0xFF, 0xFF, 0xCA, 0xCA, 0x08, 0x00, 0x00, 0x9A };

        // An answer frame built by hand: header, id, length, packet index, checksum (sum of all other bytes), payload.
        private static List<byte> Answer(ushort header, ushort id, params byte[] payload)
        {
            // The length counts the 8 header bytes plus the payload and is written little-endian,
            // as are the header and the id.
            int length = 8 + payload.Length;
            List<byte> frame = new List<byte> { (byte)header, (byte)(header >> 8), (byte)id, (byte)(id >> 8), (byte)length, (byte)(length >> 8), 0, 0 };
            frame.AddRange(payload);
            // The checksum slot still holds 0 while the bytes are summed, and the cast keeps only
            // the low 8 bits. For Answer(0xFFFF, 0xCACB) the sum is 0xFF+0xFF+0xCB+0xCA+0x08 =
            // 0x39B, so the byte is 0x9B.
            frame[7] = (byte)frame.Sum(b => b);
            return frame;
        }

        // Delivers its bytes only once opened: the receiver drops what arrives before its start-up has finished.
        private class LateStream : MemoryStream
        {
            /// <summary>
            /// Volatile because the test thread sets the flag and the receiver's thread reads it.
            /// </summary>
            public volatile bool m_open;
            public LateStream(byte[] bytes) : base(bytes) { }
            /// <summary>
            /// Until the stream is opened, ReadByte reports end of stream. Only ReadByte is gated.
            /// </summary>
            public override int ReadByte() { return m_open ? base.ReadByte() : -1; }
        }

        private static cProbitFrame Parse(List<byte> bytes)
        {
            bool enough_data, checksum_error;
            // As the ACK test shows, the bytes of a parsed frame are removed from the list.
            return cProbitFrame.FromBytes(bytes, true, out enough_data, out checksum_error);
        }

        [Fact]
        public void CommandFrame_HasExactBytes_AndWrongParameterTypesAreRefused()
        {
            cProbitFrame frame = cProbitFrame.CreateProbitCommand(cProbitFrame.eProbitCommand.GET_DEVICE_DATA_VALUE, 0xCAFB,
                new List<aProbitDataType> { new cDeviceDataType(Cat.READ_ONLY, (ushort)Ro.DATA_ANALOG_IN, 0x0101) });
            // The 2 appears at byte 6, the packet index in the layout Answer uses.
            frame.SetFrameValid(2);
            List<byte> bytes = new List<byte>();
            frame.ToBytes(bytes);
            // The total length is 0x0D, which is 13 bytes, and the id 0xCAFB is written as FB CA.
            // The other bytes sum to 0x1DC, so the checksum is 0xDC.
            Assert.Equal(new byte[] { 0x01, 0x02, 0xFB, 0xCA, 0x0D, 0x00, 0x02, 0xDC, 0x02, 0x01, 0x00, 0x01, 0x01 }, bytes);

            // Parameters of the wrong types make CreateProbitCommand return null instead of a
            // frame.
            Assert.Null(cProbitFrame.CreateProbitCommand(cProbitFrame.eProbitCommand.GET_DEVICE_INFORMATION, 1, new List<aProbitDataType> { new cBool(true) }));
            Assert.Null(cProbitFrame.CreateProbitCommand(cProbitFrame.eProbitCommand.TRANSMIT_IO_EXTENSION_DATA, 1,
                new List<aProbitDataType> { new cUChar(1), new cUShort(10), new cUChar(0x55), new cUShort(0x55) }));
        }

        [Fact]
        public void AnswerFrames_AreParsedIntoTypedData()
        {
            List<byte> ack = ACK_CACA.ToList();
            cProbitFrame frame = Parse(ack);
            Assert.Equal(cProbitFrame.eProbitAnswerAndUpdate.ACKNOWLEDGE, frame.GetAnswerHeader());
            Assert.Equal(0xCACA, frame.m_frame_id);
            Assert.Empty(frame.m_frame_data);
            // The whole frame was consumed, so nothing is left in the list.
            Assert.Empty(ack);

            // API_INFO_HARDWARE: hw 5, fw 3, 2024-12-10, id 0x1234, status 0, max frame length 256
            frame = Parse(Answer(0x00FE, 0xCAFB, 0, 5, 3, 0xE8, 0x07, 12, 10, 0x34, 0x12, 0, 0, 0x00, 0x01));
            cInformationData info = (cInformationData)frame.m_frame_data.Single();
            Assert.True(cInformationDataEnums.IsValid(info));
            Assert.Equal(cInformationDataEnums.eInformationType.API_INFO_HARDWARE, info.m_info_type);
            Assert.Equal(2024, ((cUShort)info.m_info_values[2]).m_value);
            Assert.Equal(0x1234, ((cUShort)info.m_info_values[5]).m_value);
            Assert.Equal(256, ((cUShort)info.m_info_values[7]).m_value);

            // DIGITAL_IN 2 (new, high), then the temperature 25.00 °C
            frame = Parse(Answer(0x02FE, 0xCAFB, 2, 0, 0, 0x01, 0x01, 1, 1, 2, 6, 0, 0, 0, 0xC4, 0x09));
            Assert.Equal(2, frame.m_frame_data.Count);
            cDeviceData digital_in = (cDeviceData)frame.m_frame_data[0];
            Assert.True(digital_in.IsValid());
            Assert.Equal(0x0101, digital_in.m_data_type.m_parameters);
            Assert.True(((cBool)digital_in.m_values[1]).m_value);
            // The bytes 0xC4 0x09, read little-endian, are 2500; in hundredths that is 25.0.
            Assert.Equal(25.0, ((cTemperature)((cDeviceData)frame.m_frame_data[1]).m_values[0]).Temperature);
        }

        [Fact]
        public void Receiver_RefusesWrongChecksum_AndFindsTheNextFrameAfterGarbage()
        {
            List<byte> bad = ACK_CACA.ToList();
            // With the last byte raised by one, the checksum no longer matches the sum.
            bad[7]++;
            bool enough_data, checksum_error;
            // A copy is passed, so the bad frame stays whole for the stream built below.
            Assert.Null(cProbitFrame.FromBytes(bad.ToList(), false, out enough_data, out checksum_error));
            Assert.True(checksum_error);

            // The stream holds the bad frame, three garbage bytes, then a valid empty frame with
            // id 0xCACB.
            List<byte> stream_bytes = bad.Concat(new byte[] { 0x13, 0x37, 0x00 }).Concat(Answer(0xFFFF, 0xCACB)).ToList();
            List<cProbitFrame> frames = new List<cProbitFrame>();
            cProbitCommunication communication = new cProbitCommunication();
            LateStream stream = new LateStream(stream_bytes.ToArray());
            // The callback runs on the receiver's thread, hence the lock on the shared list.
            communication.InitTransceiver(stream, received => { lock (frames) frames.Add(received); return true; }, () => true, null);
            // Opened only after InitTransceiver, so no byte is lost to the receiver's start-up.
            stream.m_open = true;
            Stopwatch watch = Stopwatch.StartNew();
            while (frames.Count == 0 && watch.ElapsedMilliseconds < 5000) Thread.Sleep(10);
            // The receiver is stopped before the asserts read the frames and counters.
            communication.UninitTransceiver();

            Assert.Equal(0xCACB, frames.Single().m_frame_id);
            int checksum_errors = 0, sync_errors = 0;
            communication.GetCommunicationCounter(ref checksum_errors, ref sync_errors);
            Assert.Equal(1, checksum_errors);
            // Only a lower bound is asserted for the number of sync errors from skipping the bad
            // bytes.
            Assert.True(sync_errors >= 4);
        }

        /// <summary>
        /// Unwraps each value type to its number so sent and received values compare by value. Any
        /// type not listed throws, so an unhandled type fails the test instead of being skipped.
        /// </summary>
        private static object Plain(aProbitDataType value)
        {
            switch (value)
            {
                case cBool v: return v.m_value;
                case cUChar v: return v.m_value;
                case cUShort v: return v.m_value;
                case cULong v: return v.m_value;
                case cVoltage v: return v.Voltage;
                case cTVoltage v: return v.Voltage;
                case cCurrent v: return v.Current;
                case cTemperature v: return v.Temperature;
                default: throw new ArgumentException(value.GetType().Name);
            }
        }

        [Fact]
        public void DeviceData_RoundTripsThroughBytes_ForEachKindOfValue()
        {
            cDeviceData[] sent =
            {
                cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_EXTERNAL_TRIGGER_PORT, null, new List<object> { true, (byte)2, (ushort)40000 }),
                cDeviceData.CreateFromList(Cat.CALIBRATION, (ushort)cDeviceDataEnums.eDeviceDataID_Calibration.DATA_BPS_VOLTAGE, 0x0102, new List<object> { 0xDEADBEEFu }),
                cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_TRANSMITTER_LOW_LEVEL, null, new List<object> { -6.5 }),
                cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_RECEIVER_THRESHOLD_LEVEL, null, new List<object> { 8.25 }),
                cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_BPS_CURRENT_LIMIT, null, new List<object> { 250.0 }),
                cDeviceData.CreateFromList(Cat.READ_ONLY, (ushort)Ro.DATA_CURRENT_TEMPERATURE, null, new List<object> { 36.6 }),
            };
            List<byte> bytes = new List<byte>();
            foreach (cDeviceData data in sent) data.ToBytes(bytes);
            Assert.Equal(new byte[] { 0, 13, 0, 0, 0, 0x9C, 0xE6 }, bytes.Skip(18).Take(7)); // -6.5 V = -6500 mV
            // GetLength must agree with what ToBytes writes, summed over all the entries.
            Assert.Equal(bytes.Count, sent.Sum(data => data.GetLength()));

            bool is_list;
            // Asking for List<cDeviceData> reads entries until the bytes run out; Assert.Empty
            // then shows that none were left over.
            List<aProbitDataType> received = (List<aProbitDataType>)aProbitDataType.FromBytes(bytes, true, typeof(List<cDeviceData>), out is_list);
            Assert.True(is_list);
            Assert.Empty(bytes);
            Assert.Equal(sent.Length, received.Count);
            for (int i = 0; i < sent.Length; i++)
            {
                cDeviceData data = (cDeviceData)received[i];
                Assert.True(data.IsValid());
                Assert.Equal(sent[i].m_data_type.m_category, data.m_data_type.m_category);
                Assert.Equal(sent[i].m_data_type.m_id, data.m_data_type.m_id);
                Assert.Equal(sent[i].m_data_type.m_parameters, data.m_data_type.m_parameters);
                Assert.Equal(sent[i].m_values.Select(Plain), data.m_values.Select(Plain));
                // The value types must also survive the round trip, not only the numbers.
                Assert.Equal(sent[i].m_values.Select(v => v.GetType()), data.m_values.Select(v => v.GetType()));
            }
        }

        [Fact]
        public void DeviceData_NotMatchingTheTable_IsInvalid()
        {
            // The same id that round-trips with three values is invalid with only one.
            Assert.False(cDeviceData.CreateFromList(Cat.READ_WRITE, (ushort)Rw.DATA_EXTERNAL_TRIGGER_PORT, null, new List<object> { true }).IsValid());
            // The value type does not match the table for this id, so the entry is invalid.
            Assert.False(cDeviceDataEnums.IsValid(new cDeviceData(new cDeviceDataType(Cat.READ_WRITE, (ushort)Rw.DATA_BPS_VOLTAGE_LEVEL),
                new List<aProbitDataType> { new cTVoltage(5.0) })));
        }
    }
}
