/*
 * Starts calibration runs on a background thread. Each starter first checks that a device API
 * exists and that no run is active, then records where results are stored. It starts the worker
 * only when the connected device type matches the routine, and otherwise shows an instruction
 * dialog.
 */
using System.Threading;
using System.Windows.Forms;
using MeasurementAPI;

namespace Probit_Calibrator
{
    partial class cCalibration
    {
        internal void StartUserCalibrationPBL2(string storing_path, bool _do_calibration_receiver, bool _do_calibration_scope)
        {
            if (m_probit_api == null)
            { return; }
            if (ThreadRunning)
            { return; }
            this.calibration_storing_path = storing_path;

            if (this.CurrentConnectedIsPBL2)
            {
                this.user_calibration = true;

                // The PBL2 user run enables only general calibration plus the receiver and scope
                // stages the caller picked. Every other stage flag is cleared, so values left from
                // an earlier run cannot carry over.
                this.do_calibration = true;
                this.do_calibration_bps = false;
                this.do_calibration_fet = false;
                this.do_calibration_opa = false;
                this.do_calibration_receiver = _do_calibration_receiver;
                this.do_calibration_analog = false;
                this.do_calibration_scope = _do_calibration_scope;
                this.do_testing = false;

                this.do_transmitter_testing_only = false;

                Thread CalibrationThread = new Thread(this.Calibrate_PBL2_Thread);
                CalibrationThread.IsBackground = true;
                // The flag is set before Start, so a call arriving while the thread spins up is
                // already turned away by the guard at the top.
                this.ThreadRunning = true;
                CalibrationThread.Start();
            }
            else
            {
                ShowInstruction("Selected calibration cannot be run (incompatible device or not connected).");
            }
        }

        public void StartCalibrationPBL1(string storing_path)
        {
            if (m_probit_api == null)
            { return; }
            if (ThreadRunning)
            { return; }
            this.calibration_storing_path = storing_path;

            if (this.CurrentConnectedIsPBL)
            {
                Thread CalibrationThread = new Thread(this.Calibrate_VoltageAndCurrent_PBL_Thread);
                CalibrationThread.IsBackground = true;
                this.ThreadRunning = true;
                CalibrationThread.Start();
            }
            else
            {
                ShowInstruction("Selected calibration cannot be run (incompatible device or not connected).");
            }
        }

    }
}
