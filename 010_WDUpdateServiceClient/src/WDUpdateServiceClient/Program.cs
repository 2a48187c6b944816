/*
 * Command-line client for the update service: it parses one task from the arguments, runs it over
 * a duplex service connection, and exits with a code taken from the callback handler's final
 * result. Update and monitor tasks can first launch a separate progress app, then start an
 * AlertListener to catch WMI alerts. Two shared AutoResetEvents link the parts: exitEvent is set
 * by the callback handler, the alert listener and some tasks to end a wait, and serviceIsBackEvent
 * is set by the alert listener when installation resumes. When the service restarts itself, a
 * reconnect loop waits for it and calls Monitor again with a fresh callback handler.
 */
using System;
using System.ServiceModel;
using System.Linq;
using System.Threading;
using System.IO;
using System.Management;  // required for System.Management.ManagementBaseObject
using System.ServiceProcess;

using WDUpdateService;
using VelteDor;
using WDSoftwareServicesLib;

using WDUpdateServiceResource;
using System.Diagnostics;

namespace WDUpdateServiceClient
{
    class Program
    {
        /// <summary>
        /// none and invalid both make Main return at once, after ParseCommandLine has printed the
        /// usage line.
        /// </summary>
        enum TaskType
        {
            none,
            updateFromPath,
            updateAll,
            getAvailable,
            monitor,
            clear,
            invalid
        };

        /// <summary>
        /// These three are filled in by ParseCommandLine and read only by Main when it dispatches
        /// the task.
        /// </summary>
        static string updatePackageFullPath = string.Empty;
        static bool overwrite = false;
        static bool spawn = false;

        /// <summary>
        /// Drives the reconnect loop: it is set when the service is gone or restarting and cleared
        /// by a successful Monitor connection or by exitEvent firing during the wait.
        /// </summary>
        static bool reconnecting = false;

        public static volatile AutoResetEvent exitEvent = null;
        public static volatile AutoResetEvent serviceIsBackEvent = null;
        /// <summary>
        /// Set by UpdateServiceCallbackHandler on each progress message; AlertListener compares
        /// against it to decide whether a terminal alert should end the run.
        /// </summary>
        public static DateTime lastProgressMessageTime = DateTime.MaxValue;

        enum ServiceConnectionType
        {
            undefined,
            connected,
            disconnected,
            reconnecting
        };

        /// <summary>
        /// Holds the one active AlertListener; StartAlertListening stops the previous one before
        /// replacing it.
        /// </summary>
        static AlertListener _workerThread = null;

        static ServiceConnectionType serviceConnection = ServiceConnectionType.undefined;

        /// <summary>
        /// Replaced with a new handler on every reconnect attempt, so its result starts again at
        /// None and Main reads the result from the last connection made.
        /// </summary>
        static UpdateServiceCallbackHandler callbackHandler = null;

        static void Main(string[] args)
        {
            TaskType command = ParseCommandLine(args);

            if ((command == TaskType.invalid) ||
                (command == TaskType.none))
            {
                return;
            }

            // Both events must exist before the handler and any AlertListener are created, since
            // those copy the references.
            exitEvent = new AutoResetEvent(false);
            serviceIsBackEvent = new AutoResetEvent(false);

            callbackHandler = new UpdateServiceCallbackHandler(exitEvent);

            switch (command)
            {
                case TaskType.updateFromPath:
                    UpdateFromFile(updatePackageFullPath, overwrite, spawn);
                    break;
                case TaskType.updateAll:
                    UpdateAllAvailableComponents(overwrite, spawn);
                    break;
                case TaskType.getAvailable:
                    GetAvailableComponents();
                    break;
                case TaskType.monitor:
                    Monitor(spawn);
                    break;
                case TaskType.clear:
                    ClearUpdateSet();
                    break;
            }

            // Resumes the reconnect loop if a task ended with the flag still set, so the exit code
            // reflects the service's final report.
            if (reconnecting)
            {
                ReconnectToService();
            }

            // Exit codes: 0 complete, 1 reboot pending (installing or complete), 2 cancelled, 3
            // failed, and 4 for anything else, including None and UpgradeSelfRestartPending.
            switch (callbackHandler.result)
            {
                case UpdateResult.UpgradeSetComplete:
                    Environment.Exit(0);
                    break;
                case UpdateResult.UpgradeSetInstallingRebootPending:
                case UpdateResult.UpgradeSetCompleteRebootPending:
                    Environment.Exit(1);
                    break;
                case UpdateResult.Cancelled:
                    Environment.Exit(2);
                    break;
                case UpdateResult.UpgradeSetFailed:
                    Environment.Exit(3);
                    break;
                default:
                    Environment.Exit(4);
                    break;
            }

            StopAlertListening();
         }

        /// <summary>
        /// Matching ignores case and accepts a slash or dash before the full name or its first
        /// letter, so "-Path", "/path", "-p" and "/P" all match "path"; the first letters p, a, g,
        /// m, o, c and s of the options used here all differ.
        /// </summary>
        static bool IsArgOption(string arg, string option)
        {
            arg = arg.ToLower();
            option = option.ToLower();
            if (arg == '/' + option ||
                arg == '-' + option ||
                arg == '/' + option.Substring(0, 1) ||
                arg == '-' + option.Substring(0, 1))
            { 
                return true;
            }
            return false;
        }

        static TaskType ParseCommandLine(string[] args)
        {
            TaskType command = TaskType.none;
            for (int argIndex = 0; argIndex < args.Length; argIndex++)
            {
                if (IsArgOption(args[argIndex], "path"))
                {
                    // Only one task may be named: a second task option turns the command into
                    // invalid, and once invalid it stays invalid because later task options see a
                    // value other than none.
                    command = (command == TaskType.none) ? TaskType.updateFromPath : TaskType.invalid;

                    // The path value is the next argument and is consumed here; if -path is the
                    // last argument the task stays updateFromPath with an empty path.
                    argIndex++;
                    if (argIndex < args.Length)
                    {
                        updatePackageFullPath = args[argIndex];

                        // The value may name either a directory or a file; neither existing makes
                        // the command invalid.
                        if (!Directory.Exists(updatePackageFullPath) && 
                            !System.IO.File.Exists(updatePackageFullPath))
                        {
                            Console.WriteLine("Error: path {0} does not exist.", updatePackageFullPath);
                            command = TaskType.invalid;
                        }
                    }
                }
                else if (IsArgOption(args[argIndex], "all"))
                {
                    command = (command == TaskType.none) ? TaskType.updateAll : TaskType.invalid;
                }
                else if (IsArgOption(args[argIndex], "get"))
                {
                    command = (command == TaskType.none) ? TaskType.getAvailable : TaskType.invalid;
                }
                else if (IsArgOption(args[argIndex], "monitor"))
                {
                    command = (command == TaskType.none) ? TaskType.monitor : TaskType.invalid;
                }
                else if (IsArgOption(args[argIndex], "over"))
                {
                    overwrite = true;
                }
                else if (IsArgOption(args[argIndex], "clear"))
                {
                    command = (command == TaskType.none) ? TaskType.clear : TaskType.invalid;
                }
                else if (IsArgOption(args[argIndex], "spawn"))
                {
                    spawn = true;
                }
                else
                {
                    // Any unrecognised argument, including a stray value, makes the whole command
                    // invalid.
                    command = TaskType.invalid;
                }
            }
            if ((command == TaskType.invalid) ||
                (command == TaskType.none))
            {
                PrintUsage();
            }
            return command;
        }

        static void PrintUsage()
        {
            string exeName = Process.GetCurrentProcess().MainModule.FileName;

            Console.WriteLine("{0}  [-path <filename> | -all | -get | -clear] [-over] [-spawn]", exeName);
        }

        static void UpdateAllAvailableComponents(bool overwrite, bool spawn)
        {
            // The progress app is launched before the update starts so it can connect and show
            // progress from the beginning.
            if( spawn )
            {
                SpawnProgressApp("-monitor -quiet");            
            }
            try
            {
                InstanceContext instanceContext = new InstanceContext(callbackHandler);
                UpdateServiceClient updatesClient = new UpdateServiceClient(instanceContext);
                // The callback handler receives progress during this call; exitEvent is passed in
                // so the handler's Set can end the session.
                updatesClient.Using(exitEvent, channel =>
                    {
                        channel.UpdateAllAvailableComponents(overwrite);

                        StartAlertListening();
                    });
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
            // UpgradeSelfRestartPending means the service is restarting itself, so the client
            // waits for it to come back and reattaches through Monitor.
            if (callbackHandler.result == UpdateResult.UpgradeSelfRestartPending)
            {
                StartReconnectToService();
            }
       }

        static void UpdateFromFile(string path, bool overwrite, bool spawn)
        {
            if (spawn)
            {
                SpawnProgressApp("-monitor -quiet");
            }
            try
            {
                InstanceContext instanceContext = new InstanceContext(callbackHandler);
                UpdateServiceClient updatesClient = new UpdateServiceClient(instanceContext);
                updatesClient.Using(exitEvent, channel =>
                    {
                        channel.UpdateFromFile(path, overwrite);

                        StartAlertListening();
                    });
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
            if (callbackHandler.result == UpdateResult.UpgradeSelfRestartPending)
            {
                StartReconnectToService();
            }
        }

        static void Monitor(bool spawn)
        {
            if (spawn)
            {
                SpawnProgressApp("-monitor -quiet");
            }
            try
            {
                InstanceContext instanceContext = new InstanceContext(callbackHandler);
                UpdateServiceClient updatesClient = new UpdateServiceClient(instanceContext);
                updatesClient.Using(exitEvent, channel =>
                    {
                        // Reaching the callback means the connection worked, which clears the flag
                        // and lets any enclosing reconnect loop end.
                        reconnecting = false;

                        StartAlertListening();
                    });
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
                // A failed connection only counts as a reconnect case when the service is not
                // running; otherwise the error is just logged.
                if (!IsUpdateServiceRunning())
                {
                    Log.Info("Exception with not IsUpdateServiceRunning. service reconnecting...");
                    reconnecting = true;
                }
            }

            // StartReconnectToService calls ReconnectToService, which calls Monitor, so repeated
            // failures nest another reconnect loop; once a Monitor succeeds the flag is false and
            // every enclosing loop also ends.
            if (reconnecting || callbackHandler.result == UpdateResult.UpgradeSelfRestartPending)
            {
                StartReconnectToService();
            }
        }

        private static void StartReconnectToService()
        {
            Log.Debug("StartReconnectToService");
            reconnecting = true;
            // Clearing the event drops any signal left from before the restart, so only a new
            // WDUpdateInstalling alert counts as the service returning.
            serviceIsBackEvent.Reset();
            ReconnectToService();
        }

        private static void ReconnectToService()
        {
           // Each pass waits up to five seconds; the loop runs until a successful Monitor or
           // exitEvent clears the flag.
           while (reconnecting)
            {
                try
                {
                    if (WaitForUpdateServiceToStart())
                    {
                        // A fresh handler is needed so the result from the previous connection,
                        // usually UpgradeSelfRestartPending, does not carry into the new one.
                        callbackHandler = new UpdateServiceCallbackHandler(exitEvent);
                        Monitor(false);
                    }
                }
                catch (Exception e)
                {
                    Log.Except("ReconnectToService: exception thrown, keep trying to connect. {0}", e.Message);
                }
            }
        }

        private static bool WaitForUpdateServiceToStart()
        {
            bool success = false;
            try
            {
                // WaitAny returns the index of the signalled event and, for AutoResetEvents,
                // consumes that signal; index 0 is serviceIsBackEvent and index 1 is exitEvent.
                switch (AutoResetEvent.WaitAny(new[] { serviceIsBackEvent, exitEvent }, new TimeSpan(0, 0, 5), false))
                {
                    case 0:
                        success = true;
                        break;
                    case 1:
                        reconnecting = false;
                        break;
                    // On a five-second timeout the service status is polled directly, so
                    // reconnection still happens if the installing alert was never raised.
                    case AutoResetEvent.WaitTimeout:
                        if (IsUpdateServiceRunning())
                        {
                            success = true;
                        }
                        else
                        {
                            reconnecting = true;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
            return  success;
        }

        public static bool IsUpdateServiceRunning()
        {
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController sc in services)
            {
                // The name must match exactly and the status must be Running; a match in any other
                // state, such as StartPending, ends the search and reports not running.
                if (sc.ServiceName == @"WDUpdateService")
                {
                    if (sc.Status != ServiceControllerStatus.Running)
                        break;

                    Log.Info("IsUpdateServiceRunning: WDUpdateService is running.");
                    return true;
                }
            }
            Log.Info("IsUpdateServiceRunning: WDUpdateService is NOT running.");
            return false;
        }

        static void ClearUpdateSet()
        {
            // The four update-set values are blanked and CancelState is set to None, with no
            // service connection involved.
            Registry.SetString("SoftwareUpdate", "CurrentUpdateSetPath", "");
            Registry.SetString("SoftwareUpdate", "NewIdentityFile", "");
            Registry.SetString("SoftwareUpdate", "NewVersion", "");
            Registry.SetString("SoftwareUpdate", "OldIdentityFile", "");
            Registry.SetString("SoftwareUpdate", "CancelState", "None");
        }

        static void GetAvailableComponentsStartThread()
        {
            try
            {
                // Runs GetAvailableComponents on a new thread; the catch covers only creating and
                // starting the thread, not errors inside it.
                ThreadStart tsGetAvailableComponents = new System.Threading.ThreadStart(GetAvailableComponents);
                System.Threading.Thread t = new System.Threading.Thread(tsGetAvailableComponents);                               
                t.Start();
             }
            catch (System.SystemException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        static void GetAvailableComponents()
        {
            try
            {
                InstanceContext instanceContext = new InstanceContext(callbackHandler);
                UpdateServiceClient updatesClient = new UpdateServiceClient(instanceContext);
                updatesClient.Using(exitEvent, channel =>
                    {
                        // A null release is reported as no response; otherwise each file is
                        // printed with whether its available version is greater than the installed
                        // one.
                        ComponentRelease release = channel.GetAvailableComponents();

                        if (release != null)
                        {
                            Console.WriteLine(string.Format("Received {0} available components...", release.Files.Length));

                            foreach (global::WDUpdateService.File file in release.Files)
                            {
                                Console.WriteLine(string.Format("Component: {0}  available ver:{1}  installed ver:{2} newgreater:{3}  size:{4}  id:{5}",
                                        file.Name, file.Version, file.InstalledVersion, NewVersionGreater(file.Version, file.InstalledVersion), file.FileSize, file.Id));
                            }
                        }
                        else
                        {
                            Console.WriteLine("No response from server");
                        }

                        // Setting exitEvent here lets the session end once the list has been
                        // printed, because no progress callback follows this query.
                        exitEvent.Set();
                    });
            }
            catch (System.SystemException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static bool SpawnProgressApp(string args)
        {
            bool success = false;
            string prgAppPath = string.Empty;
            try
            {
                // ask server for exe path
                InstanceContext instanceContext = new InstanceContext(callbackHandler);
                UpdateServiceClient updatesClient = new UpdateServiceClient(instanceContext);
                // This short session only fetches the progress app's path, then sets exitEvent
                // itself so the session can close.
                updatesClient.Using(exitEvent, channel =>
                    {
                        prgAppPath = channel.GetProgressAppPath();

                        // allow to close
                        exitEvent.Set();
                    });

                // An empty path or a missing file makes the method report failure without starting
                // anything.
                if (string.IsNullOrEmpty(prgAppPath))
                {
                    Console.WriteLine("Update Progress App could not be prepared.");
                    success = false;
                }
                else if (!System.IO.File.Exists(prgAppPath))
                {
                    Console.WriteLine("Update Progress App {0} does not exist.", prgAppPath);
                    success = false;
                }
                else
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo();
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.FileName = prgAppPath;
                    Console.WriteLine("Spawn args {0} ", args);
                    if (args != null)
                    {
                        processStartInfo.Arguments = args;
                    }
                    processStartInfo.WorkingDirectory = Path.GetDirectoryName(prgAppPath);
                    // Disposing the Process object only releases the handle; the started app keeps
                    // running independently.
                    using (Process process = Process.Start(processStartInfo))
                    {
                        // leave it to run on its own
                    }
                    success = true;
                }

                // sleep a few secs to let progress app start up and connect to the server
                int waitTimeInSecs = 2;
                Console.WriteLine("Update Progress App {0} started. Waiting {1} secs to start update", prgAppPath, waitTimeInSecs);
                // The two-second pause runs whichever branch was taken above, giving a started app
                // time to connect before the update begins.
                Thread.Sleep(waitTimeInSecs * 1000);
            }
            catch (SystemException e)
            {
                Console.WriteLine(e.Message + string.Format(" - Update Progress App {0}", prgAppPath));
                success = false;
            }
            return success;
        }

        public static void StartAlertListening()
        {
            try
            {
                // Stopping first ensures only one listener is registered, because this is called
                // again on each reconnect.
                StopAlertListening();
                // give the writer a chance to get everything initialized
                Thread.Sleep(1000);
                _workerThread = new AlertListener();
                _workerThread.Start();
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }
        }

        public static void StopAlertListening()
        {
            if (_workerThread != null)
            {
                _workerThread.Stop();
                _workerThread = null;
            }
        }

        public static bool NewVersionGreater(string newVerStr, string installedVerStr)
        {
            // Both versions must parse, or the answer is false; "1.2.10" against "1.2.9" gives
            // true because parts compare numerically, not as text.
            Version installedVerObj = GetVersionObject(installedVerStr);
            Version newVerObj = GetVersionObject(newVerStr);

            return  installedVerObj != null && newVerObj != null && newVerObj > installedVerObj;
        }

        public static Version GetVersionObject(string version)
        {
            try
            {
                if (!String.IsNullOrEmpty(version))
                {
                    // System.Version needs two to four numeric parts, so "1" or "abc" throws, is
                    // swallowed below, and gives null like an empty string.
                    return new Version(version);
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        #region Updating

        private static void UpdateServiceConnection(bool isOpen)
        {
            // An open connection always leads to connected; a close moves connected to
            // reconnecting and leaves every other state as it was, so undefined stays undefined
            // until a first successful open.
            switch (serviceConnection)
            {
                case ServiceConnectionType.undefined:
                    serviceConnection = isOpen ? ServiceConnectionType.connected : ServiceConnectionType.undefined;
                    break;
                case ServiceConnectionType.connected:
                    serviceConnection = isOpen ? ServiceConnectionType.connected: ServiceConnectionType.reconnecting;
                    break;
                case ServiceConnectionType.disconnected:
                    serviceConnection = isOpen ? ServiceConnectionType.connected : ServiceConnectionType.disconnected;
                    break;
                case ServiceConnectionType.reconnecting:
                    serviceConnection = isOpen ? ServiceConnectionType.connected : ServiceConnectionType.reconnecting;
                    break;
            }
        }
 
        #endregion
    }
}
