/*
 * Finds, downloads, unpacks and installs component updates for this service, and saves the
 * progress of each run to disk so that a run can resume after a reboot or after the service
 * reinstalls itself. A run claims the static update-running flag, builds an UpgradeSet from the
 * server's bundle or from local zip files, and StartUpgradeSet then walks its items in index order
 * through PerformUpgradeSetItem and ProcessComponentManifest into the MSI and command-line install
 * handlers. CompleteUpgradeSet ends the run. All methods are static and share three pieces of
 * state: the running flag, a cancel state kept both in a field and in the registry, and a
 * dictionary of client callbacks that SendUpdateProgress calls with every status message. Paths
 * and pending actions that must survive the process, such as the current set file, the identity
 * copy and the post-update script, are kept through SystemProperties and the registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WDSoftwareServicesLib;
using VelteDor;
using WDUpdateServiceResource;

[assembly: System.Reflection.AssemblyVersion("1.0.0.19")]
namespace WDUpdateService
{
    public class UpdateServiceHelper
    {
        #region Const
        /// <summary>
        /// Upgrade code compared case-insensitively with each MSI's upgrade code. A match marks the
        /// item that updates this service itself: MakeOrderedUpgradeSetItemList gives it key 0 so
        /// it sorts first, and ProcessComponentMsiFile writes a batch file for it in place of the
        /// normal uninstall step.
        /// </summary>
        static string selfUpgradeCode = "{D6B3AA0F-3710-432D-9C23-91367A88396E}";
        static string msiExt = ".msi";
        static string logExt = ".log";
        /// <summary>
        /// Companion script suffixes. For a package named App.msi, the scripts App_PreInstall.bat,
        /// App_PostInstall.bat, App_PreUninstall.bat and App_PostUninstall.bat in the same folder
        /// run around the install and uninstall steps. MakeOrderedFileList drops manifest entries
        /// ending in these suffixes, so such a script runs only as a companion and is never
        /// installed as a file.
        /// </summary>
        static string preInstBatSuf = "_PreInstall.bat";
        static string postInstBatSuf = "_PostInstall.bat";
        static string preUninstBatSuf = "_PreUninstall.bat";
        static string postUninstBatSuf = "_PostUninstall.bat";
        /// <summary>
        /// Prefix for uninstall logs. For "My App.msi" the uninstall log is wdun_My_App.log in the
        /// package folder, kept apart from the install log My_App.log.
        /// </summary>
        static string uninstPref = "wdun_";
        /// <summary>
        /// Script names looked up by folder. PreUpdate.bat in a component folder runs once before
        /// that component's files. PostUpdate.bat in the set folder is recorded when the set
        /// completes, and ProcessIdentityCommand runs it.
        /// </summary>
        static string preUpdateBat = "PreUpdate.bat";
        static string postUpdateBat = "PostUpdate.bat";
        #endregion

        #region public Interface Methods
        /// <summary>
        /// private dictionary to keep track of all service callback contracts
        /// </summary>
        private static Dictionary<string, IUpdateServiceCallback> _ClientCallbacks = new Dictionary<string, IUpdateServiceCallback>();

        /// <summary>
        /// Plain static properties. The Get/SetAutoInstall* methods at the end read and write the
        /// registry directly and never touch these.
        /// </summary>
        public static bool AutoInstallFlag { get; set; }
        public static int AutoInstallDayOfWeek { get; set; }
        public static int AutoInstallHourOfDay { get; set; }

        /// <summary>
        /// The shorter overloads take the software type and version from SystemProperties when the
        /// caller gives none, and forward to the six-argument overload with no new version, no
        /// path, test off and overwrite off unless a caller supplies them.
        /// </summary>
        public static void UpdateSystem()
        {
            string type = SystemProperties.GetSoftwareType();
            string ver = SystemProperties.GetSoftwareVersion();
            UpdateSystem(type, ver, null, null, false, false);
        }

        public static void UpdateSystem(string type, string version)
        {
            UpdateSystem(type, version, null, null, false, false);
        }

        public static void UpdateSystem(string type, string version, string newVersion)
        {
            UpdateSystem(type, version, newVersion, null, false, false);
        }

        public static void UpdateSystem(string path)
        {
            UpdateSystem(path, false, false);
        }

        /// <summary>
        /// The path variant keeps the caller's test and overwrite flags and takes type and version
        /// from SystemProperties.
        /// </summary>
        public static void UpdateSystem(string path, bool test, bool overwrite)
        {
            string type = SystemProperties.GetSoftwareType();
            string ver = SystemProperties.GetSoftwareVersion();
            UpdateSystem(type, ver, null, path, test, overwrite);
        }

        public static void UpdateSystem(string type, string version, string newVersion, string path, bool test, bool overwrite)
        {
            // not implemented
        }

        /// <summary>
        /// Registers a title and description for each alert type from the resource strings. Each
        /// pair is keyed by the enum name, so a lookup by UpdateAlertType.ToString() finds it.
        /// </summary>
        public static void InitializeAlertStrings()
        {
            AlertStringList.SetStrings(UpdateAlertType.WDUpdateAvailable.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateAvailableTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateAvailableDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateComplete.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateCompleteTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateCompleteDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateDownloading.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateDownloadingTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateDownloadingDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateFailed.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateFailedTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateFailedDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateInstalling.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateInstallingTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateInstallingDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateNeedsAssistance.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateNeedsAssistanceTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateNeedsAssistanceDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateWaitingForReboot.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateWaitingForRebootTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateWaitingForRebootDescription);

            AlertStringList.SetStrings(UpdateAlertType.WDUpdateWaitingForRestart.ToString(),
                                       WDUpdateServiceResource.Alerts.WDUpdateWaitingForRestartTitle,
                                       WDUpdateServiceResource.Alerts.WDUpdateWaitingForRestartDescription);

        }
        #endregion

        #region Static Update Running Identifier

        /// <summary>
        /// Lock for updateRunning. The flag marks that one update run owns the pipeline, so only
        /// one of UpdateSelectedComponents, UpdateFromFile or ResumeUpdate gets past its
        /// SetUpdateRunning check at a time.
        /// </summary>
        static Object lockUpdateRunningObject = new Object();
        static bool updateRunning = false;

        public static bool IsUpdateRunning()
        {
            bool ret = false;
            lock (lockUpdateRunningObject)
            {
                ret = updateRunning;
            }
            return ret;
        }

        /// <summary>
        /// Test-and-set under the lock. Only the caller that changes the flag from false to true
        /// gets true; a second caller gets false and aborts. Once claimed, the flag stays set until
        /// ClearUpdateRunning runs, either directly or through SendFailed or SendCancel, so every
        /// ending of a run has to pass through one of them for later runs to start.
        /// </summary>
        public static bool SetUpdateRunning()
        {
            bool ret = false;
            lock (lockUpdateRunningObject)
            {
                if (!updateRunning)
                {
                    ret = true;
                    updateRunning = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Releases the claim unconditionally, so calling it when no run holds the flag does
        /// nothing harmful.
        /// </summary>
        public static void ClearUpdateRunning()
        {
            lock (lockUpdateRunningObject)
            {
                updateRunning = false;
            }
        }

        #endregion Static Update Running Identifier

        #region Update All Available Components

        /// <summary>
        /// Fetches the bundle, marks every file in it as selected and takes the normal
        /// selected-components path. A null bundle, which can mean no response, a parse failure or
        /// no image URL, is reported as a cancel. That releases the running flag and sets the
        /// cancel state to Done.
        /// </summary>
        public static void UpdateAllAvailableComponents(bool overwrite, bool auto = false)
        {
            SendUpdateProgress(null, null, "Updating All Available Components...");
            ComponentRelease avail = GetAvailableComponentsBundle();
            if (avail != null)
            {
                SelectAllAvailableComponents(avail);
                UpdateSelectedComponents(avail, overwrite, auto);
            }
            else
            {
                SendCancel(string.Format("No upgrades available."));
            }
        }

        #endregion Update All Available Components

        #region Update Selected Components

        /// <summary>
        /// Claims the running flag before looking at the bundle, so a concurrent caller only gets a
        /// cancel message. If RetrieveSelectedComponents returns null, that null still goes to
        /// StartUpgradeSet. StartUpgradeSet then reports failure through SendFailed, which releases
        /// the flag, so a run that fails to build its set does not keep it.
        /// </summary>
        public static void UpdateSelectedComponents(ComponentRelease bundle, bool overwrite, bool auto = false)
        {
            SendUpdateProgress(null, null, string.Format("Updating Selected Components (overwrite={0})...", overwrite));
            if (!SetUpdateRunning())
            {
                SendCancel("Update already running. Aborting this instance.");
                return;
            }

            if (bundle != null)
            {
                // Overwrite and Auto are stored on the set itself. The persisted file then carries
                // them, so resumed runs and CompleteUpgradeSet see the same choices.
                UpgradeSet set = RetrieveSelectedComponents(bundle, overwrite);
                if (set != null)
                {
                    set.Overwrite = overwrite;
                    set.Auto = auto;
                }
                StartUpgradeSet(set);
            }
            else
            {
                SendCancel(string.Format("Could components bundle is empty."));
            }
        }

        #endregion Update Selected Components

        #region Local Utilites

        /// <summary>
        /// Returns false on a SystemException from the copy and does not let it escape. This lets
        /// PrepareProgressAppDir chain the copies with &amp;&amp; so that it stops at the first
        /// failed copy.
        /// </summary>
        public static bool CopyFileFromDir(string filename, string srcDir, string destDir, bool over)
        {
            bool ret = true;
            try
            {
                string srcfilename = Path.Combine(srcDir, filename);
                string destfilename = Path.Combine(destDir, filename);
                ComponentUpgradeBase.CopyFile(srcfilename, destfilename, over);
            }
            catch(SystemException ex)
            {
                ret = false;
                Log.Except(ex.Message);
            }
            return ret;
        }

        /// <summary>
        /// Copies the progress app, its config file and the four DLLs it loads from the service's
        /// base directory into a per-application data folder. It returns the full path of the
        /// copied exe only when all six copies succeed. It returns null if any copy fails or the
        /// folder cannot be prepared.
        /// </summary>
        public static string PrepareProgressAppDir()
        {
            Log.Info("PrepareProgressAppDir: start");
            string ret = null;
            string PROGRESSAPPNAME = "WDUpdateProgressApp.exe";
            // Running instances are killed first because the copies below overwrite the exe and
            // DLLs those processes may hold open. Each kill is followed by a one-second pause, and
            // a kill that throws is only logged.
            foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(PROGRESSAPPNAME)))
            {
                try
                {
                    Log.Info("PrepareProgressAppDir: killing an instance");
                    proc.Kill();
                    System.Threading.Thread.Sleep(1000); // give it some time to terminate
                }
                catch (SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }

            try
            {
                string progressAppDir = SystemSettings.GetAppDataFolder("UpdateProgressApp");
                if (!Directory.Exists(progressAppDir))
                {
                    Directory.CreateDirectory(progressAppDir);
                }

                // Source files come from the running service's base directory, so the progress app
                // copied here always matches the deployed service.
                string asmFolder = AppDomain.CurrentDomain.BaseDirectory;

                string progressAppFilename = PROGRESSAPPNAME;
                string progressAppConfigFilename = PROGRESSAPPNAME + ".config";
                string cimlayerAssemblyName = "VelteDor.dll";
                string softwareServicesLibName = "WDSoftwareServicesLib.dll";
                string updateSvcResourceLib = "WDUpdateServiceResource.dll";
                // The update service's client proxy, built once for the progress app and the other clients.
                string updateSvcProxyLib = "WDUpdateServiceProxy.dll";

                // ensure the progress app is copied to the right local place
                if (CopyFileFromDir(progressAppFilename, asmFolder, progressAppDir, true) &&
                    CopyFileFromDir(progressAppConfigFilename, asmFolder, progressAppDir, true) &&
                    CopyFileFromDir(cimlayerAssemblyName, asmFolder, progressAppDir, true) &&
                    CopyFileFromDir(softwareServicesLibName, asmFolder, progressAppDir, true) &&
                    CopyFileFromDir(updateSvcResourceLib, asmFolder, progressAppDir, true) &&
                    CopyFileFromDir(updateSvcProxyLib, asmFolder, progressAppDir, true))
                {
                    ret = Path.Combine(progressAppDir, progressAppFilename);
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                ret = null;
            }

            Log.Info("PrepareProgressAppDir: end");
            return ret;
        }

        /// <summary>
        /// Reports failure through a new UpgradeSet that carries only a failed Result.
        /// SendUpdateProgress then switches the alert to the failed state, and clients receive the
        /// message. The running flag is released afterwards.
        /// </summary>
        public static void SendFailed(string msg)
        {
            UpgradeSet us = new UpgradeSet();
            us.Result = UpdateResult.UpgradeSetFailed;
            SendUpdateProgress(us, null, msg);
            ClearUpdateRunning();
        }

        /// <summary>
        /// Like SendFailed but with a Cancelled result, which sets the alert state to None. It also
        /// sets the cancel state to Done. Done still counts for IsCancelling, so download and
        /// install loops would stop until a later ResetCancelState; GetAvailableComponentsBundle
        /// and StartUpgradeSet both reset it first.
        /// </summary>
        public static void SendCancel(string msg)
        {
            UpgradeSet us = new UpgradeSet();
            us.Result = UpdateResult.Cancelled;
            SendUpdateProgress(us, null, msg);
            ClearUpdateRunning();
            SetCancelState(CancelStateType.Done);
        }
        #endregion Local Utilites

        #region Recover from a reboot required

        /// <summary>
        /// Builds and runs a set from local packages, either a folder of .zip files or one .zip
        /// file. The running flag is claimed only when the path is not empty. Every failure after
        /// that goes through SendFailed, which releases the flag again.
        /// </summary>
        public static void UpdateFromFile(string path, bool overwrite)
        {
            SendUpdateProgress(null, null, string.Format("{0} {1}...", Strings.UpdatingFrom, path));
            if (!string.IsNullOrEmpty(path))
            {
                if (!SetUpdateRunning())
                {
                    SendCancel("Update already running. Aborting this instance.");
                    return;
                }

                // A folder with no zip files, or with only identity packages, yields a set with
                // zero items. That case is reported as a failure here and the run does not start.
                UpgradeSet upgradeSet = BuildUpgradeSet(path);
                if (upgradeSet != null && upgradeSet.Items.Count == 0)
                {
                    SendFailed(string.Format("No component (.zip) files available at {0}", path));
                    return;
                }

                if (upgradeSet != null)
                {
                    upgradeSet.Overwrite = overwrite;
                    StartUpgradeSet(upgradeSet);
                }
                else
                {
                    SendFailed(string.Format("Could not build upgrade set from path {0}", path));
                }
            }
            else
            {
                SendFailed(string.Format("Upgrade File Path is null."));
            }
        }

        /// <summary>
        /// Resumes the set whose file path SystemProperties holds. StartUpgradeSet stores that path
        /// and CompleteUpgradeSet clears it when a set completes fully. It returns the set's
        /// Complete flag after running it, or true when no path is stored. It returns false when
        /// the set cannot be loaded or still waits for a reboot.
        /// </summary>
        public static bool ResumeUpdate()
        {
            bool success = true;
            SendUpdateProgress(null, null, "Resuming Update...");

            // determine whether this is a reboot rqd situation first
            if (!SetUpdateRunning())
            {
                SendCancel("Update already running. Aborting this instance.");
                return false;
            }

            // An empty stored path means the last set finished fully, or that no set was ever
            // started.
            string path = SystemProperties.GetCurrentUpdateSetPath();
            if (!string.IsNullOrEmpty(path))
            {
                UpgradeSet upgradeSet = UpgradeSet.MakeFromFile(path);
                if (upgradeSet == null)
                {
                    SendFailed(string.Format("Could not load update set from {0}", path));
                    return false;
                }
                if (!upgradeSet.Complete)
                {
                    // CheckForReboot also saves the current boot time, so it reports a reboot only
                    // once per boot. Its result is stored on the set before the reboot-pending
                    // check below.
                    upgradeSet.SystemHasRebooted = CheckForReboot();

                    // determine if this is a case when we need a reboot to resume install
                    if (upgradeSet.Result == UpdateResult.UpgradeSetCompleteRebootPending ||
                        upgradeSet.Result == UpdateResult.UpgradeSetInstallingRebootPending)
                    {
                        if (!upgradeSet.SystemHasRebooted)
                        {
                            ClearUpdateRunning();
                            SendUpdateProgress(upgradeSet, null, "*** REBOOT REQUIRED *** Cannot resume upgrade.");
                            Log.Warning("*** REBOOT REQUIRED *** Cannot resume upgrade.");
                            Log.Info("ResumeUpdate: end updateComplete = {0}", upgradeSet.Complete);
                            return upgradeSet.Complete;
                        }
                    }

                    // After a reboot both reboot flags are cleared and the set saved before the
                    // install loop starts. The stored set then no longer asks for the reboot that
                    // has already happened, and CompleteUpgradeSet can finish it normally.
                    if (upgradeSet.SystemHasRebooted)
                    {
                        upgradeSet.RequiresReboot = false;
                        upgradeSet.UninstallRequiresReboot = false;
                        upgradeSet.SaveToFile();
                        SendUpdateProgress(upgradeSet, null, "System has rebooted.  Upgrade resuming...");
                    }
                    else
                    {
                        SendUpdateProgress(upgradeSet, null, "Upgrade resuming...");
                    }

                    StartUpgradeSet(upgradeSet);
                }
                else
                {
                    ClearUpdateRunning();
                    SendUpdateProgress(upgradeSet, null, "Update Set Already Complete.");
                }

                // Read after StartUpgradeSet returns. It is true only if CompleteUpgradeSet
                // finished the set with no reboot and no self-update pending.
                success = upgradeSet.Complete;
            }
            else
            {
                ClearUpdateRunning();
                SendUpdateProgress(null, null, string.Format("No update set to resume from."));
            }

            Log.Info("ResumeUpdate: end updateComplete = {0}", success);
            return success;
        }

        #endregion Recover from a reboot required

        #region Version Comparisons
        
        public static bool NewVersionGreater(string newVerStr, string installedVerStr)
        {
            System.Version newVer = GetVersionObject(newVerStr);
            System.Version installedVer = GetVersionObject(installedVerStr);
            return installedVer != null && newVer != null && newVer > installedVer;
        }

        /// <summary>
        /// Returns null for null, empty or malformed input and swallows the parse exception. For
        /// example "1.2.x" fails, and "1" also returns null because System.Version needs at least a
        /// major and a minor part.
        /// </summary>
        public static System.Version GetVersionObject(string version)
        {
            try
            {
                if (!string.IsNullOrEmpty(version))
                {
                    return new System.Version(version);
                }
            }
            catch (Exception) { }
            return null;
        }
        #endregion Version Comparisons

        #region Get Available Components
        /// <summary>
        /// Resets the cancel state first, so a leftover Pending or Done does not stop the download
        /// loops of a new check. The bundle is then requested and, when one is found, saved. The
        /// available-update alert is set when the bundle lists any file and cleared when the list
        /// is empty.
        /// </summary>
        public static ComponentRelease GetAvailableComponentsBundle()
        {
            ResetCancelState();
            SendUpdateProgress(null, null, "Getting Available Components...");
            ComponentRelease retVal = RequestComponentsBundle();
            if (retVal != null)
            {
                retVal.SaveToFile();
                if (retVal.Files.Count > 0)
                {
                    UpdateAlertManager.SetState(UpdateAlertType.WDUpdateAvailable);
                }
                else
                {
                    AlertHelper.ClearAlert(UpdateAlertType.WDUpdateAvailable);
                }
            }
            // The check time is recorded even when the request or parsing failed, so it marks the
            // last attempt rather than the last success.
            SystemProperties.SetLastUpdateCheckTime();
            return retVal;
        }

        /// <summary>
        /// Does nothing for a null bundle or a null file list. Otherwise every file is flagged, and
        /// RetrieveSelectedComponents then requests each of them.
        /// </summary>
        public static void SelectAllAvailableComponents(ComponentRelease bundle)
        {
            if (bundle != null && bundle.Files != null)
            {
                foreach (File file in bundle.Files)
                {
                    file.Selected = true;
                }
            }
        }

        /// <summary>
        /// Queries the server for one component. Three outcomes give null: an empty HTTP response
        /// (GetHttpResponse returns "" on errors), a response that SoftwareUpgrade cannot parse,
        /// and a parsed response with no image URL, which is treated as no update for this id and
        /// version. Each case is logged and sent as progress.
        /// </summary>
        public static SoftwareUpgrade GetSoftwareUpgrade(string id, string ver)
        {
            SoftwareUpgrade ret = null;
            string strResp = SendUpgradeRequest(id, ver);
            if (string.IsNullOrEmpty(strResp))
            {
                Log.Warning("RetrieveSelectedComponents: Could not get response for ({0}, {1})", id, ver);
                SendUpdateProgress(null, null, string.Format("Could not get response for ({0}, {1})", id, ver));
            }
            else
            {
                ret = SoftwareUpgrade.MakeFromString(strResp);
                if (ret == null)
                {
                    Log.Warning("RetrieveSelectedComponents: Could not parse response for ({0}, {1}). Resp:[{2}]", id, ver, strResp);
                    SendUpdateProgress(null, null, string.Format("Could not parse response for ({0}, {1})", id, ver));
                }
                else if (string.IsNullOrEmpty(ret.GetImage()))
                {
                    Log.Info("RetrieveSelectedComponents: No updates available for ({0}, {1})", id, ver);
                    SendUpdateProgress(null, null, string.Format("No updates available for ({0}, {1})", id, ver));
                    ret = null;
                }
            }
            return ret;
        }

        #endregion Get Available Components

        #region Retrieve Selected Components
        /// <summary>
        /// Saves the bundle, creates a set stamped with the bundle version and seeds its identity
        /// file from the bundle folder. Then, for each selected file, it asks the server for an
        /// upgrade against the installed version and downloads and unpacks the package into the set
        /// folder. Any SystemException discards the whole set and returns null.
        /// </summary>
        public static UpgradeSet RetrieveSelectedComponents(ComponentRelease bundle, bool overwrite)
        {
            if (bundle == null)
            {
                return null;
            }
            bundle.SaveToFile();
            UpgradeSet upgradeSet = null;
            try
            {
                upgradeSet = new UpgradeSet(bundle.Version);
                upgradeSet.CopyIdentityXML(bundle.GetFolder());
                foreach (File file in bundle.Files)
                {
                    if (file.Selected)
                    {
                        // Ids are lowercased before the query, so the server always receives the
                        // same form whatever case the manifest uses.
                        SoftwareUpgrade resp = GetSoftwareUpgrade(file.Id.ToLower(), file.InstalledVersion);

                        if (resp == null)
                        {
                            if (overwrite)
                            {
                                SendUpdateProgress(null, null, "Overwrite specified. Checking for any available update...");
                                // With overwrite on, a component that has no newer version is
                                // asked for again as version 0.0.0.0. The server then answers
                                // against the lowest version, so the current image is offered for
                                // reinstall.
                                resp = GetSoftwareUpgrade(file.Id.ToLower(), "0.0.0.0");
                            }
                        }

                        if (resp != null)
                        {
                            // RetrieveComponent returns null on download, extract or manifest
                            // failures and for identity-only packages. Those are left out of the
                            // set without stopping the other components.
                            UpgradeSetItem item = RetrieveComponent(resp, upgradeSet);
                            if (item != null)
                            {
                                upgradeSet.Items.Add(item);
                            }
                        }
                    }
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
                upgradeSet = null;
            }
            // Saved only when building succeeded, so the set file on disk lists exactly the items
            // collected here.
            if (upgradeSet != null)
            {
                upgradeSet.SaveToFile();
            }

            return upgradeSet;
        }

        #endregion Retrieve Selected Components

        /// <summary>
        /// Orders items for installation and gives each a unique integer key. The self-update item
        /// gets 0, items with a nonzero Index keep it, and items without one start at 1000000; a
        /// taken key moves up by one until a free key is found. For example, indices 5, 5, 0, 0 on
        /// non-self items give keys 5, 6, 1000000 and 1000001.
        /// </summary>
        public static SortedList<int, UpgradeSetItem> MakeOrderedUpgradeSetItemList(UpgradeSet upgradeSet)
        {
            SortedList<int, UpgradeSetItem> ret = new SortedList<int, UpgradeSetItem>();
            int key;
            foreach (var val in upgradeSet.Items)
            {
                try
                {
                    key = 0;
                    // If Release or its upgrade code is null, this throws, and the catch below
                    // logs the item and leaves it out of the list, so that item is not installed
                    // in this run.
                    if (val.Release.GetUpgradeCode().ToLower() == selfUpgradeCode.ToLower())
                    {
                        key = 0;
                    }
                    else
                    {
                        key = val.Index != 0 ? val.Index : 1000000;
                    }
                    // The search stops at Int32.MaxValue. If even that key is taken, the item is
                    // logged as an error and skipped.
                    while (ret.ContainsKey(key))
                    {
                        // iterate to find a unique key in the sorted list
                        if (++key == Int32.MaxValue)
                        {
                            break;
                        }
                    }

                    if (!ret.ContainsKey(key))
                    {
                        ret.Add(key, val);
                        // The chosen key is written back to the item's Index and the set is saved
                        // after the loop. A resumed run therefore finds the same order, and
                        // CurrentItemKey refers to these keys.
                        val.Index = key;
                    }
                    else
                    {
                        Log.Error("MakeOrderedUpgradeSetItemList: could not find unique key for Component {0} Index {1}", val.GetName(), val.Index);
                    }
                }
                catch (SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }
            upgradeSet.SaveToFile();
            return ret;
        }

        /// <summary>
        /// Orders a component's manifest files with the same key scheme as the item list, but with
        /// no self slot. For example, file indices 2, 0, 2 give keys 2, 1000000 and 3. Keys are
        /// written back to each File's Index, and ProcessComponentManifest records them as
        /// CompletedItemKey.
        /// </summary>
        public static SortedList<int, File> MakeOrderedFileList(ComponentRelease release)
        {
            SortedList<int, File> ret = new SortedList<int, File>();
            int key;

            foreach (var file in release.Files)
            {
                try
                {
                    // Companion scripts are excluded here, so they run only through
                    // ExecuteCompanionScript, beside the MSI they belong to.
                    if (file.FileName.EndsWith(preInstBatSuf) ||
                        file.FileName.EndsWith(postInstBatSuf) ||
                        file.FileName.EndsWith(preUninstBatSuf) ||
                        file.FileName.EndsWith(postUninstBatSuf))
                    {
                        continue;
                    }

                    key = file.Index != 0 ? file.Index : 1000000;
                    while (ret.ContainsKey(key))
                    {
                        // iterate to find a unique key in the sorted list
                        if (++key == Int32.MaxValue)
                        {
                            break;
                        }
                    }

                    if (!ret.ContainsKey(key))
                    {
                        ret.Add(key, file);
                        file.Index = key;
                    }
                    else
                    {
                        Log.Error("MakeOrderedFileList: could not find unique key for File {0} Index {1}", file.Name, file.Index);
                    }
                }
                catch (SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }

            return ret;
        }

        /// <summary>
        /// StartUpgradeSet calls this for each item, including in the run that follows the service
        /// reinstalling itself. An item with StartedSelfUpdate set, saved before the batch ran,
        /// counts as done: the item is closed, the set's self-update state and batch commands are
        /// cleared, the set is saved, and true makes the loop skip it.
        /// </summary>
        public static bool UpdatingSelfComplete(UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            if (item.StartedSelfUpdate)
            {
                // The product lookup only decides whether the extra completion message is sent.
                // The item is marked finished below whether or not the MSI reports the self
                // upgrade code.
                ProductInfo pi = ComponentUpgradeBase.GetProductInfo(item.GetMsiFileName());
                if (pi != null && pi.upgradeCode.ToLower() == selfUpgradeCode.ToLower())
                {
                    string msg = string.Format("Completed update of Update Service: uc:{0} installed version={1}",
                        pi.upgradeCode, pi.installedProductVersion);
                    SendUpdateProgress(upgradeSet, item, msg);
                }

                item.StartedSelfUpdate = false;
                item.IsUpdatingSelf = false;
                item.Complete = true;
                item.Result = UpdateResult.UpgradeFinished;
                item.TimeEnd = DateTime.Now;

                upgradeSet.IsUpdatingSelf = false;
                upgradeSet.UpdateBatchCommands.Clear();
                upgradeSet.UpdateBatchFilename = string.Empty;
                upgradeSet.Result = UpdateResult.UpgradeSetInstalling;
                upgradeSet.SaveToFile();
                SendUpdateProgress(upgradeSet, item, "Updating self complete.");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Main install loop. It records the set path, sets the installing state, builds the
        /// ordered list and walks it. Completed items and a just-finished self update are skipped,
        /// so running a partly done set again resumes at the first incomplete item. The loop stops
        /// on a cancel, on a failed or cancelled set (releasing the running flag), or after
        /// starting a self update.
        /// </summary>
        public static void StartUpgradeSet(UpgradeSet upgradeSet)
        {
            ResetCancelState();
            if (upgradeSet == null)
            {
                SendFailed(string.Format("StartUpgradeSet: Upgrade set is empty. Upgrade aborted."));
                return;
            }

            // progress apps watches for this... let it know there's an update in progress
            SystemProperties.SetCurrentUpdateSetPath(upgradeSet.GetFullPath());

            try
            {
                UpdateAlertManager.SetState(UpdateAlertType.WDUpdateInstalling);
                upgradeSet.Result = UpdateResult.UpgradeSetInstalling;
                // A zero CurrentItemKey is taken to mean no item has started yet. Only then are
                // the start time stamped and the set saved, so a resumed set keeps its original
                // start time.
                if (upgradeSet.CurrentItemKey == 0)
                {
                    upgradeSet.TimeStart = DateTime.Now;
                    upgradeSet.SaveToFile();
                }

                var itemList = MakeOrderedUpgradeSetItemList(upgradeSet);

                int i = 0;
                // ProgressCount and ProgressIndex are what SendUpdateProgress turns into the
                // 1-based "item i of n" numbers sent to clients.
                upgradeSet.ProgressCount = itemList.Count;

                foreach (var item in itemList.Values)
                {
                    Log.Info("StartUpgradeSet: - [{0} of {1}] - [{2}] complete:{3} index:{4}.", i + 1, upgradeSet.ProgressCount, item.GetName(), item.Complete, item.Index);
                    // Checked before each item. On a cancel, CancelUpgradeSet marks the set
                    // cancelled and moves the state to Done. Because the set is not updating
                    // itself, CompleteUpgradeSet still runs below, sees the cancel state, resets
                    // it and returns without finishing the set.
                    if (IsCancelling())
                    {
                        CancelUpgradeSet(item, upgradeSet);
                        ClearUpdateRunning();
                        break;
                    }
                    else if (!UpdatingSelfComplete(item, upgradeSet) && !item.Complete)
                    {
                        upgradeSet.ProgressIndex = i;
                        PerformUpgradeSetItem(item, upgradeSet);

                        // Every error-type item result is collapsed to UpgradeFailed and fails the
                        // whole set, which ends the loop just below. Results not listed, such as
                        // InstallingComponentAborted, end the loop only if a handler has already
                        // set the set result to UpgradeSetFailed.
                        switch (item.Result)
                        {
                            case UpdateResult.UpgradeFailed:
                            case UpdateResult.ErrorUpdatingBMCFailed:
                            case UpdateResult.ErrorUpdatingBIOSFailed:
                            case UpdateResult.ErrorInvalidParameters:
                            case UpdateResult.ErrorInvalidTargetDirectory:
                            case UpdateResult.ErrorParsingServerResponse:
                            case UpdateResult.ErrorCannotDownloadImage:
                            case UpdateResult.ErrorImageDoesNotExist:
                            case UpdateResult.ErrorImageNotCorrectFormat:
                            case UpdateResult.ErrorCannotFindVersion:
                            case UpdateResult.ErrorManifestDoesNotExist:
                            case UpdateResult.ErrorCannotReachUpgradeServer:
                                item.Result = UpdateResult.UpgradeFailed;
                                upgradeSet.Result = UpdateResult.UpgradeSetFailed;
                                break;
                            default:
                                break;
                        }

                        // On failure or cancel the item's own result text is sent as the final
                        // message. The flag is released here because CompleteUpgradeSet does
                        // nothing for a failed set.
                        if (upgradeSet.Result == UpdateResult.UpgradeSetFailed ||
                            upgradeSet.Result == UpdateResult.Cancelled)
                        {
                            SendUpdateProgress(upgradeSet, item, item.ResultString);
                            ClearUpdateRunning();
                            break;
                        }
                        else if (item.IsUpdatingSelf)
                        {
                            ProcessSelfUpdate(item, upgradeSet);
                            break; // breaking here because we need to relinguish control of this process.
                        }
                    }

                    i++;
                }

                // With a self update in flight, completion is left to a later run over the same
                // stored set, in which UpdatingSelfComplete closes the self item and the remaining
                // items continue.
                if (!upgradeSet.IsUpdatingSelf)
                {
                    CompleteUpgradeSet(upgradeSet);
                    upgradeSet.TimeEnd = DateTime.Now;
                }
            }
            catch (SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        public static string SendUpgradeRequest(string id, string version)
        {
            string cc = SystemSettings.GetCc();
            string urlRoot = SystemProperties.GetUpdateServerUrl();
            string completeUrl = urlRoot + "?devtype=" + id + "&devfw=" + version + "&devlang=" + cc;
            SendUpdateProgress(null, null, string.Format("SendUpgradeRequest {0}", completeUrl));

            string resp = GetHttpResponse(completeUrl);
            if (string.IsNullOrEmpty(resp))
            {
                Log.Info("SendUpgradeRequest: completeUrl:[{0}] - GetHttpResponse returned null or empty", completeUrl);
            }
            else
            {
                Log.Info("SendUpgradeRequest: completeUrl:[{0}]", completeUrl);
            }

            return resp;
        }

        /// <summary>
        /// Determines software type from SystemProperties, retrieve version from SystemProperties (not the device)
        /// And sends a request to the upgrade server to find out if there is a default registered upgrade available. 
        /// Bundle may contain multiple components.
        /// </summary>
        /// <returns>Returns a ComponentsBundle containing the relevant information about the available upgrades</returns>
        public static ComponentRelease RequestComponentsBundle()
        {
            string type = SystemProperties.GetSoftwareType();
            string ver = SystemProperties.GetSoftwareVersion();
            // The whole system is queried by its software type and version, rather than per
            // component. The answer points to a bundle of component entries.
            string resp = SendUpgradeRequest(type, ver);

            return ParseBundleResponse(resp);
        }

        /// <summary>
        /// Loads the XML manifest from the specified xmlFilename; converts it and returns an abtracted manifest object
        /// </summary>
        /// <param name="filename">the filename of the XML file containing the manifest file</param>
        /// <returns>returns an abstracted ComponentsBundle that represents the manifest XML file</returns>
        public static ComponentRelease LoadBundleResponse(string filename)
        {
            try
            {
                // A file that cannot be read is logged and gives null, the same result as an
                // unparsable response.
                using (StreamReader sr = new StreamReader(filename))
                {
                    return ParseBundleResponse(sr.ReadToEnd());
                }
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Parses the receved XML as the response from the upgrade server, goes through the ProdInfo structure 
        /// to find the relevant xml node, extracts the XML and creates the abstracted 
        /// ComponentsBundle manifest object
        /// </summary>
        /// <param name="response">XML string containing manifest</param>
        /// <returns>Returns an abstracted ComponentsBundle that represents the manifest XML file</returns>
        public static ComponentRelease ParseBundleResponse(string response)
        {
            if (string.IsNullOrEmpty(response))
            {
                return null;
            }

            // The server answer is a SoftwareUpgrade that points at a bundle zip, not the bundle
            // itself. RetrieveBundleZip downloads and unpacks it.
            SoftwareUpgrade resp = SoftwareUpgrade.MakeFromString(response);
            if (resp == null)
            {
                Log.Warning("ParseComponentsBundleResponse: Error. Could not parse response for Resp:[{0}]", response);
                return null;
            }

            return RetrieveBundleZip(resp);
        }

        /// <summary>
        /// A failure to create the folder is only logged. The download or copy that follows then
        /// fails and reports the problem itself.
        /// </summary>
        public static void CheckFolder(string folderName)
        {
            try
            {
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
            }

        }

        /// <summary>
        /// Static field set when the class is first used. All bundle zips and their extracted
        /// folders live under this folder.
        /// </summary>
        private static string bundlesFolder = SystemSettings.GetAppDataFolder("Bundles");
        /// <summary>
        /// An empty image URL means no bundle is available. Otherwise the zip is downloaded into
        /// bundlesFolder. GetHttpFile returns an empty string on failure or cancel, and
        /// ProcessBundleZip rejects that at its first check.
        /// </summary>
        public static ComponentRelease RetrieveBundleZip(SoftwareUpgrade resp)
        {
            if (resp == null)
            {
                return null;
            }
            string fileurl = resp.GetImage();
            if (string.IsNullOrEmpty(fileurl))
            {
                Log.Debug("RetrieveComponentsBundle: Could not get bundle image url");
                return null;
            }

            // Create the folder
            CheckFolder(bundlesFolder);

            string arc = GetHttpFile(fileurl, bundlesFolder);
            return ProcessBundleZip(arc);
        }

        /// <summary>
        /// Copies the zip into bundlesFolder and extracts it into a folder named after the zip
        /// without its extension, for example Bundles\rel2.zip into Bundles\rel2. The bundle
        /// manifest is then loaded from that folder. It returns null if the copy left no file,
        /// extraction failed, or no bundle manifest is found.
        /// </summary>
        public static ComponentRelease ProcessBundleZip(string srcFilename)
        {
            if (string.IsNullOrEmpty(srcFilename))
            {
                Log.Error("ReadComponentsBundle: Error. Filename is empty");
                return null;
            }
            if (!System.IO.File.Exists(srcFilename))
            {
                Log.Error("ReadComponentsBundle: Error. File [{0}] does not exist", srcFilename);
                return null;
            }

            CheckFolder(bundlesFolder);

            string zipFilename = Path.GetFileName(srcFilename);
            string destFilename = Path.Combine(bundlesFolder, zipFilename);

            ComponentUpgradeBase.CopyFile(srcFilename, destFilename, true);
            if (!System.IO.File.Exists(destFilename))
            {
                return null;
            }

            string justFilename = Path.GetFileNameWithoutExtension(srcFilename);
            string dest = Path.Combine(bundlesFolder, justFilename);
            if (!ExtractUpgradePackage (destFilename, dest))
            {
                return null;
            }

            return LoadBundleXmlInDir(dest);
        }

        /// <summary>
        /// Extracts every entry under dest and replaces files that already exist. An entry that
        /// fails is logged and the rest continue, so the result tells only whether the archive
        /// could be opened and its directory read. It also sets the process working directory to
        /// dest, and PerformUpgradeSetItem sets it back to the set folder afterwards.
        /// </summary>
        private static bool ExtractUpgradePackage(string installerFilePath, string dest)
        {
            SendUpdateProgress(null, null, string.Format("{0} {1} -> {2}", Strings.Extracting, installerFilePath, dest));

            try
            {
                if (!Directory.Exists(dest))
                {
                    Directory.CreateDirectory(dest);
                }

                using (var zip = ZipStorer.Open(installerFilePath, FileAccess.Read))
                {
                    List<ZipStorer.ZipFileEntry> centralDir = zip.ReadCentralDir();

                    foreach (var entry in centralDir)
                    {
                        try
                        {
                            string outFilename = Path.Combine(dest, entry.FilenameInZip);
                            // Entries whose resolved path falls outside dest, such as "..\x.dll"
                            // or an absolute path that Path.Combine would return unchanged, are
                            // skipped and never written.
                            if (!IsPathInFolder(outFilename, dest))
                            {
                                Log.Warning("ExtractUpgradePackage: skipping entry [{0}] outside of {1}", entry.FilenameInZip, dest);
                                continue;
                            }
                            if (System.IO.File.Exists(outFilename))
                            {
                                System.IO.File.Delete(outFilename);
                            }
                            zip.ExtractFile(entry, outFilename);
                        }
                        catch (System.SystemException ex)
                        {
                            Log.Except(ex.Message);
                        }
                    }
                }
                Directory.SetCurrentDirectory(dest);
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a trailing separator before the prefix test, so C:\a\b2\f is not counted as inside
        /// C:\a\b. Both paths are made absolute first, so "." and ".." parts are resolved before
        /// comparing. Case is ignored, as in Windows paths.
        /// </summary>
        private static bool IsPathInFolder(string path, string folder)
        {
            string root = Path.GetFullPath(folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parse failures are logged with the manifest name and returned as null, so callers check
        /// for null only.
        /// </summary>
        public static ComponentRelease LoadBundleXml(string xmlFilename)
        {
            ComponentRelease retVal = ComponentRelease.MakeFromFile(xmlFilename);
            if (retVal == null)
            {
                Log.Warning("LoadBundleFile: Could not parse bundle manifest {0}.", xmlFilename);
                return null;
            }
            return retVal;
        }


        /// <summary>
        /// Processes a SoftwareUpgradeResponse to retrieve the upgrade files if needed
        /// </summary>
        public static UpgradeSetItem RetrieveComponent(SoftwareUpgrade resp, UpgradeSet upgradeSet)
        {
            if (resp == null)
            {
                Log.Error("RetrieveComponent: resp is null");
                return null;
            }
            if (upgradeSet == null)
            {
                Log.Error("RetrieveComponent: upgradeSet is null");
                return null;
            }

            // Components are downloaded straight into the set folder, so each zip and its
            // extracted folder sit beside the set's own file.
            string dest = upgradeSet.GetFolder();

            string fileurl = resp.GetImage();
            SendUpdateProgress(null, null, string.Format("Retrieving component from {0}", fileurl));

            string arc = GetHttpFile(fileurl, dest);
            if (string.IsNullOrEmpty(arc))
            {
                Log.Warning("RetrieveComponent: Could not download component from url [{0}] to folder [{1}]", fileurl, dest);
                return null;
            }

            return ProcessComponentZip(arc, upgradeSet);
        }


        /// <summary>
        /// Extracts next to the zip, for example set\compA.zip into set\compA, and builds the item
        /// from the component manifest found there. PerformUpgradeSetItem later uses the folder of
        /// the release's FullPath as the install folder, so the extracted files must stay in place
        /// until the set completes.
        /// </summary>
        public static UpgradeSetItem ProcessComponentZip(string filename, UpgradeSet upgradeSet)
        {
            if (string.IsNullOrEmpty(filename))
            {
                Log.Error("ProcessComponentZip: Error. Filename is empty");
                return null;
            }
            if (!System.IO.File.Exists(filename))
            {
                Log.Error("ProcessComponentZip: Error. Filename [{0}] does not exist", filename);
                return null;
            }

            string folder = Path.GetDirectoryName(filename);
            string justFilename = Path.GetFileNameWithoutExtension(filename);
            string dest = Path.Combine(folder, justFilename);

            if (!ExtractUpgradePackage(filename, dest))
            {
                return null;
            }

            return LoadComponentXmlInDir(dest, upgradeSet);
        }


        /// <summary>
        /// Marks the item and the set cancelled and moves the cancel state from Pending to Done,
        /// once. Calls made after the state is Done leave both results alone. Done still counts for
        /// IsCancelling until something resets the state.
        /// </summary>
        public static void CancelUpgradeSet(UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            if (GetCancelState() != CancelStateType.Done)
            {
                // we don't want to change the result when we're done canceling...
                item.Result = UpdateResult.Cancelled;
                item.ResultString = "Upgrade cancelled";
                upgradeSet.Result = item.Result;
                upgradeSet.ResultString = item.ResultString;

                SetCancelState(CancelStateType.Done);
            }
        }

        /// <summary>
        /// Runs one item. Bad input sets an error result that StartUpgradeSet turns into a failed
        /// set. Otherwise the started state is saved, with CurrentItemKey set to this item's key,
        /// before the manifest is processed, so an interrupted run shows which item was in
        /// progress. Exceptions become UpgradeFailed and do not propagate.
        /// </summary>
        public static void PerformUpgradeSetItem(UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            if (item == null)
            {
                SendUpdateProgress(upgradeSet, item, string.Format("PerformUpgradeSetItem: item is null."));
                return;
            }

            if (item.Release == null)
            {
                item.Result = UpdateResult.ErrorInvalidParameters;
                item.ResultString = string.Format("PerformUpgradeSetItem: comp.Release not set.");
                SendUpdateProgress(upgradeSet, item, item.ResultString);
                return;
            }

            // ErrorImageDoesNotExist is in StartUpgradeSet's failure list, so a missing package
            // file stops the whole set, not just this item.
            if (string.IsNullOrEmpty(item.Release.FullPath) || !System.IO.File.Exists(item.Release.FullPath))
            {
                item.Result = UpdateResult.ErrorImageDoesNotExist;
                item.ResultString = string.Format("Upgrade package file name [{0}] not set", item.Release.FullPath);
                SendUpdateProgress(upgradeSet, item, item.ResultString);
                return;
            }

            try
            {
                upgradeSet.Result = UpdateResult.UpgradeSetProgress;
                SendUpdateProgress(upgradeSet, item, string.Format("{0} {1}", Strings.Upgrading, item.GetName()));

                // A second cancel check right before the work starts, after the "upgrading"
                // message has been sent.
                if (IsCancelling())
                {
                    CancelUpgradeSet(item, upgradeSet);
                }
                else
                {
                    item.Result = UpdateResult.UpgradeStarted;
                    item.TimeStart = DateTime.Now;
                    item.Progress = UpdateProgress.Progress_Started;
                    upgradeSet.CurrentItemKey = item.Index;
                    upgradeSet.SaveToFile();

                    string dest = Path.GetDirectoryName(item.Release.FullPath);
                    ProcessComponentManifest(item, upgradeSet, dest);

                    // Self-update items keep TimeEnd unset here. UpdatingSelfComplete sets it once
                    // the reinstall has happened.
                    if (!item.IsUpdatingSelf)
                    {
                        item.TimeEnd = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                item.ResultString = string.Format("Exception during upgrade: [{0}] while processing {1}",
                    ex.Message,
                    item.Release.FullPath);
                item.Result = UpdateResult.UpgradeFailed;
                Log.Except("Exception during upgrade: {0}", ex.Message);
            }
            finally
            {
                // Runs on every path that reaches the try: the set is saved, and the working
                // directory changed by ExtractUpgradePackage is set back to the set folder.
                upgradeSet.SaveToFile();

                string folder = upgradeSet.GetFolder();
                if (Directory.Exists(folder))
                {
                    Directory.SetCurrentDirectory(folder);
                }
            }

            Log.Info(string.Format("PerformUpgradeSetItem end ComponentItem:[{0}] Index:[{1}] Result:{2} / {3} Complete:{4}",
                item.GetName(),
                item.Index,
                item.Result,
                item.ResultString,
                item.Complete));
        }

        public static ComponentRelease LoadBundleXmlInDir(string dest)
        {
            string xmlFilename = GetBundleManifestFilename(dest);
            if (string.IsNullOrEmpty(xmlFilename) || !System.IO.File.Exists(xmlFilename))
            {
                Log.Warning("LoadBundleFile: No manifest file found in bundle {0}.", dest);
                return null;
            }

            return LoadBundleXml(xmlFilename);
        }

        /// <summary>
        /// An empty folder name gives null. A package that contains Identity.xml is treated as the
        /// identity package: its identity is copied into the set and no item is returned, even if a
        /// component manifest is also present. That check applies only when a set is supplied.
        /// </summary>
        public static UpgradeSetItem LoadComponentXmlInDir(string dest, UpgradeSet upgradeSet)
        {
            if (string.IsNullOrEmpty(dest))
            {
                Log.Warning("LoadComponentXmlInDir: dest folder is empty.", dest);
                return null;
            }

            if (upgradeSet != null && System.IO.File.Exists(Path.Combine(dest, "Identity.xml")))
            {
                upgradeSet.CopyIdentityXML(dest);
                return null; // identity doesn't count as a content item to process
            }

            string xmlFilename = GetComponentManifestFilename(dest);
            if (string.IsNullOrEmpty(xmlFilename) || !System.IO.File.Exists(xmlFilename))
            {
                Log.Warning("LoadComponentXmlInDir: No manifest file found in component package {0}.", dest);
                return null;
            }

            return LoadComponentXml(xmlFilename);
        }

        /// <summary>
        /// The item's ordering index comes from the first file in manifest order that has a nonzero
        /// Index, and it overrides the release's own Index. For example, file indices 0, 30, 10
        /// give 30. When no file has one, the release Index is kept, and 0 sends the item to the
        /// unindexed keys.
        /// </summary>
        public static UpgradeSetItem LoadComponentXml(string xmlFilename)
        {
            ComponentRelease release = ComponentRelease.MakeFromFile(xmlFilename);
            if (release == null)
            {
                Log.Warning("LoadBundleFile: Could not parse component manifest {0}.", xmlFilename);
                return null;
            }

            foreach(var file in release.Files)
            {
                if (file.Index != 0)
                {
                    release.Index = file.Index;
                    break;
                }
            }

            UpgradeSetItem retVal = new UpgradeSetItem();
            retVal.Release = release;
            retVal.Index = release.Index;
            Log.Debug("release:{0} Index:{1} to item", release.Name, release.Index);

            return retVal;
        }


        /// <summary>
        /// Bundle and component manifests are told apart only by their text. Both contain
        /// &lt;Release&gt;, &lt;Version&gt; and &lt;Files&gt;, but a bundle has no &lt;FileName&gt;
        /// while a component manifest does. Tags match case-sensitively, and the first matching
        /// file in Directory.GetFiles order wins. Unreadable files are logged and skipped.
        /// </summary>
        static string GetBundleManifestFilename(string dest)
        {
            string[] files = Directory.GetFiles(dest, "*.xml");

            foreach (var file in files)
            {
                try
                {
                    string text = System.IO.File.ReadAllText(file);
                    if (!string.IsNullOrEmpty(text) &&
                        text.Contains("<Release>") &&
                        text.Contains("<Version>") &&
                        text.Contains("<Files>") &&
                        !text.Contains("<FileName>"))
                    {
                        return file;
                    }
                }
                catch (System.SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }

            return null;
        }


        /// <summary>
        /// The component counterpart of the bundle check, requiring &lt;FileName&gt;. A folder
        /// holding both kinds of manifest therefore returns a different file from each method.
        /// </summary>
        static string GetComponentManifestFilename(string dest)
        {
            string[] files = Directory.GetFiles(dest, "*.xml");

            foreach (var file in files)
            {
                try
                {
                    string text = System.IO.File.ReadAllText(file);
                    if (!string.IsNullOrEmpty(text) &&
                        text.Contains("<Release>") &&
                        text.Contains("<Version>") &&
                        text.Contains("<Files>") &&
                        text.Contains("<FileName>"))
                    {
                        return file;
                    }
                }
                catch (System.SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }

            return null;
        }




        private static UpgradeSet BuildUpgradeSet(string path)
        {
            SendUpdateProgress(null, null, string.Format("{0} : {1}", Strings.BuildingUpgradeSet, path));
            string[] fileEntries = null;
            // A folder contributes only its top-level .zip files. A single file must end in .zip,
            // in any case. A folder with no zips gives an empty array, not null, so the caller
            // receives an empty set. Any other path is reported as failed here and gives null.
            if (Directory.Exists(path))
            {
                // path is directory
                fileEntries = Directory.GetFiles(path, "*.zip");
                int numfiles = fileEntries != null ? fileEntries.Length : 0;
                SendUpdateProgress(null, null, string.Format("Path {0} is directory with {1} zip files...", path, numfiles));
            }
            else if (System.IO.File.Exists(path) && Path.GetExtension(path).ToLower() == ".zip")
            {
                // path is actually a file
                fileEntries = new string[] { path };
                SendUpdateProgress(null, null, string.Format("Path {0} is individual component file...", path));
            }

            if (fileEntries != null)
            {
                return BuildUpgradeSet(fileEntries);
            }
            else
            {
                SendFailed(string.Format("Path {0} contained no component zip files.", path));
                return null;
            }
        }

        /// <summary>
        /// Creates a new set stamped with the current time and copies each existing zip into the
        /// folder of the set file, where it is processed like a downloaded component. Missing
        /// entries are skipped. A SystemException discards the whole set and returns null.
        /// </summary>
        private static UpgradeSet BuildUpgradeSet(string[] fileEntries)
        {
            UpgradeSet retVal = new UpgradeSet(DateTime.Now);
            string newArcPath = retVal.GetFullPath();

            try
            {
                foreach (string arc in fileEntries)
                {
                    if (System.IO.File.Exists(arc))
                    {
                        string filename = Path.GetFileName(arc);
                        string dest = Path.GetDirectoryName(newArcPath);
                        string newfilename = Path.Combine(dest, filename);
                        // Working on copies in the set folder means extraction and later cleanup
                        // of the set folder never touch the caller's source folder.
                        ComponentUpgradeBase.CopyFile (arc, newfilename, true);
                        UpgradeSetItem item = ProcessComponentZip(newfilename, retVal);
                        if (item != null)
                        {
                            retVal.Items.Add(item);
                        }
                    }
                }
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
                return null;
            }

            return retVal;
        }

        /// <summary>
        /// The order matters here. StartedSelfUpdate and the pending result are saved to the set
        /// file before the batch runs, because the batch uninstalls this service. The run that
        /// starts after the reinstall then finds StartedSelfUpdate, and UpdatingSelfComplete closes
        /// the item. The batch is launched without waiting, so this returns right away.
        /// </summary>
        public static void ProcessSelfUpdate(UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            item.Complete = false;
            item.StartedSelfUpdate = true;
            upgradeSet.IsUpdatingSelf = true;
            upgradeSet.Result = UpdateResult.UpgradeSelfRestartPending;
            upgradeSet.ResultString = string.Format("Software Update Upgrading Self");
            upgradeSet.SaveToFile();

            ExecuteSelfScript(item, upgradeSet);
            SendUpdateProgress(upgradeSet, item, upgradeSet.ResultString);
        }

        /// <summary>
        /// Finishes a set that was neither cancelled nor failed. It records the post-update script
        /// path and the pending identity copy, applies the registry reboot overrides, and picks one
        /// of three outcomes: complete with reboot pending, installing with reboot pending, or
        /// complete. Only a full completion applies the identity, clears the stored set path, marks
        /// the set Complete, releases the running flag and deletes the set folder; the other two
        /// outcomes save the set file.
        /// </summary>
        public static void CompleteUpgradeSet(UpgradeSet upgradeSet)
        {
            // A cancelled run stops here after resetting the state to None, so the next run starts
            // clean. The set keeps its Cancelled result and its stored path.
            if (IsCancelling())
            {
                ResetCancelState();
                return;
            }

            if (upgradeSet == null)
            {
                SendFailed(string.Format("CompleteUpgradeSet: Upgrade set is empty. Upgrade aborted."));
                return;
            }

            // A failed set skips everything below. StartUpgradeSet has already released the flag
            // and sent the failure.
            if (upgradeSet.Result != UpdateResult.UpgradeSetFailed)
            {
                string dest = upgradeSet.GetFolder();
                string postUpdatePath = Path.Combine(dest, postUpdateBat);
                SavePostUpdatePath(postUpdatePath);

                // The identity copy is stored in SystemProperties rather than done now, so it can
                // be applied later by ProcessIdentityCommand, which runs below only on full
                // completion.
                string currentIdentityPath = SystemProperties.GetIdentityFilePath();
                SaveIdentityCopyCommand(upgradeSet.IdentityPath, currentIdentityPath, upgradeSet.Version);

                // force reboot in both directions:
                if (Registry.GetBool("Debug", "RequiresReboot", false))
                {
                    // Debug values under the registry let the reboot branches be forced. Each
                    // defaults to false when absent.
                    upgradeSet.RequiresReboot = true;
                }
                if (Registry.GetBool("Debug", "UninstallRequiresReboot", false))
                {
                    upgradeSet.UninstallRequiresReboot = true;
                }
                if (Registry.GetBool("Debug", "UpgradeSetCompleteRebootPending", false))
                {
                    upgradeSet.Result = UpdateResult.UpgradeSetCompleteRebootPending;
                }

                // The result checked here can only be the complete-with-reboot value when a
                // handler or the debug override set it. Otherwise any reboot flag on the set turns
                // the result into installing-with-reboot-pending.
                if (upgradeSet.Result == UpdateResult.UpgradeSetCompleteRebootPending)
                {
                    upgradeSet.ResultString = string.Format("Version:{0} upgrade set complete. Reboot required.", upgradeSet.Version);
                }
                else if (upgradeSet.RequiresReboot || upgradeSet.UninstallRequiresReboot)
                {
                    upgradeSet.Result = UpdateResult.UpgradeSetInstallingRebootPending;
                    upgradeSet.ResultString = string.Format("Version:{0} upgrade requires reboot.", upgradeSet.Version);
                }
                else
                {
                    upgradeSet.Result = UpdateResult.UpgradeSetComplete;
                    upgradeSet.ResultString = string.Format("Version:{0} upgrade set complete.", upgradeSet.Version);

                    // Applies the deferred identity copy and runs the post-update script recorded
                    // just above, unless the alert state is waiting for a reboot.
                    ProcessIdentityCommand();

                    SystemProperties.SetCurrentUpdateSetPath(string.Empty);
                    SystemProperties.SetLastUpdateTime();
                    upgradeSet.Complete = true;

                    ClearUpdateRunning();
                }

                SendUpdateProgress(upgradeSet, null, upgradeSet.ResultString);

                // A completed set's folder, packages and logs included, is removed. An unfinished
                // set is saved so that ResumeUpdate can reload it from the stored path.
                if (upgradeSet.Complete)
                {
                    upgradeSet.DeleteFolder();
                }
                else
                {
                    upgradeSet.SaveToFile();
                }

                // Only automatic runs reboot the machine themselves when a reboot is pending.
                // Manual runs stop at the reboot-pending result and leave the reboot to the user.
                if (upgradeSet.Auto)
                {
                    if (upgradeSet.Result == UpdateResult.UpgradeSetCompleteRebootPending ||
                        upgradeSet.Result == UpdateResult.UpgradeSetInstallingRebootPending)
                    {
                        // This is an automatic upgrade; if reboot is required execute it here
                        SendUpdateProgress(upgradeSet, null, "*** AUTOMATIC UPGRADE - INITIATING REBOOT ***");
                        Log.Warning("*** AUTOMATIC UPGRADE - INITIATING REBOOT: CompleteUpgradeSet ***");
                        NativeMethods.Reboot(30);
                    }
                }
            }

        }


        /// <summary>
        /// Runs the batch file written by ProcessComponentMsiFile from its own folder, without
        /// waiting and without capturing output. Nothing runs when no batch name was recorded.
        /// </summary>
        private static void ExecuteSelfScript(UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            if (!string.IsNullOrEmpty(upgradeSet.UpdateBatchFilename))
            {
                string folder = Path.GetDirectoryName(upgradeSet.UpdateBatchFilename);
                ExecuteCommand(upgradeSet.UpdateBatchFilename, null, null, folder, false, item);
            }
        }

        /// <summary>
        /// Installs one component's files. Progress stored on the item has two stages. Before the
        /// manifest stage, PreUpdate.bat runs once and Progress moves to ManifestInProgress; files
        /// are then installed in key order. On re-entry in that stage the pre-script is not run
        /// again, and the file loop starts again from its first file.
        /// </summary>
        private static void ProcessComponentManifest(UpgradeSetItem item, UpgradeSet upgradeSet, string dest)
        {
            Log.Debug("ProcessComponentManifest: starting.");
            // This lookup is case-insensitive and looser than the bundle and component checks. It
            // only has to confirm that a manifest is present; the file list itself comes from
            // item.Release.
            string xmlFilename = GetManifestFilename(dest);

            if (!string.IsNullOrEmpty(xmlFilename) && System.IO.File.Exists(xmlFilename))
            {
                var orderedFileList = MakeOrderedFileList(item.Release);
                int i = 0;
                Log.Info("ProcessComponentManifest: Beginning at: {0}", item.Progress);
                item.ProgressCount = orderedFileList.Count;

                // Relies on UpdateProgress values being ordered, so that every stage before
                // ManifestInProgress compares lower.
                if (item.Progress < UpdateProgress.Progress_ManifestInProgress)
                {
                    string preScript = dest + "\\" + preUpdateBat;

                    if (System.IO.File.Exists(preScript))
                    {
                        ExecuteScript(preScript);
                    }
                    item.Progress = UpdateProgress.Progress_ManifestInProgress;
                }

                // Checked apart from the block above so that a fresh item, just moved to
                // ManifestInProgress, goes straight into the file loop.
                if (item.Progress == UpdateProgress.Progress_ManifestInProgress)
                {
                    foreach (var file in orderedFileList.Values)
                    {
                        //need to check after each iteration to see if we cancelled
                        if (IsCancelling())
                        {
                            CancelUpgradeSet(item, upgradeSet);
                            break;
                        }

                        SendUpdateProgress(upgradeSet, item, string.Format("{0} : {1}", Strings.Installing, file.FileName));
                        try
                        {
                            // RequiresReboot is cleared for each file, so each handler reports
                            // only its own reboot need. ProcessComponentMsiFile copies that need
                            // to the set before the next file clears it.
                            item.RequiresReboot = false;
                            item.ProgressIndex = i;

                            string filename = file.FileName;
                            string fullpath = Path.Combine(dest, filename);
                            if (System.IO.File.Exists(fullpath))
                            {
                                // The .msi suffix check is case-sensitive. MSI files take the
                                // msiexec path. Other files are run only when the manifest names
                                // an install or uninstall command for them, and are otherwise just
                                // copied when a Dir is given.
                                if (fullpath.EndsWith(msiExt))
                                {
                                    // A false result stops the rest of this component's files.
                                    // StartUpgradeSet then decides from the item and set results
                                    // whether the whole set fails.
                                    if (!ProcessComponentMsiFile(fullpath, filename, file.UpgradeCode, dest, item, upgradeSet))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    if (!String.IsNullOrEmpty(file.InstallFileName) || 
                                        !String.IsNullOrEmpty(file.UninstallFileName))
                                    {
                                        if (!ProcessInstallFile(file, dest, item, upgradeSet))
                                        {
                                            break;
                                        }
                                    }
                                }

                                // The copy to Dir runs after any install step and applies to MSI
                                // and plain files alike. ProcessCopyToDir expands the [productdir]
                                // placeholder.
                                if (!String.IsNullOrEmpty(file.Dir))
                                {
                                    ProcessCopyToDir(file.Dir, fullpath, filename);
                                }
                            }
                            else
                            {
                                Log.Info(String.Format("File does not exist {0} skipping...", fullpath));
                            }

                            // Set even when the file was missing and skipped, since it records the
                            // last file key the loop got through.
                            item.CompletedItemKey = file.Index;
                        }
                        catch (SystemException ex)
                        {
                            Log.Except(ex.Message);
                        }

                        // With 3 files, Progress becomes ManifestCompleted after the third pass. A
                        // break or cancel at the second file leaves it at ManifestInProgress.
                        if (++i >= item.ProgressCount)
                        {
                            item.Progress = UpdateProgress.Progress_ManifestCompleted;
                        }
                    }
                }
            }
            else
            {
                // No manifest means UpgradeFailed, which StartUpgradeSet maps to a failed set and
                // a stopped loop.
                item.Result = UpdateResult.UpgradeFailed;
                item.Progress = UpdateProgress.Progress_Failed;
                SendUpdateProgress(upgradeSet, item, "No manifest found");
            }

            Log.Debug("ProcessComponentManifest: end.");
        }

        /// <summary>
        /// Handles one MSI according to its product info. If the product is installed with the same
        /// version and overwrite is off, the item is marked complete. If it is this service's own
        /// product, the self-update batch is written. If it is installed otherwise, the old product
        /// is uninstalled first. If it is not installed, the uninstall step counts as done. The
        /// install step below runs only when UninstallComplete is true and no uninstall reboot is
        /// pending.
        /// </summary>
        private static bool ProcessComponentMsiFile(string fullpath, string filename, string upgradecode, string dest, UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            bool success = true;
            if (item == null)
            {
                return false;
            }

            if (upgradeSet == null)
            {
                return false;
            }

            // The self-update path appends to this list, so a set without it cannot take that
            // path.
            if (upgradeSet.UpdateBatchCommands == null)
            {
                return false;
            }

            ProductInfo proddata = ComponentUpgradeBase.GetProductInfo(fullpath);

            if (proddata != null)
            {
                if (proddata.isInstalled)
                {
                    Log.Debug("ProcessComponentMsiFile: Path = {0}, Overwrite = {1}", fullpath, upgradeSet.Overwrite);

                    // Version identity is exact string equality of the package version and the
                    // installed version.
                    if (!upgradeSet.Overwrite &&
                        proddata.productVersion == proddata.installedProductVersion)
                    {
                        item.Result = UpdateResult.ComponentVersionExists;
                        SendUpdateProgress(upgradeSet, item, string.Format("Skipping Identical Version : {0} - {1}",
                            proddata.productVersion, filename));

                        item.Complete = true;
                    }
                    else if (upgradecode.ToLower() == selfUpgradeCode.ToLower())
                    {
                        // The batch does a silent uninstall of the installed product with log
                        // wdun_<name>.log, waits 15 seconds for the service process to end, then
                        // does a silent install of the new MSI with <name>.log next to it. For
                        // "Update Svc.msi" the logs are wdun_Update_Svc.log and Update_Svc.log.
                        item.IsUpdatingSelf = true;
                        string uninstalllog = Path.GetFileNameWithoutExtension(filename) + logExt;
                        uninstalllog = Path.Combine(dest, uninstPref + uninstalllog.Replace(" ", "_"));
                        upgradeSet.UpdateBatchCommands.Add(string.Format
                            ("Start /wait msiexec.exe /qn /x {0} /norestart /lv \"{1}\"",
                            proddata.installedProductCode, uninstalllog));

                        // The batch runs after this service is gone, so it waits a fixed 15
                        // seconds rather than on a process.
                        upgradeSet.UpdateBatchCommands.Add("Choice /t 15 /d y /m  \"Waiting 15 seconds for Update Service to terminate...\"");

                        string log = Path.GetFileNameWithoutExtension(fullpath) + logExt;
                        log = Path.Combine(Path.GetDirectoryName(fullpath), log.Replace(" ", "_"));
                        upgradeSet.UpdateBatchCommands.Add(string.Format
                            ("Start /wait msiexec.exe /qn /i \"{0}\" /norestart /lv \"{1}\"", fullpath, log));

                        upgradeSet.UpdateBatchFilename = Path.Combine(dest, "UpdateUpdater.bat");

                        CreateBatchFile(upgradeSet.UpdateBatchFilename, upgradeSet.UpdateBatchCommands);

                        string msg = string.Format("Updating self : Version {0} -> {1} - {2}; overwrite:{3}",
                            proddata.installedProductVersion, proddata.productVersion, filename, upgradeSet.Overwrite);

                        // A result outside StartUpgradeSet's failure list, so the loop goes on to
                        // its IsUpdatingSelf branch and starts the batch.
                        item.Result = UpdateResult.ComponentVersionExists;
                        SendUpdateProgress(upgradeSet, item, msg);
                    }
                    else
                    {
                        string msg = string.Format("Updating : Version {0} -> {1} - {2}; overwrite:{3}",
                            proddata.installedProductVersion, proddata.productVersion, filename, upgradeSet.Overwrite);
                        item.Result = UpdateResult.ComponentVersionRemovingPrevious;
                        SendUpdateProgress(upgradeSet, item, msg);

                        // An aborted uninstall fails the whole set. A successful uninstall that
                        // needs a reboot marks the set for a reboot and leaves the item
                        // incomplete. Because UninstallRequiresReboot stays true, the install step
                        // below is skipped until a run after the reboot.
                        StartUninstaller(proddata.installedProductCode, filename, dest, item, upgradeSet);
                        if (item.Result == UpdateResult.UninstallingExistingComponentAborted)
                        {
                            upgradeSet.Result = UpdateResult.UpgradeSetFailed;
                            success = false;
                        }
                        else if (item.UninstallRequiresReboot && item.UninstallComplete)
                        {
                            upgradeSet.UninstallRequiresReboot = true;
                            upgradeSet.RequiresReboot = true;
                            item.Complete = false;
                        }
                    }
                }
                else if (item.UninstallRequiresReboot && upgradeSet.SystemHasRebooted)
                {
                    // Resume case: the old product is gone and the machine has rebooted, so the
                    // pending uninstall reboot is dropped. The install below then relies on
                    // UninstallComplete saved by the earlier run.
                    item.UninstallRequiresReboot = false; // we rebooted, so we can take this off our checklist
                    Log.Info("Product {0} uninstall required reboot completed.  Name:{1}, Version:{2}", fullpath, proddata.productName, proddata.productVersion);
                }
                else
                {
                    // The product is not installed here, so the uninstall step counts as done and
                    // the install below runs.
                    Log.Info("Product {0} not previously installed.  Name:{1}, Version:{2}", fullpath, proddata.productName, proddata.productVersion);
                    item.UninstallComplete = true;
                    item.UninstallRequiresReboot = false;
                }
            }
            else
            {
                Log.Warning("Cannot get product info for {0}", fullpath);
            }

            // Gate for a fresh install. An uninstall that failed, or one still waiting for its
            // reboot, keeps the new MSI from being installed over the old product.
            if (item.UninstallComplete && !item.UninstallRequiresReboot)
            {
                // Start installer for current component
                if (!StartInstaller(fullpath, item, upgradeSet))
                {
                    item.Result = UpdateResult.UpgradeFailed;
                    item.ResultString = "Error Installing " + fullpath + " installation aborted.";
                    success = false;
                    SendUpdateProgress(upgradeSet, item, item.ResultString);
                }
            }

            // A reboot needed by StartInstaller is passed up to the set, so CompleteUpgradeSet
            // ends in a reboot-pending result.
            if (item.RequiresReboot)
            {
                upgradeSet.RequiresReboot = true;
            }

            upgradeSet.SaveToFile();
            return success;
        }

        /// <summary>
        /// Runs the manifest's uninstall command, if any, then its install command, if any. In each
        /// command's arguments "%file%" is replaced by the package's full path; for example install
        /// args "/s %file%" become "/s &lt;dest&gt;\tool.exe". The install is skipped when the
        /// uninstall fails. When the install succeeds and RebootAfterInstall is set, the item is
        /// marked as needing a reboot.
        /// </summary>
        private static bool ProcessInstallFile(File f, string dest, UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            bool success = true;
            bool UninstallSuccess = true;
            bool InstallSuccess = true;
            string strMsg = "";

            string fullpath = Path.Combine(dest, f.FileName);
            // check to see if this version is already installed, in which case we need to uninstall existing
            if (!string.IsNullOrEmpty(f.UninstallFileName))
            {
                // ok, we already have this product installed - the first step is to uninstall it
                item.Result = UpdateResult.ComponentVersionRemovingPrevious;

                SendUpdateProgress(upgradeSet, item, "Uninstalling " + fullpath);
                // Both commands run in dest and wait for exit, capturing standard output to the
                // manifest's log file when one is named.
                string arg = f.UninstallArgs.Replace("%file%", fullpath);
                UninstallSuccess = ExecuteCommand(f.UninstallFileName, arg, f.UninstallLog, dest, true, item);
                if (UninstallSuccess)
                {
                    strMsg = "Uninstalling " + f.FileName + " complete.";
                }
                else
                {
                    strMsg = "Uninstalling " + f.FileName + " failed.  " + item.ResultString;
                    item.Result = UpdateResult.UpgradeFailed;
                    success = false;
                }
                SendUpdateProgress(upgradeSet, item, strMsg);
            }


            if (UninstallSuccess && !string.IsNullOrEmpty(f.InstallFileName))
            {
                // Start installer for current component
                item.Result = UpdateResult.InstallingComponentStarted;
                SendUpdateProgress(upgradeSet, item, "Installing " + f.FileName);

                string arg = f.InstallArgs.Replace("%file%", fullpath);
                InstallSuccess = ExecuteCommand(f.InstallFileName, arg, f.InstallLog, dest, true, item);
                if (!InstallSuccess)
                {
                    item.Result = UpdateResult.UpgradeFailed;
                    item.ResultString = string.Format("Error installing {0}. [installfilename:{1} args:{2} dest:{3}]", fullpath, f.InstallFileName, arg, dest);
                    SendUpdateProgress(upgradeSet, item, item.ResultString);
                    success = false;
                    SendUpdateProgress(upgradeSet, item, item.ResultString);
                }
                else
                {
                    if (f.RebootAfterInstall)
                    {
                        item.RequiresReboot = true;
                    }
                    item.ResultString = "Successfully Installed " + fullpath;
                    SendUpdateProgress(upgradeSet, item, item.ResultString);
                }
            }

            return success;
        }

        /// <summary>
        /// Starts a command hidden and without the shell, in dest when that folder exists. With
        /// wait, exit code 0 is success, 1641 and 3010 are success with the reboot flag set, and
        /// anything else fails with InstallingComponentAborted. Without wait, true is returned
        /// right after launch. It returns false when comp is null, the start fails or writing the
        /// log fails.
        /// </summary>
        private static bool ExecuteCommand(string filename, string args, string logfile, string dest, bool wait, UpgradeSetItem comp)
        {
            if (comp == null)
            {
                return false;
            }

            bool ret = true; // true means success
            try
            {
                ProcessStartInfo start = new ProcessStartInfo();
                start.UseShellExecute = false;
                start.FileName = filename;
                start.WindowStyle = ProcessWindowStyle.Hidden;
                if (args != null)
                {
                    start.Arguments = args;
                }

                if (dest != null && Directory.Exists(dest))
                {
                    start.WorkingDirectory = dest;
                }

                // With a log file, standard output is redirected and read to its end before any
                // wait. That read blocks until the process closes its output, so no output is
                // lost.
                if (logfile != null)
                {
                    start.RedirectStandardOutput = true;
                }

                Log.Info("Executing {0} in {1}...", filename, dest);
                // Disposing the Process object at the end of the using does not stop the launched
                // program, so the no-wait self-update batch keeps running after this returns.
                using (Process exeProcess = Process.Start(start))
                {
                    // Write the log of the std output stream
                    try
                    {
                        if (logfile != null)
                        {
                            using (StreamWriter writer = new StreamWriter(logfile))
                            {
                                writer.Write(exeProcess.StandardOutput.ReadToEnd());
                            }
                        }
                    }
                    catch (System.SystemException e)
                    {
                        comp.ResultString = filename + " Fatal error during installation, installation failed. " + e.Message;
                        comp.Result = UpdateResult.InstallingComponentAborted;
                        Log.Except(e.Message);
                        ret = false;
                    }

                    if (ret == true)
                    {
                        if (wait)
                        {
                            exeProcess.WaitForExit();
                            switch(exeProcess.ExitCode)
                            {
                                case 0:
                                    comp.ResultString = filename;
                                    comp.Result = UpdateResult.InstallingComponentComplete;
                                    break;
                                case 1641:
                                case 3010:
                                    comp.ResultString = filename + " reboot required.";
                                    comp.RequiresReboot = true;
                                    comp.Result = UpdateResult.InstallingComponentComplete;
                                    break;
                                default:
                                    comp.ResultString = filename + " Fatal error during installation, installation failed.";
                                    comp.Result = UpdateResult.InstallingComponentAborted;
                                    Log.Warning(string.Format("Installation failed. filename:{0} error:{1}", filename, exeProcess.ExitCode));
                                    ret = false;
                                    break;
                            }
                        }
                    }
                }
            }
            catch (System.SystemException e)
            {
                Log.Except(e.Message);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Runs the pre-uninstall companion script, then a silent msiexec removal of the installed
        /// product code with a verbose log in dest. A nonzero exit from the pre-uninstall script
        /// aborts before any removal. The post-uninstall script runs only after a clean uninstall
        /// that needs no reboot. The return value is UninstallComplete.
        /// </summary>
        private static bool StartUninstaller(string productcode, string filename, string dest, UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            item.UninstallComplete = true;
            string productCodeAndFilename = productcode + " - " + filename;
            // The path of the new MSI is used only to find companion scripts named after it, such
            // as dest\App.msi giving dest\App_PreUninstall.bat. The old product is removed by its
            // product code.
            string path = dest + "\\" + filename;
            int result = ExecuteCompanionScript(path, preUninstBatSuf);
            if (result != 0)
            {
                item.Result = UpdateResult.UninstallingExistingComponentAborted;
                item.ResultString = string.Format("Pre-Uninstallation script {0} failed. error:{1}", path.Replace(msiExt, preUninstBatSuf), result);
                Log.Warning(item.ResultString);
                item.UninstallComplete = false;
            }
            else
            {
                try
                {
                    using (Process exeProcess = new Process())
                    {
                        string uninstalllog = Path.GetFileNameWithoutExtension(filename) + logExt;
                        // Save log files in dest folder
                        uninstalllog = Path.Combine(dest, uninstPref + uninstalllog.Replace(" ", "_"));
                        SendUpdateProgress(upgradeSet, item, string.Format("Uninstalling {0}", filename));
                        ProcessStartInfo start = new ProcessStartInfo();
                        start.FileName = "msiexec.exe";
                        start.Arguments = "/qn /x " + productcode + " /norestart /lv \"" + uninstalllog + "\"";
                        start.WindowStyle = ProcessWindowStyle.Hidden;
                        exeProcess.StartInfo = start;

                        exeProcess.Start();
                        exeProcess.WaitForExit();
                        switch (exeProcess.ExitCode)
                        {
                            case 0:
                                item.UninstallComplete = true;
                                item.ResultString = string.Format("Uninstalling {0} successful", filename);
                                // An exit code of 0 can still require a reboot. The verbose log is
                                // searched for a marker, and a hit turns the result into
                                // complete-requires-reboot.
                                item.UninstallRequiresReboot = CheckUninstallLogForReboot(uninstalllog);

                                if (item.UninstallRequiresReboot)
                                {
                                    item.Result = UpdateResult.UninstallingExistingComponentCompleteRequiresReboot;
                                }
                                else
                                {
                                    item.Result = UpdateResult.UninstallingExistingComponentComplete;
                                }
                                break;
                            case 3010: // MSIRestartManager
                                item.UninstallComplete = true;
                                item.UninstallRequiresReboot = true;
                                item.ResultString = string.Format("Uninstalling {0} successful; reboot required", filename);
                                item.Result = UpdateResult.UninstallingExistingComponentCompleteRequiresReboot;
                                break;
                            default:
                                item.UninstallComplete = false;
                                item.ResultString = string.Format("Uninstalling {0} failed; error:{1}", productCodeAndFilename, exeProcess.ExitCode);
                                item.Result = UpdateResult.UninstallingExistingComponentAborted;
                                Log.Warning(item.ResultString);
                                break;
                        }
                    }
                }
                catch (System.SystemException e)
                {
                    item.UninstallComplete = false;
                    item.ResultString = string.Format("StartUninstaller id:{0} Exception: {1}", productCodeAndFilename, e.Message);
                    item.Result = UpdateResult.UninstallingExistingComponentAborted;
                }
            }

            // Only a plain successful uninstall runs the post-uninstall script. The
            // reboot-required outcome skips it.
            if (item.Result == UpdateResult.UninstallingExistingComponentComplete)
            {
                result = ExecuteCompanionScript(path, postUninstBatSuf);
                if (result != 0)
                {
                    item.Result = UpdateResult.UninstallingExistingComponentAborted;
                    item.ResultString = string.Format("Post-Uninstallation script {0} failed. error:{1}", path.Replace(msiExt, postUninstBatSuf), result);
                    Log.Warning(item.ResultString);
                    item.UninstallComplete = false;
                }
            }

            SendUpdateProgress(upgradeSet, item, item.ResultString);
            return item.UninstallComplete;
        }

        /// <summary>
        /// Runs the pre-install script, then msiexec with ALLUSERS=1 and /norestart, logging to
        /// &lt;name&gt;.log next to the MSI with spaces turned into underscores, then the
        /// post-install script after a successful install. It returns item.Complete. A nonzero exit
        /// from a script counts as failure.
        /// </summary>
        private static bool StartInstaller(string installerFilePath, UpgradeSetItem item, UpgradeSet upgradeSet)
        {
            item.Complete = false;
            try
            {
                // If there is a Pre-Install.bat script with the same name as the product to be installed, run the batch file
                int result = ExecuteCompanionScript(installerFilePath, preInstBatSuf);
                // A nonzero pre-install script exit aborts before msiexec runs, and the set's
                // state stays as it was before.
                if (result != 0)
                {
                    item.Result = UpdateResult.InstallingComponentAborted;
                    item.ResultString = string.Format("Pre-Installation script for {0} failed. error:{1}", installerFilePath, result);
                    Log.Warning(item.ResultString);
                    item.Complete = false;
                }
                else
                {
                    string dest = Path.GetDirectoryName(installerFilePath);
                    string log = Path.GetFileNameWithoutExtension(installerFilePath) + logExt;
                    string installlog = Path.Combine(dest, log.Replace(" ", "_"));

                    // Update progress
                    item.Result = UpdateResult.InstallingComponentStarted;
                    SendUpdateProgress(upgradeSet, item, string.Format("Installing {0}", Path.GetFileName(installerFilePath)));

                    using (Process exeProcess = new Process())
                    {
                        ProcessStartInfo start = new ProcessStartInfo();
                        start.FileName = "msiexec.exe";
                        start.Arguments = "/qn /i \"" + installerFilePath + "\" /norestart ALLUSERS=1 /lv \"" + installlog + "\"";
                        start.WindowStyle = ProcessWindowStyle.Hidden;
                        exeProcess.StartInfo = start;
                        exeProcess.Start();
                        exeProcess.WaitForExit();
                        // Exit codes 0, 1641 and 3010 complete the item, the last two also setting
                        // RequiresReboot. 1603 fails but leaves Result at
                        // InstallingComponentStarted, and 1620 and any other code abort. Any
                        // failure returns false, and ProcessComponentMsiFile then sets
                        // UpgradeFailed.
                        switch (exeProcess.ExitCode)
                        {
                            case 0:
                                item.Complete = true;
                                item.ResultString = string.Format("Installing {0} complete", Path.GetFileName(installerFilePath));
                                item.Result = UpdateResult.InstallingComponentComplete;
                                break;
                            case 1641:
                                item.Complete = true;
                                item.ResultString = string.Format("Installing {0} complete; Reboot initiated", Path.GetFileName(installerFilePath));
                                item.RequiresReboot = true;
                                item.Result = UpdateResult.InstallingComponentComplete;
                                break;
                            case 3010:
                                item.Complete = true;
                                item.ResultString = string.Format("Installing {0} complete; Reboot required", Path.GetFileName(installerFilePath));
                                item.RequiresReboot = true;
                                item.Result = UpdateResult.InstallingComponentComplete;
                                break;
                            case 1603:
                                item.Complete = false;
                                item.ResultString = string.Format("Installing {0} failed; Install Error: {1}", installerFilePath, exeProcess.ExitCode);
                                Log.Warning(string.Format("Installation failed. filename:{0} error:{1}", installerFilePath, exeProcess.ExitCode));
                                break;
                            case 1620:
                                item.Complete = false;
                                item.ResultString = installerFilePath + " package could not be opened, installation failed.";
                                item.Result = UpdateResult.InstallingComponentAborted;
                                Log.Warning(item.ResultString);
                                break;
                            default:
                                item.Complete = false;
                                item.ResultString = string.Format("Installing {0} failed; Install Error: {1}", installerFilePath, exeProcess.ExitCode);
                                item.Result = UpdateResult.InstallingComponentAborted;
                                Log.Warning(item.ResultString);
                                break;
                        }
                    }

                    // The post-install script runs only after a successful install. A nonzero exit
                    // from it marks the item incomplete, so the call returns false.
                    if (item.Result == UpdateResult.InstallingComponentComplete)
                    {
                        result = ExecuteCompanionScript(installerFilePath, postInstBatSuf);
                        if (result != 0)
                        {
                            item.Result = UpdateResult.UninstallingExistingComponentAborted;
                            item.ResultString = string.Format("Post-Installation script {0} failed. error:{1}", installerFilePath.Replace(msiExt, postInstBatSuf), result);
                            Log.Warning(item.ResultString);
                            item.Complete = false;
                        }
                    }

                    SendUpdateProgress(upgradeSet, item, item.ResultString);
                }
            }
            catch (System.SystemException ex)
            {
                item.Complete = false;
                item.ResultString = installerFilePath + ". " + ex.Message;
                item.Result = UpdateResult.InstallingComponentAborted;
                SendUpdateProgress(upgradeSet, item, item.ResultString);
            }
            return item.Complete;
        }

        /// <summary>
        /// Reads the body in 8 KB chunks and decodes each chunk as ASCII, so any non-ASCII byte
        /// becomes '?'. If a cancel is flagged between chunks, the text read so far is returned.
        /// Any SystemException, including WebRequest's exception for an HTTP error status, gives an
        /// empty string, which callers treat as no response.
        /// </summary>
        private static string GetHttpResponse(string url)
        {
            string ret = "";
            try
            {
                StringBuilder sb = new StringBuilder();
                byte[] buf = new byte[8192];
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream resStream = response.GetResponseStream();
                int count = 0;
                do
                {
                    count = resStream.Read(buf, 0, buf.Length);
                    if (count != 0)
                    {
                        sb.Append(Encoding.ASCII.GetString(buf, 0, count));
                    }
                }
                while (count > 0 && !IsCancelling());
                // Closing returns the connection; unclosed responses use up the host's connections.
                response.Close();
                ret = sb.ToString();
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
                ret = "";
            }
            return ret;
        }
        /// <summary>
        /// Deletes an existing file of that name. If the file still exists, for example because it
        /// is locked, it picks a free name with a two-digit hex counter: C:\d\a.zip becomes
        /// C:\d\a_00.zip, then a_01.zip, up to a_0A.zip and so on. Empty input is returned
        /// unchanged.
        /// </summary>
        private static string CheckFileName(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                return filename;
            }
            string cfn = filename;
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename);
                }
            }
            catch (Exception ex)
            {
                Log.Except(ex.Message);
            }

            try
            {
                string dir = Path.GetDirectoryName(filename);
                string justFilenameWithoutExt = Path.GetFileNameWithoutExtension(filename);
                string ext = Path.GetExtension(filename);
                int i = 0;
                while (System.IO.File.Exists(cfn))
                {
                    cfn = Path.Combine(dir, justFilenameWithoutExt + "_" + (i++).ToString("X2") + ext);
                }
            }
            catch (Exception ex)
            {
                Log.Except(ex.Message);
            }

            return cfn;
        }
        
        /// <summary>
        /// Saves a URL's body into targetDir under the URL's last path segment; for example
        /// .../dl/comp.zip becomes &lt;targetDir&gt;\comp.zip. The body is streamed in 8 KB chunks.
        /// A cancel deletes the partial file. It returns the saved path, or an empty string on
        /// failure or cancel.
        /// </summary>
        private static string GetHttpFile(string url, string targetDir)
        {
            string[] words = url.Split('/');
            string filename = string.Empty;
            int loc = words.GetUpperBound(0);
            if (loc != -1)
            {
                filename = CheckFileName(targetDir + "\\" + words[loc]);
            }

            try
            {
                SendUpdateProgress(null, null, String.Format("Requesting file from URL ({0})", url));
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream resStream = response.GetResponseStream();
                // File.OpenWrite does not truncate an existing file, which is why the name from
                // CheckFileName must be new or freshly deleted.
                using (var fileStream = System.IO.File.OpenWrite(filename))
                {
                    byte[] buf = new byte[8192];
                    int count = 0;
                    while ((count = resStream.Read(buf, 0, buf.Length)) > 0)
                    {
                        if (IsCancelling())
                        {
                            break;
                        }
                        fileStream.Write(buf, 0, count);
                    }
                }
                response.Close();
                if (IsCancelling())
                {
                    if (System.IO.File.Exists(filename))
                    {
                        System.IO.File.Delete(filename);
                    }
                    Log.Info("GetHttpFile: download cancelled for: {0}", filename);
                    filename = string.Empty;
                }
            }
            catch (System.SystemException ex)
            {
                filename = string.Empty;
                Log.Except(ex.Message);
            }

            if (string.IsNullOrEmpty(filename))
            {
                SendUpdateProgress(null, null, String.Format("Requesting file from URL ({0}) failed", url));
            }
            else
            {
                SendUpdateProgress(null, null, String.Format("Requesting file from URL ({0}) stored at {1}", url, filename));
            }

            return filename;
        }

        /// <summary>
        /// Returns the first XML file in the folder whose lowercased text has release, version and
        /// files tags, or null when none matches. Unreadable files are logged and skipped.
        /// </summary>
        private static string GetManifestFilename(string dest)
        {
            string[] files = Directory.GetFiles(dest, "*.xml");
            foreach (var file in files)
            {
                try
                {
                    string text = System.IO.File.ReadAllText(file);
                    if (!string.IsNullOrEmpty(text))
                    {
                        text = text.ToLower();
                        if (text.Contains("<release>") && text.Contains("<version>") && text.Contains("<files>"))
                        {
                            return file;
                        }
                    }
                }
                catch (System.SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }

            return null;
        }

        /// <summary>
        /// Lowercases the target directory, so the [productdir] placeholder matches in any case.
        /// For example, with a target directory of C:\Target, "[ProductDir]\Bin" becomes
        /// "c:\target\bin". No copy is made when the target equals the file's own folder. An
        /// existing file is overwritten, and errors are only logged.
        /// </summary>
        private static void ProcessCopyToDir(string dir, string fullpath, string filename)
        {
            dir = dir.ToLower().Replace("[productdir]", SystemProperties.GetTargetDir().ToLower());
            string fromdir = Path.GetDirectoryName(fullpath).ToLower();
            if (dir.ToLower() != fromdir.ToLower())
            {
                try
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    string copypath = Path.Combine(dir, filename);
                    string msg = string.Format("Copy from {0} to {1}", fullpath, copypath);
                    System.IO.File.Copy(fullpath, copypath, true);
                    SendUpdateProgress(null, null, msg);
                }
                catch (System.SystemException ex)
                {
                    Log.Except(ex.Message);
                }
            }
            else
            {
                Log.Debug("ProcessCopyToDir: skip copy because directories are the same : {0}", dir);
            }

        }

        /// <summary>
        /// Defers the identity change. The new identity file, the current identity path and the new
        /// version are stored in SystemProperties for ProcessIdentityCommand. Nothing is stored
        /// when either path is empty, so an earlier pending copy stays as it was.
        /// </summary>
        private static void SaveIdentityCopyCommand(string identityFilename, string originalIdentityFile, string newVersion)
        {
            if (string.IsNullOrEmpty(identityFilename))
            {
                return;
            }

            if (string.IsNullOrEmpty(originalIdentityFile))
            {
                return;
            }

            SystemProperties.SetNewIdentityFile(identityFilename);
            SystemProperties.SetOldIdentityFile(originalIdentityFile);
            SystemProperties.SetNewVersion(newVersion);
        }

        /// <summary>
        /// Collapses a doubled backslash into one, then stores the path only when the script
        /// exists; otherwise it stores an empty string, so ProcessIdentityCommand has nothing to
        /// run.
        /// </summary>
        private static void SavePostUpdatePath(string postUpdatePath)
        {
            postUpdatePath = postUpdatePath.Replace("\\\\", "\\");
            if (!System.IO.File.Exists(postUpdatePath))
            {
                postUpdatePath = "";
            }
            SystemProperties.SetPostUpdatePath(postUpdatePath);
        }

        /// <summary>
        /// Rewrites the whole file from the command list, one command per line. A failure is only
        /// logged, and ExecuteSelfScript then starts whatever file, if any, exists under that name.
        /// </summary>
        private static void CreateBatchFile(string filename, List<string> updateBatchCommands)
        {
            try
            {
                //first setup a batch file to run after the updater has completed...

                //overwrite a previous batch file that didn't get cleaned up...
                if (System.IO.File.Exists(filename))
                {
                    System.IO.File.Delete(filename); //clean up
                }

                //write the bundle commands to the batch file...
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    foreach (string command in updateBatchCommands)
                    {
                        sw.WriteLine(command);
                    }
                }
                Log.Info("CreateBatchFile: created update batch file: {0}, {1} lines, Exists = {2}.", filename, updateBatchCommands.Count, System.IO.File.Exists(filename));
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        /// <summary>
        /// Applies the deferred identity change. The new identity file is copied over the current
        /// one, the software version is set, the stored names are cleared and the identity is
        /// reloaded, and then the stored post-update script is run and cleared. It returns false
        /// only when a path is missing, the source file is absent or the outer try catches a
        /// SystemException.
        /// </summary>
        public static bool ProcessIdentityCommand()
        {
            // While the alert state shows a wait for a reboot, the whole step is skipped and
            // reported as success, leaving the stored copy and script for a later call.
            if (UpdateAlertManager.GetState() == UpdateAlertType.WDUpdateWaitingForReboot)
            {
                return true;
            }
            bool success = true;
            try
            {
                string srcIFile = SystemProperties.GetNewIdentityFile();
                string tgtIFile = SystemProperties.GetOldIdentityFile();
                string newver = SystemProperties.GetNewVersion();

                if (string.IsNullOrEmpty(srcIFile) || string.IsNullOrEmpty(tgtIFile))
                {
                    Log.Debug("ProcessIdentityCommand: no src[{0}] or target[{1}] identity file specified.", srcIFile, tgtIFile);
                    success = false;
                }
                else if (!System.IO.File.Exists(srcIFile))
                {
                    Log.Warning("ProcessIdentityCommand: identity file {0} does not exist.", srcIFile);
                    success = false;
                }
                else
                {
                    try
                    {
                        // If this copy throws, the version and the stored names stay unchanged, so
                        // a later call tries the same copy again. The post-update script below
                        // still runs.
                        System.IO.File.Copy(srcIFile, tgtIFile, true);
                        SendUpdateProgress(null, null, string.Format("Copied identity file {0} to {1}.", srcIFile, tgtIFile));
                        SystemProperties.SetSoftwareVersion(newver);
                        SystemProperties.SetNewIdentityFile(string.Empty);
                        SystemProperties.SetOldIdentityFile(string.Empty);
                        SystemProperties.LoadProductIdentity();
                    }
                    catch (Exception ex)
                    {
                        Log.Info("ProcessIdentityCommand: exception copying identity file {0}.", ex.Message);
                    }

                    try
                    {
                        // The stored path is cleared only after the script ran. A missing script
                        // leaves it stored but is never run.
                        string postUpdateScript = SystemProperties.GetPostUpdatePath();
                        if (!string.IsNullOrEmpty(postUpdateScript) && System.IO.File.Exists(postUpdateScript))
                        {
                            Log.Info("ProcessIdentityCommand: calling ExecuteScript on postUpdateScript {0} ...", postUpdateScript);
                            ExecuteScript(postUpdateScript);
                            SystemProperties.SetPostUpdatePath("");
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Info("ProcessIdentityCommand: exception calling LoadProductIdentity {0}.", ex.Message);
                    }
                }
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Looks for &lt;package name without extension&gt;&lt;suffix&gt; beside the file; for
        /// example C:\p\App.msi with _PreInstall.bat gives C:\p\App_PreInstall.bat. A missing
        /// package or script counts as success and returns 0. Otherwise the script runs hidden,
        /// without the shell, and its exit code is returned after it ends.
        /// </summary>
        private static int ExecuteCompanionScript(string fullpath, string batSuffix)
        {
            if (!System.IO.File.Exists(fullpath))
            {
                return 0;
            }

            string dest = Path.GetDirectoryName(fullpath);
            string script = Path.GetFileNameWithoutExtension(fullpath) + batSuffix;
            string path = Path.Combine(dest, script);
            if (!System.IO.File.Exists(path))
            {
                return 0;
            }

            int retVal = 0;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(path);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.UseShellExecute = false;
                Process proc = Process.Start(info);
                proc.WaitForExit();
                retVal = proc.ExitCode;
            }
            catch (System.SystemException ex)
            {
                Log.Except("Companion script {0} : {1}", path, ex.Message);
                // -1 is never 0, so every caller's nonzero check treats a script that could not be
                // started as a failed script.
                retVal = -1; // if the script throws an exception we'll treat it like the script failed - the default should be to fail if exception is thrown
            }

            SendUpdateProgress(null, null, string.Format("Companion script {0} returned {1}", path, retVal));
            return retVal;
        }

        /// <summary>
        /// Runs a script by its full path and waits for it. A missing file returns 0 after a
        /// progress message, and a start failure returns -1. Both callers in this class ignore the
        /// value.
        /// </summary>
        private static int ExecuteScript(string fullpath)
        {
            if (!System.IO.File.Exists(fullpath))
            {
                SendUpdateProgress(null, null, string.Format("ExecuteScript: Cannot Execute Script {0} does not exist.", fullpath));
                return 0;
            }

            int retVal = 0;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(fullpath);
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.UseShellExecute = false;
                Process proc = Process.Start(info);
                proc.WaitForExit();
                retVal = proc.ExitCode;
            }
            catch (System.SystemException ex)
            {
                Log.Except("Script {0} : {1}", fullpath, ex.Message);
                SendUpdateProgress(null, null, string.Format("ExecuteScript: exception running {0} : {1}", fullpath, ex.Message));
                retVal = -1; // if the script throws an exception we'll treat it like the script failed - the default should be to fail if exception is thrown
            }
            finally
            {
                SendUpdateProgress(null, null, string.Format("ExecuteScript: Script {0} returned {1}", fullpath, retVal));
            }

            return retVal;
        }

        /// <summary>
        /// Central reporting path. Each message is logged, the set's result is mapped to an alert
        /// state, and the message goes to every registered client. Item and sub-item indices are
        /// sent 1-based, for example ProgressIndex 2 of ProgressCount 5 is sent as item 3 of 5. A
        /// missing set or item sends 0 of 0 and UpdateResult.None.
        /// </summary>
        public static void SendUpdateProgress(UpgradeSet upgradeSet, UpgradeSetItem item, string msg)
        {
            int itemIndex = upgradeSet == null ? 0 : upgradeSet.ProgressIndex + 1;
            int itemCount = upgradeSet == null ? 0 : upgradeSet.ProgressCount;
            UpdateResult itemResult = upgradeSet == null ? UpdateResult.None : upgradeSet.Result;
            int subItemIndex = item == null ? 0 : item.ProgressIndex + 1;
            int subItemCount = item == null ? 0 : item.ProgressCount;
            UpdateResult subItemResult = item == null ? UpdateResult.None : item.Result;

            Log.Info("UpdateProgressReceived: [{0}]  item {1} of {2} : result {3};  item {4} of {5} : result {6}",
                msg, itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult);

            try
            {
                #region Set/Clear Alerts as needed
                // Only the set's result moves the alert state. Item results reach clients but
                // change no alert, and results not listed here keep the current state.
                switch (itemResult)
                {
                    case UpdateResult.UpgradeSetComplete:
                        UpdateAlertManager.SetState(UpdateAlertType.WDUpdateComplete);
                        break;
                    case UpdateResult.UpgradeSetFailed:
                        UpdateAlertManager.SetState(UpdateAlertType.WDUpdateFailed);
                        break;
                     case UpdateResult.DownloadingImageStarted:
                        UpdateAlertManager.SetState(UpdateAlertType.WDUpdateDownloading);
                        break;
                    case UpdateResult.UpgradeSetInstalling:
                        UpdateAlertManager.SetState(UpdateAlertType.WDUpdateInstalling);
                        break;
                    case UpdateResult.UpgradeSelfRestartPending:
                        UpdateAlertManager.SetState(UpdateAlertType.WDUpdateWaitingForRestart);
                        break;
                    case UpdateResult.UpgradeSetCompleteRebootPending:
                        UpdateAlertManager.SetState(UpdateAlertType.WDUpdateWaitingForReboot);
                        break;
                    case UpdateResult.Cancelled:
                        UpdateAlertManager.SetState(UpdateAlertType.None);
                        break;
                    default:
                        break;
                }
                #endregion Set/Clear Alerts as needed

                //call callback's method
                Action<IUpdateServiceCallback> updateProgressMethod = delegate(IUpdateServiceCallback clientCallback)
                {
                    clientCallback.UpdateProgressReceived(itemIndex, itemCount, itemResult, subItemIndex, subItemCount, subItemResult, msg);
                };

                // Ids are copied to an array first, so a callback that throws, such as one on a
                // closed client channel, can be removed after the loop without changing the
                // dictionary while it is being enumerated.
                var itemsToRemove = new List<string>();
                string[] clientIds = new string[_ClientCallbacks.Count];
                _ClientCallbacks.Keys.CopyTo(clientIds, 0);
                foreach (var clientId in clientIds)
                {
                    try
                    {
                        updateProgressMethod(_ClientCallbacks[clientId]);
                    }
                    catch (Exception ex)
                    {
                        Log.Except(ex.Message + " Removing callback");
                        itemsToRemove.Add(clientId);
                    }
                }
                foreach (var id in itemsToRemove)
                {
                    _ClientCallbacks.Remove(id);
                }
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
            }
        }

        /// <summary>
        /// Searches the uninstall log as plain text for one fixed marker string. It returns true
        /// only when the log exists and contains that marker.
        /// </summary>
        private static bool CheckUninstallLogForReboot(string logfile)
        {
            bool reboot = false;

            if (System.IO.File.Exists(logfile))
            {
                using (StreamReader reader = new StreamReader(logfile))
                {
                    string text = reader.ReadToEnd();

                    reboot = text.Contains("` = 1903");
                    if (reboot)
                    {
                        Log.Info("Reboot required notification found in log: {0}", logfile);
                    }
                }
            }

            return reboot;
        }

        /// <summary>
        /// Lowercases the whole XML, then for each &lt;component&gt; element maps its child element
        /// names to their trimmed text, and keys the result by its "filename" value. Components
        /// without a filename are dropped. A duplicate child name or filename makes Hashtable.Add
        /// throw, and the outer catch then ends the parse with the entries collected so far.
        /// </summary>
        private static Hashtable ParseUninstallFile(string filetext)
        {
            Hashtable uninstallInfo = new Hashtable();
            filetext = filetext.ToLower();

            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(filetext)))
                {
                    while (reader.ReadToFollowing("component"))
                    {
                        using (XmlReader inner = reader.ReadSubtree())
                        {
                            //Move to the component element
                            if (!inner.Read())
                            {
                                break;
                            }

                            Hashtable data = new Hashtable();

                            while (inner.Read())
                            {
                                //make sure we don't look beyond the component element
                                if (inner.NodeType == XmlNodeType.Element)
                                {
                                    if (inner.Name == "component")
                                    {
                                        break;
                                    }

                                    // ReadElementString moves the reader past the element's end,
                                    // so the next Read lands on the following sibling.
                                    data.Add(inner.Name, inner.ReadElementString().Trim());
                                }
                            }

                            if (data.ContainsKey("filename"))
                            {
                                uninstallInfo.Add(data["filename"], data);
                            }
                        }
                    }
                }
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
            }

            return uninstallInfo;
        }


        // Utility method to determine whether to resume from a rebooot.  Checks the registry SoftwareUpdate/LastBootUpTime value
        // which we set to the actual last boot up time when CheckForReboot() is called for the first time.
        public static bool CheckForReboot()
        {
            // An empty saved value counts as a reboot. Any exception, such as a failed WMI query,
            // reports no reboot, so a reboot-pending set does not resume on an error.
            bool rebooted = false;
            try
            {
                string savedBootTime = (string)Registry.GetValue("SoftwareUpdate", "LastBootUpTime", "");
                string currentBootTime = SystemSettings.GetWMIProperty("Win32_OperatingSystem", "LastBootUpTime");

                if (!string.IsNullOrEmpty(savedBootTime))
                {
                    // current vs saved is different, we rebooted.
                    rebooted = currentBootTime != savedBootTime;
                }
                else
                {
                    // No saved boot time, so presumably we rebooted.
                    rebooted = true;
                }

                // Saving here makes the check one-shot per boot: a second call in the same boot
                // compares equal and returns false.
                if (rebooted)
                {
                    // This is the first time we've received this boot up; save it to the registry
                    Registry.SetValue("SoftwareUpdate", "LastBootUpTime", currentBootTime);
                }

                Log.Debug("SystemHasRebooted: current bootTime: {0}, previous bootTime: {1}, rebooted: {2}", currentBootTime, savedBootTime, rebooted);
            }
            catch (System.SystemException ex)
            {
                Log.Except(ex.Message);
                rebooted = false;
            }
            return rebooted;
        }

        /// <summary>
        /// The cancel state is shared between Cancel callers and the running update. SetCancelState
        /// writes both the field and the registry, IsCancelling reads only the field, and
        /// GetCancelState reloads the field from the registry.
        /// </summary>
        static object lockCancelObject = new Object();
        /// <summary>
        /// None means no cancel. Pending means a cancel was requested and the loops stop at their
        /// next check. Done means CancelUpgradeSet or SendCancel has handled it. IsCancelling
        /// treats Pending and Done alike.
        /// </summary>
        public enum CancelStateType
        {
            None = 0,
            Pending,
            Done,
        }

        static CancelStateType m_CancelState = CancelStateType.None;

        public static void ResetCancelState()
        {
            SetCancelState(CancelStateType.None);
        }

        /// <summary>
        /// Every change is also sent to clients as a progress message. That send happens while the
        /// lock is held.
        /// </summary>
        public static void SetCancelState(CancelStateType state)
        {
            lock (lockCancelObject)
            {
                m_CancelState = state;
                SendUpdateProgress(null, null, string.Format("Setting Update Cancel State to {0}", state));
                Registry.SetValue("SoftwareUpdate", "CancelState", m_CancelState);
            }
        }

        /// <summary>
        /// Reads the registry and overwrites the in-memory field. A stored value that is not one of
        /// the enum names makes Enum.Parse throw to the caller.
        /// </summary>
        public static CancelStateType GetCancelState()
        {
            lock (lockCancelObject)
            {
                // The registry keeps the state as its name (e.g. "Pending").
                m_CancelState = (CancelStateType)Enum.Parse(typeof(CancelStateType),
                    Registry.GetValue("SoftwareUpdate", "CancelState", CancelStateType.None).ToString());
                return m_CancelState;
            }
        }

        /// <summary>
        /// Reads only the field, so it does not see a state written to the registry by other code
        /// until GetCancelState reloads it.
        /// </summary>
        public static bool IsCancelling()
        {
            bool retVal = false;
            lock (lockCancelObject)
            {
                retVal = m_CancelState != CancelStateType.None;
            }
            return retVal;
        }

        /// <summary>
        /// Only requests the cancel by setting Pending. Download chunks, items and manifest files
        /// check IsCancelling as they go, and CancelUpgradeSet then moves the state to Done.
        /// </summary>
        public static void Cancel()
        {
            SetCancelState(CancelStateType.Pending);
        }

        #region Client Callback Stuff
        /// <summary>
        /// Subscribe to recieve event notifications from the service
        /// </summary>
        /// <returns>an id that can be used to unsubscribe</returns>
        public static string RegisterCallback()
        {
            // Works only inside a service operation call, because the callback channel comes from
            // OperationContext.Current. It returns a new GUID string as the registration id. It
            // returns null outside a call or on any exception.
            string newid = Guid.NewGuid().ToString();
            try
            {
                if (OperationContext.Current == null)
                {
                    Log.Warning("RegisterCallback: OperationContext.Current == null");
                    return null;
                }
                //get a callback channel to call back to the client
                IUpdateServiceCallback callback = OperationContext.Current.GetCallbackChannel<IUpdateServiceCallback>();
                Log.Debug("RegisterCallback called");
                _ClientCallbacks.Add(newid, callback);
                return newid;
            }
            catch (Exception ex)
            {
                Log.Except(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Unsubscribe from recieving notifications from the service
        /// </summary>
        /// <param name="regid">the id for this registration as returned from the RegisterCallback function
        /// </param>
        public static void UnregisterCallback(string regid)
        {
            // Unknown ids are ignored. A null id makes the dictionary lookup throw, which is
            // logged.
            try
            {
                if (_ClientCallbacks.ContainsKey(regid))
                {
                    _ClientCallbacks.Remove(regid);
                }
            }
            catch (Exception ex)
            {
                Log.Except(ex.Message);
            }
        }
        #endregion Client Callback Stuff

        #region AutoUpdate Helpers
        /// <summary>
        /// Each setter resets the cancel state, writes its value under the SoftwareUpdate registry
        /// key and then calls Program.NotifyAutoUpdateSettingsChange. The flag is stored as 1 or 0.
        /// </summary>
        public static void SetAutoInstallFlag(bool autoOn)
        {
            ResetCancelState();
            Registry.SetValue("SoftwareUpdate", "AutoInstallFlag", autoOn ? 1 : 0);
            Log.Debug("UpdateServiceHelper.SetAutoInstallFlag: {0}", autoOn);
            Program.NotifyAutoUpdateSettingsChange();
        }

        /// <summary>
        /// Accepts 0 to 23. Any other value, such as 24 or -1, is stored as 0 with a warning.
        /// </summary>
        public static void SetAutoInstallHourOfDay(int val)
        {
            ResetCancelState();
            Log.Info("SetAutoInstallHourOfDay Initiated");
            if (val < 0 || val > 23)
            {
                val = 0;
                Log.Warning("SetAutoInstallHourOfDay received invalid hourOfDay parameter passed, using {0}", val);
            }
            Registry.SetValue("SoftwareUpdate", "AutoInstallHourOfDay", val);
            Program.NotifyAutoUpdateSettingsChange();
        }

        /// <summary>
        /// Accepts 0 to 6. Any other value is stored as 0.
        /// </summary>
        public static void SetAutoInstallDayOfWeek(int val)
        {
            ResetCancelState();
            Log.Info("SetAutoInstallDayOfWeek Initiated");
            if (val < 0 || val > 6)
            {
                val = 0;
                Log.Warning("SetAutoInstallDayOfWeek received invalid dayOfWeek parameter passed, using {0}", val);
            }
            Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfWeek", val);
            Program.NotifyAutoUpdateSettingsChange();
        }

        /// <summary>
        /// Accepts 1 to 31. Any other value, including 0, is stored as 1.
        /// </summary>
        public static void SetAutoInstallDayOfMonth(int val)
        {
            ResetCancelState();
            Log.Info("SetAutoInstallDayOfMonth Initiated");
            if (val < 1 || val > 31)
            {
                val = 1;
                Log.Warning("SetAutoInstallDayOfMonth received invalid dayOfMonth parameter passed, using {0}.", val);
            }
            Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfMonth", val);
            Program.NotifyAutoUpdateSettingsChange();
        }

        /// <summary>
        /// Accepts 1 to 3. Any other value is stored as 2 and logged under its UpdateCheckFrequency
        /// name.
        /// </summary>
        public static void SetAutoInstallFrequency(int val)
        {
            ResetCancelState();
            Log.Info("SetAutoInstallFrequency Initiated");
            if (val < 1 || val > 3)
            {
                val = 2;
                Log.Warning("SetAutoInstallFrequency received invalid AutoInstallFrequency parameter passed, using {0}", (UpdateCheckFrequency)val);
            }
            Registry.SetValue("SoftwareUpdate", "UpdateCheckFrequency", val);
            Program.NotifyAutoUpdateSettingsChange();
        }

        /// <summary>
        /// A missing or non-integer registry value makes the int cast throw. The catch then writes
        /// 0, so later reads succeed, and false is returned.
        /// </summary>
        public static bool GetAutoInstallFlag()
        {
            bool autoOn = false;
            try
            {
                autoOn = (int)Registry.GetValue("SoftwareUpdate", "AutoInstallFlag") != 0;
                Log.Debug("UpdateServiceHelper.GetAutoInstallFlag: {0}", autoOn);
            }
            catch
            {
                Registry.SetValue("SoftwareUpdate", "AutoInstallFlag", 0);
            }
            return autoOn;
        }

        /// <summary>
        /// Same pattern with a default of 0. The value read is returned as stored, without the
        /// range check its setter applies.
        /// </summary>
        public static int GetAutoInstallHourOfDay()
        {
            int val = 0;
            try
            {
                val = (int)Registry.GetValue("SoftwareUpdate", "AutoInstallHourOfDay");
            }
            catch
            {
                Registry.SetValue("SoftwareUpdate", "AutoInstallHourOfDay", 0);
            }
            return val;
        }

        /// <summary>
        /// Same pattern with a default of 0. A stored value outside 0 to 6 is not corrected here.
        /// </summary>
        public static int GetAutoInstallDayOfWeek()
        {
            int val = 0;
            try
            {
                val = (int)Registry.GetValue("SoftwareUpdate", "AutoInstallDayOfWeek");
            }
            catch
            {
                Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfWeek", 0);
            }
            return val;
        }
        /// <summary>
        /// Returns 1 when the value is missing or not an integer. A stored value outside 1 to 31 is
        /// rewritten as 1.
        /// </summary>
        public static int GetAutoInstallDayOfMonth()
        {
            int val = 1;
            try
            {
                val = (int)Registry.GetValue("SoftwareUpdate", "AutoInstallDayOfMonth");
                if (val < 1 || val > 31)
                {
                    val = 1;
                    Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfMonth", val);
                }
            }
            catch
            {
                Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfMonth", 1);
            }
            return val;
        }

        /// <summary>
        /// A missing value reads as 2 through the lookup default. A value outside 1 to 3, or one
        /// that is not an integer, is rewritten as 2, so this getter always returns 1, 2 or 3.
        /// </summary>
        public static int GetAutoInstallFrequency()
        {
            int val = 2;
            try
            {
                val = (int)Registry.GetValue("SoftwareUpdate", "UpdateCheckFrequency", 2);
                if (val < 1 || val > 3)
                {
                    val = 2;
                    Registry.SetValue("SoftwareUpdate", "UpdateCheckFrequency", val);
                }
            }
            catch
            {
                val = 2;
                Registry.SetValue("SoftwareUpdate", "UpdateCheckFrequency", val);
            }
            return val;
        }
        #endregion AutoUpdate Helpers
    }
}
