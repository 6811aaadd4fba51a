/*
 * Connects one device stream to the API. InitTransceiver wraps a single Stream in a
 * cStreamTransceiver that uses it for both reading and writing, and registers two private
 * callbacks on it. ProofReceiveCallback checks whether the buffered bytes already end in a
 * complete reply and splits off anything after it. ReceiveCallback parses the accepted bytes into
 * a frame and passes it to the API frame callback. The m_stream_initialized flag is set only after
 * StartTransceive and cleared by both uninit methods; while it is false, both callbacks return
 * null. The checksum and sync counters keep counting across calls until ClearCommunicationCounter
 * resets them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MeasurementAPI.Global.Defines;
using SupportLibrary.List;
using MeasurementAPI.StreamTransceiver;

namespace MeasurementAPI.Fluke
{
	internal class cFlukeCommunication : iMeasurementCommunication
	{
		private cStreamTransceiver m_stream_transceiver;
		/// <summary>
		/// True only between a successful InitTransceiver and the next uninit; both receive
		/// callbacks check it and return null when it is false.
		/// </summary>
		private bool m_stream_initialized;
		private dMeasurementFrameReceive m_api_frame_receive_callback;
		private dMeasurementDirectReceive m_api_direct_receive_callback;

		/// <summary>
		/// Incremented in ProofReceiveCallback whenever the frame parser reports a checksum error;
		/// read through GetCommunicationCounter and reset through ClearCommunicationCounter.
		/// </summary>
		private int m_checksum_error_counter;
		private int m_sync_counter;

		/////

		public bool InitTransceiver(Stream stream, dMeasurementFrameReceive api_frame_receive_callback, cStreamTransceiver.dErrorNotification error_callback,
		                            dMeasurementDirectReceive api_direct_receive_callback)
		{
			// Tears down any previous transceiver and callbacks first, so calling Init twice
			// replaces the session. With a null stream, everything is left cleared and false is
			// returned.
			UninitTransceiver();

			if(stream != null)
			{
				m_api_frame_receive_callback = api_frame_receive_callback;
				m_api_direct_receive_callback = api_direct_receive_callback;

				// The same stream is passed as both the read side and the write side, and the
				// proof and receive delegates are bound to this instance's private callbacks.
				m_stream_transceiver = new cStreamTransceiver(stream, stream, new cStreamTransceiver.dReceiveNotification(this.ReceiveCallback),
				                                              new cStreamTransceiver.dProofReceivedData(this.ProofReceiveCallback), error_callback);
				m_stream_transceiver.StartTransceive();				

				// Set only after StartTransceive, so a callback that arrives during start still
				// sees false and returns null.
				m_stream_initialized = true;

				return true;
			}

			return false;
		}

		// Kommunikation stoppen und Ressourcen wieder freigeben, Kommunikation kann nach einem Init wieder mit Init neu aufgebaut werden
		public bool UninitTransceiver()
		{
			// The API callbacks are cleared before stopping, so a receive still running during
			// StopTransceive reaches no API delegate.
			m_api_frame_receive_callback = null;
			m_api_direct_receive_callback = null;

			if(m_stream_transceiver != null)
			{
				m_stream_transceiver.StopTransceive();
			}

			m_stream_transceiver = null;
			m_stream_initialized = false;

			return true;
		}

		// Kommunikation stoppen wegen Exception, es müssen keine Ressourcen freigegeben werden, sonst Fehlermelungen im Debugger
		// Nach Exception ist potentiell nicht mehr klar, wann cStreamTransceiver und seine Ressourcen dispose werden,
		// wenn UninitTransceiver aufgerufen wird. Das führt ab und zu zu einem Crash im Sinne einer Unterbrechung mit
		// der Fehlermeldung System.NullReferenceException. Ist Timing-abhängig.
		public bool ExceptionUninitTransceiver()
		{
			m_api_frame_receive_callback = null;
			m_api_direct_receive_callback = null;

			if(m_stream_transceiver != null)
			{
				m_stream_transceiver.StopTransceive();
			}

			if(m_stream_transceiver != null)
			{
				// SuppressFinalize stops the runtime from running the transceiver's finalizer
				// later, so no cleanup runs at an unpredictable time after the exception.
				System.GC.SuppressFinalize(m_stream_transceiver);
			}

			m_stream_transceiver = null;
			m_stream_initialized = false;

			return true;
		}

		public bool FlushTransceiver()
		{
			if(m_stream_transceiver != null)
			{
				// Returns true whenever a transceiver exists; the outcome of FlushStreams itself
				// is not reported.
				m_stream_transceiver.FlushStreams();

				return true;
			}

			return false;
		}

		public bool SendData(List<byte> data)
		{
			// Returns false when there is no transceiver or when TransmitData reports failure.
			if(m_stream_transceiver != null && m_stream_transceiver.TransmitData(data) == true)
			{
				return true;
			}

			return false;
		}

		public bool SendData(byte[] data)
		{
			if(data != null)
			{
				// A null array returns false without touching the transceiver; otherwise the bytes
				// are copied into a list for TransmitData.
				List<byte> list = cList<byte>.CreateList(data);

				if(m_stream_transceiver != null)
				{
					return m_stream_transceiver.TransmitData(list);
				}
			}

			return false;
		}

		public bool MeasureStopNotification()
		{
			// There is nothing to do when a measurement stops, so this always reports success.
			return true;
		}

		public void ClearCommunicationCounter()
		{
			m_checksum_error_counter = 0;
			m_sync_counter = 0;
		}

		public void GetCommunicationCounter(ref int checksum_errors, ref int sync)
		{
			// Both values are returned through ref parameters, and reading them does not reset the
			// counters.
			sync = m_sync_counter;
			checksum_errors = m_checksum_error_counter;
		}

		/////
		/////

		private bool? ProofReceiveCallback(List<byte> data, List<byte> tail_data)
		{
			if(data != null)
			{
				if(tail_data != null)
				{
					if(m_stream_initialized == true)
					{
						// Captured before the scan, so the direct callback gets the last received
						// byte even if the list is truncated later.
						byte? last_byte = null;

						if(data.Count > 0)
						{
							last_byte = data[data.Count-1];
						}

						bool frame_found = false;

						while(data.Count > 0 && frame_found == false)
						{
							bool enough_data = false;
							bool checksum_error = false;

							// Parsed without removing any bytes, so data stays intact for the
							// split and the copy below.
							cFlukeFrame frame = cFlukeFrame.FromBytes(data, false, ref enough_data, ref checksum_error);

							if(checksum_error == true)
							{
								m_checksum_error_counter++;
							}

							if(frame != null)
							{
								// frame.m_frame_length is the whole buffer length at parse time,
								// so SplitList cuts at data.Count. For example, 12 buffered bytes
								// give a length of 12 and RemoveRange(12, 0), which removes
								// nothing.
								frame_found = true;

								// Tail-Liste kopieren
								SplitList(data, tail_data, frame.m_frame_length);
							}
							else
							{
								// A null frame with too little data means the code waits for more
								// bytes instead of discarding any.
								if(enough_data == false)
								{
									break;
								}

								m_sync_counter++;

								data.RemoveAt(0);
							}
						}

						// The direct callback fires for every non-empty buffer, whether or not it
						// holds a frame. The list copy is passed only when a frame was found;
						// otherwise null is passed.
						if(last_byte.HasValue == true)
						{
							if(m_api_direct_receive_callback != null)
							{
								List<byte> data_copy = null;

								if(frame_found == true)
								{
									data_copy = cList<byte>.CopyList(data);
								}

								m_api_direct_receive_callback(last_byte.Value, data_copy);
							}
						}

						// Returns true when a complete reply is in data and false when there is
						// none yet; the null below means a null argument or no active session.
						return frame_found;
					}
				}
			}

			return null;
		}

		private bool? ReceiveCallback(List<byte> data)
		{
			if(data != null)
			{
				if(m_stream_initialized == true)
				{
					bool enough_data = true;
					bool checksum_error = false;

					// remove_data set to true lets the parser clear the list once it has consumed
					// an ACK-terminated reply.
					cFlukeFrame frame = cFlukeFrame.FromBytes(data, true, ref enough_data, ref checksum_error);

					if(frame != null)
					{
						if(m_api_frame_receive_callback != null)
						{
							// The API callback's result becomes the transceiver's result; without
							// a callback, a parsed frame still counts as accepted.
							return m_api_frame_receive_callback(frame);
						}

						return true;
					}

					return false;
				}
			}

			return null;
		}

		/// <summary>
		/// Keeps the first length bytes in data and copies the bytes from length onward into
		/// tail_data through CopyList. Zero length or empty data changes nothing, and the method
		/// returns true in every case.
		/// </summary>
		private bool SplitList(List<byte> data, List<byte> tail_data, int length)
		{
			if(data != null && tail_data != null)
			{
				if(data.Count > 0 && length > 0)
				{
					cList<byte>.CopyList(data, length, tail_data);

					data.RemoveRange(length, data.Count - length);
					// TrimExcess releases spare capacity on both lists after the cut.
					data.TrimExcess();
					tail_data.TrimExcess();
				}
			}

			return true;
		}

	}
}
