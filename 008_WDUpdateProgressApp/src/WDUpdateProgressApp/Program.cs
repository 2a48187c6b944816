/*
 * Creates the window, starts the update thread that drives it, runs the message loop until the
 * window closes, then stops the thread.
 */
using System;
using System.Windows.Forms;

namespace WDUpdateProgressApp
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form1 form = new Form1();
            UpdateThread updateThread = new UpdateThread(form);
            updateThread.Start();
            Application.Run(form);
            updateThread.Stop();
        }
    }
}
