/*
 * Runs the dashboard's startup and shutdown and holds the objects the rest of the program shares.
 * The static constructor creates the status objects (ServerInfo through SupportInfo) before
 * anything else runs. OnStartup then builds the Logger, the settings and the locale string table,
 * and applies any culture given on the command line. OnMainWindowLoaded later starts the status
 * objects listening. OnExit empties their handlers, disposes them, optionally starts a software
 * update and flushes the log. LaunchProcess wraps Process.Start so that a failed launch is logged
 * and returns null instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Windows;

using WDLocale;
using VelteTec;

namespace BSSDashboard
{
    public partial class App : Application
    {
        /// <summary>
        /// Created first in OnStartup and then passed to AppConfig; it is null before that, so code
        /// that can run earlier, such as InitTranslationLayer, checks it before logging.
        /// </summary>
        public static Logger Logger { get; private set; }

        /// <summary>
        /// Global application configuration, created at startup.
        /// </summary>
        public static AppConfig Settings { get; set; }

        /// <summary>
        /// Holds a new, unparsed CommandLine until OnStartup passes the startup arguments to Parse;
        /// after that its Culture value decides whether a culture is set.
        /// </summary>
        private static CommandLine _AppCommandLine = new CommandLine();
        public static CommandLine AppCommandLine { get { return _AppCommandLine; } }

        #region Creation and Destruction
        /// <summary>
        /// The static constructor runs before OnStartup, so every status object is created before
        /// the Logger exists.
        /// </summary>
        static App()
        {
            InitTranslationLayer();
        }

        private static String _AppFolderPath = "" ;
        public static String AppFolderPath {
            get
            {
                // An empty string marks the value as not yet computed; the folder of the assembly
                // that defines the running Application type is looked up once and then cached.
                if (0 == _AppFolderPath.Length)
                {
                    var info = new FileInfo(System.Windows.Application.Current.GetType().Assembly.Location);
                    _AppFolderPath = info.DirectoryName;
                }
                return _AppFolderPath;
            }
        }

        private static String _AppName = "";
        public static String AppName {
            get
            {
                // Cached after the first read and expects the executing assembly to carry an
                // AssemblyTitle attribute; an empty title is read again on every access, because
                // the empty string is also the not-yet-computed marker.
                if (0 == _AppName.Length)
                {
                    object[] titleAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)titleAttributes[0];

                    _AppName = titleAttribute.Title;
                }
                return _AppName;
            }
        }

        public static String Company
        {
            get { return "Example Storage";  }
        }

        public static String Version
        {
            get 
            {
                // Not cached: each read fetches the file version of the executing assembly's file
                // again.
                FileVersionInfo ffi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location); 
                return  ffi.FileVersion.ToString(); 
            }
        }

        public static String BuyLink
        {
            get { return "http://products.example/expansion-chassis"; }
        }

        public static Boolean IsInDesignMode
        {
            // True when LicenseManager reports design-time use, as when a visual designer hosts
            // the code instead of a running application.
            get { return LicenseManager.UsageMode == LicenseUsageMode.Designtime; }
        }

        public static MainWindow MainWin
        {
            get
            {
                // Throws instead of returning null when no main window has been assigned yet, and
                // casts the window to this project's MainWindow type.
                if (null == Instance.MainWindow)
                {
                    throw new NullReferenceException("App.Instance.MainWindow is null.");
                }
                return (MainWindow)Instance.MainWindow;
            }
        }

        public static Application Instance
        {
            get
            {
                // Throws a NullReferenceException when no WPF Application object exists, as in
                // code that runs outside a running application.
                if (null == System.Windows.Application.Current)
                {
                    throw new NullReferenceException("App.Instance is null.");
                }
                return System.Windows.Application.Current as App;
            }
        }
        #endregion

        /// <summary>
        /// startup, overriden from System.Windows.Application
        /// </summary>
        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            try
            {
                // The Logger has to exist before AppConfig, which receives it, and before every
                // later step that logs.
                Logger = new Logger(App.Company, App.AppName);
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "App.OnStartup()", 
                    (App.AppName + " " + App.Version + " starting up"));

                Settings = new AppConfig(Logger);
                
                // Load the StringTable
                System.Reflection.Assembly assembly = this.GetType().Assembly;
                // The string table is an embedded resource named by default namespace, folder and
                // file name. If it is missing, the stream is null, the StreamReader constructor
                // throws, and the catch below skips every remaining startup step.
                using (var sr = new StreamReader(assembly.GetManifestResourceStream("BSSDashboard.Locale.Dashboard.tmx")))
                {
                    LocaleMgr.LocaleFolder = App.AppFolderPath;
                    LocaleMgr.LocaleFile = "Dashboard.tmx";
                    // CreateInstance receives the full text of the table; the folder and file name
                    // are set before the call.
                    LocaleMgr.CreateInstance(sr.ReadToEnd(), null);
                }
                // Marks the unobserved exceptions of faulted tasks as observed and logs each inner
                // exception; the Handle callback returns true for all of them, so Handle rethrows
                // nothing.
                TaskScheduler.UnobservedTaskException += delegate(object sender, UnobservedTaskExceptionEventArgs e)
                {
                    e.SetObserved();
                    e.Exception.Handle((ex) =>
                    {
                        Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.OnStartup()", "UnobservedTaskException", ex);
                        return true;
                    });
                };

                _AppCommandLine.Parse(eventArgs.Args);
                // Applied after CreateInstance so that the locale manager exists; an empty Culture
                // keeps the default culture.
                if (_AppCommandLine.Culture.Length > 0)
                {
                    LocaleMgr.Instance.SetCulture(_AppCommandLine.Culture);
                }
            }
            catch (Exception e)
            {
                if (null != Logger)
                    Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.OnStartup()", "Threw an exception", e);
            }
            // Runs even when a startup step failed, so the application keeps starting with
            // whatever was set up before the failure.
            base.OnStartup(eventArgs);
        }

        protected override void OnExit(ExitEventArgs eventArgs)
        {
            try
            {
                // The status objects are shut down before any update is started, and the log is
                // flushed last.
                CloseTranslationLayer();
                if (IsSoftwareUpdateEnabled)
                {
                    // A specific update file takes priority; when no file is set, an update of all
                    // available components is started instead.
                    if (!String.IsNullOrEmpty(SoftwareUpdateToLaunch))
                    {
                        VelteTec.UpdateInfo.UpdateFromFileStatic(SoftwareUpdateToLaunch, true, true, false);
                        Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "App.OnExit()",
                                    "Initiated a software update from file: " + SoftwareUpdateToLaunch);
                    }
                    else
                    {
                        VelteTec.UpdateInfo.UpdateAllStatic(false, true, false);
                        Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "App.OnExit()",
                                    "Initiated a software update of all available components");
                    }
                }
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "App.OnExit()", (App.AppName + " " + App.Version + " shutting down"));
                Logger.Flush();
            }
            catch (Exception e)
            {
                if (null != Logger)
                    Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.OnExit()", "Threw an exception", e);
            }
            base.OnExit(eventArgs);
        }

        public static bool IsSoftwareUpdateEnabled { get; set; }
        public static string SoftwareUpdateToLaunch { get; set; }


        #region Translation Layer
        /// <summary>
        /// Created by the static constructor. StartListening and Dispose are called only on the
        /// first seven; AlertEmailInfo, AlertAudibleInfo and SupportInfo are only constructed here.
        /// </summary>
        public static ServerInfo ServerInfo { get; private set; }
        public static NetworkInfo NetworkInfo { get; private set; }
        public static StorageInfo StorageInfo { get; private set; }
        public static ActivityInfo ActivityInfo { get; private set; }
        public static AlertInfo AlertInfo { get; private set; }
        public static UpdateInfo UpdateInfo { get; private set; }
        public static HealthInfo HealthInfo { get; private set; }
        public static AlertEmailInfo AlertEmailInfo { get; private set; }
        public static AlertAudibleInfo AlertAudibleInfo { get; private set; }
        public static SupportInfo SupportInfo { get; private set; }

        /// <summary>
        /// Initializes all Translation Layer status objects
        /// </summary>
        static private void InitTranslationLayer()
        {
            // Everything runs in one try block, so if one constructor throws, the properties after
            // it stay null. Logger is still null at this point as well.
            try
            {
                ServerInfo = new ServerInfo();
                NetworkInfo = new NetworkInfo();
                StorageInfo = new StorageInfo();
                ActivityInfo = new ActivityInfo();
                AlertInfo = new AlertInfo();
                UpdateInfo = new UpdateInfo();
                HealthInfo = new HealthInfo();
                AlertEmailInfo = new AlertEmailInfo();
                AlertAudibleInfo = new AlertAudibleInfo();
                SupportInfo = new SupportInfo();
            }
            catch (Exception e)
            {
                if (null != Logger)
                    Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.InitTranslationLayer",
                                "Creating Translation Layer objects", e);
            }
        }

        /// <summary>
        /// Connects all event handlers
        /// </summary>
        static public void OnMainWindowLoaded()
        {
            // Start listening for further updates to Translation Layer status objects
            StartListeningToTranslationLayerEvents();
        }

        /// <summary>
        /// Start listening for future events on our Translation Layer objects
        /// </summary>
        static private void StartListeningToTranslationLayerEvents()
        {
            try
            {
                // Called only through OnMainWindowLoaded, so updates start arriving once the main
                // window has loaded; an exception from one call skips the calls after it.
                ServerInfo.StartListening();
                NetworkInfo.StartListening();
                StorageInfo.StartListening();
                ActivityInfo.StartListening();
                AlertInfo.StartListening();
                UpdateInfo.StartListening();
                HealthInfo.StartListening();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.StartListeningToTranslationLayerEvents",
                            "Initializing Translation Layer objects", e);
            }
        }

        /// <summary>
        /// Shuts down Translation Layer
        /// </summary>
        static private void CloseTranslationLayer()
        {
            try
            {
                // Unsubscribe event listeners for all TL objects    
                ServerInfo.InfoChanged = null;
                NetworkInfo.InfoChanged = null;
                StorageInfo.InfoChanged = null;
                StorageInfo.StoragePoolInfoChanged = null;
                ActivityInfo.InfoChanged = null;
                AlertInfo.InfoChanged = null;
                UpdateInfo.InfoChanged = null;
                HealthInfo.InfoChanged = null;
                HealthInfo.SensorStatusChanged = null;

                // The handler members above are assigned null before any Dispose call, which drops
                // every subscriber at once. As in the other methods, a throw from one call skips
                // the ones after it.
                ServerInfo.Dispose();
                NetworkInfo.Dispose();
                StorageInfo.Dispose();
                ActivityInfo.Dispose();
                AlertInfo.Dispose();
                UpdateInfo.Dispose();
                HealthInfo.Dispose();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.CloseTranslationLayer",
                            "Shutting down Translation Layer objects", e);
            }
        }

        /// <summary>
        /// Launches a process with the passed in path. 
        /// Any exceptions thrown get logged and are not propogated.
        /// </summary>
        public static System.Diagnostics.Process LaunchProcess(String path)
        {
            try
            {
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "App.LaunchProcess", path);
                // Process.Start can also return null when it starts no new process, so a null
                // result from either overload covers that case as well as a logged failure.
                return Process.Start(path);
            }
            catch (System.Exception eLaunchProc)
            {
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.LaunchProcess", "Threw an exception trying to launch: " + path, eLaunchProc);
            }
            return null;
        }

        /// <summary>
        /// Launches a process using the passed in <paramref name="startInfo"/>. Any exceptions thrown
        /// get caught, logged, and are not propogated.
        /// </summary>
        /// <param name="startInfo"></param>
        /// <returns></returns>
        public static System.Diagnostics.Process LaunchProcess(ProcessStartInfo startInfo)
        {
            try
            {
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Information, "App.LaunchProcess", startInfo.FileName);
                // Same contract as the path overload, except that the log records the FileName of
                // startInfo.
                return Process.Start(startInfo);
            }
            catch (System.Exception eLaunchProc)
            {
                Logger.Log(Logger.Destination.FileAndEvent, Logger.Severity.Error, "App.LaunchProcess", "Threw an exception trying to launch: " + startInfo.FileName, eLaunchProc);
            }
            return null;
        }

        #endregion
    }
}
