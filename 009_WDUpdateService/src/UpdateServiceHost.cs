/*
 * Runs the update service as a Windows service: on start it hosts UpdateService through a WCF
 * ServiceHost and then starts an AutoUpdateWorker, and on stop it shuts them down in reverse
 * order. Program.NotifyAutoUpdateSettingsChange forwards settings changes here through
 * NotifyAutoUpdateSettingsChanged.
 */
using System;
using System.ServiceProcess;
using System.ComponentModel;
using WDSoftwareServicesLib;
using System.ServiceModel;

namespace WDUpdateService
{
    /// <summary>
    /// UpdateServiceHost.
    /// </summary>
    public class UpdateServiceHost : System.ServiceProcess.ServiceBase
    {
        #region Private Member Variables

        /// <summary>
        /// Null until OnStart succeeds and again after OnStop.
        /// </summary>
        public AutoUpdateWorker autoInstallWorker;
        public ServiceHost serviceHost = null;
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// UpdateServiceHost.
        /// </summary>
        public UpdateServiceHost()
        {
            // This call is required by the Component Designer.
            InitializeComponent();

            this.ServiceName = "WDUpdateService";
        }


        /// <summary>
        /// OnStart.
        /// </summary>
        /// <param name="args">None.</param>
        protected override void OnStart(string[] args)
        {
            try
            {

                // If the service is started again, the earlier host is closed before a new one
                // replaces it.
                if (serviceHost != null)
                {
                    serviceHost.Close();
                }

                serviceHost = new ServiceHost(typeof(UpdateService));
                // Open the serviceHost to create listeners and start 
                // listening for messages.
                serviceHost.Open();

                // The worker is created only after Open succeeds, so a failed Open leaves no
                // worker running.
                autoInstallWorker = new AutoUpdateWorker();
                autoInstallWorker.Start();
            }
            catch (System.SystemException se)
            {
                // Clears the host so OnStop skips it, then logs and rethrows so the service
                // manager sees the start fail.
                serviceHost = null;
                string s = string.Format("UpdateServiceHost.OnStart: Error: {0} cannot Start service", se.Message);
                WDSoftwareServicesLib.Log.Error(s);
                throw new System.SystemException(s);
            }
        }

        /// <summary>
        /// OnStop.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                // The worker is stopped before the host is closed.
                if (this.autoInstallWorker != null)
                {
                    this.autoInstallWorker.Stop();
                    this.autoInstallWorker = null;
                }

                if (serviceHost != null)
                {
                    serviceHost.Close();
                    serviceHost = null;
                }
            }
            catch (System.SystemException se)
            {
                // Both references are cleared whichever step threw, and the error is only logged,
                // so OnStop does not throw.
                serviceHost = null;
                autoInstallWorker = null;
                Log.Except(se.Message);
            }
        }

        public void NotifyAutoUpdateSettingsChanged()
        {
            // The worker is null before a successful start and after stop; a settings change then
            // does nothing.
            if (this.autoInstallWorker != null)
            {
                this.autoInstallWorker.NotifySettingsChanged();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose, not from a
            // finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            //
            // UpdateServiceHost
            //
            components = new System.ComponentModel.Container();
            this.ServiceName = "WDUpdateService";
        }

     #endregion

    }//UpdateServiceHost
}//WDUpdateService
