/*
 * Adapts a cStreamTransceiver to iMeasurementCommunication for frames parsed by cExtechFrame.
 * InitTransceiver starts the transceiver on one stream with two private callbacks.
 * ProofReceiveCallback cuts incoming bytes down to one frame using cExtechFrame.FromBytes, and
 * ReceiveCallback decodes a piece into a frame for the API frame callback. SendData writes
 * nothing; it only sets m_stream_get_value, which gates ProofReceiveCallback, while flush, stop
 * and uninit clear it. Checksum and sync counters accumulate until ClearCommunicationCounter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MeasurementAPI.Global.Defines;
using MeasurementAPI.StreamTransceiver;

using SupportLibrary.List;

namespace MeasurementAPI.Extech
{
    internal class cExtechCommunication : iMeasurementCommunication
    {
        #region - - - - - - Member - - - - - -

        /// <summary>
        /// Gate for ProofReceiveCallback: set by SendData and cleared by flush, stop notification
        /// and both uninit methods; while it is false, that callback returns null.
        /// </summary>
        private bool m_stream_get_value;

        private cStreamTransceiver m_stream_transceiver;
        private bool m_stream_initialized;

        private dMeasurementFrameReceive m_api_frame_receive_callback;
        private dMeasurementDirectReceive m_api_direct_receive_callback;


        /// <summary>
        /// Neither init nor uninit resets these counters; only ClearCommunicationCounter zeroes
        /// them.
        /// </summary>
        private int m_checksum_error_counter;
        private int m_sync_counter;
        #endregion

        #region - - - - - - Methods - - - - - -

        #region - - - - - Control - - - - -

        public bool InitTransceiver(Stream stream, dMeasurementFrameReceive api_frame_receive_callback, cStreamTransceiver.dErrorNotification error_callback, dMeasurementDirectReceive api_direct_receive_callback)
        {
            // Stops any earlier transceiver first, so calling this twice does not leave two
            // running.
            this.UninitTransceiver();

            if (stream != null)
            {
                m_api_frame_receive_callback = api_frame_receive_callback;
                m_api_direct_receive_callback = api_direct_receive_callback;

                m_stream_get_value = false;

                // The same stream is passed for both directions.
                m_stream_transceiver = new cStreamTransceiver(stream, stream, this.ReceiveCallback, this.ProofReceiveCallback, error_callback);
                m_stream_transceiver.StartTransceive();

                m_stream_initialized = true;

                return true;
            }
            
            return false;
        }

        public bool UninitTransceiver()
        {
            m_stream_get_value = false;

            m_api_frame_receive_callback = null;
            m_api_direct_receive_callback = null;

            if (m_stream_transceiver != null)
            {
                m_stream_transceiver.StopTransceive();
            }
            m_stream_transceiver = null;
            m_stream_initialized = false;

            return true;
        }

        /// <summary>
        /// Differs from UninitTransceiver only by asking the runtime not to run the stopped
        /// transceiver's finalizer.
        /// </summary>
        public bool ExceptionUninitTransceiver()
        {
            m_stream_get_value = false;

            m_api_frame_receive_callback = null;
            m_api_direct_receive_callback = null;

            if (m_stream_transceiver != null)
            {
                m_stream_transceiver.StopTransceive();
            }

            if (m_stream_transceiver != null)
            {
                GC.SuppressFinalize(m_stream_transceiver);
                // It's no good from the logical point of view here, but we can delete the object away.
            }

            m_stream_transceiver = null;
            m_stream_initialized = false;

            return true;
        }

        public bool FlushTransceiver()
        {
            if (m_stream_transceiver != null)
            {
                m_stream_get_value = false;

                m_stream_transceiver.FlushStreams();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The data is never written; a non-null transceiver is enough to arm the gate and return
        /// true.
        /// </summary>
        public bool SendData(List<byte> data)
        {
            if (m_stream_transceiver != null)
            {
                m_stream_get_value = true;

                return true;
            }
            return false;
        }

        public bool SendData(byte[] data)
        {
            if (m_stream_transceiver != null)
            {
                m_stream_get_value = true;

                return true;
            }
            return false;
        }


        public bool MeasureStopNotification()
        {
            m_stream_get_value = false;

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

        #endregion

        #region - - - - - Internals - - - - -

        /// <summary>
        /// Returns null when not armed or given null lists, true once data has been cut down to
        /// exactly one frame, and false otherwise.
        /// </summary>
        private bool? ProofReceiveCallback(List<byte> data, List<byte> tail_data)
        {
            if (data != null && tail_data != null && m_stream_initialized && m_stream_get_value)
            {
                byte? last_data_byte = null;

                if (data.Count > 0)
                {
                    // Captured before any trimming, so the direct callback gets the newest
                    // received byte even when that byte ends up in tail_data.
                    last_data_byte = data.Last<byte>();
                }

                bool ret = false;
                while (data.Count > 0 && !ret)
                {
                    bool enough_data = false;
                    bool checksum_error = false;
                    cExtechFrame iframe = cExtechFrame.FromBytes(data, false, ref enough_data, ref checksum_error);
                    
                    if (checksum_error)
                    {
                        m_checksum_error_counter++;
                    }
                    

                    if (iframe != null)
                    {
                        ret = true;
                        
                        // Everything after the first frame_length bytes goes to tail_data, which
                        // also ends the loop.
                        this.SplitList(data, tail_data, iframe.m_frame_length);
                        
                    }
                    else
                    {
                        // FromBytes reported too few bytes, so keep them and wait for more.
                        if (!enough_data)
                        {
                            break;
                        }
                        else
                        {
                            // Out of Sync...
                            m_sync_counter++;

                            // Drops one byte and tries again, so n leading bytes that do not start
                            // a frame cost n passes and add n to the sync counter.
                            data.RemoveAt(0);
                        }
                    }
                }

                if (last_data_byte.HasValue)
                {
                    if (m_api_direct_receive_callback != null)
                    {
                        List<byte> data_copy = null;
                        if (ret)
                        {
                            // The copy is passed only when a frame was found; otherwise the direct
                            // callback receives null as its second argument.
                            data_copy = cList<byte>.CopyList(data);
                        }

                        m_api_direct_receive_callback(last_data_byte.Value, data_copy);
                        
                    }
                }


                return ret;
            }
            return null;
        }

        /// <summary>
        /// Returns null before init or on null data, false when no frame decodes, and otherwise the
        /// API callback's result, or true when no callback is registered.
        /// </summary>
        private bool? ReceiveCallback(List<byte> data)
        {
            if (data != null && m_stream_initialized)
            {
                bool enough_data = false;
                bool checksum_error = false;
                cExtechFrame iframe = cExtechFrame.FromBytes(data, true, ref enough_data, ref checksum_error);

                if (iframe != null)
                {
                    if (m_api_frame_receive_callback != null)
                    {
                        return m_api_frame_receive_callback(iframe);
                    }
                    
                    return true;
                }
            
                return false;
            }
            return null;
        }

        /// <summary>
        /// CopyList must run before RemoveRange, because afterwards data holds only its first
        /// length bytes; for example, 20 bytes with length 16 leave 16 in data. The method returns
        /// true even when it changed nothing.
        /// </summary>
        private bool SplitList(List<byte> data, List<byte> tail_data, int length)
        {
            if (data != null && tail_data != null && data.Count > 0 && length > 0)
            {
                cList<byte>.CopyList(data, length, tail_data);

                data.RemoveRange(length, data.Count - length);

                data.TrimExcess();
                tail_data.TrimExcess();
            }
            return true;
        }
        #endregion

        #endregion
    }
}
