/*
 * Wraps a duplex WCF client of the update service. Callers can read and change the
 * automatic-install schedule, list available components, read the last check and update times and
 * start component updates; the installed version and server URL come from the registry instead.
 * Each call builds a fresh callback handler and proxy, runs one service operation through
 * WcfExtensions, and records the outcome in communicationSuccessful, logging a caught
 * SystemException instead of rethrowing it. Every instance shares the static exitEvent: call
 * lambdas signal it, StopListening sets it and the reconnect wait watches it. A listener thread,
 * alert polling in CheckAlerts and the reconnect loop driven by Monitor keep progress reports
 * reaching UpdateProgressEvent subscribers across service restarts.
 */
using System;
using System.Management;
using System.Diagnostics;
using System.ServiceModel;
using System.Management.Instrumentation;
using System.Threading;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using WDSoftwareServicesLib;
using VelteDor;
using WDUpdateService;
using System.IO;
using System.ServiceModel.Description;
using System.ServiceProcess;

namespace VelteTec
{
    /// <summary>
    /// Most properties here are thin wrappers, and each getter or setter makes its own service
    /// round trip. Reading a property twice therefore contacts the service twice, and a failed read
    /// returns the getter's default instead of throwing.
    /// </summary>
    public class UpdateInfo : BaseInfo
    {
        /// <summary>
        /// Raised from RaiseUpdateProgress, where each subscriber is invoked asynchronously and
        /// separately.
        /// </summary>
        [IgnoreMember]
        public EventHandler<UpdateProgressEventArgs> UpdateProgressEvent;

        /// <summary>
        /// Reads or writes the service's auto-install flag. When the service can't be reached the
        /// getter returns false and communicationSuccessful is cleared.
        /// </summary>
        public bool AutomaticUpdatesEnabled
        {
            get
            {
                return GetAutomaticUpdatesEnabled();
            }
            set
            {
                SetAutomaticUpdatesEnabled(value);
            }
        }

        /// <summary>
        /// Read from the registry rather than the service, so it still answers while the service is
        /// down; a missing value reads as an empty string.
        /// </summary>
        public string CurrentSoftwareVersion
        {
            get
            {
                return GetCurrentSoftwareVersion();
            }
        }

        /// <summary>
        /// The getter falls back to Weekly on failure and replaces an out-of-range stored value;
        /// see GetUpdateCheckFrequency.
        /// </summary>
        public SoftwareUpdateCheckFrequency UpdateCheckFrequency
        {
            get
            {
                return GetUpdateCheckFrequency();
            }
            set
            {
                SetUpdateCheckFrequency(value);
            }
        }

        /// <summary>
        /// Kept in the registry under the software-update key, with no service call; the getter
        /// supplies a built-in default when nothing is stored.
        /// </summary>
        public string UpdateServerURL
        {
            get
            {
                return GetUpdateServerURL();
            }
            set
            {
                SetUpdateServerURL(value);
            }
        }

        /// <summary>
        /// Hour range 0 to 23, clamped both when written and when read back.
        /// </summary>
        public int InstallHourOfDay
        {
            get
            {
                return GetInstallHourOfDay();
            }
            set
            {
                SetInstallHourOfDay(value);
            }
        }

        /// <summary>
        /// Range 0 to 6, clamped on write and on read in the same way as the hour.
        /// </summary>
        public int InstallDayOfWeek
        {
            get
            {
                return GetInstallDayOfWeek();
            }
            set
            {
                SetInstallDayOfWeek(value);
            }
        }

        /// <summary>
        /// Range 1 to 31, clamped on write and on read; the bounds are fixed and do not depend on
        /// any particular month.
        /// </summary>
        public int InstallDayOfMonth
        {
            get
            {
                return GetInstallDayOfMonth();
            }
            set
            {
                SetInstallDayOfMonth(value);
            }
        }



        /// <summary>
        /// Pattern shared by every service call below: a new callback handler bound to exitEvent
        /// and this instance, a new duplex proxy wrapped around it, then WcfExtensions.Using runs
        /// the lambda against the channel.
        /// </summary>
        private void SetAutomaticUpdatesEnabled(bool NewSetting)
        {
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                // The lambda sets communicationSuccessful and signals exitEvent only after the
                // service call returns; if the call throws, neither of those lines runs.
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                channel.SetAutoInstallFlag(NewSetting);
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                // Only SystemException is caught here. The setter still returns normally, so the
                // caller learns of the failure only through communicationSuccessful.
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }
        
        /// <summary>
        /// The enum is sent as its integer. GetUpdateCheckFrequency accepts only 1 to 3 on the way
        /// back, so any member outside that range would be replaced with Weekly on the next read.
        /// </summary>
        private void SetUpdateCheckFrequency(SoftwareUpdateCheckFrequency NewFrequency)
        {
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                channel.SetAutoInstallFrequency((int)NewFrequency);
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }

        private void SetInstallHourOfDay(int NewHour)
        {
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                // Clamping runs inside the lambda, before the call; for example, 25 is sent as 23
                // and -4 as 0.
                if (NewHour < 0)
                    NewHour = 0;
                else if (NewHour > 23)
                    NewHour = 23;

                channel.SetAutoInstallHourOfDay(NewHour);
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }

        private void SetInstallDayOfWeek(int NewDay)
        {
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                // For example, 9 is sent as 6 and -1 as 0.
                if (NewDay < 0)
                    NewDay = 0;
                else if (NewDay > 6)
                    NewDay = 6;

                channel.SetAutoInstallDayOfWeek(NewDay);
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }

        private void SetInstallDayOfMonth(int NewDay)
        {
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                // The lower bound is 1, not 0: 0 is sent as 1 and 40 as 31.
                if (NewDay < 1)
                    NewDay = 1;
                else if (NewDay > 31)
                    NewDay = 31;

                channel.SetAutoInstallDayOfMonth(NewDay);
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }

        private bool GetAutomaticUpdatesEnabled()
        {
            // This default is what callers see when the service can't be reached.
            bool result = false;
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                // The lambda writes the captured local; the method returns whatever the lambda
                // stored, or false if the assignment never happened.
                result = channel.GetAutoInstallFlag();
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return result;
        }

        private int GetInstallHourOfDay()
        {
            // A failed call returns 0, the same as a real midnight setting, so check
            // communicationSuccessful to tell the two apart.
            int result = 0;
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                result = channel.GetAutoInstallHourOfDay();
                
                // fail safe mechanism, check invalid value returned from the function and fix the registry
                if ((result < 0) || (result > 23))
                {
                    // For example, a stored 30 returns 23, and 23 is written back through Registry
                    // so later reads agree; -5 returns 0 and 0 is saved.
                    result = ((result < 0)) ? 0 : 23;
                    Registry.SetValue("SoftwareUpdate", "AutoInstallHourOfDay", result);
                }

                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return result;
        }

        private int GetInstallDayOfWeek()
        {
            // A failed call returns 0, which is also a valid day, so communicationSuccessful is
            // the only way to distinguish them.
            int result = 0;
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                result = channel.GetAutoInstallDayOfWeek();

                // fail safe mechanism, check invalid value returned from the function and fix the registry
                if ((result < 0) || (result > 6))
                {
                    // For example, a stored -2 returns 0 and 0 is written back; a stored 9 returns
                    // 6.
                    result = ((result < 0)) ? 0 : 6;
                    Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfWeek", result);
                }

                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return result;
        }

        private int GetInstallDayOfMonth()
        {
            // The default 0 lies outside the valid 1 to 31 range. Once the service value is read
            // it is clamped within the lambda, so a 0 result means the read never completed.
            int result = 0;
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                result = channel.GetAutoInstallDayOfMonth();

                // fail safe mechanism, check invalid value returned from the function and fix the registry
                if ((result < 1) || (result > 31))
                {
                    // For example, a stored 0 returns 1 and 45 returns 31, each also written back
                    // through Registry.
                    result = ((result < 1)) ? 1 : 31;
                    Registry.SetValue("SoftwareUpdate", "AutoInstallDayOfMonth", result);
                }

                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return result;
        }

        private SoftwareUpdateCheckFrequency GetUpdateCheckFrequency()
        {
            // Weekly is both the failure default and the value pushed back to the service when it
            // reports something outside 1 to 3.
            SoftwareUpdateCheckFrequency result = SoftwareUpdateCheckFrequency.Weekly; 
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                int tmp = channel.GetAutoInstallFrequency();
                // Unlike the schedule getters, this repair goes back through the service rather
                // than Registry. For example, a reported 7 leaves result at Weekly and sends
                // Weekly's integer to SetAutoInstallFrequency.
                if ((tmp >= 1) && (tmp <= 3))
                    result = (SoftwareUpdateCheckFrequency)tmp;
                else
                    channel.SetAutoInstallFrequency((int)result);
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return result;
        }

        private string GetCurrentSoftwareVersion()
        {
            // root_data_key is built from service_key_root_path and service_key_bp_app_path; the
            // empty string is returned when the version value is absent.
            return Registry.GetString(root_data_key, version_key, string.Empty);
        }

        private string GetUpdateServerURL()
        {
            // The third argument is the fallback used when no URL has been stored.
            return Registry.GetString(software_update_data_key, update_server_url_key, "http://support.example/nas/list.asp");
        }

        private void SetUpdateServerURL(string NewURL)
        {
            // The value is stored exactly as given, with no range or format handling, and takes
            // effect without contacting the service.
            Registry.SetString(software_update_data_key, update_server_url_key, NewURL);
        }

        /// <summary>
        /// Connects with the default computer and credentials supplied by the base class.
        /// </summary>
        public UpdateInfo() : this(_defaultComputer, _defaultUsername, _defaultPassword) { }

        /// <summary>
        /// Holds the listener started by StartListening; it is null whenever no listener is
        /// running.
        /// </summary>
        private volatile UpdateInfoListener _workerThread = null;

        /// <summary>
        /// Set by CheckAlerts when the installing alert appears and waited on in
        /// WaitForUpdateServiceToStart. As an AutoResetEvent it releases a single wait and then
        /// resets itself.
        /// </summary>
        public volatile AutoResetEvent serviceIsBackEvent = null;

        /// <summary>
        /// Shared result flag: true after the most recent service call completed, false after one
        /// threw a caught SystemException. Every call overwrites it, so read it right after the
        /// call it concerns.
        /// </summary>
        public volatile bool communicationSuccessful = false;
        /// <summary>
        /// Keeps ReconnectToService looping while true. Monitor clears it after a successful probe,
        /// and WaitForUpdateServiceToStart clears it when exitEvent is signalled.
        /// </summary>
        private volatile bool reconnecting = false;
        // The reconnect happens in two stages.  First it tries for a long time to
        // connect to the service.  This is the first stage.  After it is able to
        // connect successfully, it switches to the second stage.  In the second
        // stage, it tries to automatically re-register for progress notifications.

        public UpdateInfo(string remoteComputer, string username, string password) : base(remoteComputer, username, password)
        {
            communicationSuccessful = false;
            // Created unsignalled, so the first reconnect wait times out after 5 seconds unless an
            // alert sets it first.
            serviceIsBackEvent = new AutoResetEvent(false);
        }

        public ComponentRelease GetAvailableComponents()
        {
            // null is returned when the service can't be reached.
            ComponentRelease release = null;
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                release = channel.GetAvailableComponents();
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return release;
        }

        /// <summary>
        /// spawn starts the progress app in monitor mode before the service is asked to update.
        /// threaded chooses WcfExtensions.UsingThread, whose lambda does not signal exitEvent; the
        /// other branch uses Using and does signal it.
        /// </summary>
        public void UpdateComponents(ComponentRelease selectedComponents, bool overwrite, bool spawn, bool threaded)
        {
            try
            {
                // SpawnProgressApp signals the shared exitEvent itself and sleeps two seconds. Its
                // bool result is ignored, so the update request is sent even if the app did not
                // start.
                if (spawn)
                    SpawnProgressApp("-monitor -quiet");

                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                if (threaded)
                {
                    UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                    // This lambda sets only communicationSuccessful; unlike the Using branch it
                    // never sets exitEvent.
                    WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel => {
                    channel.UpdateSelectedComponents(selectedComponents, overwrite);
                    communicationSuccessful = true;
                    });
                }
                else
                {
                    UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                    WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                    channel.UpdateSelectedComponents(selectedComponents, overwrite);
                    communicationSuccessful = true;
                    exitEvent.Set();
                    });
                }
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }

        /// <summary>
        /// Same flow as UpdateComponents, except that the service updates every available component
        /// instead of a chosen set.
        /// </summary>
        public void UpdateAllAvailableComponents(bool overwrite, bool spawn, bool threaded)
        {
            try
            {
                if (spawn)
                    SpawnProgressApp("-monitor -quiet");

                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                if (threaded)
                {
                    UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                    // As in UpdateComponents, the threaded lambda does not signal exitEvent.
                    WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel => {
                    channel.UpdateAllAvailableComponents(overwrite);
                    communicationSuccessful = true;
                    });
                }
                else
                {
                    UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                    WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                    channel.UpdateAllAvailableComponents(overwrite);
                    communicationSuccessful = true;
                    exitEvent.Set();
                    });
                }
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
        }

        public void UpdateFromFile(string path, bool overwrite, bool spawn, bool threaded)
        {
            // A null or empty path does nothing at all: no app is spawned, no service call is made
            // and communicationSuccessful keeps its previous value.
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    if (spawn)
                        SpawnProgressApp("-monitor -quiet");

                    UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                    if (threaded)
                    {
                        UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                        WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel => {
                        channel.UpdateFromFile(path, overwrite);
                        communicationSuccessful = true;
                        });
                    }
                    else
                    {
                        UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                        WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                        channel.UpdateFromFile(path, overwrite);
                        communicationSuccessful = true;
                        exitEvent.Set();
                        });
                    }
                }
                catch (SystemException exc)
                {
                    Log.Except(exc.Message);
                    communicationSuccessful = false;
                }
            }
        }

        /// <summary>
        /// Probes the service connection and enters reconnect mode when the probe fails while the
        /// service is not running. The reconnect loop itself calls back into this method on each
        /// pass.
        /// </summary>
        public void Monitor()
        {
            Log.Info("Monitor");
            // The flag is saved before the probe, so when ReconnectToService calls Monitor,
            // alreadyReconnecting is true and no second, nested reconnect loop can start.
            bool alreadyReconnecting = reconnecting;

            // Open a channel just to make sure we are connected to the update service
            // If an exception is thrown, we abort the update procedure and start reconnecting
            UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
            try
            {
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                // A probe that gets this far clears reconnecting, which ends ReconnectToService's
                // loop at its next check.
                WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel => {
                reconnecting = false;
                });
            }
            catch (Exception exc)
            {
                Log.Except(exc.Message);
                // An exception while the service is still running is only logged; reconnecting is
                // set only when the service is found stopped or missing.
                if (!IsUpdateServiceRunning())
                {
                    Log.Info("Exception with not IsUpdateServiceRunning. service reconnecting...");
                    reconnecting = true;
                }
            }

            // Two cases. Called fresh with a failed probe and a stopped service,
            // alreadyReconnecting is false and reconnecting is true, so this call blocks inside
            // the reconnect loop until it ends. Called from that loop, alreadyReconnecting is true
            // and the method simply returns.
            if (reconnecting && !alreadyReconnecting)
                StartReconnectToService();
        }

        /// <summary>
        /// Looks for the service by exact name and stops at the first match. It returns false both
        /// when that service is in any state other than Running and when no service has that name.
        /// </summary>
        public static bool IsUpdateServiceRunning()
        {
            // The parameterless GetServices lists services on the local machine, regardless of the
            // remote computer given to the constructor.
            ServiceController[] services = ServiceController.GetServices();
            for(int i=0; i<services.Length; i++)
            {
                ServiceController service = services[i];
                if (service.ServiceName == "WDUpdateService")
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        Log.Info("IsUpdateServiceRunning: WDUpdateService is running.");
                        return true;
                    }
                    else
                        break;
                }
            }
            Log.Info("IsUpdateServiceRunning: WDUpdateService is NOT running.");
            return false;
        }

        public DateTime GetLastCheckTime()
        {
            // DateTime.MinValue marks a call that did not complete.
            DateTime result = DateTime.MinValue;
            try
            {
              UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
              UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
              WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
              result = channel.GetLastCheckTime();
              communicationSuccessful = true;
              exitEvent.Set();
              });
            }
            catch (SystemException exc)
            {
              Log.Except(exc.Message);
              communicationSuccessful = false;
            }
            return result;
        }

        public DateTime GetLastUpdateTime()
        {
            // DateTime.MinValue again marks a failed call, as in GetLastCheckTime.
            DateTime result = DateTime.MinValue;
            try
            {
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, this);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel => {
                result = channel.GetLastUpdateTime();
                communicationSuccessful = true;
                exitEvent.Set();
                });
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
                communicationSuccessful = false;
            }
            return result;
        }

        /// <summary>
        /// Asks the service for the progress app's path, starts that app with the given arguments,
        /// then sleeps two seconds so it can come up before the caller starts the update.
        /// </summary>
        public static bool SpawnProgressApp(string args)
        {
            bool ok = false;
            string prgAppPath = string.Empty;
            try
            {
                // The method is static, so no instance is passed and the handler receives only the
                // shared exitEvent.
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, null);
                UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel => {
                prgAppPath = channel.GetProgressAppPath();
                // exitEvent is signalled as soon as the path arrives, before the file checks and
                // the process start.
                exitEvent.Set();

                // These returns leave only the lambda, not SpawnProgressApp; ok is still set
                // afterwards.
                if (string.IsNullOrEmpty(prgAppPath))
                {
                    Log.Error("Update Progress App could not be prepared.");
                    return;
                }

                if (!System.IO.File.Exists(prgAppPath))
                {
                    Log.Error("Update Progress App {0} does not exist.", prgAppPath);
                    return;
                }
                ProcessStartInfo procStartInfo = new ProcessStartInfo();
                // Starts the file directly as an executable, with the app's own folder as the
                // working directory.
                procStartInfo.UseShellExecute = false;
                procStartInfo.FileName = prgAppPath;
                if (args != null)
                    procStartInfo.Arguments = args;
                procStartInfo.WorkingDirectory = Path.GetDirectoryName(prgAppPath);
                // Disposing the Process only releases the handle; the started app keeps running.
                using (Process newProc = Process.Start(procStartInfo)) {}
                });
                // Fixed pause: 2 * 1000 = 2000 ms before returning to the caller.
                int delay = 2;
                Log.Debug("Update Progress App {0} started. Waiting {1} secs to start update", prgAppPath, delay);
                Thread.Sleep(delay * 1000);
                ok = true;
            }
            catch (SystemException exc)
            {
                // prgAppPath is still empty here when the failure came before the service returned
                // a path.
                Log.Except(exc.Message + string.Format(" - Update Progress App {0}", prgAppPath));
                ok = false;
            }
            return ok;
        }

        /// <summary>
        /// Static path for the version value, built once from two key path constants.
        /// </summary>
        static string root_data_key = service_key_root_path + service_key_bp_app_path;
        
        // Registry informations
        static string software_update_data_key = "SoftwareUpdate";
        static string version_key = "Version";
        static string update_server_url_key = "UpgradeServerURL";

        	// Event used to signal that the foreground user request has been finished
		public static AutoResetEvent exitEvent = new AutoResetEvent(false);

		/// <summary>
		/// Also called from CheckAlerts on the restart alert. Setting the flag first guarantees the
		/// loop runs at least one pass, and the call blocks until reconnection ends.
		/// </summary>
		private void StartReconnectToService()
		{
            Log.Info("StartReconnectToService");
			// This method starts the second stage of the reconnection process.
			reconnecting = true;
			ReconnectToService();
		}


		/// <summary>
		/// Each pass waits up to 5 seconds in WaitForUpdateServiceToStart, then calls Monitor once
		/// the service looks available. Only Monitor and that wait method clear reconnecting, so
		/// the loop ends on a successful probe or on exitEvent.
		/// </summary>
		private void ReconnectToService()
		{	Log.Info("ReconnectToService enter");
            // Wait for the service and try again until the reconnection has finished.
			while(reconnecting)
			{
				try
				{	// The service is online.  Try and reestablish the notification
					// connection.
                    if(WaitForUpdateServiceToStart())
                    {
                        Monitor();
                    }
				}
				catch(Exception ex)
				{
                    // Any exception is logged and swallowed so that the next pass can try again.
                    Log.Except("ReconnectToService: exception thrown, keep trying to connect. {0}", ex.Message);
				}
			}
            Log.Info("ReconnectToService exit");
			// If we reached this point, we are finished with the 2nd stage.
		}


		/// <summary>
		/// Blocks for at most 5 seconds on the two events, then updates reconnecting according to
		/// which event fired.
		/// </summary>
		private bool WaitForUpdateServiceToStart()
		{	Log.Info("WaitForUpdateServiceToStart");
			// This function checks whether the WDUpdateService is running.
			// The function returns true if the service is back or running, false otherwise.
			bool result = false;
			try
			{
				// WaitAny returns the lowest index among the signalled handles, so
				// serviceIsBackEvent at index 0 wins if both events are set.
				switch(WaitHandle.WaitAny(new WaitHandle[]{serviceIsBackEvent, exitEvent},
                     new TimeSpan(0, 0, 5), false))
				{
					// On timeout the service status is checked directly, so a running service
					// counts as back even if no alert set the event.
					case WaitHandle.WaitTimeout:
                        if (IsUpdateServiceRunning())
                            result = true;
                        else
						    reconnecting = true;
						break;

					case 0:	// serviceIsBackEvent
						result = true;
						break;

					case 1:	// exitEvent
						// exitEvent is set by StopListening. Because it is an AutoResetEvent, this
						// wait consumes the signal as it ends the reconnect loop.
						reconnecting = false;
						break;
				}
			}
			catch(Exception exc)
			{
				Log.Except(exc.Message);
			}
			return result;
		}


		/// <summary>
		/// Any existing listener is stopped first, so at most one listener per instance is held in
		/// _workerThread.
		/// </summary>
		public void StartListening()
		{	Log.Info("StartListening()");
            try
            {
                StopListening();
                // StopListening has just set exitEvent; without this Reset the event would still
                // be signalled when the new listener starts.
                exitEvent.Reset();
                _workerThread = new UpdateInfoListener(this);
                _workerThread.Start();
            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
            }
		}

        public void StopListening()
        {	Log.Info("StopListening()");
            // exitEvent is static and shared by every UpdateInfo, so stopping one instance signals
            // the event for all of them.
            if (exitEvent != null)
                exitEvent.Set();

			if (_workerThread != null)
			{
				_workerThread.Stop();
				_workerThread = null;
			}
        }

        public override void Load() { }

        /// <summary>
        /// Stops the listener, then raises InfoChanged one last time, which also runs CheckAlerts.
        /// </summary>
        public override void Dispose()
        {
            StopListening();
            RaiseInfoChanged();
        }

        public override void RaiseInfoChanged()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call can't cause a null invocation.
            EventHandler<BaseInfoChangeEventArgs> temp = InfoChanged;
            if (temp != null)
            {
                temp(this, new BaseInfoChangeEventArgs(this));
            }
            // Alerts are polled on every info change, not only while an update is running.
            CheckAlerts();
        }

        // because of DALMEVIA requirements
        // progress events missing for dashboard
        // send when alert is missing to show dashboard progress
        public static DateTime lastProgressMessageTime = DateTime.MaxValue;
        /// <summary>
        /// Reads the current alerts and turns update-outcome alerts into synthetic progress
        /// messages. Two further alerts drive reconnection: the restart alert starts the reconnect
        /// loop and the installing alert signals serviceIsBackEvent.
        /// </summary>
        protected void CheckAlerts()
        {
            Log.Info("CheckAlerts: enter");
            try
            {
                List<AlertCimElement> alerts = GetAlerts();
                if (alerts != null)
                {
                    foreach (AlertCimElement alert in alerts)
                    {
                        Log.Debug("CheckAlerts: alert={0} time={1}", alert.AlertID, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
                        
                        // An alert becomes a progress message only once no progress report has
                        // come for 3 seconds (lastProgressMessageTime, set by the callback handler).
                        // Before the first report the field is DateTime.MaxValue and none is sent.
                        if(DateTime.Now - lastProgressMessageTime > TimeSpan.FromSeconds(3.0))
                        {
                            // For example, 4 seconds since the last report exceeds 3, so a
                            // completion alert produces UpgradeSetComplete. The needs-assistance
                            // alert maps to UpgradeFailed rather than UpgradeSetFailed.
                            if (alert.AlertID == "WDUpdateComplete")
                                SendProgressMessage(UpdateResult.UpgradeSetComplete, "WDUpdateComplete alert received");
                            else if (alert.AlertID == "WDUpdateFailed")
                                SendProgressMessage(UpdateResult.UpgradeSetFailed, "WDUpdateFailed alert received");
                            else if (alert.AlertID == "WDUpdateWaitingForReboot")
                                SendProgressMessage(UpdateResult.UpgradeSetCompleteRebootPending, "WDUpdateWaitingForReboot alert received");
                            else if (alert.AlertID == "WDUpdateNeedsAssistance")
                                SendProgressMessage(UpdateResult.UpgradeFailed, "WDUpdateNeedsAssistance alert received");
                        }

                        // This check runs regardless of timing. A restart alert starts
                        // reconnecting synchronously, blocking CheckAlerts and the
                        // RaiseInfoChanged caller until the loop ends.
                        if (alert.AlertID == "WDUpdateWaitingForRestart")
                        {
                            Log.Info("WDUpdateWaitingForRestart received");
                            StartReconnectToService();
                        }
                        else if (alert.AlertID == "WDUpdateInstalling")
                        {
                            Log.Info("WDUpdateInstalling received");
                            // Wakes a pending WaitForUpdateServiceToStart wait, so the reconnect
                            // loop calls Monitor without waiting out the 5-second timeout.
                            serviceIsBackEvent.Set();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Except(exc.Message);
            }
        }

        protected void SendProgressMessage(UpdateResult result, string msg)
        {
            Log.Info("SendProgressMessage: result={0} / msg={1}", result, msg);
            UpdateServiceCallbackHandler cb = new UpdateServiceCallbackHandler(exitEvent, this);
            // Calls the handler's progress method directly, so the synthetic message reaches
            // subscribers by the same path as a service report. Both result arguments carry the
            // same value and every index and count is zero.
            cb.UpdateProgressReceived(0, 0, result, 0, 0, result, msg);
        }

        protected List<AlertCimElement> GetAlerts()
        {
            List<AlertCimElement> alerts = null;

            try
            {
                // The list is created before loading, so a failure during loading returns the
                // entries gathered so far, possibly none, rather than null.
                alerts = new List<AlertCimElement>();

                NORVENOR_Alert wdalert = NORVENOR_Alert.GetInstance();
                wdalert.Load();

                foreach (KeyValuePair<Object, CimElement> kvp in wdalert)
                    alerts.Add((AlertCimElement)kvp.Value);
            }
            catch (ManagementException exc)
            {
                Log.Except("StartListening: Management exception {0}", exc.ToString());
            }
            catch (SystemException exc)
            {
                Log.Except("StartListening: System exception {0}", exc.ToString());
            }
            catch (Exception exc)
            {
                Log.Except("StartListening: General exception {0}", exc.ToString());
            }
            return alerts;
        }

        /// <summary>
        /// Each subscriber is called separately with BeginInvoke, so a slow handler delays neither
        /// the caller nor the others, and each one receives its own event args object.
        /// </summary>
        public void RaiseUpdateProgress(int itemIndex, int itemCount, UpdateResult itemResult, int subItemIndex, int subItemCount, UpdateResult subItemResult, string statusString)
        {
            EventHandler<UpdateProgressEventArgs> temp = UpdateProgressEvent;
            if (temp != null)
            {
                foreach (EventHandler<UpdateProgressEventArgs> handler in temp.GetInvocationList())
                handler.BeginInvoke(this, new UpdateProgressEventArgs(itemIndex, itemCount, itemResult,
                                                            subItemIndex, subItemCount, subItemResult,
													        statusString),
                                    delegate(IAsyncResult ar)
									{
										// The handler was passed as the async state, which lets
										// the callback call EndInvoke on the right delegate.
										// EndInvoke rethrows anything the handler threw, on the
										// callback's thread.
										EventHandler<UpdateProgressEventArgs> ev = (EventHandler<UpdateProgressEventArgs>)ar.AsyncState;
										ev.EndInvoke(ar);
									},
                                    handler);
            }
        }

        /// <summary>
        /// With spawn, the progress app is asked to run the whole update itself and the method
        /// returns at once, with no direct service call.
        /// </summary>
        public static void UpdateAllStatic(bool overwrite, bool spawn, bool threaded)
        {
            try
            {
                if (spawn)
                {
                    // For example, overwrite true gives the arguments -quiet -all -over, and false
                    // gives -quiet -all.
                    string args = "-quiet -all" + (overwrite ? " -over" : "");
                    SpawnProgressApp(args);
                    return;
                }

                // The owner is null, and no line in this method sets communicationSuccessful.
                UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, null);
                if (threaded)
                {
                    UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                    WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel =>
                    {
                        channel.UpdateAllAvailableComponents(overwrite);
                    });
                }
                else
                {
                    UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                    WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel =>
                    {
                        channel.UpdateAllAvailableComponents(overwrite);
                        exitEvent.Set();
                    });
                }

            }
            catch (SystemException exc)
            {
                Log.Except(exc.Message);
            }
        }

        /// <summary>
        /// A null or empty path does nothing. Otherwise this follows the same spawn, threaded and
        /// direct branches as UpdateAllStatic.
        /// </summary>
        public static void UpdateFromFileStatic(string path, bool overwrite, bool spawn, bool threaded)
        {
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    if (spawn)
                    {
                        // The path is wrapped in double quotes so a path with spaces stays a
                        // single argument; for example, x y.bin with overwrite gives -quiet -path
                        // "x y.bin" -over.
                        string args = string.Format("-quiet -path \"{0}\"", path) + (overwrite ? " -over" : "");
                        SpawnProgressApp(args);
                        return;
                    }

                    UpdateServiceCallbackHandler NotificationHandler = new UpdateServiceCallbackHandler(exitEvent, null);
                    if (threaded)
                    {
                        UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                        WcfExtensions.UsingThread<UpdateServiceClient>(proxy, exitEvent, channel =>
                        {
                            channel.UpdateFromFile(path, overwrite);
                        });
                    }
                    else
                    {
                        UpdateServiceClient proxy = new UpdateServiceClient(new InstanceContext(NotificationHandler));
                        WcfExtensions.Using<UpdateServiceClient>(proxy, exitEvent, channel =>
                        {
                            channel.UpdateFromFile(path, overwrite);
                            exitEvent.Set();
                        });
                    }

                }
                catch (SystemException exc)
                {
                    Log.Except(exc.Message);
                }
            }
        } 

        /// <summary>
        /// True only when an alert with this ID can be fetched. Any exception is logged and
        /// reported as false.
        /// </summary>
        public static bool IsBootVolumeRebuilding()
        {
            AlertCimElement alert = null;
            try
            {
                alert = NORVENOR_Alert.GetAlert("WDBootVolumeRebuildAlert");
                Log.Debug("IsBootVolumeRebuilding: GetAlert(WDBootVolumeRebuildAlert) == null : {0}", (alert == null) ? false : true);
                return (alert != null) ? true : false;
            }
            catch (Exception exc)
            {
                Log.Except(exc.Message);
                alert = null;
            }
            return (alert != null) ? true : false;
        }
    }
}
