/*
 * Chooses how the service runs. With a first argument of -D (any case, surrounding spaces ignored)
 * it hosts the NorsaVan singleton in a console ServiceHost, starts it, and stops it when Enter is
 * pressed. Otherwise it hands a NorsaVanHost to the service control manager through
 * ServiceBase.Run.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;

using WDSoftwareServicesLib;

namespace NorsaVan
{
    static class Program
    {
        // The main entry point for the process
        public static NorsaVanHost serviceHost = null;
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0].Trim().ToUpperInvariant() == "-D")
            {
                System.Console.WriteLine("LCD Service Host");
                NorsaVan w = NorsaVan.GetInstance();
                if (w == null)
                {
                    System.Console.WriteLine("Cannot create service instance.");
                    return;
                }
                // The host is opened before Start and closed after Stop. The using block disposes
                // it even if one of these throws.
                using (ServiceHost sh = new ServiceHost(w))
                {
                    sh.Open();
                    w.Start();
                    System.Console.WriteLine("Press <Enter> to close.");
                    System.Console.ReadLine();
                    w.Stop();
                    sh.Close();
                }
            }
            else
            {
                serviceHost = new NorsaVanHost();
                ServiceBase.Run(serviceHost);
            }
        }
    }
}
