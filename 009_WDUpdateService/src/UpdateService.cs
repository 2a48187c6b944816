/*
 * Exposes the update service's operations to WCF clients by forwarding each call, with its
 * arguments unchanged, to a static member of UpdateServiceHelper; the last-check and last-update
 * times are the exception and are read from SystemProperties. The class keeps no fields of its
 * own. Each client session gets its own instance, but whatever state these calls touch lives
 * behind those static members and is seen alike by every session.
 */
using System;
using System.ServiceModel;

namespace WDUpdateService
{
    /// <summary>
    /// The WCF service behind IUpdateService: one instance per client session, each operation
    /// handed to UpdateServiceHelper. Progress reaches the clients through the callback channels
    /// that RegisterCallback keeps.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class UpdateService : IUpdateService
    {
        public ComponentRelease GetAvailableComponents()
        {
            return UpdateServiceHelper.GetAvailableComponentsBundle();
        }

        /// <summary>
        /// The overwrite flag goes on untouched, and the method returns nothing to the client once
        /// the helper call has returned.
        /// </summary>
        public void UpdateAllAvailableComponents(bool overwrite)
        {
            UpdateServiceHelper.UpdateAllAvailableComponents(overwrite);
        }

        public void UpdateSelectedComponents(ComponentRelease bundle, bool overwrite)
        {
            UpdateServiceHelper.UpdateSelectedComponents(bundle, overwrite);
        }

        public void UpdateFromFile(string path, bool overwrite)
        {
            UpdateServiceHelper.UpdateFromFile(path, overwrite);
        }

        public void ResumeUpdate()
        {
            UpdateServiceHelper.ResumeUpdate();
        }

        public DateTime GetLastCheckTime()
        {
            return SystemProperties.GetLastUpdateCheckTime();
        }

        public DateTime GetLastUpdateTime()
        {
            return SystemProperties.GetLastUpdateTime();
        }

        /// <summary>
        /// Each request runs PrepareProgressAppDir again and returns its result, because nothing is
        /// cached in this per-session instance.
        /// </summary>
        public string GetProgressAppPath()
        {
            return UpdateServiceHelper.PrepareProgressAppDir();
        }

        public void SetAutoInstallFlag(bool autoOn)
        {
            UpdateServiceHelper.SetAutoInstallFlag(autoOn);
        }

        /// <summary>
        /// The value is passed on as given and this layer checks no range, so any limits are the
        /// ones the helper applies; the other AutoInstall setters below work the same way.
        /// </summary>
        public void SetAutoInstallHourOfDay(int val)
        {
            UpdateServiceHelper.SetAutoInstallHourOfDay(val);
        }

        public void SetAutoInstallDayOfWeek(int val)
        {
            UpdateServiceHelper.SetAutoInstallDayOfWeek(val);
        }

        public void SetAutoInstallDayOfMonth(int val)
        {
            UpdateServiceHelper.SetAutoInstallDayOfMonth(val);
        }

        public void SetAutoInstallFrequency(int val)
        {
            UpdateServiceHelper.SetAutoInstallFrequency(val);
        }

        public bool GetAutoInstallFlag()
        {
            return UpdateServiceHelper.GetAutoInstallFlag();
        }

        public int GetAutoInstallHourOfDay()
        {
            return UpdateServiceHelper.GetAutoInstallHourOfDay();
        }

        public int GetAutoInstallDayOfWeek()
        {
            return UpdateServiceHelper.GetAutoInstallDayOfWeek();
        }

        public int GetAutoInstallDayOfMonth()
        {
            return UpdateServiceHelper.GetAutoInstallDayOfMonth();
        }

        public int GetAutoInstallFrequency()
        {
            return UpdateServiceHelper.GetAutoInstallFrequency();
        }

        public void Cancel()
        {
            UpdateServiceHelper.Cancel();
        }

        public bool IsUpdateRunning()
        {
            return UpdateServiceHelper.IsUpdateRunning();
        }

        /// <summary>
        /// The returned string is the key a client later passes to UnregisterCallback to end this
        /// registration.
        /// </summary>
        public string RegisterCallback()
        {
            return UpdateServiceHelper.RegisterCallback();
        }

        public void UnregisterCallback(string regid)
        {
            UpdateServiceHelper.UnregisterCallback(regid);
        }

        /// <summary>
        /// WCF does not allow two operations of one name in a contract, so these overloads can be
        /// exposed side by side only if IUpdateService gives each a distinct operation name.
        /// </summary>
        public void UpdateSystem()
        {
            UpdateServiceHelper.UpdateSystem();
        }

        public void UpdateSystem(string path)
        {
            UpdateServiceHelper.UpdateSystem(path);
        }

        public void UpdateSystem(string path, bool test, bool overwrite)
        {
            UpdateServiceHelper.UpdateSystem(path, test, overwrite);
        }

        public void UpdateSystem(string type, string version)
        {
            UpdateServiceHelper.UpdateSystem(type, version);
        }

        public void UpdateSystem(string type, string version, string newVersion)
        {
            UpdateServiceHelper.UpdateSystem(type, version, newVersion);
        }
    }
}
