/*
 * Sets one integer setting of external equipment, either by hand with ±1 and ±10 buttons or
 * automatically on a background thread. The automatic path repeats a cycle: apply the value
 * through a callback, wait a relaxation time, read a measurement back, then step the value toward
 * a target window or a state change. Each Show method stores limits, targets, timing and callbacks
 * in fields, applies the start value through ResetBtn_Click, then blocks in ShowDialog. The Load
 * handler picks the worker from auto_mode. Workers touch controls only through InvokeSafe and
 * close the form with OK when they finish; the auto Show methods then join the worker.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using SupportLibrary.Delegates;
using SupportLibrary.Numbers;

namespace Probit_Calibrator.Dialogs
{
    public partial class cAdjustmentDialog : Form
    {
        /// <summary>
        /// Returns one reading for the given parameter array, or null when the measurement failed.
        /// Every worker loop counts a null as a measurement error and does not step the value on
        /// it. The array passed in is the same one the adjust callback receives as its second
        /// element.
        /// </summary>
        public delegate Nullable<double> dGetMeasurement(object[] parameters);
        /// <summary>
        /// Used only by the dynamic threshold worker. Besides the reading, it hands back extra
        /// items through result_info, which the worker joins into the status text. The worker
        /// enumerates that array whenever a non-null reading comes back, so an implementation must
        /// assign a non-null array in that case.
        /// </summary>
        public delegate Nullable<double> dGetMeasurement2(object[] parameters, ref object[] result_info);

        // dynamic auto mode variable
        double m_target_value_x;
        /// <summary>
        /// Target and tolerance for the X setting. In single and VC mode the worker compares
        /// "reading minus target" against the tolerance. In the three current modes the reading is
        /// scaled by 1000 before that comparison, so target and tolerance must be given in the same
        /// milli-units. Both threshold workers overwrite the target themselves for each pass, and
        /// they never read the tolerance.
        /// </summary>
        double m_target_delta_x;

        // dynamic X auto mode variables
        int m_initial_value_x;
        /// <summary>
        /// Inclusive bounds for the X value. The manual buttons clamp to them silently. The workers
        /// clamp after each computed step and count every clamp; a loop gives up after the fifth.
        /// </summary>
        int m_min_value_x;
        int m_max_value_x;

        /// <summary>
        /// Working X value, shared by the button handlers, ResetBtn_Click and the worker thread.
        /// Each worker restarts it from m_initial_value_x. The threshold workers keep it across
        /// their passes, so each pass starts where the previous one stopped.
        /// </summary>
        int m_current_value_x;

        // dynamic Y auto mode variable
        double m_target_value_y;
        /// <summary>
        /// Target and tolerance for the Y setting, used only by the VC worker, with the same window
        /// rules and milli-unit scaling as the X pair.
        /// </summary>
        double m_target_delta_y;

        // dynamic Y auto mode variables
        int m_initial_value_y;
        /// <summary>
        /// Inclusive bounds for Y, enforced only by the VC worker after each step. Each clamp
        /// counts toward its five-clamp limit.
        /// </summary>
        int m_min_value_y;
        int m_max_value_y;

        /// <summary>
        /// Working Y value. The VC worker first applies it, starting from m_initial_value_y, in its
        /// second phase, and carries it into the combined phase.
        /// </summary>
        int m_current_value_y;

        // dynamic auto mode variable
        dGetMeasurement m_measurement_callback;
        /// <summary>
        /// The single, VC and static threshold workers call m_measurement_callback. The dynamic
        /// threshold worker calls only m_measurement2_callback. Each worker's start check tests the
        /// one it uses.
        /// </summary>
        dGetMeasurement2 m_measurement2_callback;

        // dynamic X auto mode variables
        int m_long_relaxation_time_x;
        /// <summary>
        /// Waits in milliseconds, passed straight to Thread.Sleep between applying a value and
        /// measuring. The long one is for the first pass after a jump; the short one is for later
        /// steps, except in the VC combined phase, which uses the long one throughout.
        /// </summary>
        int m_relaxation_time_x;
        /// <summary>
        /// In single and VC mode this is a gain: step = round(|delta| × step size), at least 1. In
        /// the threshold modes it is used directly as the coarse step count of the first pass.
        /// </summary>
        int m_step_size_x;

        // dynamic Y auto mode variables
        int m_long_relaxation_time_y;
        /// <summary>
        /// Y waits in milliseconds for the VC worker, used the same way as the X pair.
        /// </summary>
        int m_relaxation_time_y;
        /// <summary>
        /// Gain for the Y step in the VC worker, with the same rounding and minimum of 1 as the X
        /// gain.
        /// </summary>
        int m_step_size_y;

        // dynamic auto mode variables
        dVoidMethodObjectArray m_adjust_callback;
        /// <summary>
        /// Handed unchanged as the second element of every X adjust call and as the whole argument
        /// of every X measurement call. Element 0 must hold a cCalibration.eAdjustingMode, because
        /// each worker casts it before the first step.
        /// </summary>
        object[] m_callback_parameters_x;
        /// <summary>
        /// Y counterpart of the X parameter array, used only in VC mode. Its element 0 selects the
        /// Y unit, the scaling and the short-circuit handling.
        /// </summary>
        object[] m_callback_parameters_y;
        /// <summary>
        /// Filled by reference by the two-output measurement callback. The dynamic threshold worker
        /// reads it right after each non-null reading.
        /// </summary>
        object[] m_callback_result_info;
        /// <summary>
        /// Called with a one-element array holding true or false, to switch the short circuit
        /// around measurements of a channel in one of the three current modes. Only the VC worker
        /// calls it, and it requires it to be non-null.
        /// </summary>
        dVoidMethodObjectArray m_short_circuit_callback;

        // auto mode variables
        Thread auto_thread;

        /// <summary>
        /// Selects which worker cAdjustmentDialog_Load starts. It also decides whether OKBtn_Click
        /// closes the form (NONE) or only records an abort request.
        /// </summary>
        private enum eAutoMode { NONE, SINGLE_AUTO_MODE, VC_AUTO_MODE, THRESHOLD_STATIC_AUTO_MODE, THRESHOLD_DYNAMIC_AUTO_MODE };
        eAutoMode auto_mode;
        /// <summary>
        /// Set true just before a worker starts. The worker sets it false as it finishes, including
        /// on the early return when a callback is missing.
        /// </summary>
        bool thread_running;
        /// <summary>
        /// Outcome of the last worker: true only when every search it ran reached its window or
        /// state. Giving up on errors or bound clamps leaves it false.
        /// </summary>
        bool thread_result;
        /// <summary>
        /// Set by OKBtn_Click in an auto mode when abort_enabled is true. The auto Show methods
        /// read it after joining the worker and then return DialogResult.Abort instead of the
        /// dialog result.
        /// </summary>
        bool auto_abort;
        /// <summary>
        /// Read by the auto Show methods to show or hide the OK button as an abort button, and by
        /// OKBtn_Click to decide whether a click in auto mode records an abort.
        /// </summary>
        bool abort_enabled;
        
        #region UPDATE HELPERS

        /// <summary>
        /// Delegate shapes for InvokeSafe. Workers wrap UpdateLabel and UpdateValue in dUpdateText
        /// and UpdateClose in dUpdateClose, so control changes run on the form's own thread.
        /// </summary>
        private delegate void dUpdateText(string text);
        private delegate void dUpdateClose(DialogResult result);

        #endregion

        /// <summary>
        /// Builds the controls and wires the Load handler. No worker starts until a Show method has
        /// set auto_mode and called ShowDialog.
        /// </summary>
        public cAdjustmentDialog()
        {
            InitializeComponent();
        }

        // While the main window is open, the dialog runs on the window's thread, modal to it, and the calling thread waits for the answer.
        public new DialogResult ShowDialog()
        {
            // Takes the first still-open form as the window to own the dialog. With no open forms
            // it falls through to a plain ShowDialog on the calling thread.
            Form main_form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            // The marshalled path needs all three: a first form exists, that form is not itself
            // shown modally, and the caller is on another thread than the one owning it. In any
            // other case the dialog runs on the calling thread without an explicit owner.
            if (main_form != null && !main_form.Modal && main_form.InvokeRequired)
            {
                // Passing main_form as owner keeps the dialog above that window. Invoke returns
                // the dialog's result boxed as object, which the cast unboxes.
                return (DialogResult)main_form.Invoke((Func<DialogResult>)(() => base.ShowDialog(main_form)));
            }
            // ShowDialog is hidden with new rather than overridden, so only calls made through a
            // cAdjustmentDialog reference reach this method. The Show methods below call it that
            // way.
            return base.ShowDialog();
        }

        /// <summary>
        /// Manual mode: the four step buttons move the X value, and each press applies it at once
        /// through adjust_callback. OK closes with DialogResult.OK. auto_mode is left as it is, so
        /// on a fresh instance it stays NONE and Load starts no worker. Only title, text, bounds,
        /// start value and callback are set here.
        /// </summary>
        public DialogResult Show(string instruction, string title, int min, int max, int initial, dVoidMethodObjectArray adjust_callback, object[] callbackparameters)
        {
            // set attributes
            this.Text = title;

            // The label auto-sizes up to 360×116 pixels, so longer instructions wrap inside that
            // area above the buttons.
            InstructionLbl.Text = instruction;

            m_min_value_x = min;
            m_max_value_x = max;
            m_initial_value_x = initial;

            m_adjust_callback = adjust_callback;
            m_callback_parameters_x = callbackparameters;

            // Applies the start value to the equipment and the value box before the form appears.
            // null sender and args are fine because the handler reads neither.
            ResetBtn_Click(null, null);

            return this.ShowDialog();
        }

        /// <summary>
        /// Single-channel automatic adjustment. The form acts only as a progress window, and the
        /// caller's thread stays blocked until the worker has closed it and been joined. The
        /// returned result is Abort if an abort was requested, otherwise the dialog result, which
        /// is OK when the worker closed the form.
        /// </summary>
        public DialogResult ShowAuto(string title, double target_value, double target_delta, int min, int max, int initial, dGetMeasurement measurement_callback, int measurement_long_relaxation_time, int measurement_relaxation_time, int step_size, dVoidMethodObjectArray adjust_callback, object[] callbackparameters)
        {
            // set attributes
            this.Text = title;

            // The worker writes the instruction text while it runs. Clearing it first hides text
            // left from an earlier use of the same instance.
            InstructionLbl.Text = "";

            m_target_value_x = target_value;
            m_target_delta_x = target_delta;

            m_min_value_x = min;
            m_max_value_x = max;
            m_initial_value_x = initial;

            m_measurement_callback = measurement_callback;
            m_long_relaxation_time_x = measurement_long_relaxation_time;
            m_relaxation_time_x = measurement_relaxation_time;
            m_step_size_x = step_size;

            m_adjust_callback = adjust_callback;
            m_callback_parameters_x = callbackparameters;

            // The start value is applied here on the caller's thread, and the worker applies
            // m_initial_value_x again after its 500 ms pause, so the first worker pass repeats
            // this setting.
            ResetBtn_Click(null, null);

            // setup abort after current step dialog
            OKBtn.Visible = abort_enabled;
            // With DialogResult.None a click does not close the form; OKBtn_Click only records the
            // abort request.
            OKBtn.DialogResult = DialogResult.None;
            OKBtn.Text = "Abort automated calibration process (with next step)";
            // The manual controls are hidden, so the user cannot move m_current_value_x by hand
            // while the worker steps it.
            ResetBtn.Visible = false;
            ApplyBtn.Visible = false;
            DecrementSmallBtn.Visible = false;
            DecrementBigBtn.Visible = false;
            IncrementSmallBtn.Visible = false;
            IncrementBigBtn.Visible = false;

            // Must be set before ShowDialog, because the Load event raised inside ShowDialog reads
            // it to choose the worker.
            auto_mode = eAutoMode.SINGLE_AUTO_MODE;

            // Returns when the worker's UpdateClose closes the form with OK, or when the form is
            // closed in some other way.
            DialogResult result_value = this.ShowDialog();

            // Join waits until the worker has finished, even if the form closed first, so no
            // adjust or measurement callback runs after this method returns. The null check covers
            // a dialog whose Load handler never started a thread.
            if (auto_thread != null) auto_thread.Join();
            // An abort request takes precedence over the dialog result.
            if (auto_abort) return DialogResult.Abort;
            return result_value;
        }

        /// <summary>
        /// Two-channel variant. X takes the voltage-side arguments and Y the current-side ones,
        /// each with its own target, tolerance, bounds, waits, gain and parameter array, while both
        /// share one measurement and one adjust callback. The short-circuit callback must also be
        /// non-null or the worker stops at once.
        /// </summary>
        public DialogResult ShowAutoVC(string title, double target_voltage, double target_voltage_delta, int v_input_min, int v_input_max, int v_input_initial, double target_current, double target_current_delta, int c_input_min, int c_input_max, int c_input_initial, dGetMeasurement measurement_callback, int v_measurement_long_relaxation_time, int v_measurement_relaxation_time, int v_step_size, int c_measurement_long_relaxation_time, int c_measurement_relaxation_time, int c_step_size, dVoidMethodObjectArray adjust_callback, object[] v_callback_parameters, object[] c_callback_parameters, dVoidMethodObjectArray short_circuit_callback)
        {
            // set attributes
            this.Text = title;

            InstructionLbl.Text = "";

            m_target_value_x = target_voltage;
            m_target_delta_x = target_voltage_delta;

            m_min_value_x = v_input_min;
            m_max_value_x = v_input_max;
            m_initial_value_x = v_input_initial;

            m_target_value_y = target_current;
            m_target_delta_y = target_current_delta;

            m_min_value_y = c_input_min;
            m_max_value_y = c_input_max;
            m_initial_value_y = c_input_initial;

            m_measurement_callback = measurement_callback;
            m_long_relaxation_time_x = v_measurement_long_relaxation_time;
            m_relaxation_time_x = v_measurement_relaxation_time;
            m_step_size_x = v_step_size;

            m_long_relaxation_time_y = c_measurement_long_relaxation_time;
            m_relaxation_time_y = c_measurement_relaxation_time;
            m_step_size_y = c_step_size;

            m_adjust_callback = adjust_callback;
            m_callback_parameters_x = v_callback_parameters;
            m_callback_parameters_y = c_callback_parameters;

            m_short_circuit_callback = short_circuit_callback;

            // Only the X start value is applied here. Y is first applied by the worker in its
            // second phase.
            ResetBtn_Click(null, null);

            // setup abort after current step dialog
            OKBtn.Visible = abort_enabled;
            OKBtn.DialogResult = DialogResult.None;
            OKBtn.Text = "Abort automated calibration process (with next step)";
            ResetBtn.Visible = false;
            ApplyBtn.Visible = false;
            DecrementSmallBtn.Visible = false;
            DecrementBigBtn.Visible = false;
            IncrementSmallBtn.Visible = false;
            IncrementBigBtn.Visible = false;

            // Makes the Load handler start AutoAdjustmentVCThread. Phase order, short-circuit
            // switching and the combined loop all live in that method.
            auto_mode = eAutoMode.VC_AUTO_MODE;

            DialogResult result_value = this.ShowDialog();

            if (auto_thread != null) auto_thread.Join();
            if (auto_abort) return DialogResult.Abort;
            return result_value;
        }

        /// <summary>
        /// Threshold search for a reading that is exactly 0.0 or 1.0. No target or tolerance comes
        /// from the caller: the worker sets m_target_value_x for each pass. step_size is the coarse
        /// step of the first pass only; later passes move by 1.
        /// </summary>
        public DialogResult ShowAutoThresholdStatic(string title, int min, int max, int initial, dGetMeasurement measurement_callback, int measurement_long_relaxation_time, int measurement_relaxation_time, int step_size, dVoidMethodObjectArray adjust_callback, object[] callbackparameters)
        {
            // set attributes
            this.Text = title;

            InstructionLbl.Text = "";

            m_min_value_x = min;
            m_max_value_x = max;
            m_initial_value_x = initial;

            m_measurement_callback = measurement_callback;
            m_long_relaxation_time_x = measurement_long_relaxation_time;
            m_relaxation_time_x = measurement_relaxation_time;
            m_step_size_x = step_size;

            m_adjust_callback = adjust_callback;
            m_callback_parameters_x = callbackparameters;

            ResetBtn_Click(null, null);

            // setup abort after current step dialog
            OKBtn.Visible = abort_enabled;
            OKBtn.DialogResult = DialogResult.None;
            OKBtn.Text = "Abort automated calibration process (with next step)";
            ResetBtn.Visible = false;
            ApplyBtn.Visible = false;
            DecrementSmallBtn.Visible = false;
            DecrementBigBtn.Visible = false;
            IncrementSmallBtn.Visible = false;
            IncrementBigBtn.Visible = false;

            auto_mode = eAutoMode.THRESHOLD_STATIC_AUTO_MODE;

            DialogResult result_value = this.ShowDialog();

            if (auto_thread != null) auto_thread.Join();
            if (auto_abort) return DialogResult.Abort;
            return result_value;
        }

        /// <summary>
        /// Threshold search for a signed reading compared with −1 and +1, using the two-output
        /// measurement callback. As in the static search, step_size is the coarse step of the first
        /// pass and later passes move by 1.
        /// </summary>
        public DialogResult ShowAutoThresholdDynamic(string title, int min, int max, int initial, dGetMeasurement2 measurement_callback, int measurement_long_relaxation_time, int measurement_relaxation_time, int step_size, dVoidMethodObjectArray adjust_callback, object[] callbackparameters)
        {
            // set attributes
            this.Text = title;

            InstructionLbl.Text = "";

            m_min_value_x = min;
            m_max_value_x = max;
            m_initial_value_x = initial;

            m_measurement2_callback = measurement_callback;
            m_long_relaxation_time_x = measurement_long_relaxation_time;
            m_relaxation_time_x = measurement_relaxation_time;
            m_step_size_x = step_size;

            m_adjust_callback = adjust_callback;
            m_callback_parameters_x = callbackparameters;
            // Starts each run with a null info array. The callback receives it by reference and
            // must assign it before the worker enumerates it.
            m_callback_result_info = null;

            ResetBtn_Click(null, null);

            // setup abort after current step dialog
            OKBtn.Visible = abort_enabled;
            OKBtn.DialogResult = DialogResult.None;
            OKBtn.Text = "Abort automated calibration process (with next step)";
            ResetBtn.Visible = false;
            ApplyBtn.Visible = false;
            DecrementSmallBtn.Visible = false;
            DecrementBigBtn.Visible = false;
            IncrementSmallBtn.Visible = false;
            IncrementBigBtn.Visible = false;

            auto_mode = eAutoMode.THRESHOLD_DYNAMIC_AUTO_MODE;

            DialogResult result_value = this.ShowDialog();

            if (auto_thread != null) auto_thread.Join();
            if (auto_abort) return DialogResult.Abort;
            return result_value;
        }

        /// <summary>
        /// In manual mode OK closes the form with OK. In any auto mode a click never closes the
        /// form. If abort_enabled is true, the click sets auto_abort and disables the button, so
        /// further clicks change nothing. The flag is acted on by the auto Show methods once the
        /// worker has been joined.
        /// </summary>
        private void OKBtn_Click(object sender, EventArgs e)
        {
            if (auto_mode == eAutoMode.NONE)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else if (abort_enabled)
            {
                auto_abort = true;
                OKBtn.Enabled = false;
            }
        }

        /// <summary>
        /// Puts the value back to m_initial_value_x, shows it and applies it. The start value is
        /// not clamped to min and max here. Every Show method also calls this directly to apply the
        /// start value.
        /// </summary>
        private void ResetBtn_Click(object sender, EventArgs e)
        {
            m_current_value_x = m_initial_value_x;

            ValueBox.Text = m_current_value_x.ToString();

            // The null check lets the dialog run without a callback, in which case only the text
            // box changes.
            if (m_adjust_callback != null)
            {
                // The adjust callback always gets a two-element array: the boxed int value, and
                // the parameter array as a single element rather than spread out.
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });
            }
        }

        /// <summary>
        /// Steps down by 10, clamps, shows and applies. Example: value 7 with min 0 gives −3,
        /// clamped to 0, and 0 is applied.
        /// </summary>
        private void DecrementBigBtn_Click(object sender, EventArgs e)
        {
            // decrement value by big amount
            m_current_value_x -= 10;
            // do not exceed upper and lower limit of the value
            if (m_current_value_x < m_min_value_x)
            {
                m_current_value_x = m_min_value_x;
            }
            // The upper clamp still matters on a step down: if the start value was above max
            // (ResetBtn_Click does not clamp), 10 below it may still exceed max and is pulled
            // back.
            if (m_current_value_x > m_max_value_x)
            {
                m_current_value_x = m_max_value_x;
            }
            // show new value in the text box
            ValueBox.Text = m_current_value_x.ToString();
            // update the adjustment with the new value
            if (m_adjust_callback != null)
            {
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });
            }
        }

        /// <summary>
        /// Same as the big step with a step of 1. Pressing it at min reapplies min, so the callback
        /// runs even when the value does not change.
        /// </summary>
        private void DecrementSmallBtn_Click(object sender, EventArgs e)
        {
            // decrement value by small amount
            m_current_value_x--;
            // do not exceed upper and lower limit of the value
            if (m_current_value_x < m_min_value_x)
            {
                m_current_value_x = m_min_value_x;
            }
            if (m_current_value_x > m_max_value_x)
            {
                m_current_value_x = m_max_value_x;
            }
            // show new value in the text box
            ValueBox.Text = m_current_value_x.ToString();
            // update the adjustment with the new value
            if (m_adjust_callback != null)
            {
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });
            }
        }

        /// <summary>
        /// Steps up by 1, then clamps. Example: value 100 with max 100 gives 101, clamped to 100,
        /// and the callback still runs with 100.
        /// </summary>
        private void IncrementSmallBtn_Click(object sender, EventArgs e)
        {
            // increment value by small amount
            m_current_value_x++;
            // do not exceed upper and lower limit of the value
            if (m_current_value_x < m_min_value_x)
            {
                // The lower clamp matters only when the start value was below min; one step up can
                // leave it there.
                m_current_value_x = m_min_value_x;
            }
            if (m_current_value_x > m_max_value_x)
            {
                m_current_value_x = m_max_value_x;
            }
            // show new value in the text box
            ValueBox.Text = m_current_value_x.ToString();
            // update the adjustment with the new value
            if (m_adjust_callback != null)
            {
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });
            }
        }

        /// <summary>
        /// Steps up by 10, then clamps. Example: value 95 with max 100 gives 105, clamped to 100.
        /// </summary>
        private void IncrementBigBtn_Click(object sender, EventArgs e)
        {
            // increment value by big amount
            m_current_value_x += 10;
            // do not exceed upper and lower limit of the value
            if (m_current_value_x < m_min_value_x)
            {
                m_current_value_x = m_min_value_x;
            }
            if (m_current_value_x > m_max_value_x)
            {
                m_current_value_x = m_max_value_x;
            }
            // show new value in the text box
            ValueBox.Text = m_current_value_x.ToString();
            // update the adjustment with the new value
            if (m_adjust_callback != null)
            {
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });
            }
        }

        #region UPDATE DELEGATE METHODS

        /// <summary>
        /// Runs on the form's thread through InvokeSafe. The label grows within its 360×116 maximum
        /// as workers append error and reading lines.
        /// </summary>
        private void UpdateLabel(string text)
        {
            InstructionLbl.Text = text;
        }

        /// <summary>
        /// Runs on the form's thread through InvokeSafe. The box is read-only, so only code changes
        /// its text.
        /// </summary>
        private void UpdateValue(string text)
        {
            ValueBox.Text = text;
        }

        /// <summary>
        /// Setting DialogResult on a modal form ends ShowDialog, and Close follows. A worker that
        /// runs to the end passes OK whether or not it succeeded; success is kept in thread_result,
        /// not in the dialog result.
        /// </summary>
        private void UpdateClose(DialogResult result)
        {
            this.DialogResult = result;
            this.Close();
        }

        /// <summary>
        /// Runs func synchronously on the form's thread with one argument, so the worker waits for
        /// each update before its next step. Every exception from the call is swallowed, so that
        /// update is lost and the worker carries on.
        /// </summary>
        private void InvokeSafe(Delegate func, object parameter)
        {
            // try/catch to avoid InvalidOperationException
            try
            {
                // Invoke needs the form's window handle, which exists only while the form is
                // shown.
                this.Invoke(func, new object[] { parameter });
            }
            catch { }
        }

        #endregion

        /// <summary>
        /// Single-channel search. Each pass applies m_current_value_x, waits, measures, and then
        /// either stops because the reading lies in the target window or moves the value by a step
        /// sized by the error. The loop ends on success, on the tenth failed reading or on the
        /// fifth clamp at a bound. It runs on the thread started by the Load handler and ends by
        /// closing the form.
        /// </summary>
        private void AutoAdjustmentThread()
        {                   
            // Without any of these the search cannot apply or measure. The worker records failure
            // and returns before any hardware call, without closing the form.
            if ((m_measurement_callback == null) || (m_adjust_callback == null) || (m_callback_parameters_x == null))
            {
                thread_result = false;
                thread_running = false;
                return;
            }

            // Element 0 of the parameter array must be an eAdjustingMode. It decides the unit text
            // and whether readings are scaled by 1000.
            cCalibration.eAdjustingMode adjustment_mode = (cCalibration.eAdjustingMode) m_callback_parameters_x[0];

            #region INITIALIZATION

            // first step - use long relaxation time
            bool first_step = true;
            // stop flag
            bool target_level_reached = false;
            // last delta (difference between measured and target level)
            double last_delta = 0;
            // current delta (difference between measured and target level)
            double current_delta = 0;
            // current measured value
            double? current_measured_value = 0;
            // measurement error
            int measurement_error_counter = 0;
            // adjusting bounds reached
            int adjusting_bound_counter = 0;

            // retrieve current level as start value
            m_current_value_x = m_initial_value_x;
            // level as text
            string LevelTxt = "";
            string MeasurementErrTxt = "";
            string MeasuredValueTxt = "";
            string UnitTxt = "V";
            // The three current modes show mA, and every other mode shows V. The same three-mode
            // test is repeated before each reading is scaled.
            if (adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
            {
                UnitTxt = "mA";
            }

            // sleep some time
            Thread.Sleep(500);

            #endregion

            // main adjusting loop
            while ((target_level_reached == false) 
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Negative values are raised to 0 first. The min/max clamp only follows a
                    // computed step, so a start value outside min to max is applied once as it is
                    // (raised to 0 if negative).
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                // The box shows the value just before the callback applies it, so the display
                // leads the equipment by one call.
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);
                
                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Target level is " + m_target_value_x.ToString() + UnitTxt + "." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    // The long wait is used only for the first pass, after the start value jumps
                    // in. Later passes wait the shorter time.
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement_callback(m_callback_parameters_x);

                // update adjustment label
                if (current_measured_value != null)
                {
                    if (adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                        adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                        adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
                    {
                        // Current readings are turned into milli-units to match the mA text.
                        // Example: 0.0125 becomes 12.5, and the target and tolerance are compared
                        // in the same units.
                        current_measured_value = current_measured_value * 1000;
                    }
                    
                    MeasuredValueTxt = "\r\nMeasured value is " + current_measured_value.ToString() + UnitTxt + ".";
                    LevelTxt = "Target level is " + m_target_value_x.ToString() + UnitTxt + "." + MeasurementErrTxt + MeasuredValueTxt;
                    // The label keeps the error count line, once one has occurred, next to the
                    // latest reading, so the user sees both.
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // calculate current delta
                    current_delta = (double) current_measured_value - m_target_value_x;

                    // check if all in target area
                    if (m_target_value_x >= 0.0)
                    {
                        // For a non-negative target with a positive tolerance, the two branches
                        // together accept any reading with 0 ≤ delta < tolerance, whatever the
                        // previous delta was. A reading just below the target never counts.
                        // Example: target 5.0 with tolerance 0.05: a reading of 5.03 gives delta
                        // 0.03 and stops; 4.98 gives −0.02 and keeps stepping.
                        if (m_target_delta_x > 0.0)
                        {
                            if ((last_delta < 0.0) && (current_delta >= 0.0) && (current_delta < m_target_delta_x))
                                target_level_reached = true;
                            else if ((last_delta >= 0.0) && (current_delta >= 0.0) && (current_delta < m_target_delta_x))
                                target_level_reached = true;
                        }
                        else
                        {
                            // With a tolerance of zero or less, the search stops only when the
                            // delta crosses from negative to non-negative between two readings.
                            // last_delta starts at 0, so the first reading can never end the
                            // search in this case.
                            if ((last_delta < 0.0) && (current_delta >= 0.0))
                                target_level_reached = true;
                        }
                    }
                    else
                    {
                        // Negative targets mirror the window: the search stops when −tolerance <
                        // delta ≤ 0, that is, at or below the target by less than the tolerance.
                        if (m_target_delta_x > 0.0)
                        {
                            if ((last_delta > 0.0) && (current_delta <= 0.0) && (current_delta > -m_target_delta_x))
                                target_level_reached = true;
                            else if ((last_delta <= 0.0) && (current_delta <= 0.0) && (current_delta > -m_target_delta_x))
                                target_level_reached = true;
                        }
                        else
                        {
                            // Mirror crossing: the previous delta above zero and the current one
                            // at or below zero.
                            if ((last_delta > 0.0) && (current_delta <= 0.0))
                                target_level_reached = true;
                        }
                    }

                    // check all else standard
                    if (target_level_reached == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        // The step grows with the error: step = round(|delta| × gain), halves
                        // rounded away from zero, at least 1. Example: delta −0.23 with gain 20
                        // gives 4.6, rounded to 5, so the value rises by 5. Delta 0.02 gives 0.4,
                        // rounded to 0, raised to 1, so the value falls by 1. A reading above
                        // target lowers the setting, so the code treats setting and reading as
                        // moving together.
                        if (current_delta < 0)
                        {
                            // Convert.ToInt32 throws OverflowException when the rounded product
                            // lies outside the int range.
                            step_value = Convert.ToInt32(Math.Round((-current_delta) * m_step_size_x, 0, MidpointRounding.AwayFromZero));
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }
                        else
                        {
                            step_value = Convert.ToInt32(Math.Round(current_delta * m_step_size_x, 0, MidpointRounding.AwayFromZero));
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            // Every clamp at either bound counts, including repeated clamps at the
                            // same bound. With a target that is out of reach, the value stays
                            // pinned until the fifth clamp ends the loop.
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }

                    // remember last delta
                    last_delta = current_delta;
                }
                else
                {
                    // A null reading leaves the value unchanged, so the next pass applies and
                    // measures the same value with the short wait. The error line stays in the
                    // label for the rest of the run.
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured value is n.a.";
                    LevelTxt = "Target level is " + m_target_value_x.ToString() + UnitTxt + "." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // set thread result variables
            thread_result = target_level_reached;
            // These are set before the close request, so a caller that joins the worker sees final
            // values. thread_result above is true only if the window was reached.
            thread_running = false;

            // close adjustment labels window
            InvokeSafe(new dUpdateClose(UpdateClose), DialogResult.OK);
        }

        /// <summary>
        /// Two-channel search in three phases: X alone, then Y alone, then both in turn until both
        /// are in their windows. Every phase uses the same window and step rules as
        /// AutoAdjustmentThread, with separate counters, texts and units per channel. A channel
        /// whose mode is ADJ_NONE is skipped in the first two phases and counted as reached in the
        /// third.
        /// </summary>
        private void AutoAdjustmentVCThread()
        {
            // Both parameter arrays and the short-circuit callback are required here as well. When
            // any is missing, the worker records failure and returns before touching the
            // equipment.
            if ((m_measurement_callback == null) || (m_adjust_callback == null) || (m_callback_parameters_x == null) || (m_callback_parameters_y == null) || (m_short_circuit_callback == null))
            {
                thread_result = false;
                thread_running = false;
                return;
            }

            // Each channel's array carries its own mode at element 0. Each mode decides that
            // channel's unit, its scaling and whether the short circuit is switched around it.
            cCalibration.eAdjustingMode v_adjustment_mode = (cCalibration.eAdjustingMode)m_callback_parameters_x[0];
            cCalibration.eAdjustingMode c_adjustment_mode = (cCalibration.eAdjustingMode)m_callback_parameters_y[0];

            #region INITIALIZATION

            // first step - use long relaxation time
            bool v_first_step = true;
            bool c_first_step = true;
            // stop flag
            bool v_target_level_reached = false;
            bool c_target_level_reached = false;
            // last delta (difference between measured and target level)
            double last_v_delta = 0;
            double last_c_delta = 0;
            // current delta (difference between measured and target level)
            double current_v_delta = 0;
            double current_c_delta = 0;
            // current measured value
            double? current_v_measured_value = 0;
            double? current_c_measured_value = 0;
            // measurement error
            int v_measurement_error_counter = 0;
            int c_measurement_error_counter = 0;
            // adjusting bounds reached
            int v_adjusting_bound_counter = 0;
            int c_adjusting_bound_counter = 0;

            // retrieve current level as start value
            m_current_value_x = m_initial_value_x;
            m_current_value_y = m_initial_value_y;
            // level as text
            string LevelTxt = "";
            string v_MeasurementErrTxt = "";
            string c_MeasurementErrTxt = "";
            string v_MeasuredValueTxt = "";
            string c_MeasuredValueTxt = "";
            // Both units start as V. A channel in one of the three current modes switches to mA
            // and has its readings scaled by 1000.
            string v_UnitTxt = "V";
            string c_UnitTxt = "V";
            if (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
            {
                v_UnitTxt = "mA";
            }
            if (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
            {
                c_UnitTxt = "mA";
            }

            // sleep some time
            Thread.Sleep(500);

            #endregion

            // check if short circut is needed for CURRENT_ADJ_DS or CURRENT_ADJ_DS adjustment
            if ((v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                m_short_circuit_callback(new object[1] { true });
                   
            // first adjustment main adjusting loop
            while ((v_adjustment_mode != cCalibration.eAdjustingMode.ADJ_NONE)
                && (v_target_level_reached == false)
                && (v_measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (v_adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // Phase 1 (X alone). For X in a current mode, the short circuit was switched on
                // just before this loop and stays on across all its passes, until it is switched
                // off after the loop.
                v_target_level_reached = false;

                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Target level is " + m_target_value_x.ToString() + v_UnitTxt + "." + v_MeasurementErrTxt + v_MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (v_first_step)
                {
                    // v_first_step is cleared after the measurement rather than here. The effect
                    // matches AutoAdjustmentThread: the long wait is used once per phase.
                    Thread.Sleep(m_long_relaxation_time_x);
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_v_measured_value = m_measurement_callback(m_callback_parameters_x);
                v_first_step = false;

                // update adjustment label
                if (current_v_measured_value != null)
                {
                    if (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                        v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                        v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
                    {
                        // Scaled to milli-units only for current modes, matching v_UnitTxt and the
                        // units of the X target and tolerance.
                        current_v_measured_value = current_v_measured_value * 1000;
                    }

                    v_MeasuredValueTxt = "\r\nMeasured value is " + current_v_measured_value.ToString() + v_UnitTxt + ".";
                    LevelTxt = "Target level is " + m_target_value_x.ToString() + v_UnitTxt + "." + v_MeasurementErrTxt + v_MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // calculate current delta
                    current_v_delta = (double)current_v_measured_value - m_target_value_x;

                    // check if all in target area
                    if (m_target_value_x >= 0.0)
                    {
                        // Same window test as in AutoAdjustmentThread, against the X target and
                        // tolerance.
                        if (m_target_delta_x > 0.0)
                        {
                            if ((last_v_delta < 0.0) && (current_v_delta >= 0.0) && (current_v_delta < m_target_delta_x))
                                v_target_level_reached = true;
                            else if ((last_v_delta >= 0.0) && (current_v_delta >= 0.0) && (current_v_delta < m_target_delta_x))
                                v_target_level_reached = true;
                        }
                        else
                        {
                            if ((last_v_delta < 0.0) && (current_v_delta >= 0.0))
                                v_target_level_reached = true;
                        }
                    }
                    else
                    {
                        if (m_target_delta_x > 0.0)
                        {
                            if ((last_v_delta > 0.0) && (current_v_delta <= 0.0) && (current_v_delta > -m_target_delta_x))
                                v_target_level_reached = true;
                            else if ((last_v_delta <= 0.0) && (current_v_delta <= 0.0) && (current_v_delta > -m_target_delta_x))
                                v_target_level_reached = true;
                        }
                        else
                        {
                            if ((last_v_delta > 0.0) && (current_v_delta <= 0.0))
                                v_target_level_reached = true;
                        }
                    }

                    // check all else standard
                    if (v_target_level_reached == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        if (current_v_delta < 0)
                        {
                            // Same step rule with the X gain. Example: delta −1.5 with gain 4
                            // gives 6, so X rises by 6.
                            step_value = Convert.ToInt32(Math.Round((-current_v_delta) * m_step_size_x, 0, MidpointRounding.AwayFromZero));
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }
                        else
                        {
                            step_value = Convert.ToInt32(Math.Round(current_v_delta * m_step_size_x, 0, MidpointRounding.AwayFromZero));
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            // Phase 1 gives up after five X clamps. Phase 2 still runs afterwards.
                            m_current_value_x = m_min_value_x;
                            v_adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            v_adjusting_bound_counter++;
                        }
                    }

                    // remember last delta
                    last_v_delta = current_v_delta;
                }
                else
                {
                    // Ten failed X readings end phase 1 only. The worker still goes on to phase 2
                    // and phase 3.
                    v_measurement_error_counter++;

                    v_MeasurementErrTxt = "\r\nMeasure errors has occured (" + v_measurement_error_counter + " times).";
                    v_MeasuredValueTxt = "\r\nMeasured value is n.a.";
                    LevelTxt = "Target level is " + m_target_value_x.ToString() + v_UnitTxt + "." + v_MeasurementErrTxt + v_MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                } 
            }

            // set short circuit off for CURRENT_ADJ_DS or CURRENT_ADJ_DS
            if ((v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                m_short_circuit_callback(new object[1] { false });

            // check if short circut is needed for CURRENT_ADJ_DS or CURRENT_ADJ_DS adjustment
            if ((c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                m_short_circuit_callback(new object[1] { true });

            // second adjustment main adjusting loop
            while ((c_adjustment_mode != cCalibration.eAdjustingMode.ADJ_NONE)
                && (c_target_level_reached == false)
                && (c_measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (c_adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // Phase 2 (Y alone) uses m_current_value_y and the Y fields. The X short circuit
                // was switched off just before, and for Y in a current mode it is switched on for
                // the whole phase. X keeps the last value phase 1 applied.
                c_target_level_reached = false;

                // do not exceed upper and lower limit of the value
                if (m_current_value_y < 0)
                {
                    m_current_value_y = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_y.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_y, m_callback_parameters_y });

                // update instruction text
                LevelTxt = "Target level is " + m_target_value_y.ToString() + c_UnitTxt + "." + c_MeasurementErrTxt + c_MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (c_first_step)
                {
                    // The long Y wait is used for the first Y measurement of this phase only.
                    Thread.Sleep(m_long_relaxation_time_y);
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_y);
                }

                // measure result
                current_c_measured_value = m_measurement_callback(m_callback_parameters_y);
                c_first_step = false;

                // update adjustment label
                if (current_c_measured_value != null)
                {
                    if (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                        c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                        c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
                    {
                        current_c_measured_value = current_c_measured_value * 1000;
                    }

                    c_MeasuredValueTxt = "\r\nMeasured value is " + current_c_measured_value.ToString() + c_UnitTxt + ".";
                    LevelTxt = "Target level is " + m_target_value_y.ToString() + c_UnitTxt + "." + c_MeasurementErrTxt + c_MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // calculate current delta
                    current_c_delta = (double)current_c_measured_value - m_target_value_y;

                    // check if all in target area
                    if (m_target_value_y >= 0.0)
                    {
                        if (m_target_delta_y > 0.0)
                        {
                            if ((last_c_delta < 0.0) && (current_c_delta >= 0.0) && (current_c_delta < m_target_delta_y))
                                c_target_level_reached = true;
                            else if ((last_c_delta >= 0.0) && (current_c_delta >= 0.0) && (current_c_delta < m_target_delta_y))
                                c_target_level_reached = true;
                        }
                        else
                        {
                            if ((last_c_delta < 0.0) && (current_c_delta >= 0.0))
                                c_target_level_reached = true;
                        }
                    }
                    else
                    {
                        if (m_target_delta_y > 0.0)
                        {
                            if ((last_c_delta > 0.0) && (current_c_delta <= 0.0) && (current_c_delta > -m_target_delta_y))
                                c_target_level_reached = true;
                            else if ((last_c_delta <= 0.0) && (current_c_delta <= 0.0) && (current_c_delta > -m_target_delta_y))
                                c_target_level_reached = true;
                        }
                        else
                        {
                            if ((last_c_delta > 0.0) && (current_c_delta <= 0.0))
                                c_target_level_reached = true;
                        }
                    }

                    // check all else standard
                    if (c_target_level_reached == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        if (current_c_delta < 0)
                        {
                            // Same step rule with the Y gain. Example: delta 0.6 with gain 10
                            // gives 6, so Y falls by 6.
                            step_value = Convert.ToInt32(Math.Round((-current_c_delta) * m_step_size_y, 0, MidpointRounding.AwayFromZero));
                            if (step_value < 1) step_value = 1;

                            m_current_value_y = m_current_value_y + step_value;
                        }
                        else
                        {
                            step_value = Convert.ToInt32(Math.Round(current_c_delta * m_step_size_y, 0, MidpointRounding.AwayFromZero));
                            if (step_value < 1) step_value = 1;

                            m_current_value_y = m_current_value_y - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_y < m_min_value_y)
                        {
                            // The fifth Y clamp ends phase 2 only.
                            m_current_value_y = m_min_value_y;
                            c_adjusting_bound_counter++;
                        }
                        if (m_current_value_y > m_max_value_y)
                        {
                            m_current_value_y = m_max_value_y;
                            c_adjusting_bound_counter++;
                        }
                    }

                    // remember last delta
                    last_c_delta = current_c_delta;
                }
                else
                {
                    // Ten failed Y readings end phase 2. Phase 3 starts regardless.
                    c_measurement_error_counter++;

                    c_MeasurementErrTxt = "\r\nMeasure errors has occured (" + c_measurement_error_counter + " times).";
                    c_MeasuredValueTxt = "\r\nMeasured value is n.a.";
                    LevelTxt = "Target level is " + m_target_value_y.ToString() + c_UnitTxt + "." + c_MeasurementErrTxt + c_MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // set short circuit off for CURRENT_ADJ_DS or CURRENT_ADJ_DS
            if ((c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                m_short_circuit_callback(new object[1] { false });

            // reset adjustment variables
            v_target_level_reached = false;
            // Phase 3 restarts flags, counters and last deltas but keeps m_current_value_x and
            // m_current_value_y, so it begins at the values the earlier phases reached. With the
            // last deltas back at 0, a zero tolerance needs a fresh crossing.
            c_target_level_reached = false;
            v_first_step = true;
            c_first_step = true;
            last_v_delta = 0;
            last_c_delta = 0;
            v_measurement_error_counter = 0;
            c_measurement_error_counter = 0;
            v_adjusting_bound_counter = 0;
            c_adjusting_bound_counter = 0;

            // begin of main adjusting loop
            while (((v_target_level_reached == false) || (c_target_level_reached == false))
                && (v_measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (c_measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (v_adjusting_bound_counter < 5)        // after 5 adjusting bound values auto adjusting is aborted
                && (c_adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // adjust voltage if needed
                if (v_adjustment_mode != cCalibration.eAdjustingMode.ADJ_NONE)
                {
                    // In phase 3, any single counter reaching its limit ends the loop for both
                    // channels. Each channel's flag is cleared at the start of its turn, so a
                    // channel already in its window is applied and measured again on every pass
                    // and must still be in its window for the loop to end.
                    v_target_level_reached = false;

                    // do not exceed upper and lower limit of the value
                    if (m_current_value_x < 0)
                    {
                        m_current_value_x = 0;
                    }

                    // update level textbox
                    LevelTxt = m_current_value_x.ToString();
                    InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                    // apply current level
                    m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                    // update instruction text
                    LevelTxt = "Target level is " + m_target_value_x.ToString() + v_UnitTxt + "." + v_MeasurementErrTxt + v_MeasuredValueTxt + "\r\nPreparing measurement.";
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // check if short circut is needed for CURRENT_ADJ_DS or CURRENT_ADJ adjustment
                    if ((v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                        (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                        (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                        m_short_circuit_callback(new object[1] { true });

                    // sleep some time
                    if (v_first_step)
                    {
                        // In this phase the short circuit is on only for the wait and the
                        // measurement, and is switched off right after. Both branches wait the
                        // long X time, so every phase-3 X measurement gets the long wait.
                        Thread.Sleep(m_long_relaxation_time_x);
                    }
                    else
                    {
                        Thread.Sleep(m_long_relaxation_time_x);
                    }

                    // measure result
                    current_v_measured_value = m_measurement_callback(m_callback_parameters_x);

                    // set short circuit off for CURRENT_ADJ_DS or CURRENT_ADJ
                    if ((v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                        (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                        (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                        m_short_circuit_callback(new object[1] { false });

                    // Cleared after the short circuit is released. In this phase the flag no
                    // longer changes the wait.
                    v_first_step = false;

                    // update adjustment label
                    if (current_v_measured_value != null)
                    {
                        if (v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                            v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                            v_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
                        {
                            current_v_measured_value = current_v_measured_value * 1000;
                        }

                        v_MeasuredValueTxt = "\r\nMeasured value is " + current_v_measured_value.ToString() + v_UnitTxt + ".";
                        LevelTxt = "Target level is " + m_target_value_x.ToString() + v_UnitTxt + "." + v_MeasurementErrTxt + v_MeasuredValueTxt;
                        InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                        // calculate current delta
                        current_v_delta = (double)current_v_measured_value - m_target_value_x;

                        // check if all in target area
                        if (m_target_value_x >= 0.0)
                        {
                            if (m_target_delta_x > 0.0)
                            {
                                if ((last_v_delta < 0.0) && (current_v_delta >= 0.0) && (current_v_delta < m_target_delta_x))
                                    v_target_level_reached = true;
                                else if ((last_v_delta >= 0.0) && (current_v_delta >= 0.0) && (current_v_delta < m_target_delta_x))
                                    v_target_level_reached = true;
                            }
                            else
                            {
                                if ((last_v_delta < 0.0) && (current_v_delta >= 0.0))
                                    v_target_level_reached = true;
                            }
                        }
                        else
                        {
                            if (m_target_delta_x > 0.0)
                            {
                                if ((last_v_delta > 0.0) && (current_v_delta <= 0.0) && (current_v_delta > -m_target_delta_x))
                                    v_target_level_reached = true;
                                else if ((last_v_delta <= 0.0) && (current_v_delta <= 0.0) && (current_v_delta > -m_target_delta_x))
                                    v_target_level_reached = true;
                            }
                            else
                            {
                                if ((last_v_delta > 0.0) && (current_v_delta <= 0.0))
                                    v_target_level_reached = true;
                            }
                        }

                        // check all else standard
                        if (v_target_level_reached == false)
                        {
                            // use a step_value to calculate the next level setting
                            int step_value = 1;
                            if (current_v_delta < 0)
                            {
                                step_value = Convert.ToInt32(Math.Round((-current_v_delta) * m_step_size_x, 0, MidpointRounding.AwayFromZero));
                                if (step_value < 1) step_value = 1;

                                m_current_value_x = m_current_value_x + step_value;
                            }
                            else
                            {
                                step_value = Convert.ToInt32(Math.Round(current_v_delta * m_step_size_x, 0, MidpointRounding.AwayFromZero));
                                if (step_value < 1) step_value = 1;

                                m_current_value_x = m_current_value_x - step_value;
                            }

                            // do not exceed upper and lower limit of the value
                            if (m_current_value_x < m_min_value_x)
                            {
                                m_current_value_x = m_min_value_x;
                                v_adjusting_bound_counter++;
                            }
                            if (m_current_value_x > m_max_value_x)
                            {
                                m_current_value_x = m_max_value_x;
                                v_adjusting_bound_counter++;
                            }
                        }

                        // remember last delta
                        last_v_delta = current_v_delta;
                    }
                    else
                    {
                        // A failed X reading still lets Y take its turn in the same pass. Ten X
                        // failures end phase 3 for both channels.
                        v_measurement_error_counter++;

                        v_MeasurementErrTxt = "\r\nMeasure errors has occured (" + v_measurement_error_counter + " times).";
                        v_MeasuredValueTxt = "\r\nMeasured value is n.a.";
                        LevelTxt = "Target level is " + m_target_value_x.ToString() + v_UnitTxt + "." + v_MeasurementErrTxt + v_MeasuredValueTxt;
                        InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                    }
                }
                else
                    v_target_level_reached = true;

                // adjust current if needed
                if (c_adjustment_mode != cCalibration.eAdjustingMode.ADJ_NONE)
                {
                    // Y's turn in the same pass, after X has been applied and measured. The Y
                    // short circuit is switched only around this turn's wait and measurement.
                    c_target_level_reached = false;

                    // do not exceed upper and lower limit of the value
                    if (m_current_value_y < 0)
                    {
                        m_current_value_y = 0;
                    }

                    // update level textbox
                    LevelTxt = m_current_value_y.ToString();
                    InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                    // apply current level
                    m_adjust_callback(new object[2] { m_current_value_y, m_callback_parameters_y });

                    // update instruction text
                    LevelTxt = "Target level is " + m_target_value_y.ToString() + c_UnitTxt + "." + c_MeasurementErrTxt + c_MeasuredValueTxt + "\r\nPreparing measurement.";
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // check if short circut is needed for CURRENT_ADJ_DS or CURRENT_ADJ adjustment
                    if ((c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                        (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                        (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                        m_short_circuit_callback(new object[1] { true });

                    // sleep some time
                    if (c_first_step)
                    {
                        // As for X, both branches wait the long Y time, so each phase-3 Y
                        // measurement gets the long wait.
                        Thread.Sleep(m_long_relaxation_time_y);
                    }
                    else
                    {
                        Thread.Sleep(m_long_relaxation_time_y);
                    }

                    // measure result
                    current_c_measured_value = m_measurement_callback(m_callback_parameters_y);

                    // set short circuit off for CURRENT_ADJ_DS or CURRENT_ADJ
                    if ((c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS) ||
                        (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS) ||
                        (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ))
                        m_short_circuit_callback(new object[1] { false });

                    c_first_step = false;

                    // update adjustment label
                    if (current_c_measured_value != null)
                    {
                        if (c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_DS ||
                            c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ_AS ||
                            c_adjustment_mode == cCalibration.eAdjustingMode.CURRENT_ADJ)
                        {
                            current_c_measured_value = current_c_measured_value * 1000;
                        }

                        c_MeasuredValueTxt = "\r\nMeasured value is " + current_c_measured_value.ToString() + c_UnitTxt + ".";
                        LevelTxt = "Target level is " + m_target_value_y.ToString() + c_UnitTxt + "." + c_MeasurementErrTxt + c_MeasuredValueTxt;
                        InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                        // calculate current delta
                        current_c_delta = (double)current_c_measured_value - m_target_value_y;

                        // check if all in target area
                        if (m_target_value_y >= 0.0)
                        {
                            if (m_target_delta_y > 0.0)
                            {
                                if ((last_c_delta < 0.0) && (current_c_delta >= 0.0) && (current_c_delta < m_target_delta_y))
                                    c_target_level_reached = true;
                                else if ((last_c_delta >= 0.0) && (current_c_delta >= 0.0) && (current_c_delta < m_target_delta_y))
                                    c_target_level_reached = true;
                            }
                            else
                            {
                                if ((last_c_delta < 0.0) && (current_c_delta >= 0.0))
                                    c_target_level_reached = true;
                            }
                        }
                        else
                        {
                            if (m_target_delta_y > 0.0)
                            {
                                if ((last_c_delta > 0.0) && (current_c_delta <= 0.0) && (current_c_delta > -m_target_delta_y))
                                    c_target_level_reached = true;
                                else if ((last_c_delta <= 0.0) && (current_c_delta <= 0.0) && (current_c_delta > -m_target_delta_y))
                                    c_target_level_reached = true;
                            }
                            else
                            {
                                if ((last_c_delta > 0.0) && (current_c_delta <= 0.0))
                                    c_target_level_reached = true;
                            }
                        }

                        // check all else standard
                        if (c_target_level_reached == false)
                        {
                            // use a step_value to calculate the next level setting
                            int step_value = 1;
                            if (current_c_delta < 0)
                            {
                                step_value = Convert.ToInt32(Math.Round((-current_c_delta) * m_step_size_y, 0, MidpointRounding.AwayFromZero));
                                if (step_value < 1) step_value = 1;

                                m_current_value_y = m_current_value_y + step_value;
                            }
                            else
                            {
                                step_value = Convert.ToInt32(Math.Round(current_c_delta * m_step_size_y, 0, MidpointRounding.AwayFromZero));
                                if (step_value < 1) step_value = 1;

                                m_current_value_y = m_current_value_y - step_value;
                            }

                            // do not exceed upper and lower limit of the value
                            if (m_current_value_y < m_min_value_y)
                            {
                                m_current_value_y = m_min_value_y;
                                c_adjusting_bound_counter++;
                            }
                            if (m_current_value_y > m_max_value_y)
                            {
                                m_current_value_y = m_max_value_y;
                                c_adjusting_bound_counter++;
                            }
                        }

                        // remember last delta
                        last_c_delta = current_c_delta;
                    }
                    else
                    {
                        c_measurement_error_counter++;

                        c_MeasurementErrTxt = "\r\nMeasure errors has occured (" + c_measurement_error_counter + " times).";
                        c_MeasuredValueTxt = "\r\nMeasured value is n.a.";
                        LevelTxt = "Target level is " + m_target_value_y.ToString() + c_UnitTxt + "." + c_MeasurementErrTxt + c_MeasuredValueTxt;
                        InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                    }
                }
                else
                    c_target_level_reached = true;
            }

            // set thread result variables
            thread_result = (v_target_level_reached && c_target_level_reached);
            // Success requires both flags. A channel with ADJ_NONE is set true on every pass, so
            // it never blocks success.
            thread_running = false;

            // close adjustment labels window
            InvokeSafe(new dUpdateClose(UpdateClose), DialogResult.OK);
        }

        /// <summary>
        /// Finds the switching point of a reading that is exactly 0.0 or 1.0, in three passes over
        /// m_current_value_x. First, raise the value by the coarse step until it reads 0. Then
        /// lower it by 1 until it reads 1, and remember that value. Last, raise it by 1 until it
        /// reads 0 again. The midpoint of the remembered and final values is applied only when the
        /// last two passes both succeeded.
        /// </summary>
        private void AutoAdjustmentThresholdStaticThread()
        {
            if ((m_measurement_callback == null) || (m_adjust_callback == null) || (m_callback_parameters_x == null))
            {
                thread_result = false;
                thread_running = false;
                return;
            }

            cCalibration.eAdjustingMode adjustment_mode = (cCalibration.eAdjustingMode) m_callback_parameters_x[0];

            #region INITIALIZATION

            // first step - use long relaxation time
            bool first_step = true;
            // found one state 1 level value
            bool state_level_1 = false;
            // found one state 0 level value
            bool state_level_0 = false;
            // current measured value
            double? current_measured_value = 0;
            // measurement error
            int measurement_error_counter = 0;
            // adjusting bounds reached
            int adjusting_bound_counter = 0;

            // retrieve current level as start value
            m_current_value_x = m_initial_value_x;

            // level as text
            string LevelTxt = "";
            string MeasurementErrTxt = "";
            string MeasuredValueTxt = "";

            // sleep some time
            Thread.Sleep(500);

            #endregion

            // begin search for 0 state

            // slope can be from 1 to 0 (from 0 to 1)
            // use << to search for end of 1 state

            // target is 0
            m_target_value_x = 0.0;

            // main adjusting loop
            while ((state_level_1 == false) 
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Pass 1 has target 0.0. Its success flag is state_level_1, which only ends
                    // this pass and is cleared afterwards. The passes run one after another
                    // whether or not the previous one succeeded.
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Find lower target state with big steps (change from 1 to 0)." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement_callback(m_callback_parameters_x);

                // update adjustment label
                if (current_measured_value != null)
                {                    
                    MeasuredValueTxt = "\r\nMeasured state is " + current_measured_value.ToString() + ".";
                    LevelTxt = "Find lower target state with big steps (change from 1 to 0)." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // Exact equality is used, so the callback must return the state as exactly 0.0
                    // or 1.0. A reading such as 0.5 matches neither and leads to another step.
                    if ((double) current_measured_value == m_target_value_x)
                        state_level_1 = true;

                    // check all else standard
                    if (state_level_1 == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        // if target is 0 we have to increment
                        if (m_target_value_x == 0)
                        {
                            // With target 0 this branch runs in pass 1: the value rises by the
                            // coarse step, at least 1, per pass. Example: start 40 with step 8
                            // tries 40, 48, 56, … until one reads 0 or the fifth clamp at max.
                            step_value = m_step_size_x;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }
                        // if target is 1 we have to decrement
                        else
                        {
                            step_value = m_step_size_x;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            // Pass 1 also ends on the fifth clamp. Pass 2 then starts from the
                            // clamped bound.
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }
                }
                else
                {
                    // Ten failed readings end pass 1, with the value unchanged for pass 2.
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured state is n.a.";
                    LevelTxt = "Find lower target state with big steps (change from 1 to 0)." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // Counters and flags restart. m_current_value_x is kept, so pass 2 starts at the value
            // where pass 1 stopped, which is the first one that read 0 if it succeeded.
            first_step = true;
            state_level_1 = false;
            state_level_0 = false;
            measurement_error_counter = 0;
            adjusting_bound_counter = 0;

            // begin search for 1 state

            // slope can be from 0 to 1
            // use >> to search for end of 0 state

            // target is 1
            m_target_value_x = 1.0;

            // main adjusting loop
            while ((state_level_0 == false) 
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Pass 2 has target 1.0, and its success flag is state_level_0. The first pass
                    // again gets the long wait.
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Find upper target state (change from 0 to 1)." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement_callback(m_callback_parameters_x);

                // update adjustment label
                if (current_measured_value != null)
                {                    
                    MeasuredValueTxt = "\r\nMeasured state is " + current_measured_value.ToString() + ".";
                    LevelTxt = "Find upper target state (change from 0 to 1)." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    if ((double) current_measured_value == m_target_value_x)
                        state_level_0 = true;

                    // check all else standard
                    if (state_level_0 == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        // if target is 0 we have to increment
                        if (m_target_value_x == 0)
                        {
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }
                        // if target is 1 we have to decrement
                        else
                        {
                            // Target is 1 here, so the value falls by one per pass. Example: pass
                            // 1 stopped at 56 reading 0, so 55, 54, … are tried until one reads 1.
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }
                }
                else
                {
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured state is n.a.";
                    LevelTxt = "Find upper target state (change from 0 to 1)." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // The value where pass 2 stopped, which is the first value reading 1 below the 0
            // region if pass 2 succeeded. It becomes one end of the midpoint.
            int level_0_search_start = m_current_value_x;

            // state_level_0 is not cleared here, so the success of pass 2 survives for the final
            // check.
            first_step = true;
            state_level_1 = false;
            measurement_error_counter = 0;
            adjusting_bound_counter = 0;

            // begin search for 0 state

            // slope can be from 1 to 0 (from 0 to 1)
            // use << to search for end of 1 state

            // target is 0
            m_target_value_x = 0.0;

            // main adjusting loop
            while ((state_level_1 == false) 
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Pass 3 has target 0.0 again. It starts by reapplying the remembered value
                    // with the long wait, then moves up one step at a time.
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Find lower target state (change from 1 to 0)." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement_callback(m_callback_parameters_x);

                // update adjustment label
                if (current_measured_value != null)
                {                    
                    MeasuredValueTxt = "\r\nMeasured state is " + current_measured_value.ToString() + ".";
                    LevelTxt = "Find lower target state (change from 1 to 0)." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    if ((double) current_measured_value == m_target_value_x)
                        state_level_1 = true;

                    // check all else standard
                    if (state_level_1 == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        
                        // always increment
                        step_value = 1;
                        if (step_value < 1) step_value = 1;
                        // This pass always steps up by one. The target test above plays no part in
                        // choosing the direction here.
                        m_current_value_x = m_current_value_x + step_value;

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }
                }
                else
                {
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured state is n.a.";
                    LevelTxt = "Find lower target state (change from 1 to 0)." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // threshold found - apply the level between both state changes
            if ((state_level_0) && (state_level_1))
            {
                // Example: pass 2 stopped at 50 (reads 1) and pass 3 at 54 (reads 0), so the
                // average is 52.0 and 52 is applied, followed by the long wait. An odd sum gives
                // an average ending in .5, which cNumbers.Round brings to a whole number before
                // the conversion.
                int level_threshold = Convert.ToInt32(cNumbers.Round((level_0_search_start + m_current_value_x) / 2.0, 0));

                // apply threshold level
                m_adjust_callback(new object[2] { level_threshold, m_callback_parameters_x });

                // sleep some time
                Thread.Sleep(m_long_relaxation_time_x);
            }

            // set thread result variables
            thread_result = (state_level_1 && state_level_0);
            // When either of the last two passes failed, no midpoint is applied, the setting stays
            // at the last value applied, and thread_result is false.
            thread_running = false;

            // close adjustment labels window
            InvokeSafe(new dUpdateClose(UpdateClose), DialogResult.OK);
        }

        /// <summary>
        /// Same three-pass threshold search as the static version, but for a signed reading tested
        /// with inequalities against −1 and +1, using the two-output callback. Pass 1 raises the
        /// value by the coarse step until the reading is ≤ −1. Pass 2 lowers it by 1 until the
        /// reading is ≥ +1, and that value is remembered. Pass 3 raises it by 1 until the reading
        /// is ≤ −1 again, and the midpoint is applied if the last two passes succeeded.
        /// </summary>
        private void AutoAdjustmentThresholdDynamicThread()
        {
            if ((m_measurement2_callback == null) || (m_adjust_callback == null) || (m_callback_parameters_x == null))
            {
                thread_result = false;
                thread_running = false;
                return;
            }

            cCalibration.eAdjustingMode adjustment_mode = (cCalibration.eAdjustingMode) m_callback_parameters_x[0];

            #region INITIALIZATION

            // first step - use long relaxation time
            bool first_step = true;
            // found one state 1 level value
            bool state_level_1 = false;
            // found one state 0 level value
            bool state_level_0 = false;            
            // current measured value
            double? current_measured_value = 0;
            // measurement error
            int measurement_error_counter = 0;
            // adjusting bounds reached
            int adjusting_bound_counter = 0;
            // info out
            string current_info_out;

            // retrieve current level as start value
            m_current_value_x = m_initial_value_x;

            // level as text
            string LevelTxt = "";
            string MeasurementErrTxt = "";
            string MeasuredValueTxt = "";

            // sleep some time
            Thread.Sleep(500);

            #endregion

            // begin search for 0 state

            // target is 0 - use -1 for "<=-1", use +1 for ">=+1"
            m_target_value_x = -1.0;

            // main adjusting loop
            while ((state_level_1 == false) 
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Pass 1 has target −1, and its success flag is state_level_1, cleared after
                    // the pass. Readings between −1 and +1 count as neither state.
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Find lower target state with big steps (change from >(-1) to <=(-1))." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement2_callback(m_callback_parameters_x, ref m_callback_result_info);

                // update adjustment label
                if (current_measured_value != null)
                {
                    // Builds the info text from the array the callback just filled: items joined
                    // with single spaces, then trimmed. Example: {3, "ok"} gives "3 ok". Each
                    // item's ToString is called, so the array must hold no null items.
                    current_info_out = "";
                    foreach (object item in m_callback_result_info)
                    {
                        current_info_out = current_info_out + " " + item.ToString();
                    }
                    current_info_out = current_info_out.Trim();
                    
                    MeasuredValueTxt = "\r\nMeasured state is " + current_measured_value.ToString() + "." + "(" + current_info_out + ")";
                    LevelTxt = "Find lower target state with big steps (change from >(-1) to <=(-1))." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // Any reading at or below −1 counts, for example −1.0 or −3.2. Unlike the
                    // static search, this is not an exact comparison.
                    if ((double) current_measured_value <= m_target_value_x)
                        state_level_1 = true;

                    // check all else standard
                    if (state_level_1 == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        // if target is 0 we have to increment
                        if (m_target_value_x <= -1.0)
                        {
                            // With target −1 the first branch is taken, raising the value by the
                            // coarse step, at least 1. Example: start 20 with step 5 tries 20, 25,
                            // 30, …
                            step_value = m_step_size_x;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }
                        // if target is 1 we have to decrement as well
                        else if (m_target_value_x >= 1.0)
                        {
                            step_value = m_step_size_x;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }
                        else
                        {
                            step_value = m_step_size_x;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            // Five clamps end pass 1. Pass 2 then begins at that bound.
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }
                }
                else
                {
                    // Ten failed readings end pass 1 without moving the value.
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured state is n.a.";
                    LevelTxt = "Find lower target state with big steps (change from >(-1) to <=(-1))." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // Flags and counters restart, and the value is kept for pass 2.
            first_step = true;
            state_level_1 = false;
            state_level_0 = false;
            measurement_error_counter = 0;
            adjusting_bound_counter = 0;

            // begin search for 1 state

            // target is 1 - use -1 for "<=-1", use +1 for ">=+1"
            m_target_value_x = +1.0;

            // main adjusting loop
            while ((state_level_0 == false) 
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Pass 2 has target +1, and its success flag is state_level_0. It is reached
                    // by any reading at or above +1.
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Find upper target state (change from <(+1) to >=(+1))." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement2_callback(m_callback_parameters_x, ref m_callback_result_info);

                // update adjustment label
                if (current_measured_value != null)
                {
                    current_info_out = "";
                    foreach (object item in m_callback_result_info)
                    {
                        current_info_out = current_info_out + " " + item.ToString();
                    }
                    current_info_out = current_info_out.Trim();
                    
                    MeasuredValueTxt = "\r\nMeasured state is " + current_measured_value.ToString() + "." + "(" + current_info_out + ")";
                    LevelTxt = "Find upper target state (change from <(+1) to >=(+1))." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // Any reading at or above +1 counts, so the first value at or past the upper
                    // edge ends the pass.
                    if ((double) current_measured_value >= m_target_value_x)
                        state_level_0 = true;

                    // check all else standard
                    if (state_level_0 == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        // if target is 0 we have to increment
                        if (m_target_value_x <= -1.0)
                        {
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }
                        // if target is 1 we have to decrement as well
                        else if (m_target_value_x >= 1.0)
                        {
                            // Target is +1 here, so this branch lowers the value by one per pass.
                            // Example: pass 1 stopped at 30, so 29, 28, … are tried.
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }
                        else
                        {
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x + step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }
                }
                else
                {
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured state is n.a.";
                    LevelTxt = "Find upper target state (change from <(+1) to >=(+1))." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // The value where pass 2 stopped, the first one reading ≥ +1 if it succeeded. It
            // becomes one end of the midpoint.
            int level_0_search_start = m_current_value_x;

            // state_level_0 is kept, so the outcome of pass 2 still counts in the final check.
            first_step = true;
            state_level_1 = false;
            measurement_error_counter = 0;
            adjusting_bound_counter = 0;

            // begin search for 0 state (second pass)

            // target is 0 - use -1 for "<=-1", use +1 for ">=+1"
            m_target_value_x = -1.0;

            // main adjusting loop
            while ((state_level_1 == false)
                && (measurement_error_counter < 10)     // after 10 measure errors auto adjusting is aborted (probably the source has changed ...)
                && (adjusting_bound_counter < 5))       // after 5 adjusting bound values auto adjusting is aborted
            {
                // do not exceed upper and lower limit of the value
                if (m_current_value_x < 0)
                {
                    // Pass 3 has target −1 again. It steps up by one from the remembered value
                    // until a reading is ≤ −1.
                    m_current_value_x = 0;
                }

                // update level textbox
                LevelTxt = m_current_value_x.ToString();
                InvokeSafe(new dUpdateText(UpdateValue), LevelTxt);

                // apply current level
                m_adjust_callback(new object[2] { m_current_value_x, m_callback_parameters_x });

                // update instruction text
                LevelTxt = "Find lower target state (change from >(-1) to <=(-1))." + MeasurementErrTxt + MeasuredValueTxt + "\r\nPreparing measurement.";
                InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                // sleep some time
                if (first_step)
                {
                    Thread.Sleep(m_long_relaxation_time_x);
                    first_step = false;
                }
                else
                {
                    Thread.Sleep(m_relaxation_time_x);
                }

                // measure result
                current_measured_value = m_measurement2_callback(m_callback_parameters_x, ref m_callback_result_info);

                // update adjustment label
                if (current_measured_value != null)
                {
                    current_info_out = "";
                    foreach (object item in m_callback_result_info)
                    {
                        current_info_out = current_info_out + " " + item.ToString();
                    }
                    current_info_out = current_info_out.Trim();

                    MeasuredValueTxt = "\r\nMeasured state is " + current_measured_value.ToString() + "." + "(" + current_info_out + ")";
                    LevelTxt = "Find lower target state (change from >(-1) to <=(-1))." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);

                    // Same inequality test as in pass 1. Intermediate readings between −1 and +1
                    // keep the pass stepping.
                    if ((double) current_measured_value <= m_target_value_x)
                        state_level_1 = true;

                    // check all else standard
                    if (state_level_1 == false)
                    {
                        // use a step_value to calculate the next level setting
                        int step_value = 1;
                        // if target is 0 we have to increment
                        if (m_target_value_x <= -1.0)
                        {
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            // Target is −1, so this branch raises the value by one per pass.
                            m_current_value_x = m_current_value_x + step_value;
                        }
                        // if target is 1 we have to decrement as well
                        else if (m_target_value_x >= 1.0)
                        {
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }
                        else
                        {
                            step_value = 1;
                            if (step_value < 1) step_value = 1;

                            m_current_value_x = m_current_value_x - step_value;
                        }

                        // do not exceed upper and lower limit of the value
                        if (m_current_value_x < m_min_value_x)
                        {
                            m_current_value_x = m_min_value_x;
                            adjusting_bound_counter++;
                        }
                        if (m_current_value_x > m_max_value_x)
                        {
                            m_current_value_x = m_max_value_x;
                            adjusting_bound_counter++;
                        }
                    }
                }
                else
                {
                    measurement_error_counter++;

                    MeasurementErrTxt = "\r\nMeasure errors has occured (" + measurement_error_counter + " times).";
                    MeasuredValueTxt = "\r\nMeasured state is n.a.";
                    LevelTxt = "Find lower target state (change from >(-1) to <=(-1))." + MeasurementErrTxt + MeasuredValueTxt;
                    InvokeSafe(new dUpdateText(UpdateLabel), LevelTxt);
                }
            }

            // threshold found - apply the level between both state changes
            if (state_level_0 == true)
            {
                // Both the second and third passes must have succeeded. Example: pass 2 ended at
                // 26 and pass 3 at 32, so 29 is applied, followed by the long wait.
                if (state_level_1 == true)
                {
                    int level_threshold = Convert.ToInt32(cNumbers.Round((level_0_search_start + m_current_value_x) / 2.0, 0));

                    // apply threshold level
                    m_adjust_callback(new object[2] { level_threshold, m_callback_parameters_x });

                    // sleep some time
                    Thread.Sleep(m_long_relaxation_time_x);                
                }                
            }

            // set thread result variables
            thread_result = (state_level_1 && state_level_0);
            // thread_result matches the condition for applying the midpoint: both flags true.
            thread_running = false;

            // close adjustment labels window
            InvokeSafe(new dUpdateClose(UpdateClose), DialogResult.OK);
        }

        /// <summary>
        /// Runs inside ShowDialog when the form is loaded, after the Show method has set every
        /// field the worker reads. Each auto mode gets its own thread, and IsBackground lets the
        /// process end without waiting for it. thread_running is set before Start, so it is already
        /// true when the worker begins. In manual mode no thread is created.
        /// </summary>
        private void cAdjustmentDialog_Load(object sender, EventArgs e)
        {
            if (auto_mode == eAutoMode.SINGLE_AUTO_MODE)
            {
                auto_thread = new Thread(AutoAdjustmentThread);
                auto_thread.IsBackground = true;
                thread_running = true;
                auto_thread.Start();
            }
            else if (auto_mode == eAutoMode.VC_AUTO_MODE)
            {
                auto_thread = new Thread(AutoAdjustmentVCThread);
                auto_thread.IsBackground = true;
                thread_running = true;
                auto_thread.Start();
            }
            else if (auto_mode == eAutoMode.THRESHOLD_STATIC_AUTO_MODE)
            {
                auto_thread = new Thread(AutoAdjustmentThresholdStaticThread);
                auto_thread.IsBackground = true;
                thread_running = true;
                auto_thread.Start();
            }
            else if (auto_mode == eAutoMode.THRESHOLD_DYNAMIC_AUTO_MODE)
            {
                auto_thread = new Thread(AutoAdjustmentThresholdDynamicThread);
                auto_thread.IsBackground = true;
                thread_running = true;
                auto_thread.Start();
            }
        }
    }
}
