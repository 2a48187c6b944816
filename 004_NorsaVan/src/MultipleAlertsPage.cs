using System.Collections.Generic;

namespace NorsaVan
{
    /// <summary>
    /// Keeps a set of alert names shown on one page; every access goes through alertsLock because
    /// buttons, timers and events call in from different threads.
    /// </summary>
    class MultipleAlertsPage : AlertPage
    {
        // list to store alerts
        private List<string> alerts;
        // lock over the list above
        private object alertsLock;

        /// <summary>
        /// class to represent a page can display muliple alert content.
        /// if there are multiple alerts, controller trys to sequentially roll among those.
        /// </summary>
        /// <param name="name">Unique name of the page</param>
        /// <param name="lines">List of strings, each represents a line</param>
        public MultipleAlertsPage(string name, string[] lines)
            : base(name, lines)
        {
            alerts = new List<string>();
            alertsLock = new object();
        }

        public bool IsAnyAlertOn()
        {
            lock (alertsLock)
            {
                return alerts.Count>0?true:false;
            }
        }

        public bool IsAlertOn(string alertName)
        {
            lock (alertsLock)
            {
                return alerts.Contains(alertName);
            }
        }

        public void SetAlert(string alertName)
        {
            lock (alertsLock)
            {
                if (!alerts.Contains(alertName))
                {
                    // Duplicates are skipped, so one ClearAlert removes a name however often it
                    // was set.
                    alerts.Add(alertName);
                }
            }
        }

        public void ClearAlert(string alertName)
        {
            lock (alertsLock)
            {
                if (alerts.Contains(alertName))
                {
                    alerts.Remove(alertName);
                }
            }
        }
    }

}
