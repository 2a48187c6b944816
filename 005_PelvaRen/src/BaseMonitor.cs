using System;

namespace PelvaRen
{
    /// <summary>
    /// What a monitor gets at Start: the host that created it, which finds the other monitors by
    /// name.
    /// </summary>
    public class MonitorParameters
    {
        public PelvaRenHost service;
    }

    /// <summary>
    /// Base of the health monitors: a name the host finds it by, the parameters given at Start and
    /// a running flag that Stop clears, so late timer and event callbacks return.
    /// </summary>
    public abstract class BaseMonitor
    {
        protected MonitorParameters _params;
        private volatile bool _running;

        public string Name { get; private set; }

        public BaseMonitor(string name)
        {
            Name = name;
        }

        public bool IsRunning()
        {
            return _running;
        }

        public virtual void Start(MonitorParameters param)
        {
            _params = param;
            _running = true;
        }

        public virtual void Stop()
        {
            _running = false;
        }
    }

    /// <summary>
    /// Which disk lists a storage status update carries.
    /// </summary>
    [Flags]
    public enum StorageStatusEventType
    {
        EventTypeNone = 0,
        EventTypePD = 1,
        EventTypeVD = 2,
        EventTypeAll = EventTypePD | EventTypeVD
    }
}
