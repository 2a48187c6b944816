/*
 * Keeps an in-memory snapshot of alerts and rebuilds it when WMI reports an alert indication.
 * StartListening creates an AlertInfoListener, whose RaiseEvent calls RaiseInfoChanged; that
 * reloads the snapshot from NORVENOR_Alert and then notifies the InfoChanged subscribers.
 * AlertListLock guards the snapshot, and GetAlertList hands out a new list, so a reader never sees
 * a reload half done. Removing alerts, setting a resolution state and raising alerts go straight
 * to NORVENOR_Alert or AlertHelper; the snapshot changes only on Load or on an indication.
 */
using System;
using System.Collections.Generic;
using System.Management;
using VelteDor;

using WDSoftwareServicesLib;

namespace VelteTec
{
    /// <summary>
    /// Carries the BaseInfo whose data changed; AlertInfo passes itself.
    /// </summary>
    public class BaseInfoChangeEventArgs : EventArgs
    {
        private BaseInfo _info;
        public BaseInfo Info { get { return _info; } set { _info = value; } }

        public BaseInfoChangeEventArgs(BaseInfo info)
        {
            Info = info;
        }
    }

    public class AlertInfo : BaseInfo
    {
        /// <summary>
        /// Chains to the three-argument constructor, using the base class's default computer and
        /// credentials.
        /// </summary>
        public AlertInfo() : this(_defaultComputer, _defaultUsername, _defaultPassword)
        {
        }

        /// <summary>
        /// Replaced as a whole by LoadAlerts, always while AlertListLock is held.
        /// </summary>
        private List<Alert> Alerts = new List<Alert>();
        private object AlertListLock = new object();

        /// <summary>
        /// Volatile, so a listener reference written by Start or StopListening on one thread is
        /// seen by the others.
        /// </summary>
        private volatile AlertInfoListener _workerThread = null;

        public AlertInfo(string remoteComputer, string username, string password) : base(remoteComputer, username, password)
        {
        }

        public List<Alert> GetAlertList()
        {
            List<Alert> myAlertList = new List<Alert>();

            lock (AlertListLock)
            {
                foreach (Alert a in Alerts)
                {
                    // The caller gets a new list of new Alert objects built from the snapshot, so
                    // changes to that list leave Alerts untouched.
                    myAlertList.Add(new Alert(a));
                }
            }

            return myAlertList;
        }

        public bool RemoveAllAlerts()
        {
            return NORVENOR_Alert.RemoveAllAlerts();
        }

        public bool SetResolutionState(string alertId, AlertCimElement.AlertResolutionType resolutionState)
        {
            return NORVENOR_Alert.SetResolutionState(alertId, resolutionState);
        }

        public bool RemoveAlert(string alertId)
        {
            // True only when the removal returns code 0.
            return (NORVENOR_Alert.RemoveAlert(alertId) == 0);
        }

        public static uint RaiseAlert(string id, string caption, string message, AlertSeverityType severity, AlertEmailNotificationType emailNotification)
        {
            return AlertHelper.RaiseAlert(id, caption, message, severity, emailNotification);
        }

        public void StartListening()
        {
            try
            {
                // Always call this first to avoid multiple instances of a listener thread
                StopListening();

                _workerThread = new AlertInfoListener(this);
                _workerThread.Start();
            }
            catch (SystemException e)
            {
                // Failures while stopping or starting are logged and swallowed, so the caller gets
                // no signal that listening did not start.
                Log.Except(e.Message);
            }
        }

        public void StopListening()
        {
            // Does nothing when no listener exists. Clearing the reference after Stop lets the
            // next StartListening create a new listener.
            if (_workerThread != null)
            {
                _workerThread.Stop();
                _workerThread = null;
            }
        }

        public override void Load()
        {
            LoadAlerts();
        }

        public override void Dispose()
        {
            StopListening();
        }

        public override void RaiseInfoChanged()
        {
            // The delegate is copied into a local so a handler that unsubscribes between the check
            // and the call cannot leave a null to invoke. With no subscribers, the snapshot is not
            // reloaded at all.
            EventHandler<BaseInfoChangeEventArgs> listeners = InfoChanged;
            if (listeners != null)
            {
                LoadAlerts();
                listeners(this, new BaseInfoChangeEventArgs(this));
            }
        }

        private void LoadAlerts()
        {
            try
            {
                NORVENOR_Alert alertList = NORVENOR_Alert.GetInstance();

                // force re-selecting from WMI (since user is in a UI waiting for our agent to refresh)
                alertList.Load();

                // Each load builds a fresh list, so lists already returned by GetAlertList are
                // unaffected.
                lock (AlertListLock)
                {
                    Alerts = null;
                    if (Alerts == null)
                    {
                        Alerts = new List<Alert>();
                    }
                    else
                    {
                        Alerts.Clear();
                    }

                    foreach (KeyValuePair<Object, CimElement> entry in alertList)
                    {
                        // Assumes every value in the collection is an AlertCimElement. A failed
                        // cast is caught below as a SystemException and leaves the list holding
                        // only the entries added before it.
                        AlertCimElement alertObj = (AlertCimElement)entry.Value;
                        Alert alert = new Alert(alertObj);
                        Alerts.Add(alert);
                    }
                }
            }
            catch (ManagementException e)
            {
                // Every exception is logged and swallowed. A failure before the lock leaves the
                // previous snapshot in place.
                Log.Except("AlertInfo.StartListening: Management exception {0}", e.ToString());
            }
            catch (SystemException e)
            {
                Log.Except("AlertInfo.StartListening: System exception {0}", e.ToString());
            }
            catch (Exception e)
            {
                Log.Except("AlertInfo.StartListening: General exception {0}", e.ToString());
            }
        }
    }

    public class AlertInfoListener : BaseInfoListener
    {
        /// <summary>
        /// Static and shared by every listener instance; it watches NORVENOR_AlertIndication in the
        /// root\WD_Technologies namespace.
        /// </summary>
        private static IndicationQuery[] IndicationList =
            {
                new IndicationQuery("\\root\\WD_Technologies", "NORVENOR_AlertIndication", 0)
            };

        private AlertInfo _info = null;

        public AlertInfoListener(AlertInfo info) : base(IndicationList)
        {
            _info = info;
        }

        protected override void RaiseEvent(ManagementBaseObject eventArg)
        {
            Log.Debug(Log.Mask.WMIIndications, "Alert: " + System.DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            // The event's contents are ignored; any indication triggers a full reload and
            // notification.
            _info.RaiseInfoChanged();
        }
    }
}
