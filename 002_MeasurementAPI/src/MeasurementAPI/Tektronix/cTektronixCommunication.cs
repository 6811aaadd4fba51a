/*
 * Connects a byte stream to the Tektronix frame parser. InitTransceiver wraps the stream in a
 * cStreamTransceiver, and SendData passes bytes to that transceiver's TransmitData.
 * ProofReceiveCallback looks for a complete reply in a receive buffer, counts the bytes it
 * discards, cuts the buffer at the frame length and reports the newest byte to the direct
 * callback. ReceiveCallback parses a buffer into a cTektronixFrame and hands it to the API frame
 * callback. Both callbacks return null while the object is not initialized, and the counters keep
 * growing until ClearCommunicationCounter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

using MeasurementAPI.StreamTransceiver;

using SupportLibrary.List;
using Defines = MeasurementAPI.Global.Defines;

namespace MeasurementAPI.Tektronix
{
    class cTektronixCommunication : Defines.iMeasurementCommunication
    {
        #region Attributes

        private cStreamTransceiver m_stream_transceiver = null;
        /// <summary>
        /// Gate for both receive callbacks: it is set only after StartTransceive, so a callback
        /// that runs before that point, or after uninit, returns null.
        /// </summary>
        private Boolean m_stream_initialized = false;

        private Defines.dMeasurementFrameReceive m_api_frame_receive_callback = null;
        private Defines.dMeasurementDirectReceive m_api_direct_receive_callback = null;

        private Int32 m_checksum_error_counter = 0;
        /// <summary>
        /// Rises by one for each leading byte that ProofReceiveCallback discards while searching
        /// for a parseable reply.
        /// </summary>
        private Int32 m_sync_counter = 0;

        #endregion

        #region Events

        public Boolean InitTransceiver(Stream stream, Defines.dMeasurementFrameReceive api_frame_receive_callback, cStreamTransceiver.dErrorNotification error_callback, Defines.dMeasurementDirectReceive api_direct_receive_callback)
        {
            // Tearing down first means a repeated init stops the previous transceiver and drops
            // its callbacks, even when the new stream is null and false is returned.
            UninitTransceiver();

            if (stream != null)
            {
                m_api_frame_receive_callback = api_frame_receive_callback;
                m_api_direct_receive_callback = api_direct_receive_callback;

                m_stream_transceiver = new cStreamTransceiver(stream, stream, ReceiveCallback, ProofReceiveCallback, error_callback);
                m_stream_transceiver.StartTransceive();

                m_stream_initialized = true;

                return true;
            }

            return false;
        }

        public Boolean UninitTransceiver()
        {
            m_api_frame_receive_callback = null;
            m_api_direct_receive_callback = null;

            if (m_stream_transceiver != null)
                m_stream_transceiver.StopTransceive();

            m_stream_transceiver = null;
            m_stream_initialized = false;

            return true;
        }

         public Boolean ExceptionUninitTransceiver()
        {
            m_api_frame_receive_callback = null;
            m_api_direct_receive_callback = null;

            if (m_stream_transceiver != null)
                m_stream_transceiver.StopTransceive();

            // GC.SuppressFinalize tells the runtime not to run the transceiver's finalizer; apart
            // from that this does the same as UninitTransceiver.
            if(m_stream_transceiver != null)
                System.GC.SuppressFinalize(m_stream_transceiver);
            m_stream_transceiver = null;
            m_stream_initialized = false;

            return true;
        }

        public Boolean FlushTransceiver()
        {
            if (m_stream_transceiver != null)
            {
                m_stream_transceiver.FlushStreams();
                return true;
            }

            return false;
        }

        public Boolean SendData(List<Byte> data)
        {
            if (m_stream_transceiver != null)
                return m_stream_transceiver.TransmitData(data);

            return false;
        }

        public Boolean SendData(Byte[] data)
        {
            if (data != null)
            {
                // A null array, or the lack of a transceiver, returns false without anything being
                // transmitted.
                List<Byte> send_data = cList<Byte>.CreateList(data);

                if (m_stream_transceiver != null)
                    return m_stream_transceiver.TransmitData(send_data);
            }

            return false;
        }

        public Boolean MeasureStopNotification() 
        {
            return true;
        }

        #endregion

        #region public Methods

        public void ClearCommunicationCounter()
        {
            m_checksum_error_counter = 0;
            m_sync_counter = 0;
        }

        public void GetCommunicationCounter(ref Int32 checksum_errors, ref Int32 sync)
        {
            sync = m_sync_counter;
            checksum_errors = m_checksum_error_counter;
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Retries the parse while data has bytes. A failure with enough_data set drops the first
        /// byte and tries again. A failure for lack of a terminator stops the loop so more bytes
        /// can arrive. Returns true on success, and null if a buffer is null or the object is not
        /// initialized. Example: data "\r\n" fails to parse twice, both bytes are dropped, the sync
        /// counter rises by 2 and false is returned.
        /// </summary>
        private Nullable<Boolean> ProofReceiveCallback(List<Byte> data, List<Byte> tail_data)
        {
            if (data != null && tail_data != null && m_stream_initialized)
            {
                Nullable<Byte> direct_receive_byte = null;

                if (data.Count > 0)
                {
                    // The last byte is taken before the loop can shrink data, so the direct
                    // callback gets the newest received byte even when the loop empties data.
                    direct_receive_byte = data[data.Count - 1];
                }

                Boolean success = false;

                while (data.Count > 0 && success == false)
                {
                    Boolean enough_data = false;
                    Boolean checksum_error = false;

                    cTektronixFrame frame = cTektronixFrame.FromBytes(data, false, ref enough_data, ref checksum_error);

                    if (checksum_error)
                    {
                        m_checksum_error_counter++;
                    }

                    if (frame != null)
                    {
                        success = true;
                        // FromBytes sets m_frame_length to the full count of data, so here data
                        // keeps all its bytes and RemoveRange removes none.
                        SplitList(data, tail_data, frame.m_frame_length);
                    }
                    else
                    {
                        if (enough_data == false)
                        {
                            break;
                        }
                        else
                        {
                            m_sync_counter++;
                            data.RemoveAt(0);
                        }
                    }
                }

                if (direct_receive_byte != null)
                {
                    if (m_api_direct_receive_callback != null)
                    {
                        List<Byte> data_copy = null;

                        // The direct callback receives a copy only on success, so it can't alter
                        // data; when no frame was found it gets null.
                        if (success)
                            data_copy = cList<Byte>.CopyList(data);

                        m_api_direct_receive_callback(direct_receive_byte.Value, data_copy);
                    }
                }

                return success;
            }

            return null;
        }

        /// <summary>
        /// Returns what the API frame callback returns, or true when no callback is set. Returns
        /// false when the bytes don't form a frame, and null when data is null or the object is not
        /// initialized.
        /// </summary>
        private Nullable<Boolean> ReceiveCallback(List<Byte> data)
        {
            if (data != null && m_stream_initialized)
            {
                Boolean enough_data = true;
                Boolean checksum_error = false;

                cTektronixFrame frame = cTektronixFrame.FromBytes(data, true, ref enough_data, ref checksum_error);

                if (frame != null)
                {
                    if (m_api_frame_receive_callback != null)
                        return m_api_frame_receive_callback(frame);
                    else
                        return true;
                }
                else
                    return false;
            }

            return null;
        }

        /// <summary>
        /// Keeps the first length bytes in data and removes the rest; cList.CopyList receives data,
        /// length and tail_data before that removal. Empty data or a length of zero leaves both
        /// lists as they are, and true is returned in every case.
        /// </summary>
        private Boolean SplitList(List<Byte> data, List<Byte> tail_data, Int32 length)
        {
            if (data != null && tail_data != null)
            {
                if (data.Count > 0 && length > 0)
                {
                    cList<Byte>.CopyList(data, length, tail_data);
                    data.RemoveRange(length, data.Count - length);

                    data.TrimExcess();
                    tail_data.TrimExcess();
                }
            }

            return true;
        }

        #endregion
    }
}
