/*
 * Runs the automatic install schedule on a background thread for the update service. Start
 * launches a worker thread that resumes any pending update, loads the product identity and starts
 * a daily update check. The worker then waits on two events: terminate, or settings changed. On
 * each settings change it replaces a one-shot timer that fires DoAutoInstall at the next
 * configured daily, weekly or monthly slot. DoAutoInstall signals the settings event again, so
 * each install schedules the next one, and Stop ends the loop.
 */
using System;
using System.Threading;
using WDSoftwareServicesLib;
using System.Xml.Serialization;
using System.Management;
using System.ServiceProcess;

namespace WDUpdateService
{
    public class AutoUpdateWorker
    {
        const int connectWaitTime = 60000;
        /// <summary>
        /// Cleared by Stop and tested by the worker loop, so the loop ends even when the wait
        /// returns for the settings event.
        /// </summary>
        volatile bool threadRunning;
        /// <summary>
        /// Holds the pending one-shot install timer, or null when none is set. It is created and
        /// disposed only while holding lockAutoInstallTimer, because both the worker thread and
        /// Stop touch it.
        /// </summary>
        volatile Timer autoInstallTimer;
        volatile Thread autoInstallWorkerThread;
        volatile AutoResetEvent terminateEvent;
        volatile AutoResetEvent settingsChangedEvent;
        volatile object lockAutoInstallTimer = new object();
        /// <summary>
        /// The order matters: WaitAny returns the lowest signaled index, so terminate at index 0
        /// wins over a settings change that is signaled at the same moment.
        /// </summary>
        volatile AutoResetEvent[] settingsChangedWaitEvents = new AutoResetEvent[2];

        public AutoUpdateWorker()
        {
            terminateEvent = new AutoResetEvent(false);
            settingsChangedEvent = new AutoResetEvent(false);

            settingsChangedWaitEvents[0] = terminateEvent;
            settingsChangedWaitEvents[1] = settingsChangedEvent;
        }

        public void Start()
        {
            // Clears the update-running state before the worker starts, so a state left over from
            // an earlier run does not carry into this one.
            UpdateServiceHelper.ClearUpdateRunning();
            autoInstallWorkerThread = new Thread(new ThreadStart(AutoInstallWorkerFunction));
            autoInstallWorkerThread.Name = "DALMEVIA Software Update Auto Install Thread";
            autoInstallWorkerThread.Start();
        }

        public void Stop()
        {
            if (terminateEvent != null)
            {
                // The flag is cleared before the event is set, so the loop sees it false on any
                // later pass.
                threadRunning = false;
                terminateEvent.Set();
            }

            // Disposes a pending install timer so DoAutoInstall is not queued after shutdown
            // begins.
            ClearAutoInstallTimer();

            if (autoInstallWorkerThread != null
                && autoInstallWorkerThread.IsAlive)
            {
                // Waits no more than 2000 ms, so Stop can return while the worker thread is still
                // running.
                autoInstallWorkerThread.Join(2000);
            }
            UpdateServiceHelper.ClearUpdateRunning();
        }

        public void ClearAutoInstallTimer()
        {
            lock (lockAutoInstallTimer)
            {
                if (autoInstallTimer != null)
                {
                    autoInstallTimer.Dispose();
                    autoInstallTimer = null;
                    Log.Debug("Auto Update Timer CLEARED.");
                }
            }
        }

        public void SetAutoInstallTimer()
        {
            // When auto install is off, no timer is created. Because the worker clears the old
            // timer first, turning the flag off cancels any scheduled install.
            if (SystemProperties.GetAutoInstallFlag())
            {
                DateTime now = DateTime.Now;
                TimeSpan waittime = CalculateNextUpdateTimeSpan();
                TimerCallback callback = new TimerCallback(DoAutoInstall);

                lock (lockAutoInstallTimer)
                {
                    // With a period of zero the timer fires once. Rescheduling depends on
                    // DoAutoInstall setting the settings event.
                    autoInstallTimer = new Timer(callback, null, waittime, new TimeSpan(0));
                }
                
                // Reuses the now taken before the delay was computed, so the stored next time can
                // differ by a few milliseconds from the timer's actual due time.
                DateTime nextUpdateTime = now + waittime;
                Log.Info("Auto Update Timer SET - Next Check in {0} at {1}", waittime.ToString(), nextUpdateTime.ToString());
                SystemProperties.SetNextUpdateTime(nextUpdateTime);
            }
        }

        public void NotifySettingsChanged()
        {
            if (settingsChangedEvent != null)
            {
                settingsChangedEvent.Set();
            }
        }

        /// <summary>
        /// Reads the saved update-set path and calls ResumeUpdate only when a set is recorded and
        /// its Complete flag is false.
        /// </summary>
        private void ProcessOutstandingUpdate()
        {
            string currentUpdateSet = SystemProperties.GetCurrentUpdateSetPath();
            if (!string.IsNullOrEmpty(currentUpdateSet))
            {
                UpgradeSet regUpdateSet = UpgradeSet.MakeFromFile(currentUpdateSet);
                if (!regUpdateSet.Complete)
                {
                     // resume update
                    UpdateServiceHelper.ResumeUpdate();
                }
            }
        }

         //Thread function for automatic update
        private void AutoInstallWorkerFunction()
        {
            if (!UpdateServiceHelper.ResumeUpdate())
            {
                // Reboot is pending from an earlier update, don't connect or try to resume update
                return;
            }

            SystemProperties.LoadProductIdentity();
            
            TimerCallback checkForUpdatesCallback = new TimerCallback(CheckForUpdates);
            // Due time 0 with a one-day period: the check runs at once and then every 24 hours,
            // separately from the install schedule.
            Timer checkForUpdatesTimer = new Timer(checkForUpdatesCallback,
                                                  null,
                                                  new TimeSpan(0),          // initial delay before fire, use 0 to fire immediately
                                                  new TimeSpan(1, 0, 0, 0)  // interval between checks, 1 day
                                                  );

            threadRunning = true;
            // Signals the event before the first wait, so the first pass through the loop sets the
            // install timer at once.
            settingsChangedEvent.Set();
            while (threadRunning)
            {
                // Blocks with no timeout. Index 0 is terminate and index 1 is a settings change.
                int eventRet = WaitHandle.WaitAny(settingsChangedWaitEvents, Timeout.InfiniteTimeSpan, false);
                if (eventRet == 0)
                {
                    //time to terminate
                    break;
                }

                try
                {
                    // Clears before setting, so at most one install timer from this loop is
                    // pending.
                    ClearAutoInstallTimer();
                    SetAutoInstallTimer();
                }
                catch (Exception ex)
                {
                    // A scheduling failure is only logged. The loop goes back to waiting, so the
                    // next settings change tries again.
                    Log.Except(ex.Message);
                }
            } 

            // The check timer is disposed only after the loop ends through terminate or
            // threadRunning.
            checkForUpdatesTimer.Dispose();
        }

        private TimeSpan CalculateNextUpdateTimeSpan()
        {
            DateTime now = DateTime.Now;
            return CalculateNextUpdateDateTime(now) - now;
        }

        private DateTime CalculateNextUpdateDateTime(DateTime now)
        {
            int dayOfWeek = UpdateServiceHelper.GetAutoInstallDayOfWeek();
            int dayOfMonth = UpdateServiceHelper.GetAutoInstallDayOfMonth();
            int hourOfDay = UpdateServiceHelper.GetAutoInstallHourOfDay();
            UpdateCheckFrequency frequency = (UpdateCheckFrequency)UpdateServiceHelper.GetAutoInstallFrequency();

            int addDays = 0;
            DateTime after = now;
            DateTime updateTime = now;
            // Example: at 14:30 with hourOfDay 3 this is true. At 02:10 it is false.
            bool afterOrEqualHour = now.Hour >= hourOfDay;
            // Example: hourOfDay 3 and dayOfMonth 15. On the 20th this is true. On the 15th it is
            // true from 03:00 on, and on the 10th it is false.
            bool afterOrEqualDate = now.Day > dayOfMonth || (now.Day == dayOfMonth && afterOrEqualHour);

            switch (frequency)
            {
                case UpdateCheckFrequency.Daily:
                    // Example: at 14:30 with hourOfDay 3 the result is tomorrow at 03:00. At 02:10
                    // it is today at 03:00.
                    after = (afterOrEqualHour) ? now.AddDays(1) : now;
                    updateTime = new DateTime(after.Year, after.Month, after.Day, hourOfDay, 0, 0);
                    break;
                case UpdateCheckFrequency.Weekly:
                    // Uses DayOfWeek numbering, with Sunday as 0. Example: on a Wednesday (3) with
                    // dayOfWeek 1, addDays is -2, which becomes 5, so the slot is the next Monday.
                    // On the same weekday before the hour, addDays stays 0 and the slot is today.
                    addDays = dayOfWeek - (int)now.DayOfWeek;
                    if (addDays < 0)
                    {
                        addDays += 7;
                    }
                    else if (addDays == 0)
                    {
                        if (afterOrEqualHour)
                        {
                            addDays = 7;
                        }
                    }
                    after = now.AddDays(addDays);
                    updateTime = new DateTime(after.Year, after.Month, after.Day, hourOfDay, 0, 0);
                    break;
                case UpdateCheckFrequency.Monthly:
                    // Example: with dayOfMonth 15, on the 20th the slot is the 15th of next month.
                    // On the 10th it is the 15th of this month.
                    after = (afterOrEqualDate) ? now.AddMonths(1) : now;
                    try
                    {
                        // A day that does not exist in the target month, such as 31 in April,
                        // throws and falls to the 28th at 23:00, or to the next month once that has passed.
                        updateTime = new DateTime(after.Year, after.Month, dayOfMonth, hourOfDay, 0, 0);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // fall back to the 28th of the month
                        updateTime = new DateTime(after.Year, after.Month, 28, 23, 0, 0);
                        if (updateTime <= now)
                        {
                            // Example: dayOfMonth 31 on 29 April before 23:00. April 31 throws,
                            // and the 28th at 23:00 is already past, so after becomes May. Because
                            // 31 fits in May, the slot is May 31 at hourOfDay.
                            after = after.AddMonths(1);
                            updateTime = (dayOfMonth <= DateTime.DaysInMonth(after.Year, after.Month))
                                ? new DateTime(after.Year, after.Month, dayOfMonth, hourOfDay, 0, 0)
                                : new DateTime(after.Year, after.Month, 28, 23, 0, 0);
                        }
                    }
                    break;
            }

            return updateTime;
        }

        public void DoAutoInstall(Object stateInfo)
        {
            // Checks the flag again when the timer fires, so turning it off after the timer was
            // set skips the install.
            if (SystemProperties.GetAutoInstallFlag())
            {
                Log.Info("Auto Update Initiated");

                // The auto-update time is stamped before the install runs, so it is recorded even
                // if the install does not finish.
                SystemProperties.SetLastAutoUpdateTime();
                UpdateServiceHelper.UpdateAllAvailableComponents(false, true);

                // Wakes the worker loop, which sets a new one-shot timer for the next slot.
                settingsChangedEvent.Set();
            }
        }

        public void CheckForUpdates(Object stateInfo)
        {
            Log.Debug("CheckForUpdates Initiated");

            // Called by the daily timer on a thread-pool thread. It runs separately from the
            // install timer.
            UpdateServiceHelper.GetAvailableComponentsBundle();
        }

        
    }
}
