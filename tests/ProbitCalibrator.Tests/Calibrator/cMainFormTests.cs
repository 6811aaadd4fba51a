// The start (issue 8): the main window, opened under Xvfb against bench devices in a temporary directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Probit_Calibrator;
using ProbitBench;
using Xunit;
using Defines = GalvoDex.Global.Defines;

namespace ProbitCalibrator.Tests.Calibrator
{
    [Collection("Bench")]
    public class cMainFormTests : IDisposable
    {
        private readonly string m_old_directory = Directory.GetCurrentDirectory();
        private readonly string m_directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly cProbitDevice m_probit = new cProbitDevice(Defines.eHardwareDeviceType.PROBIT_LAB2);
        private readonly cFlukeDevice m_voltmeter = new cFlukeDevice("8808A");

        /// <summary>
        /// Creates the directory before making it current and plugs the bench devices in
        /// afterwards, so whatever the window writes to the current directory, such as the log file
        /// the calibration test looks for, ends up in this test's own directory.
        /// </summary>
        public cMainFormTests()
        {
            Directory.CreateDirectory(m_directory);
            Directory.SetCurrentDirectory(m_directory);
            m_probit.PlugIn();
            m_voltmeter.PlugIn();
        }

        /// <summary>
        /// Teardown runs in reverse order: devices are unplugged, the previous current directory is
        /// restored, and only then is the temporary directory deleted with everything the window
        /// wrote into it.
        /// </summary>
        public void Dispose()
        {
            m_probit.Unplug();
            m_voltmeter.Unplug();
            Directory.SetCurrentDirectory(m_old_directory);
            Directory.Delete(m_directory, true);
        }

        /// <summary>
        /// Searches every nested control, including those on tab pages that are not selected.
        /// Single throws when no control, or more than one, has the name, so a renamed control
        /// fails the test at once.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Matches the port name followed by a space, so a port called COM1 does not pick an item
        /// for COM10. If no item matches, FindIndex gives -1, which clears the selection.
        /// </summary>
        private static void Select(Form form, string box_name, string port_name)
        {
            ComboBox box = Find<ComboBox>(form, box_name);
            box.SelectedIndex = box.Items.Cast<string>().ToList().FindIndex(item => item.StartsWith(port_name + " "));
        }

        // Pumps the window's messages until the text box holds the text, or the time is over.
        private static string WaitFor(Form form, string box_name, string text)
        {
            TextBox box = Find<TextBox>(form, box_name);
            // At most 300 rounds of 100 ms, about 30 seconds. The test body runs on the window's
            // own thread, so nothing reaches the box unless DoEvents processes the pending
            // messages.
            for (int i = 0; i < 300 && !box.Text.Contains(text); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            // On timeout, the assertion message is the box's current text, which shows what did
            // arrive.
            Assert.True(box.Text.Contains(text), box.Text);
            return box.Text;
        }

        // Runs the test on an STA thread of its own with the window shown, as Program.Main does.
        private static void RunWindow(Action<cMainForm> test)
        {
            // An exception on the window's thread would not reach the test runner, so it is stored
            // here and checked after Join.
            Exception failure = null;
            Thread ui = new Thread(() =>
            {
                try
                {
                    using (cMainForm form = new cMainForm())
                    {
                        form.Show();
                        test(form);
                        form.Close();
                    }
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            // Windows Forms needs a single-threaded apartment, and the state must be set before
            // the thread starts.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ui.Join();
            Assert.Null(failure);
        }

        private void ConnectProbit(cMainForm form)
        {
            // The list button fills the combo box; Select only finds the port after this click.
            Find<Button>(form, "m_probit_list_button").PerformClick();
            Select(form, "m_probit_box", m_probit.m_port_name);
            Find<Button>(form, "m_probit_connect_button").PerformClick();
            // The wait looks only for the end of the line; the assertion then checks that the
            // whole line names this device's port.
            Assert.Contains("Connect " + m_probit.m_port_name + " QuavaRia2: True", WaitFor(form, "m_output_box", "QuavaRia2: True"));
        }

        [Fact]
        public void Window_ListsAndConnectsProbitAndVoltmeter_RequestsAndShowsInformation()
        {
            RunWindow(form =>
            {
                ConnectProbit(form);
                Find<Button>(form, "m_voltmeter_list_button").PerformClick();
                Select(form, "m_voltmeter_box", m_voltmeter.m_port_name);
                Find<Button>(form, "m_voltmeter_connect_button").PerformClick();
                Assert.Contains("Connect " + m_voltmeter.m_port_name + " Fluke 8808A: True", WaitFor(form, "m_output_box", "8808A: True"));
                Assert.Equal("PBL2", Find<Label>(form, "m_device_type_label").Text);

                // A button on a tab page that is not shown cannot be selected, and
                // Button.PerformClick does nothing in that case, so the page is selected first.
                Find<TabControl>(form, "m_tab_control").SelectedTab = Find<TabPage>(form, "m_jobs_page");
                Find<Button>(form, "m_request_information_button").PerformClick();
                Assert.Contains("Request information: True", WaitFor(form, "m_output_box", "Request information"));
                // The information box is waited for on its own, since it may fill later than the
                // output line.
                string information = WaitFor(form, "m_information_box", "FW = 4.10");
                Assert.Contains("HW type = QuavaRia2", information);
                Assert.Contains("FW = 4.10", information);
            });
        }

        // The job's dialogs are answered by a timer of the window's thread: OK to each message box; the automated
        // adjustments close by themselves. A dialog that runs on another thread is noted (and answered through its thread).
        [Fact]
        public void Window_Pbl2UserCalibration_RunsItsDialogsOnTheWindowsThreadAndStoresItsLog()
        {
            RunWindow(form =>
            {
                ConnectProbit(form);
                foreach (string relaxation in new[] { "m_long_relaxation_voltage_box", "m_relaxation_voltage_box" })
                    Find<NumericUpDown>(form, relaxation).Value = 5;
                // The chained assignment ticks both check boxes.
                Find<CheckBox>(form, "m_user_receiver_box").Checked = Find<CheckBox>(form, "m_user_scope_box").Checked = true;
                List<string> dialogs = new List<string>(), other_thread = new List<string>();
                // HashSet.Add returns false for a dialog already seen, so a dialog that stays open
                // over several ticks is recorded and answered only once.
                HashSet<Form> answered = new HashSet<Form>();
                // This timer ticks on the thread that pumps messages, here the window's thread,
                // both during DoEvents and inside a modal dialog's own loop.
                using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    answer.Tick += (sender, e) =>
                    {
                        Form[] open;
                        // OpenForms can change while it is enumerated; that tick is skipped and
                        // the next one retries. ToArray takes a snapshot before the loop.
                        try { open = Application.OpenForms.Cast<Form>().Where(dialog => dialog != form && dialog.Visible && answered.Add(dialog)).ToArray(); }
                        catch (InvalidOperationException) { return; }
                        foreach (Form dialog in open)
                        {
                            dialogs.Add(dialog.GetType().Name);
                            if (dialog.InvokeRequired) other_thread.Add(dialog.GetType().Name);
                            Button ok = dialog.Controls.OfType<Button>().FirstOrDefault(button => button.Text == "OK");
                            // BeginInvoke posts the click, so the tick handler returns before the
                            // dialog closes. Dialogs without an OK button are only recorded.
                            if (ok != null) dialog.BeginInvoke((MethodInvoker)ok.PerformClick);
                        }
                    };
                    answer.Start();
                    Find<TabControl>(form, "m_tab_control").SelectedTab = Find<TabPage>(form, "m_jobs_page");
                    Find<Button>(form, "m_user_calibration_pbl2_button").PerformClick();
                    string log = m_directory + @"\1.txt";
                    // At most 1200 rounds of 100 ms, about two minutes. The loop waits until the
                    // log exists and the job button is enabled again.
                    for (int i = 0; i < 1200 && !(File.Exists(log) && Find<Button>(form, "m_user_calibration_pbl2_button").Enabled); i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    Assert.StartsWith("User calibration", File.ReadAllText(log));
                }
                // Five automated adjustments and two other dialogs were seen.
                Assert.Equal(5, dialogs.Count(dialog => dialog == "cAdjustmentDialog"));
                Assert.Equal(2, dialogs.Count(dialog => dialog != "cAdjustmentDialog")); // the two scope references
                Assert.Empty(other_thread);
                Assert.True(form.Visible);
            });
        }

        [Fact]
        public void Window_NvmEntryThatDoesNotParse_IsReportedAndTheWindowStaysOpen()
        {
            // No device is connected here; the entry is refused before anything is sent.
            RunWindow(form =>
            {
                Find<TabControl>(form, "m_tab_control").SelectedTab = Find<TabPage>(form, "m_live_page");
                Find<TextBox>(form, "m_nvm_system_box").Text = "2026,12";
                Find<Button>(form, "m_nvm_system_button").PerformClick();
                Assert.Contains("NVM system information: not written", WaitFor(form, "m_output_box", "NVM system information"));
                Assert.True(form.Visible);
            });
        }
    }
}
