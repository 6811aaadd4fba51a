/*
 * Starts the Windows Forms program and runs the main form's message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace Probit_Calibrator
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // These must run before any window is created; setting the text-rendering default
            // afterwards throws.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new cMainForm());
        }
    }
}
