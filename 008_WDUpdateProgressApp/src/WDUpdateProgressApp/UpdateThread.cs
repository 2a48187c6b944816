using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using VelteDor;
using System.ServiceProcess;
using WDSoftwareServicesLib;
using WDUpdateService;
using WDUpdateServiceResource;

namespace WDUpdateProgressApp
{
    public class UpdateThread
    {
        private volatile Thread thread = null;
        private volatile Form1 theForm = null;
        public static volatile AutoResetEvent exitEvent = null;
        public static volatile AutoResetEvent serviceIsBackEvent = null;
        public static DateTime lastProgressMessageTime = DateTime.MaxValue;
        private static volatile UpdateServiceCallbackHandler callbackHandler = null;
        private static volatile object clientLock = new object();
        private static string updatePackageFullPath = string.Empty;
        private static bool overwrite = false;
        private static bool shutdown = false;
        private static bool quiet = false;
        private AlertListener _workerThread = null;
        private static bool reconnecting = false;

        public UpdateThread(Form1 form)
        {
            theForm = form;
        }

        public void Start()
        {
            Log.Info("WDUpdateProgressApp::UpdateThread Start()");
            thread = new Thread(UpdateProcess);
            thread.Name = "DALMEVIA Software Update Progress Thread";
            thread.Start();
        }

        public void Stop()
        {
            StopAlertListening();
            if(exitEvent != null)
            {
                Log.Info("Stop exitEvent.Set");
                exitEvent.Set();
            }
        }

        private void InitWindow()
        {
            theForm.InitWindow(quiet);
        }

        private void UpdateProcess()
        {
            string[] args = System.Environment.GetCommandLineArgs();
            Log.Info("WDUpdateProgressApp::UpdateThread UpdateProcess()");
            TaskType task = ParseCommandLine(args);

            if (task == TaskType.invalid || task == TaskType.none)
                return;

            InitWindow();

            exitEvent = new AutoResetEvent(false);
            serviceIsBackEvent = new AutoResetEvent(false);
            callbackHandler = new UpdateServiceCallbackHandler(exitEvent, theForm);

            switch (task)
            {
                case TaskType.updateFromPath:
                    UpdateFromFile(updatePackageFullPath, overwrite);
                    break;
                case TaskType.updateAll:
                    UpdateAllAvailableComponents(overwrite);
                    break;
                case TaskType.getAvailable:
                    GetAvailableComponents();
                    break;
                case TaskType.monitor:
                    Monitor();
                    break;
                case TaskType.clear:
                    Clear();
                    break;
                default:
                    break;
            }

            switch (callbackHandler.result)
            {
                case UpdateResult.UpgradeSetComplete:
                    theForm.WriteBody(Strings.UpdateComplete);
                    theForm.PrepareToClose();
                    break;
                case UpdateResult.UpgradeSetCompleteRebootPending:
                    theForm.WriteBody(Strings.RebootRequiredToCompleteUpdate);
                    theForm.ShowRebootButtons();
                    break;
                case UpdateResult.UpgradeSetInstallingRebootPending:
                    theForm.WriteBody(Strings.RebootRequiredToCompleteUpdate);
                    theForm.ShowRebootButtons();
                    break;
                case UpdateResult.Cancelled:
                    theForm.WriteBody(Strings.UpdateCancelled);
                    theForm.PrepareToClose();
                    break;
                case UpdateResult.UpgradeSetFailed:
                    theForm.WriteBody(Strings.UpdateFailed);
                    theForm.PrepareToClose();
                    break;
                default:
                    theForm.WriteBody(Strings.Done);
                    theForm.PrepareToClose();
                    break;
            }

            theForm.SetProgress(1, 1, true);

            if (shutdown)
                theForm.Shutdown();
        }

        private bool IsArgOption(string arg, string option)
        {
            arg = arg.ToLower();
            option = option.ToLower();
            if (arg == "/" + option || arg == "-" + option || arg == "/" + option.Substring(0, 1) || arg == "-" + option.Substring(0, 1))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private enum TaskType
        {
            none,
            updateFromPath,
            updateAll,
            getAvailable,
            monitor,
            clear,
            invalid
        }

        private TaskType ParseCommandLine(string[] args)
        {
            TaskType task = TaskType.none;
            string cl = string.Empty;
            foreach (string s in args)
                cl += s + " ";
            cl = string.Format("ParseCommandLine: [{0}]", cl);
            Log.Info(cl);
            theForm.WriteSubText(cl);

            int i = 1;
            while(i < args.Length)
            {
                Log.Info("ParseCommandLine: args[{0}]={1}", i, args[i]);

                if (IsArgOption(args[i], "path"))
                {
                    task = (task == TaskType.none) ? TaskType.updateFromPath : TaskType.invalid;
                    if (++i < args.Length)
                    {
                        updatePackageFullPath = args[i];
                        Log.Info("ParseCommandLine: path={0}", updatePackageFullPath);

                        if (!Directory.Exists(updatePackageFullPath) && !System.IO.File.Exists(updatePackageFullPath))
                        {
                            theForm.WriteSubText(Strings.ErrorPathNotExistFmt, updatePackageFullPath);
                            task = TaskType.invalid;
                        }
                    }
                }
                else if (IsArgOption(args[i], "all"))
                {
                    task = (task == TaskType.none) ? TaskType.updateAll : TaskType.invalid;
                }
                else if (IsArgOption(args[i], "get"))
                {
                    task = (task == TaskType.none) ? TaskType.getAvailable : TaskType.invalid;
                }
                else if (IsArgOption(args[i], "monitor"))
                {
                    task = (task == TaskType.none) ? TaskType.monitor : TaskType.invalid;
                }
                else if (IsArgOption(args[i], "clear"))
                {
                    task = (task == TaskType.none) ? TaskType.clear : TaskType.invalid;
                }
                else if (IsArgOption(args[i], "over"))
                {
                    overwrite = true;
                }
                else if (IsArgOption(args[i], "shutdown"))
                {
                    shutdown = true;
                }
                else if (IsArgOption(args[i], "quiet"))
                {
                    quiet = true;
                    shutdown = true;  // quiet always means shutdown too
                }
                else
                {
                    // invalid command
                    task = TaskType.invalid;
                }
                i++;
            }

            if (task == TaskType.invalid || task == TaskType.none)
                PrintUsage();

            return task;
        }

        private void PrintUsage()
        {
            theForm.WriteBody(Strings.UsageFmt, Process.GetCurrentProcess().MainModule.FileName);
        }

        private void UpdateAllAvailableComponents(bool overwrite)
        {
            try
            {
                UpdateServiceClient client = new UpdateServiceClient(new InstanceContext(callbackHandler));
                client.Using(exitEvent, channel => { channel.UpdateAllAvailableComponents(overwrite); StartAlertListening(); });
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }

           if (callbackHandler.result == UpdateResult.UpgradeSelfRestartPending)
               StartReconnectToService();
        }

        private void UpdateFromFile(string path, bool overwrite)
        {
            try
            {
                UpdateServiceClient client = new UpdateServiceClient(new InstanceContext(callbackHandler));
                client.Using(exitEvent, channel => { channel.UpdateFromFile(path, overwrite); StartAlertListening(); });
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }

            if (callbackHandler.result == UpdateResult.UpgradeSelfRestartPending)
                StartReconnectToService();
        }

        private void Monitor()
        {
            try
            {
                UpdateServiceClient client = new UpdateServiceClient(new InstanceContext(callbackHandler));
                client.Using(exitEvent, channel => { reconnecting = false; StartAlertListening(); });
            }
            catch (Exception e)
            {
                Log.Except(e.Message);

                if (!IsUpdateServiceRunning())
                {
                    reconnecting = true;
                    theForm.WriteBody(Strings.UpdatingSelfReconnecting);
                    Log.Info("Exception with not IsUpdateServiceRunning. service reconnecting...");
                }
            }

            if (reconnecting || (callbackHandler.result == UpdateResult.UpgradeSelfRestartPending))
                StartReconnectToService();
        }

        private void StartReconnectToService()
        {
            Log.Info("StartReconnectToService: Wait 2 secs, then try to reconnect");
            Thread.Sleep(2000);
            serviceIsBackEvent.Reset();
            reconnecting = true;
            ReconnectToService();
        }

        private void ReconnectToService()
        {
            while (reconnecting)
            {
                try
                {
                    if (WaitForUpdateServiceToStart())
                    {
                        callbackHandler = new UpdateServiceCallbackHandler(exitEvent, theForm);
                        Monitor();
                    }
                }
                catch (Exception e)
                {
                    Log.Except("ReconnectToService: exception thrown, keep trying to connect. {0}", e.Message);
                }
            }
        }

        // returns true when service is started
        private static bool WaitForUpdateServiceToStart()
        {
            bool serviceStarted = false;
            try
            {
                WaitHandle[] waitHandles = { serviceIsBackEvent, exitEvent };
                switch (WaitHandle.WaitAny(waitHandles, new TimeSpan(0, 0, 5), false))
                {
                    case WaitHandle.WaitTimeout:
                        // if we're here then the event was not signalled within the allotted time
                        if (UpdateThread.IsUpdateServiceRunning())
                            serviceStarted = true;
                        else
                            reconnecting = true;
                        break;
                    case 0:
                        serviceStarted = true;
                        break;
                    case 1:
                        // signalled to end this thread.
                        reconnecting = false;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
            return serviceStarted;
        }

        private static void Clear()
        {
            // cancel the last update request
            Registry.SetString("SoftwareUpdate", "CurrentUpdateSetPath", "");
            Registry.SetString("SoftwareUpdate", "NewIdentityFile", "");
            Registry.SetString("SoftwareUpdate", "NewVersion", "");
            Registry.SetString("SoftwareUpdate", "OldIdentityFile", "");
            Registry.SetString("SoftwareUpdate", "CancelState", "None");
        }

        private void GetAvailableComponents()
        {
            try
            {
                Thread bgThread = new Thread(GetAvailableUpdatesWorker);
                bgThread.Start();
            }
            catch (SystemException e)
            {
                theForm.WriteSubText(e.Message);
            }
        }

        private void GetAvailableUpdatesWorker()
        {
            try
            {
                UpdateServiceClient client = new UpdateServiceClient(new InstanceContext(callbackHandler));
                client.Using(exitEvent, channel =>
                    { 
                        ComponentRelease bundle = channel.GetAvailableComponents();
                        if (bundle != null)
                        {
                            theForm.WriteBody(Strings.ReceivedAvailableComponentsFmt, bundle.Files.Length);
                            foreach (WDUpdateService.File file in bundle.Files)
                            {
                                theForm.WriteSubText(string.Format("{0}  available ver:{1}  installed ver:{2} newgreater:{3}  bytes:{4}  id:{5}",
                                    file.Name,
                                    file.Version,
                                    file.InstalledVersion,
                                    NewVersionGreater(file.Version, file.InstalledVersion),
                                    file.FileSize,
                                    file.Id));
                            }
                        }
                        else
                        {
                            theForm.WriteSubText("No response from server");
                        }
                        Log.Info("GetAvailableUpdatesWorker exitEvent.Set");
                        exitEvent.Set();
                    }
                    );
            }
            catch (SystemException e)
            {
                theForm.WriteSubText(e.Message);
            }
        }

        public void StartAlertListening()
        {
            try
            {
                StopAlertListening();
                Thread.Sleep(1000);
                _workerThread = new AlertListener(theForm);
                _workerThread.Start();
            }
            catch (SystemException e)
            {
                Log.Except(e.Message);
            }
        }

        public void StopAlertListening()
        {
            if (_workerThread != null)
            {
                _workerThread.Stop();
                _workerThread = null;
            }
        }

        static private bool NewVersionGreater(string newVerStr, string installedVerStr)
        {
            Version installedVersion = GetVersionObject(installedVerStr);
            Version newVersion = GetVersionObject(newVerStr);
            if (installedVersion != null && newVersion != null)
                return newVersion > installedVersion;
            else
                return false;
        }

        static private Version GetVersionObject(string version)
        {
            try
            {
                if (!string.IsNullOrEmpty(version))
                    return new Version(version);
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static bool IsUpdateServiceRunning()
        {
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == "WDUpdateService")
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        Log.Info("IsUpdateServiceRunning: WDUpdateService is running.");
                        return true;
                    }

                    break;
                }
            }

            Log.Info("IsUpdateServiceRunning: WDUpdateService is NOT running.");
            return false;
        }
    }
}

// The same contract is built once, in WDUpdateServiceProxy (010); this copy matches it and stays out.
#if WDUPDATEPROGRESSAPP_OWN_PROXY

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[ServiceContractAttribute(Namespace = "http://NORVENOR.ServiceModel.UpdateService", ConfigurationName = "IUpdateService", CallbackContract = typeof(IUpdateServiceCallback), SessionMode = SessionMode.Required)]
public interface IUpdateService
{
    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponents", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponentsResponse")]
    WDUpdateService.ComponentRelease GetAvailableComponents();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponents", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAvailableComponentsResponse")]
    System.Threading.Tasks.Task<ComponentRelease> GetAvailableComponentsAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateAllAvailableComponents", IsOneWay = true)]
    void UpdateAllAvailableComponents(bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateAllAvailableComponents", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateAllAvailableComponentsAsync(bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSelectedComponents", IsOneWay = true)]
    void UpdateSelectedComponents(ComponentRelease bundle, bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSelectedComponents", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateSelectedComponentsAsync(ComponentRelease bundle, bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateFromFile", IsOneWay = true)]
    void UpdateFromFile(string path, bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateFromFile", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateFromFileAsync(string path, bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/ResumeUpdate", IsOneWay = true)]
    void ResumeUpdate();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/ResumeUpdate", IsOneWay = true)]
    System.Threading.Tasks.Task ResumeUpdateAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTime", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTimeResponse")]
    System.DateTime GetLastCheckTime();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTime", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastCheckTimeResponse")]
    System.Threading.Tasks.Task<System.DateTime> GetLastCheckTimeAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTime", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTimeResponse")]
    System.DateTime GetLastUpdateTime();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTime", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetLastUpdateTimeResponse")]
    System.Threading.Tasks.Task<System.DateTime> GetLastUpdateTimeAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetProgressAppPath", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetProgressAppPathResponse")]
    string GetProgressAppPath();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetProgressAppPath", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetProgressAppPathResponse")]
    System.Threading.Tasks.Task<string> GetProgressAppPathAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFlag", IsOneWay = true)]
    void SetAutoInstallFlag(bool autoOn);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFlag", IsOneWay = true)]
    System.Threading.Tasks.Task SetAutoInstallFlagAsync(bool autoOn);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallHourOfDay", IsOneWay = true)]
    void SetAutoInstallHourOfDay(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallHourOfDay", IsOneWay = true)]
    System.Threading.Tasks.Task SetAutoInstallHourOfDayAsync(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfWeek", IsOneWay = true)]
    void SetAutoInstallDayOfWeek(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfWeek", IsOneWay = true)]
    System.Threading.Tasks.Task SetAutoInstallDayOfWeekAsync(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfMonth", IsOneWay = true)]
    void SetAutoInstallDayOfMonth(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallDayOfMonth", IsOneWay = true)]
    System.Threading.Tasks.Task SetAutoInstallDayOfMonthAsync(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFrequency", IsOneWay = true)]
    void SetAutoInstallFrequency(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/SetAutoInstallFrequency", IsOneWay = true)]
    System.Threading.Tasks.Task SetAutoInstallFrequencyAsync(int val);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlag", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlagResponse")]
    bool GetAutoInstallFlag();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlag", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFlagResponse")]
    System.Threading.Tasks.Task<bool> GetAutoInstallFlagAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDay", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDayResponse")]
    int GetAutoInstallHourOfDay();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDay", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallHourOfDayResponse")]
    System.Threading.Tasks.Task<int> GetAutoInstallHourOfDayAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeek", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeekResponse")]
    int GetAutoInstallDayOfWeek();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeek", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfWeekResponse")]
    System.Threading.Tasks.Task<int> GetAutoInstallDayOfWeekAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonth", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonthResponse")]
    int GetAutoInstallDayOfMonth();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonth", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallDayOfMonthResponse")]
    System.Threading.Tasks.Task<int> GetAutoInstallDayOfMonthAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequency", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequencyResponse")]
    int GetAutoInstallFrequency();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequency", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/GetAutoInstallFrequencyResponse")]
    System.Threading.Tasks.Task<int> GetAutoInstallFrequencyAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/Cancel", IsOneWay = true)]
    void Cancel();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/Cancel", IsOneWay = true)]
    System.Threading.Tasks.Task CancelAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/IsUpdateRunning", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/IsUpdateRunningResponse")]
    bool IsUpdateRunning();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/IsUpdateRunning", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/IsUpdateRunningResponse")]
    System.Threading.Tasks.Task<bool> IsUpdateRunningAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/RegisterCallback", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/RegisterCallbackResponse")]
    string RegisterCallback();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/RegisterCallback", ReplyAction = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/RegisterCallbackResponse")]
    System.Threading.Tasks.Task<string> RegisterCallbackAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UnregisterCallback", IsOneWay = true)]
    void UnregisterCallback(string regid);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UnregisterCallback", IsOneWay = true)]
    System.Threading.Tasks.Task UnregisterCallbackAsync(string regid);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemDefault", IsOneWay = true)]
    void UpdateSystemDefault();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemDefault", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateSystemDefaultAsync();

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemPath", IsOneWay = true)]
    void UpdateSystemPath(string path);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemPath", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateSystemPathAsync(string path);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTest", IsOneWay = true)]
    void UpdateSystemTest(string path, bool test, bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTest", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateSystemTestAsync(string path, bool test, bool overwrite);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTypeVersion", IsOneWay = true)]
    void UpdateSystemTypeVersion(string type, string version);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemTypeVersion", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateSystemTypeVersionAsync(string type, string version);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemSpecifiedVersion", IsOneWay = true)]
    void UpdateSystemSpecifiedVersion(string type, string version, string newVersion);

    [OperationContractAttribute(Action = "http://NORVENOR.ServiceModel.UpdateService/IUpdateService/UpdateSystemSpecifiedVersion", IsOneWay = true)]
    System.Threading.Tasks.Task UpdateSystemSpecifiedVersionAsync(string type, string version, string newVersion);
}
#endif
