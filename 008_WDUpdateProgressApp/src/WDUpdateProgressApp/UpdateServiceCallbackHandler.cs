/*
 * Turns callbacks from an update service into text and progress updates on a form, and records how
 * the update ended. Every callback writes a short line to the form's sub-text through
 * WriteSubText. UpdateProgressReceived also refreshes the watchdog timestamp on UpdateThread and
 * chooses a main message and progress value. When it sees a terminal result, it stores that result
 * and signals exitEvent. The two static formatters build the detailed and main text from the same
 * arguments. The constructor's event and form are used by the callbacks without null checks, so
 * both must be supplied.
 */
using System;
using System.Threading;
using WDSoftwareServicesLib;
using WDUpdateService;

namespace WDUpdateProgressApp {
    public class UpdateServiceCallbackHandler : IUpdateServiceCallback
    {
        /// <summary>
        /// Stays None until UpdateProgressReceived gets a cancelled, complete, failed, self-restart
        /// or reboot-pending item result, and is assigned just before exitEvent is signalled.
        /// </summary>
        public UpdateResult result = UpdateResult.None;
        /// <summary>
        /// Signalled once per terminal progress message; with an AutoResetEvent, one waiting thread
        /// is released per Set.
        /// </summary>
        public volatile AutoResetEvent exitEvent = null;
        public volatile Form1 theForm = null;
        public UpdateServiceCallbackHandler(AutoResetEvent termEvent, Form1 form)
        {
            exitEvent = termEvent;
            theForm = form;
        }

        public void DownloadImageResponseReceived(int result, string resultString, string response)
        {
            theForm.WriteSubText("DownloadImageResponseReceived({0})", result);
        }

        /// <summary>
        /// Handles messages that carry a result separately from plain status messages; the plain
        /// ones are recognised only by the prefix of their status text.
        /// </summary>
        public void UpdateProgressReceived(int itemIndex, int itemCount, UpdateResult itemResult, int subItemIndex, int subItemCount, UpdateResult subItemResult, string statusString)
        {

            // message received - feed watchdog
            UpdateThread.lastProgressMessageTime = DateTime.Now;

            // The detailed text is written for every message, including ones that change nothing
            // else on the form.
            theForm.WriteSubText(UpdateProgressText(itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString));

            // progress bar value
            if (itemCount != 0)
                theForm.SetProgress(itemIndex, itemCount, subItemResult == UpdateResult.InstallingComponentComplete);

            // A non-None value in either result field means the message reports component progress
            // or an outcome; otherwise only statusString says what is happening.
            if (itemResult != UpdateResult.None || subItemResult != UpdateResult.None)
            {
                // Each of these outcomes ends the wait in the same way: log, show the final main
                // text, store itemResult, then signal.
                if (itemResult == UpdateResult.Cancelled || itemResult == UpdateResult.UpgradeSetComplete || itemResult == UpdateResult.UpgradeSetFailed)
                {
                    Log.Debug("UpdateProgressReceived: Done");
                    theForm.WriteBody(WDUpdateServiceResource.Strings.Done);
                    result = itemResult;
                    exitEvent.Set();
                }
                else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
                {
                    // A self-restart also ends this wait, because the service is about to go away
                    // and must be reconnected to.
                    Log.Debug("UpdateProgressReceived: UpdatingSelfReconnecting");
                    theForm.WriteBody(WDUpdateServiceResource.Strings.UpdatingSelfReconnecting);
                    result = itemResult;
                    exitEvent.Set();
                }
                else if (itemResult == UpdateResult.UpgradeSetCompleteRebootPending || itemResult == UpdateResult.UpgradeSetInstallingRebootPending)
                {
                    // Both reboot-pending states get the same message, whether installation is
                    // finished or still running.
                    Log.Debug("UpdateProgressReceived: RebootRequiredToCompleteUpdate");
                    theForm.WriteBody(WDUpdateServiceResource.Strings.RebootRequiredToCompleteUpdate);
                    result = itemResult;
                    exitEvent.Set();
                }
                else if (itemCount != 0)
                {
                    // A non-terminal result with a known count shows short main text; for example
                    // status "S", item 2 of 5 with UpgradeSetProgress gives "S - 2 of 5".
                    theForm.WriteBody(UpdateProgressMainText(itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString));
                }
            }
            else
            {
                // These steps have no item count, so fixed positions on a 25-step scale stand in
                // for it; BuildingUpgradeSet and Extracting share step 3, and unmatched status
                // text leaves the main text unchanged.
                if (statusString.StartsWith(WDUpdateServiceResource.Strings.UpdatingFrom))
                {
                    theForm.WriteBody(statusString);
                    theForm.SetProgress(2, 25);
                }
                else if (statusString.StartsWith(WDUpdateServiceResource.Strings.BuildingUpgradeSet))
                {
                    theForm.WriteBody(statusString);
                    theForm.SetProgress(3, 25);
                }
                else if (statusString.StartsWith(WDUpdateServiceResource.Strings.Extracting))
                {
                    // Extracting messages are replaced by one fixed string rather than echoed.
                    theForm.WriteBody(WDUpdateServiceResource.Strings.ExtractingFiles);
                    theForm.SetProgress(3, 25);
                }
                else if (statusString.StartsWith(WDUpdateServiceResource.Strings.SkippingIdenticalVersion) || statusString.StartsWith(WDUpdateServiceResource.Strings.Upgrading) || statusString.StartsWith(WDUpdateServiceResource.Strings.Installing))
                {
                    // These prefixes update the text but leave the progress bar where it was.
                    theForm.WriteBody(statusString);
                }
            }
        }

        /// <summary>
        /// Builds the detailed line; for example status "S" with UpgradeSetInstalling, component 2
        /// of 5 and subitem 1 of 3 with sub-result R gives "S - Component 2 of 5; Subitem 1 of 3
        /// [R]". Results not listed fall through to a line that dumps every argument.
        /// </summary>
        public static string UpdateProgressText(int itemIndex, int itemCount, UpdateResult itemResult, int subItemIndex, int subItemCount, UpdateResult subItemResult, string statusString)
        {
            if (itemResult == UpdateResult.None && subItemResult == UpdateResult.None)
                return String.Format("{0}", statusString);
            else if (itemResult == UpdateResult.UpgradeSetProgress || itemResult == UpdateResult.UpgradeSetInstalling)
            {
                return String.Format("{0} - Component {1} of {2}; Subitem {3} of {4} [{5}]", statusString, itemIndex, itemCount, subItemIndex, subItemCount, subItemResult);
            }
            else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
            {
                return String.Format("{0} - Component {1} of {2}; Re-connecting to service...", statusString, itemIndex, itemCount, itemResult);
            }
            else if (itemResult == UpdateResult.UpgradeSetComplete || itemResult == UpdateResult.UpgradeSetFailed)
                return String.Format("{0} - [{1}]", statusString, itemResult);
            else if (itemResult == UpdateResult.Cancelled)
                return String.Format("Update Cancelled: {0}", statusString);
            else
                return String.Format("UpdateProgressReceived: item {0} of {1} : result {2};  item {3} of {4} : result {5}  [{6}]",
                                            itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString);
        }
        /// <summary>
        /// Same branches as UpdateProgressText but without subitem details, so the body text stays
        /// short.
        /// </summary>
        public static string UpdateProgressMainText(int itemIndex, int itemCount, UpdateResult itemResult, int subItemIndex, int subItemCount, UpdateResult subItemResult, string statusString)
        {
            if (itemResult == UpdateResult.None && subItemResult == UpdateResult.None)
                return String.Format("{0}", statusString);
            else if (itemResult == UpdateResult.UpgradeSetProgress || itemResult == UpdateResult.UpgradeSetInstalling)
                return String.Format("{0} - {1} of {2}", statusString, itemIndex, itemCount);
            else if (itemResult == UpdateResult.UpgradeSelfRestartPending)
                return String.Format("{0} - {1} of {2}; Re-connecting to service...", statusString, itemIndex, itemCount, itemResult);
            else if (itemResult == UpdateResult.UpgradeSetComplete || itemResult == UpdateResult.UpgradeSetFailed)
                return String.Format("{0} - {1}", statusString, itemResult);
            else if (itemResult == UpdateResult.Cancelled)
                return String.Format("Update Cancelled: {0}", statusString);
            else
                return String.Format("{0} of {1} : result {2};  item {3} of {4} : result {5}  [{6}]",
                                            itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, statusString);
        }

        /// <summary>
        /// Only the numeric result is shown; the URLs and response text are not used.
        /// </summary>
        public void GetAvailableUpdatesResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response)
        {
            theForm.WriteSubText("GetAvailableUpdatesResponseReceived({0})", result);
        }

        public void UpdateSystemResponseReceived(int result, string resultString, string messageURL, string releaseNotesURLs, string response)
        {
            theForm.WriteSubText("UpdateSystemResponseReceived({0})", result);
        }

        public void SetAutoInstallResponseReceived()
        {
            theForm.WriteSubText("SetAutoInstallResponseReceived");
        }

        /// <summary>
        /// The auto-install settings passed in are not shown, only the name of the callback.
        /// </summary>
        public void GetAutoInstallSettingsResponseReceived(bool autoOn, int dayOfWeek, int hourOfDay)
        {
            theForm.WriteSubText("GetAutoInstallSettingsResponseReceived");

        }
    }
}
