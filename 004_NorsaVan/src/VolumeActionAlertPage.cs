using System.Collections.Generic;
using System.Linq;
using VelteDor;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// class to handle volume verification/rebuild alerts
    /// </summary>
    class VolumeActionAlertPage : AlertPage
    {
        // object to implement lock
        private object percentLock = new object();
        // variables store string to display
        private string line1 = "";
        private string line2 = "";
        // indicates which volume or system alert we display on LCD
        private int curVolIndex;
        // indicates if we need to update _vdjobs with current volumes actions
        private bool refreshVolumes = true;
        // indicates which volumes are being operated on
        private List<VirtualDiskJobs> _vdjobs;

        /// <summary>
        /// based on master LcdDisplayStrings.xml, new instance the page to display on LCD
        /// </summary>
        /// <param name="lines">list of string to display on LCD</param>
        public VolumeActionAlertPage(string name, string[] lines)
            : base(name, lines)
        {
            // Set before any lines are read, so OnVolumeEvent and DisplayDefault never see a null
            // list.
            _vdjobs  = new List<VirtualDiskJobs>();
            if (lines != null)
            {
                if (lines.Length > 0)
                {
                    line1 = lines[0];
                }
                if (lines.Length > 1)
                {
                    line2 = lines[1];
                }
            }
        }

        /// <summary>
        /// new instance the page to display on LCD
        /// </summary>
        /// <param name="line1">first line to display on LCD</param>
        public VolumeActionAlertPage(string name, string line1)
            : base(name,new string[0])
        {
            this.line1   = line1;
            _vdjobs = new List<VirtualDiskJobs>();
        }

        /// <summary>
        /// new instance the page to display on LCD
        /// </summary>
        /// <param name="line1">first line to display on LCD</param>
        /// <param name="line2">second line to display on LCD</param>
        public VolumeActionAlertPage(string name, string line1, string line2)
            : base(name, new string[0])
        {
            this.line1 = line1;
            this.line2 = line2;
            _vdjobs = new List<VirtualDiskJobs>();
        }
        
        public void SetRefreshVolumes(bool b)
        {
            // Setting true makes the next OnEnter start again at the first volume instead of
            // moving to the next one.
            refreshVolumes = b;
        }

        public void ClearVolumes()
        {
            lock (percentLock)
            {
                if (_vdjobs != null)
                {
                    _vdjobs.Clear();
                }
                curVolIndex = 0;
            }
            return;
        }

        public override bool OnEnter()
        {
            // new an alert detected, refresh all volumes and system we have
            if (refreshVolumes)
            {
                // Written outside percentLock; the locked branch below is what protects index
                // changes against OnVolumeEvent.
                curVolIndex = 0;
                refreshVolumes = false;
            }
            // try to move on to disk with next valid index number, if index out of range, reset it to 0
            else
            {
                lock (percentLock)
                {
                    if (_vdjobs != null)
                    {
                        if (curVolIndex >= _vdjobs.Count)
                        {
                            // Wraps to 0 and then moves to 1, so once the index has passed the
                            // end, a new pass skips entry 0; DisplayDefault wraps an index equal
                            // to Count back to 0.
                            curVolIndex = 0;
                        }
                        if (curVolIndex < _vdjobs.Count)
                        {
                            curVolIndex++;
                        }
                    }
                    else
                    {
                        curVolIndex = 0;
                    }
                }
            }

            bool r = base.OnEnter();
            // if this page is shown
            if (r)
            {
                // Any earlier subscription is removed first, so repeated entries keep a single
                // subscription in place.
                StorageInfoCache.GetInstance().StorageChangedEvent -= new System.EventHandler<StorageInfoEventArgs>(OnVolumeEvent);
                StorageInfoCache.GetInstance().StorageChangedEvent += new System.EventHandler<StorageInfoEventArgs>(OnVolumeEvent);
            }
            return r;
        }

        /// <summary>
        /// cannot unsubscribe it else later when re-enter, we don't know if new event happens
        /// </summary>
        public override void OnExit()
        {
            // if this alert is not enabled, unsubscribe it because nobody need it
            if (!Enabled)
            {
                // Only a disabled page unsubscribes, so an enabled page keeps collecting jobs
                // while it is hidden.
                StorageInfoCache.GetInstance().StorageChangedEvent -= new System.EventHandler<StorageInfoEventArgs>(OnVolumeEvent);
                ClearVolumes();
            }
            base.OnExit();
        }

        public override void Dispose()
        {
            // Only unsubscribes if Enabled is already false.
            OnExit();
        }

        /// <summary>
        /// Read latest data from _vdjobs, redo all calculations,
        /// and send them to LCD which will display latest info available.
        /// </summary>
        protected override void DisplayDefault()
        {
            double completion = 0;
            lock (percentLock)
            {
                if (_vdjobs != null)
                {
                    // The job list may have shrunk since OnEnter, so the index is checked again
                    // under the lock.
                    if (curVolIndex >= _vdjobs.Count)
                    {
                        curVolIndex = 0;
                    }
                    // for verify and rebuild, we should have one or more volumes being actioned
                    // for any other alert, _vdjobs should have 0 member
                    if ((curVolIndex < _vdjobs.Count) && _vdjobs.ElementAt(curVolIndex).jobs != null && _vdjobs.ElementAt(curVolIndex).jobs.Count > 0)
                    {
                        // Only the first job of the chosen volume is shown; with no jobs the page
                        // shows 0 %.
                        StorageJobCimElement job = _vdjobs.ElementAt(curVolIndex).jobs.ElementAt(0);
                        // take percent complete value from first action
                        completion = job.PercentComplete;
                    }
                }
            }
            DisplayController controller = DisplayController.GetInstance();
            List<string> strings = new List<string>();
            strings.Add(line1);
            // An empty second line leaves the percentage alone on row 2, for example "37 %".
            if ((null != line2) && (0 != line2.Length))
            {
                strings.Add(line2 + " " + completion.ToString() + " %");
            }
            else
            {
                strings.Add(completion.ToString() + " %");
            }
            SendToController(strings);
        }

        protected void OnVolumeEvent(object sender, StorageInfoEventArgs arg)
        {
            // someone stop monitoring this page
            if (!Enabled)
            {
                // Handlers are removed lazily on the next event after the page is disabled.
                StorageInfoCache.GetInstance().StorageChangedEvent -= new System.EventHandler<StorageInfoEventArgs>(OnVolumeEvent);
                ClearVolumes();
                return;
            }
            // if we are here, there must be somthing we are interested in.
            if (arg.vdjobs == null)
            {
                return;
            }

            lock (percentLock)
            {
                // The list is rebuilt from scratch for each event, so volumes that are no longer
                // in a matching state disappear.
                _vdjobs.Clear();
                // refresh _vdjobs for next time this page is shown 
                foreach (VirtualDiskJobs vdjobs in arg.vdjobs)
                {
                    // for system volume, we provide three kinds of alerts: rebuild / migrate / verification.
                    if (vdjobs.isSystem)
                    {
                        switch (vdjobs.vd.OperatingStatus)
                        {
                            case VirtualDiskCimElement.OperatingStatusEnum.Rebuilding:
                                // The page name selects the state: Rebuilding is shown as rebuild,
                                // Migrating as migrate and Verifying as verify,
                                // separately for system and other volumes.
                                if (Name == "WDBootVolumeRebuildAlert")
                                {
                                    _vdjobs.Add(vdjobs);
                                }
                                break;
                            case VirtualDiskCimElement.OperatingStatusEnum.Migrating:
                                if (Name == "WDBootVolumeMigrateAlert")
                                {
                                    _vdjobs.Add(vdjobs);
                                }
                                break;
                            case VirtualDiskCimElement.OperatingStatusEnum.Verifying:
                                if (Name == "WDBootVolumeVerifyAlert")
                                {
                                    _vdjobs.Add(vdjobs);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // for common volume, we provide three kinds of alerts: rebuild / migrate / verification.
                    else
                    {
                        switch (vdjobs.vd.OperatingStatus)
                        {
                            case VirtualDiskCimElement.OperatingStatusEnum.Rebuilding:
                                if (Name == "WDVolumeRebuildAlert")
                                {
                                    _vdjobs.Add(vdjobs);
                                }
                                break;
                            case VirtualDiskCimElement.OperatingStatusEnum.Migrating:
                                if (Name == "WDVolumeMigrateAlert")
                                {
                                    _vdjobs.Add(vdjobs);
                                }
                                break;
                            case VirtualDiskCimElement.OperatingStatusEnum.Verifying:
                                if (Name == "WDVolumeVerifyAlert")
                                {
                                    _vdjobs.Add(vdjobs);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            // happens only new actions are found on the box
            if (!(Displayed))
            {
                // A hidden page only stores the jobs; they are drawn on the next OnEnter.
                return;
            }
            DisplayDefault();
            return;
        }
    }
}
