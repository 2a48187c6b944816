/*
 * Receives the update service's duplex callbacks, prints them, and records the outcome Program
 * uses for its exit code. Each progress callback stamps Program.lastProgressMessageTime, which
 * AlertListener uses to hold back terminal alerts while progress is flowing. When the item result
 * is cancelled, complete, failed, reboot-pending or self-restart-pending, the handler stores it in
 * result and sets the shared exitEvent to end the client's wait. UpdateProgressText builds the
 * console line, shortening common progress states. The other callbacks only print that they
 * arrived.
 */
using System;
using System.ServiceModel;
using System.Threading;

using WDSoftwareServicesLib;
using WDUpdateService;

namespace WDUpdateServiceClient
{
    public class UpdateServiceCallbackHandler : IUpdateServiceCallback
    {
        /// <summary>
        /// Stays None until a terminal, reboot or self-restart result arrives; Main maps it to the
        /// process exit code, with None giving 4.
        /// </summary>
        public UpdateResult result = UpdateResult.None;

        /// <summary>
        /// This is Program.exitEvent, passed in by Program, so Set here releases the same waits
        /// Program and AlertListener use.
        /// </summary>
        public volatile AutoResetEvent exitEvent;

        public UpdateServiceCallbackHandler(AutoResetEvent termEvent)
        {
            exitEvent = termEvent;
        }

        /// <summary>
        /// This and the other response callbacks below only print that they arrived; they never
        /// change result or exitEvent.
        /// </summary>
        public void DownloadImageResponseReceived(int result, string resultString, string response)
        {
            Console.WriteLine("DownloadImageResponseReceived({0})", result);
        }

        public void UpdateProgressReceived(int itemIndex, int itemCount, UpdateResult itemResult,
                                           int subItemIndex, int subItemCount, UpdateResult subItemResult,
                                           string statusString)
        {
            // The timestamp is taken before printing so AlertListener's three-second quiet check
            // sees the newest progress.
            Program.lastProgressMessageTime = DateTime.Now;

            Console.WriteLine(UpdateProgressText(itemIndex, itemCount, itemResult,
                                                    subItemIndex, subItemCount, subItemResult,
                                                    statusString));

            // if it's a terminal event, signal the async thread, the finish
            if (itemResult == UpdateResult.Cancelled ||
                itemResult == UpdateResult.UpgradeSetComplete ||
                itemResult == UpdateResult.UpgradeSetFailed)
            {
                Log.Debug("UpdateProgressReceived: Finished");
                Console.WriteLine("Finished.");
                // Recording the result before Set means that whoever wakes on exitEvent already
                // sees the final value.
                result = itemResult;
                exitEvent.Set();
            }
            else if (itemResult == UpdateResult.UpgradeSetCompleteRebootPending ||
                     itemResult == UpdateResult.UpgradeSetInstallingRebootPending)
            {
                Log.Debug("UpdateProgressReceived: Reboot Required to Complete Update");
                Console.WriteLine("Reboot Required to Complete Update.");
                result = itemResult;
                exitEvent.Set();
            }
            else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
            {
                Log.Debug("UpdateProgressReceived: Reconnect in progress");
                Console.WriteLine("Reconnect in progress...");
                // Program treats this result as a signal to start its reconnect loop rather than
                // to exit.
                result = itemResult;
                exitEvent.Set();
            }
        }

        public static string UpdateProgressText(int itemIndex, int itemCount, UpdateResult itemResult,
                                                int subItemIndex, int subItemCount, UpdateResult subItemResult,
                                                string statusString)
        {
            // A message with no item or sub-item result is shown as the bare status text.
            if (itemResult == UpdateResult.None && subItemResult == UpdateResult.None)
            {
                return string.Format("{0}", statusString);
            }

            // eliminate some of the more confusing, redundant messages
            if (itemResult == UpdateResult.UpgradeSetProgress ||
                itemResult == UpdateResult.UpgradeSetInstalling)
            {
                // For example status "Copying", item 2 of 5, sub-item 1 of 3 and sub-result
                // Installing gives "Copying - Component 2 of 5; Subitem 1 of 3 [Installing]", enum
                // values printing by name.
                return string.Format("{0} - Component {1} of {2}; Subitem {3} of {4} [{5}]",
                                     statusString, itemIndex, itemCount, subItemIndex, subItemCount, subItemResult);
            }
            else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
            {
                return string.Format("{0} - Component {1} of {2}; Re-connecting to service...",
                                     statusString, itemIndex, itemCount, itemResult);
            }
            else if (itemResult == UpdateResult.UpgradeSetComplete || 
                     itemResult == UpdateResult.UpgradeSetFailed)
            {
                // Completion and failure show only the status and the result name, such as "Done -
                // [UpgradeSetComplete]".
                return string.Format("{0} - [{1}]",
                                     statusString, itemResult);
            }
            else if (itemResult == UpdateResult.Cancelled)
            {
                return string.Format("Update Cancelled: {0}", statusString);
            }

            // Any other combination, such as reboot-pending results, uses the full form listing
            // both levels' indexes, counts and results.
            return string.Format("UpdateProgressReceived: item {0} of {1} : result {2};  item {3} of {4} : result {5}  [{6}]",
                    itemIndex, itemCount, itemResult,
                    subItemIndex, subItemCount, subItemResult,
                    statusString);
        }

        public void GetAvailableUpdatesResponseReceived(int result, string resultString, string messageURL,
                                                        string releaseNotesURLs, string response)
        {
            Console.WriteLine("GetAvailableUpdatesResponseReceived({0})", result);
        }

        public void UpdateSystemResponseReceived(int result, string resultString, string messageURL,
                                                 string releaseNotesURLs, string response)
        {
            Console.WriteLine("UpdateSystemResponseReceived({0})", result);
        }

        public void SetAutoInstallResponseReceived()
        {
            Console.WriteLine("SetAutoInstallResponseReceived");
        }

        public void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay)
        {
            Console.WriteLine("GetAutoInstallSettingsResponseReceived");
        }
    }
}
