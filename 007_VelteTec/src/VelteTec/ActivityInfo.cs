/*
 * Holds the controller's job activity list and owns at most one ActivityInfoListener; starting
 * always replaces the running listener, and Dispose stops it so no listener outlives the object.
 */
using System;
using System.Collections.Generic;
using WDSoftwareServicesLib;

namespace VelteTec
{
    /// <summary>
    /// The controller job activities, newest first, filled by ActivityInfoListener.
    /// </summary>
    public class ActivityInfo : BaseInfo
    {
        public List<ActivityJobInfo> Activities = new List<ActivityJobInfo>();

        private volatile ActivityInfoListener _workerThread = null;

        public ActivityInfo() : this(_defaultComputer, _defaultUsername, _defaultPassword)
        {
        }

        public ActivityInfo(string remoteComputer, string username, string password) : base(remoteComputer, username, password)
        {
        }

        public void StartListening()
        {
            try
            {
                // Stopping first means a second StartListening never leaves an earlier listener
                // still running beside the new one.
                StopListening();

                _workerThread = new ActivityInfoListener(this);
                _workerThread.Start();
            }
            catch (SystemException e)
            {
                // Only the message is logged; on failure _workerThread may stay null, so no
                // listener runs until the next successful start.
                Log.Except(e.Message);
            }
        }

        public void StopListening()
        {
            if (_workerThread != null)
            {
                // Stop runs before the field is cleared, so a concurrent reader never sees null
                // while the old listener is still active.
                _workerThread.Stop();
                _workerThread = null;
            }
        }

        public override void Dispose()
        {
            StopListening();
        }

        public override void RaiseInfoChanged()
        {
            // The handler is copied to a local so a subscriber removed on another thread between
            // the check and the call cannot cause a call on null.
            EventHandler<BaseInfoChangeEventArgs> handler = InfoChanged;
            if (handler != null)
            {
                handler(this, new BaseInfoChangeEventArgs(this));
            }
        }
    }
}
