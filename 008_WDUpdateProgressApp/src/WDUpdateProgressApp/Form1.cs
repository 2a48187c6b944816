/*
 * Shows the progress of a software update in a fixed dialog that other threads drive through
 * public methods. Each method logs its text on the caller's thread, then passes the UI change
 * through OnWindowThread, which blocks the caller until the window's thread has done it. The
 * buttons follow a set order: Close stays disabled until PrepareToClose, and ShowRebootButtons
 * swaps Close for Restart Now and Restart Later. Reboot asks Windows to restart immediately.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WDSoftwareServicesLib;

namespace WDUpdateProgressApp
{
    /// <summary>
    /// The update progress window: a body text, a progress bar, the sub text lines, and the close and
    /// reboot buttons. UpdateThread, AlertListener and UpdateServiceCallbackHandler call it from their
    /// own threads, so every member runs its work on the window's thread.
    /// </summary>
    public class Form1 : Form
    {
        private Label body = new Label();
        private ProgressBar progress = new ProgressBar();
        private TextBox subText = new TextBox();
        private Button closeButton = new Button();
        private Button rebootNowButton = new Button();
        private Button rebootLaterButton = new Button();

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool InitiateSystemShutdownEx(string machineName, string message, uint timeout, bool forceAppsClosed, bool rebootAfterShutdown, uint reason);

        public Form1()
        {
            Text = "Software Update";
            ClientSize = new Size(480, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            body.Name = "body";
            body.SetBounds(12, 12, 456, 48);
            body.Font = new Font(Font.FontFamily, 11f);
            progress.Name = "progress";
            progress.SetBounds(12, 66, 456, 22);
            subText.Name = "subText";
            subText.SetBounds(12, 96, 456, 158);
            subText.Multiline = true;
            subText.ReadOnly = true;
            subText.ScrollBars = ScrollBars.Vertical;

            closeButton.Name = "closeButton";
            closeButton.Text = "Close";
            closeButton.SetBounds(388, 264, 80, 26);
            // Close stays disabled until PrepareToClose, so the user cannot close the window while
            // the update is still running.
            closeButton.Enabled = false;
            closeButton.Click += delegate { Close(); };
            rebootNowButton.Name = "rebootNowButton";
            rebootNowButton.Text = "Restart Now";
            rebootNowButton.SetBounds(188, 264, 96, 26);
            rebootNowButton.Visible = false;
            rebootNowButton.Click += delegate { Reboot(); };
            rebootLaterButton.Name = "rebootLaterButton";
            rebootLaterButton.Text = "Restart Later";
            rebootLaterButton.SetBounds(288, 264, 96, 26);
            rebootLaterButton.Visible = false;
            // Restart Later only closes the window; it schedules nothing.
            rebootLaterButton.Click += delegate { Close(); };

            Controls.AddRange(new Control[] { body, progress, subText, closeButton, rebootNowButton, rebootLaterButton });

            // The update thread writes before Application.Run shows the window; with the handle made
            // here those writes wait for the window's thread instead of failing.
            CreateHandle();
        }

        private void OnWindowThread(MethodInvoker work)
        {
            // Once Close has disposed the form, later calls from the update thread are dropped
            // instead of throwing ObjectDisposedException.
            if (IsDisposed)
                return;
            // Invoke is synchronous, so a caller on another thread waits until the window's thread
            // has finished the work.
            if (InvokeRequired)
                Invoke(work);
            else
                work();
        }

        public void InitWindow(bool quiet)
        {
            OnWindowThread(delegate
            {
                body.Text = string.Empty;
                progress.Value = 0;
                if (quiet)
                    WindowState = FormWindowState.Minimized;
            });
        }

        public void WriteBody(string fmt, params object[] args)
        {
            // Without arguments the text is used as it is, so a message containing braces does not
            // make string.Format throw.
            string text = args.Length == 0 ? fmt : string.Format(fmt, args);
            Log.Info("Form1 body: {0}", text);
            OnWindowThread(delegate { body.Text = text; });
        }

        public void WriteSubText(string fmt, params object[] args)
        {
            string text = args.Length == 0 ? fmt : string.Format(fmt, args);
            Log.Info("Form1 subtext: {0}", text);
            // AppendText adds each line after the earlier ones and scrolls to it, so the box keeps
            // a running log.
            OnWindowThread(delegate { subText.AppendText(text + Environment.NewLine); });
        }

        /// <summary>
        /// Shows i of n on the bar; done is true once item i has finished, which the bar shows the
        /// same way.
        /// </summary>
        public void SetProgress(int i, int n, bool done = false)
        {
            Log.Info("Form1 progress: {0} of {1}{2}", i, n, done ? " done" : "");
            OnWindowThread(delegate
            {
                // Maximum is set before Value so the value is checked against the new range.
                progress.Maximum = n;
                // The value is clamped to 0..n: with i=7 and n=5 the bar shows 5, and with i=-1 it
                // shows 0.
                progress.Value = Math.Min(Math.Max(i, 0), n);
            });
        }

        public void PrepareToClose()
        {
            Log.Info("Form1 PrepareToClose");
            OnWindowThread(delegate
            {
                closeButton.Enabled = true;
                // Making Close the AcceptButton lets Enter close the window once the update has
                // finished.
                AcceptButton = closeButton;
            });
        }

        public void ShowRebootButtons()
        {
            Log.Info("Form1 ShowRebootButtons");
            OnWindowThread(delegate
            {
                rebootNowButton.Visible = true;
                rebootLaterButton.Visible = true;
                // Close is hidden here, so after this the window can be left only through one of
                // the two restart buttons.
                closeButton.Visible = false;
            });
        }

        public void Shutdown()
        {
            Log.Info("Form1 Shutdown");
            // Closing the form ends Application.Run in Program, which then stops the update
            // thread.
            OnWindowThread(Close);
        }

        private void Reboot()
        {
            try
            {
                // reason: application, installation, planned
                if (!InitiateSystemShutdownEx(null, null, 0, true, true, 0x80040002))
                    Log.Error("Reboot: InitiateSystemShutdownEx failed, error {0}", Marshal.GetLastWin32Error());
            }
            catch (SystemException ex)
            {
                // A missing advapi32 (DllNotFoundException) and other system errors are logged,
                // and the window stays open.
                Log.Except("Reboot: {0}", ex.Message);
            }
        }
    }
}
