// The maker's SupportLibrary is not shipped with the program: these are only the members that the
// four parts call, written from their call sites.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace SupportLibrary.Delegates
{
    /// <summary>
    /// Parameterless callback, used as the work item of cAsyncCall.BeginInvoke.
    /// </summary>
    public delegate void dVoidMethod();
    public delegate void dVoidMethodObjectArray(object[] parameters);
}

namespace SupportLibrary.List
{
    public static class cList<T>
    {
        public static List<T> CreateList(params T[] items)
        {
            return new List<T>(items);
        }

        public static List<T> CopyList(List<T> source)
        {
            return new List<T>(source);
        }

        public static List<T> CopyList(List<T> source, int start_index, int count)
        {
            // GetRange returns a new list holding the same elements (a shallow copy) and throws
            // when the range lies outside the source.
            return source.GetRange(start_index, count);
        }

        // Appends source[start_index..] to destination.
        public static bool CopyList(List<T> source, int start_index, List<T> destination)
        {
            // start_index equal to source.Count appends nothing; any larger value throws instead
            // of returning false.
            destination.AddRange(source.GetRange(start_index, source.Count - start_index));
            return true;
        }
    }
}

namespace SupportLibrary.Time
{
    public static class cTime
    {
        // Every caller counts in milliseconds.
        public enum eDeltaFormat { MILLISECONDS }

        public static long GetNow(eDeltaFormat format)
        {
            // Multiplies before dividing so that part of a second is kept: at 10,000,000 ticks per
            // second, a timestamp of 25,000,000 gives 2500 ms, whereas dividing first would give
            // 2000.
            return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
        }

        public static long GetDelta(eDeltaFormat format, long start_timestamp)
        {
            // The start must come from GetNow, because both share the same Stopwatch time base.
            return GetNow(format) - start_timestamp;
        }
    }
}

namespace SupportLibrary.Enum
{
    public static class cEnum
    {
        public static T GetEnum<T>(int value, T default_value) where T : struct
        {
            object result = System.Enum.ToObject(typeof(T), value);
            // IsDefined checks the exact number, so GetEnum<eDeviceDataCategory>(5, READ_WRITE)
            // returns READ_WRITE, and a combination of flags that is not named also falls back.
            return System.Enum.IsDefined(typeof(T), result) ? (T)result : default_value;
        }

        public static T GetEnum<T>(int value) where T : struct
        {
            // default(T) is the zero value, which need not be a named member of T.
            return GetEnum<T>(value, default(T));
        }

        public static T GetEnum<T>(string name, bool ignore_case) where T : struct
        {
            return GetEnum<T>(name, ignore_case, default(T));
        }

        public static T GetEnum<T>(string name, bool ignore_case, T default_value) where T : struct
        {
            T result;
            // TryParse also accepts numeric text such as "7" and comma lists; the IsDefined check
            // turns those into default_value unless the number is a named member. Any alias name
            // parses to its shared value.
            if (System.Enum.TryParse<T>(name, ignore_case, out result) && System.Enum.IsDefined(typeof(T), result))
                return result;
            return default_value;
        }
    }
}

namespace SupportLibrary.Numbers
{
    public static class cNumbers
    {
        public static double Round(double value, int decimals)
        {
            // Rounds midpoints away from zero: Round(2.5, 0) gives 3 and Round(-2.5, 0) gives -3,
            // not the banker's 2 and -2.
            return System.Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        public static double Clip(double value, double max, double min)
        {
            // Max comes before min in the argument list: Clip(12, 10, 0) gives 10. If min exceeds
            // max, the result is min, because Math.Max is applied last.
            return System.Math.Max(min, System.Math.Min(max, value));
        }

        /// <summary>
        /// Returns whether the value had to be moved: 150 clipped to [8, 100] becomes 100 and
        /// returns true.
        /// </summary>
        public static bool Clip(ref int value, int max, int min)
        {
            int clipped = System.Math.Max(min, System.Math.Min(max, value));
            bool changed = clipped != value;
            value = clipped;
            return changed;
        }

        // Only caller: Clip(value, 300, 100, 300, 8, 0), the current limit whose siblings clip to [8, 300].
        public static double Clip(double value, double max, double b, double c, double min, double e)
        {
            // Clips to [min, max] like the three-argument overload: 350 gives 300 and 5 gives 8.
            return Clip(value, max, min);
        }
    }
}

namespace SupportLibrary.Safe
{
    public static class cSafe
    {
        public static bool ConvertTo<T>(object value, ref T result)
        {
            try
            {
                // Convert.ChangeType rounds when it narrows: 3.7 converts to 4 as an int, while
                // the text "3.7" fails to convert to an int.
                result = (T)System.Convert.ChangeType(value, typeof(T));
                return true;
            }
            catch
            {
                // On any conversion exception, result keeps its earlier value and the call returns
                // false.
                return false;
            }
        }
    }
}

namespace SupportLibrary.AsyncCall
{
    // Runs the method on a thread of its own.
    public class cAsyncCall : IAsyncResult
    {
        /// <summary>
        /// Manual reset: once set it stays set, so later EndInvoke calls and IsCompleted checks
        /// return at once.
        /// </summary>
        private readonly ManualResetEvent m_done = new ManualResetEvent(false);

        public static cAsyncCall BeginInvoke(SupportLibrary.Delegates.dVoidMethod method)
        {
            cAsyncCall call = new cAsyncCall();
            Thread thread = new Thread(() =>
            {
                // Exceptions from the method are swallowed, and the finally block sets the event
                // regardless, so EndInvoke cannot hang on a method that throws.
                try { method(); }
                catch { }
                finally { call.m_done.Set(); }
            });
            // A background thread does not keep the process alive after the main window closes.
            thread.IsBackground = true;
            thread.Start();
            return call;
        }

        public static void EndInvoke(IAsyncResult result)
        {
            // Blocks the caller until the method has finished; it accepts any IAsyncResult, not
            // only a cAsyncCall.
            result.AsyncWaitHandle.WaitOne();
        }

        public bool IsCompleted { get { return m_done.WaitOne(0); } }
        public WaitHandle AsyncWaitHandle { get { return m_done; } }
        public object AsyncState { get { return null; } }
        public bool CompletedSynchronously { get { return false; } }
    }
}

namespace SupportLibrary.MessageBox
{
    // Shown on the thread of the program's main window while it is open, modal to it; else top-most on a thread of its
    // own, so that worker threads without a window can ask.
    public static class cMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return RunDialog(owner => System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon));
        }

        /// <summary>
        /// The dialog is built inside RunDialog's callback, so it is created on whichever thread
        /// RunDialog chooses.
        /// </summary>
        public static DialogResult ShowInput(string text, string caption, out string input)
        {
            string typed = "";
            DialogResult result = RunDialog(owner =>
            {
                using (Form form = new Form())
                {
                    TextBox value_box = new TextBox { Dock = DockStyle.Top };
                    Button ok_button = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Left };
                    Button cancel_button = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
                    Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
                    buttons.Controls.AddRange(new Control[] { ok_button, cancel_button });
                    form.Controls.AddRange(new Control[] { value_box, new Label { Text = text, Dock = DockStyle.Top, Height = 40 }, buttons });
                    form.Text = caption;
                    form.ClientSize = new System.Drawing.Size(320, 110);
                    // Enter triggers OK and Escape triggers Cancel through AcceptButton and
                    // CancelButton.
                    form.AcceptButton = ok_button;
                    form.CancelButton = cancel_button;
                    form.TopMost = true;
                    DialogResult answer = form.ShowDialog(owner);
                    // Read before the using block disposes the form, because the text box is gone
                    // after that.
                    typed = value_box.Text;
                    return answer;
                }
            });
            // Cancel, or closing the window, yields an empty input rather than whatever was typed.
            input = result == DialogResult.OK ? typed : "";
            return result;
        }

        private static DialogResult RunDialog(Func<IWin32Window, DialogResult> dialog)
        {
            // Takes the first open form as the main window; a form shown with ShowDialog is modal
            // and sends the dialog to the separate-thread path instead.
            Form main_form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (main_form != null && !main_form.Modal)
                return main_form.InvokeRequired ? (DialogResult)main_form.Invoke(dialog, main_form) : dialog(main_form);
            DialogResult result = DialogResult.None;
            Thread thread = new Thread(() =>
            {
                // The owner form is never shown; being TopMost, it lifts the dialog in front of
                // other windows.
                using (Form owner = new Form { TopMost = true, ShowInTaskbar = false })
                    result = dialog(owner);
            });
            // WinForms dialogs need a single-threaded apartment; Join then keeps the caller
            // waiting for the answer.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }
    }
}
