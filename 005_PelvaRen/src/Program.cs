using System;
using System.ServiceProcess;

namespace PelvaRen
{
    static class Program
    {
        public static PelvaRenHost serviceHost = null;

        /// <summary>
        /// "-d" (any case, surrounding spaces trimmed) runs the monitors in a console until Enter
        /// is pressed. Without it, the process runs under the Service Control Manager.
        /// </summary>
        static void Main(string[] args)
        {
            // Both modes raise alerts, so the strings are set up first.
            AlertHelper.InitializeAlertStrings();

            if (args.Length > 0 && args[0].Trim().ToUpperInvariant() == "-D")
            {
                Console.WriteLine("Health Monitor Service Host");
                PelvaRenHost host = new PelvaRenHost();
                host.StartMonitors();
                Console.WriteLine("Press <Enter> to close.");
                Console.ReadLine();
                host.StopMonitors();
            }
            else
            {
                serviceHost = new PelvaRenHost();
                ServiceBase.Run(serviceHost);
            }
        }
    }
}
