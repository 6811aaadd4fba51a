/*
 * Connects a stream to a cStreamTransceiver and turns the bytes it receives into cKoradFrame
 * objects for the measurement API. InitTransceiver stores the API callbacks and hands
 * ReceiveCallback and ProofReceiveCallback to the transceiver. ProofReceiveCallback scans an
 * incoming buffer and drops leading bytes until cKoradFrame.FromBytes accepts the rest.
 * ReceiveCallback parses a buffer into a frame and forwards it to the frame callback. Both
 * callbacks return null until the transceiver is started and m_stream_initialized is set, and
 * either uninit method clears that state again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MeasurementAPI.Global.Defines;
using MeasurementAPI.StreamTransceiver;

namespace MeasurementAPI.Korad
{
    internal class cKoradCommunication : iMeasurementCommunication
    {
        #region members


        /// <summary>
        /// Created and started by InitTransceiver. While it is null, FlushTransceiver and both
        /// SendData overloads return false.
        /// </summary>
        private cStreamTransceiver m_stream_transceiver;
        /// <summary>
        /// Gate for both receive callbacks: while it is false, they return null instead of parsing.
        /// </summary>
        private bool m_stream_initialized;
        private dMeasurementFrameReceive m_api_frame_receive_callback;
        private dMeasurementDirectReceive m_api_direct_receive_callback;
        /// <summary>
        /// Incremented in ProofReceiveCallback whenever FromBytes reports a checksum error. Only
        /// ClearCommunicationCounter resets it.
        /// </summary>
        private int m_checksum_error_counter;
        /// <summary>
        /// Counts bytes discarded from the front of the buffer while searching for a frame that
        /// parses.
        /// </summary>
        private int m_sync_counter;
        #endregion

        public bool InitTransceiver(Stream stream, dMeasurementFrameReceive api_frame_receive_callback, cStreamTransceiver.dErrorNotification error_callback, dMeasurementDirectReceive api_direct_receive_callback)
        {
            // Tearing down first means a repeated call stops the previous transceiver. A null
            // stream leaves the object uninitialized with both callbacks cleared.
            UninitTransceiver();

            if (stream != null)
            {
                m_api_frame_receive_callback = api_frame_receive_callback;
                m_api_direct_receive_callback = api_direct_receive_callback;


                // The same stream serves as both the input and the output of the transceiver.
                m_stream_transceiver = new cStreamTransceiver(stream, stream, ReceiveCallback, ProofReceiveCallback, error_callback);
                m_stream_transceiver.StartTransceive();
                // Set only after StartTransceive, so any callback that arrives before this point
                // returns null.
                m_stream_initialized = true;
                return true;
            }

            return false;
        }


        public bool UninitTransceiver()
        {
            m_api_frame_receive_callback = null;
            m_api_direct_receive_callback = null;

            if (m_stream_transceiver != null)
                m_stream_transceiver.StopTransceive();

            m_stream_transceiver = null;
            m_stream_initialized = false;

            return true;
        }


        /// <summary>
        /// Same steps as UninitTransceiver, but it also calls GC.SuppressFinalize on the
        /// transceiver, so that object's finalizer will not run.
        /// </summary>
        public bool ExceptionUninitTransceiver()
        {
            m_api_frame_receive_callback = null;
            m_api_direct_receive_callback = null;

            if (m_stream_transceiver != null)
                m_stream_transceiver.StopTransceive();

            if (m_stream_transceiver != null)
                GC.SuppressFinalize(m_stream_transceiver);

            m_stream_transceiver = null;
            m_stream_initialized = false;

            return true;
        }

        public bool FlushTransceiver()
        {
            if (m_stream_transceiver != null)
            {
                m_stream_transceiver.FlushStreams();
                return true;
            }

            return false;
        }


        public bool SendData(List<byte> data)
        {
            if (m_stream_transceiver != null)

                return m_stream_transceiver.TransmitData(data);

            return false;
        }

        public bool SendData(byte[] data)
        {

            if (data != null)
            {
                // TransmitData is called with a List<byte>, so the array is copied into one. A
                // null array returns false before the transceiver is checked.
                List<byte> list = SupportLibrary.List.cList<byte>.CreateList(data);

                if (m_stream_transceiver != null)
                    return m_stream_transceiver.TransmitData(list);
            }

            return false;
        }

        /// <summary>
        /// Does nothing and reports success.
        /// </summary>
        public bool MeasureStopNotification()
        {
            return true;
        }

        public void ClearCommunicationCounter()
        {
            m_checksum_error_counter = 0;
            m_sync_counter = 0;
        }

        public void GetCommunicationCounter(ref int checksum_errors, ref int sync)
        {
            sync = m_sync_counter;
            checksum_errors = m_checksum_error_counter;
        }

        /// <summary>
        /// Scans data from its front for a frame. Each time FromBytes fails while reporting enough
        /// data, one byte is removed and m_sync_counter increases. Example: "ab1.25" fails, so 'a'
        /// is dropped (sync 1). "b1.25" fails, so 'b' is dropped (sync 2). "1.25" is below five
        /// bytes, so the loop stops and returns false. These removals change the caller's list.
        /// </summary>
        private bool? ProofReceiveCallback(List<byte> data, List<byte> tail_data)
        {
            if (data == null || tail_data == null || m_stream_initialized == false)
                return null;


            // Captured before any bytes are dropped, so the direct callback sees the newest byte
            // of the buffer as it arrived.
            byte? last_byte = new byte?();

           
            if (data.Count > 0)
                last_byte = data[data.Count - 1];
            

            bool received = false;

            while (data.Count > 0 && received == false)
            {
                bool enough_data = false;
                bool checksum_error = false;
                cKoradFrame frame = cKoradFrame.FromBytes(data, false, out enough_data, out checksum_error);

                if (checksum_error == true)
                    m_checksum_error_counter++;

                if (frame != null)
                {
                    received = true;
                    SplitList(data, tail_data, frame.m_frame_length);

                }
                else
                {
                    if (enough_data == true)
                    {
                        m_sync_counter++;
                        data.RemoveAt(0);
                    }
                    else
                    {
                        // Too few bytes remain to parse, so the loop stops and keeps what is left.
                        break;
                    }
                }

            }

            // Runs for every non-empty buffer. It passes a copy of data only when a frame was
            // found, and null otherwise.
            if (last_byte.HasValue == true && m_api_direct_receive_callback != null)
            {
                List<byte> data_copy = null;

                if (received == true)
                    data_copy = SupportLibrary.List.cList<byte>.CopyList(data);

                m_api_direct_receive_callback(last_byte.Value, data_copy);
            }

            return received;
        }

        /// <summary>
        /// Parses with remove_data set to true. Returns the frame callback's result, true if no
        /// callback is registered, false if nothing parses, and null when data is null or the
        /// transceiver is not started.
        /// </summary>
        private bool? ReceiveCallback(List<byte> data)
        {

            if (data == null || m_stream_initialized == false)
                return null;

            bool enough_data = true;
            bool checksum_error = false;

            cKoradFrame message = cKoradFrame.FromBytes(data, true, out enough_data, out checksum_error);


            if (message != null)
            {
                if (m_api_frame_receive_callback != null)
                    return m_api_frame_receive_callback(message);

                return true;
            }


            return false;
        }


        /// <summary>
        /// After handing data, length and tail_data to CopyList, truncates data to its first length
        /// bytes. Korad frames set length to data.Count, so nothing is removed. Empty data or a
        /// non-positive length changes nothing, and the result is always true.
        /// </summary>
        private bool SplitList(List<byte> data, List<byte> tail_data, int length)
        {

            if (data != null && tail_data != null && data.Count > 0 && length > 0)
            {
                SupportLibrary.List.cList<byte>.CopyList(data, length, tail_data);

                data.RemoveRange(length, data.Count - length);

                data.TrimExcess();
                tail_data.TrimExcess();
            }
            return true;
        }

    }
}
