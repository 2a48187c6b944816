/*
 * Receives duplex callbacks from the update service and forwards progress reports to an optional
 * UpdateInfo object. It logs each report and signals an AutoResetEvent when a waiter should stop
 * waiting. UpdateProgressReceived first stamps the static UpdateInfo.lastProgressMessageTime as a
 * watchdog feed. It then sets exitEvent on a finished, failed, cancelled, reboot-pending or
 * self-restart result, and last logs the text built by UpdateProgressText. The other callbacks
 * only log that they were called.
 */
using System;
using System.Threading;
using WDSoftwareServicesLib;
using WDUpdateService;

using System.ServiceModel;



namespace VelteTec
{
    /// <summary>
    /// With no synchronization context, callbacks run on WCF worker threads instead of being
    /// marshaled to the thread that opened the channel.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class UpdateServiceCallbackHandler : IUpdateServiceCallback
    {
        /// <summary>
        /// Must be non-null before progress arrives, because UpdateProgressReceived calls Set on it
        /// without a check. An AutoResetEvent releases one waiter per Set.
        /// </summary>
        public volatile AutoResetEvent  exitEvent = null;
        public UpdateInfo info = null;
        public UpdateServiceCallbackHandler(AutoResetEvent exitEvent_, UpdateInfo info_)
        {
            exitEvent = exitEvent_;
            info = info_;
        }

        /// <summary>
        /// Builds the log text from the item result. For example, UpgradeSetProgress, item 2 of 5,
        /// subitem 1 of 3, subItemResult InstallingComponentStarted and status "Installing" give
        /// "Installing - Component 2 of 5; Subitem 1 of 3 [InstallingComponentStarted]". Enum
        /// values are printed by name.
        /// </summary>
        public static string UpdateProgressText(int itemIndex, int itemCount, UpdateResult itemResult, int subItemIndex, int subItemCount, UpdateResult subItemResult, string statusString)
        {
            if (itemResult == UpdateResult.UpgradeSetProgress || itemResult == UpdateResult.UpgradeSetInstalling)
            {
                return string.Format("{0} - Component {1} of {2}; Subitem {3} of {4} [{5}]", statusString, itemIndex, itemCount, subItemIndex, subItemCount, subItemResult);
            }
            else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
            {
                return string.Format("{0} - Component {1} of {2}; Re-connecting to service...", statusString, itemIndex, itemCount, itemResult);
            }

            else if (itemResult == UpdateResult.UpgradeSetComplete || itemResult == UpdateResult.UpgradeSetFailed)
            {
                return string.Format("{0} - [{1}]", statusString, itemResult);
            }
            else if (itemResult == UpdateResult.Cancelled)
            {
                return string.Format("Update Cancelled: {0}", statusString);
            }
            else if (UpdateResult.None == itemResult && UpdateResult.None == subItemResult)
            {
                return string.Format("{0}", statusString);
            }
            else
            {
                // default message
                return string.Format("UpdateProgressReceived: item {0} of {1} : result {2};  item {3} of {4} : result {5}  [{6}]", itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString);
            }
        }

        /// <summary>
        /// Called when the Service has new data.  Status or Percent complete, etc
        /// </summary>
        public void UpdateProgressReceived(int itemIndex, int itemCount, UpdateResult itemResult, int subItemIndex, int subItemCount, UpdateResult subItemResult, string statusString)
        {
            // message received - feed watchdog
            UpdateInfo.lastProgressMessageTime = DateTime.Now;

            // info may be null, in which case progress is only logged.
            if (info != null)
                info.RaiseUpdateProgress(itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString);

            // Kill the test if we're done
            if
            (
                itemResult == UpdateResult.Cancelled ||
                itemResult == UpdateResult.UpgradeSetComplete ||
                itemResult == UpdateResult.UpgradeSetFailed
            )
            {
                Log.Debug("itemResult={0} exitEvent.Set", itemResult);
                exitEvent.Set();
            }
            else if (itemResult == UpdateResult.UpgradeSetCompleteRebootPending || itemResult == UpdateResult.UpgradeSetInstallingRebootPending)
            {
                Log.Debug("Reboot Required to Complete Update {0}.", itemResult);
                exitEvent.Set();
            }
            else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
            {
                // This is the only branch that also writes to the console.
                System.Console.WriteLine("Reconnect in progress...");
                exitEvent.Set();
            }

            // Logging comes after Set, so a waiting thread may resume before this line is written.
            Log.Info(UpdateProgressText(itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString));


        }

        /// <summary>
        /// Not Used
        /// </summary>
        public void DownloadImageResponseReceived(int result, string resultString, string response)
        {
            Log.Info(string.Format("DownloadImageResponseReceived({0})", result));
        }

        /// <summary>
        /// Not Used
        /// </summary>
        public void GetAvailableUpdatesResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response)
        {
            Log.Info(string.Format("GetAvailableUpdatesResponseReceived({0})", result));
        }

        /// <summary>
        /// Not Used
        /// </summary>
        public void UpdateSystemResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response)
        {
            Log.Info(string.Format("UpdateSystemResponseReceived({0})", result));
        }



        public void SetAutoInstallResponseReceived()
        {
            Log.Info(string.Format("SetAutoInstallResponseReceived"));
        }

        public void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay)
        {
            Log.Info(string.Format("GetAutoInstallSettingsResponseReceived"));
        }
    }
}
