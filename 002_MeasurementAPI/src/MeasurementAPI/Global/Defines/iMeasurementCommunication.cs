/*
 * Declares the callback shapes and the contract for a measurement link: bind a transceiver to a
 * stream with frame, error and per-byte callbacks, send bytes, flush or tear the link down, signal
 * a measurement stop, and read or clear its checksum-error and sync counters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MeasurementAPI.StreamTransceiver;

namespace MeasurementAPI.Global.Defines
{
    delegate bool dMeasurementFrameReceive(Object frame);

    public delegate void dMeasurementDirectReceive(byte new_byte, List<byte> frame_data);

    interface iMeasurementCommunication
    {
        bool InitTransceiver(Stream stream, dMeasurementFrameReceive api_frame_receive_callback, cStreamTransceiver.dErrorNotification error_callback, dMeasurementDirectReceive api_direct_receive_callback);
        bool UninitTransceiver();
        bool ExceptionUninitTransceiver();
        bool FlushTransceiver();

        bool SendData(List<byte> data);
        bool SendData(byte[] data);

        bool MeasureStopNotification();

        void ClearCommunicationCounter();
        void GetCommunicationCounter(ref int checksum_errors, ref int sync);
    }
}
