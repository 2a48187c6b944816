/*
 * Shows the wait cursor over the whole application until the dispatcher next reaches idle
 * priority, that is, until queued work of higher priority has run.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BSSDashboard
{
    public static class WaitCursor
    {
        private static bool IsBusy = false;

        public static void Show()
        {
            SetBusyState(true);
        }

        private static void SetBusyState(bool busy)
        {
            if (busy != IsBusy)
            {
                IsBusy = busy;
                Mouse.OverrideCursor = busy ? Cursors.Wait : null;

                if (IsBusy)
                {
                    // This constructor starts the timer; a zero interval at ApplicationIdle makes
                    // its tick come once the dispatcher is idle, and the tick restores the cursor
                    // and stops the timer.
                    new DispatcherTimer(TimeSpan.FromSeconds(0), DispatcherPriority.ApplicationIdle, dispatcherTimer_Tick, Application.Current.Dispatcher);
                }
            }
        }

        private static void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer dispatcherTimer = sender as DispatcherTimer;
            if (dispatcherTimer != null)
            {
                SetBusyState(false);
                dispatcherTimer.Stop();
            }
        }
    }
}
