using System;
using System.Collections.Generic;
using System.Management;
using VelteDor;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// The Drive Count page is the default page that is always displayed when then user is not
    /// interacting with other alerts and pages.
    /// </summary>
    class DriveCountPage : DisplayPage
    {
        /// <summary>
        /// Constructor for DriveCountPage.
        /// </summary>
        public DriveCountPage() : base("DriveCountPage", new string[0])
        {
            // Anchored with Enabled always on, so this is the page to fall back to.
            Anchored = true;
            Enabled = true;

            // Uses its own localhost scope, not Cim.GetScope.
            ManagementScope scope = new ManagementScope(@"\\localhost\root\wd_technologies");
            // Category 0 disks are left out of the count.
            driveSearch = new ManagementObjectSearcher(scope, new ObjectQuery("select FriendlyName from NORVENOR_PhysicalDisk where category != 0"));

            storageArrivalEventListener = new EventListener(
                    scope,
                    new WqlEventQuery("select * from NORVENOR_StorageArrivalEvent where SourceClassName='NORVENOR_PhysicalDisk'"),
                    StorageEventHandler,
                    0,
                    2000);

            storageDepartureEventListener = new EventListener(
                    scope,
                    new WqlEventQuery("select * from NORVENOR_StorageDepartureEvent where SourceClassName='NORVENOR_PhysicalDisk'"),
                    StorageEventHandler,
                    -1,
                    2000);

            storageModificationEventListener = new EventListener(
                    scope,
                    new WqlEventQuery("select * from NORVENOR_StorageModificationEvent where SourceClassName='NORVENOR_PhysicalDisk' or SourceClassName='NORVENOR_StoragePool'"),
                    StorageEventHandler,
                    -1,
                    2000);

            // Listeners start inside the constructor, so events can arrive before the caller has
            // finished setting up.
            storageArrivalEventListener.Start();
            storageDepartureEventListener.Start();
            storageModificationEventListener.Start();
        }

        /// <summary>
        /// Implement IDisposable interface
        /// stop all storage event listeners on class destructor
        /// </summary>
        public override void Dispose()
        {
            storageArrivalEventListener.Stop();
            storageDepartureEventListener.Stop();
            storageModificationEventListener.Stop();
        }

        // object to handle lock
        private object eventHandlerLock = new object();

        /// <summary>
        /// Event handler for storage event
        /// </summary>
        /// <param name="eventArg">event argument about storage</param>
        protected virtual void StorageEventHandler(ManagementBaseObject eventArg)
        {
            // use lock to make sure this function is called in sequence
            lock (eventHandlerLock)
            {
                // If we are not showing drive count info, don't bother monitoring anymore.
                if (Enabled)
                {
                    CalculateDriveCount();
                    // Update display to stay current.
                    if (Displayed)
                    {
                        DisplayDefault();
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Calculate the correct drive count to report to the user.
        /// </summary>
        protected void CalculateDriveCount()
        {
            // Get the new value for drive count.
            try
            {
                if (driveSearch != null)
                {
                    ManagementObjectCollection mObjCollection = driveSearch.Get();
                    if (null != mObjCollection)
                    {
                        // Each event runs the whole query again; failures keep the last count.
                        driveCount = mObjCollection.Count;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Send the latest drive count to LCD.
        /// </summary>
        protected override void DisplayDefault()
        {
            try
            {
                // Handle the case that we are re-displaying the page after being gone for a while.
                if (driveCount == 0)
                {
                    CalculateDriveCount();
                }
                List<string> strings = new List<string>();
                DisplayStringList DisplayStrings = DisplayStringList.GetInstance();
                strings.Add(DisplayStrings.Line("DriveCount", 0));
                strings.Add(driveCount.ToString());
                SendToController(strings);
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
        }

        /// <summary>
        /// Set by CalculateDriveCount()
        /// </summary>
        private volatile int driveCount;

        /// <summary>
        /// used to get drive count
        /// </summary>
        ManagementObjectSearcher driveSearch;

        /// <summary>
        /// listener to handle various storage events
        /// </summary>
        private volatile EventListener storageArrivalEventListener;
        private volatile EventListener storageDepartureEventListener;
        private volatile EventListener storageModificationEventListener;
    }
}
