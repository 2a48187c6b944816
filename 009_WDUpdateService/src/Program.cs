using System;
using System.ServiceProcess;
using System.ServiceModel;

namespace WDUpdateService
{
	/// <summary>
	/// Summary description for Program.
	/// </summary>
	public static class Program
	{
        public static UpdateServiceHost updateServiceHost = null;
        /// <summary>
        /// The worker of console mode (-d), which runs without an UpdateServiceHost.
        /// </summary>
        private static AutoUpdateWorker consoleWorker = null;

        /// <summary>
        /// This application has one parameter to debug the application.
        /// Use -d to debug.
        /// </summary>
        /// <param name="args">None</param>
        public static void Main(string[] args)
        {
             // Alert strings are set up before either mode starts, because the console path and
             // the service path both need them.
             UpdateServiceHelper.InitializeAlertStrings();
             
             // Only the first argument counts. Case and surrounding spaces are ignored, so " -d"
             // and "-D" both pick console mode.
             if (args.Length > 0 &&
                args[0].Trim().ToUpperInvariant() == @"-D")
             {
                   Console.WriteLine("Update Service Host");

                   // Create a ServiceHost instance
                   using (ServiceHost serviceHost = new ServiceHost(typeof(UpdateService)))
                      {
                      // Open the serviceHost to start listening for messages.
                      serviceHost.Open();

                            // Start the threaded timer for auto updates.
                            AutoUpdateWorker worker = new AutoUpdateWorker();
                            // Kept so NotifyAutoUpdateSettingsChange reaches it.
                            consoleWorker = worker;
                            worker.Start();

                            // The service can now be accessed.
                            Console.WriteLine("Press <Enter> to close.");
                            // The host and the worker run until Enter is pressed. The worker is
                            // then stopped before the host closes, matching OnStop.
                            Console.ReadLine();

                            // Close down timer and service.
                            worker.Stop();
                            serviceHost.Close();
                    }
                
             }
             else
             {
                 // Build UpdateServiceHost object and run it.
                 updateServiceHost = new UpdateServiceHost();
                 // Run blocks until the Service Control Manager stops the service.
                 ServiceBase.Run(updateServiceHost);
             }
        }

        /// <summary>
        /// A static entry point, so service operations can reach the running host without holding a
        /// reference to it.
        /// </summary>
        public static void NotifyAutoUpdateSettingsChange()
        {
            if (updateServiceHost != null)
            {
                updateServiceHost.NotifyAutoUpdateSettingsChanged();
            }
            else if (consoleWorker != null)
            {
                consoleWorker.NotifySettingsChanged();
            }
        }
    }
}
