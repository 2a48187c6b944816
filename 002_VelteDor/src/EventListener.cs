/*
 * Lets a handler react to WMI events, with optional timing rules. IndicationQuery only carries one
 * subscription's settings. EventListener drives a ManagementEventWatcher. It can make a one-shot
 * null call from a timer, and it gathers events that fall inside eventDelay into one call that
 * carries the last of them. timerLock guards the timers and the pending event across the watcher
 * thread, the timer callbacks and Start/Stop. CimIndication attaches a caller's
 * EventArrivedEventHandler straight to a watcher, created on Subscribe and dropped on Unsubscribe.
 */
using System;
using System.Management;
using WDSoftwareServicesLib;
using System.Threading;

namespace VelteDor
{
    /// <summary>
    /// One event subscription as the data layer lists it: namespace, WQL, first-call delay and the
    /// window in which events are gathered into one call.
    /// </summary>
    public class IndicationQuery
    {
        public string Namespace { get; private set; }
        public string Query { get; private set; }
        public int DueTime { get; private set; }
        public int EventDelay { get; private set; }

        /// <summary>
        /// Values are stored without checks; the defaults mean no first call (-1) and each event
        /// delivered at once (0).
        /// </summary>
        public IndicationQuery(string ns, string query, int dueTime = -1, int eventDelay = 0)
        {
            Namespace = ns;
            Query = query;
            DueTime = dueTime;
            EventDelay = eventDelay;
        }
    }

    /// <summary>
    /// Watches one event query and calls the handler. A dueTime of 0 or more calls the handler once
    /// with null that long after Start (the first load); -1 never. Events arriving within
    /// eventDelay of the first one are gathered into one call with the last of them.
    /// </summary>
    public class EventListener
    {
        public delegate void EventHandler(ManagementBaseObject eventArg);

        /// <summary>
        /// Built once in the constructor; its EventArrived goes to OnEventArrived, so one listener
        /// keeps one watcher across Start/Stop.
        /// </summary>
        private readonly ManagementEventWatcher watcher;
        private readonly EventHandler handler;
        private readonly int dueTime;
        private readonly int eventDelay;
        private readonly object timerLock = new object();
        private Timer firstTimer;
        private Timer delayTimer;
        /// <summary>
        /// Non-null while a gather window is open; OnDelayElapsed takes it and sets it back to
        /// null, which lets the next event open a new window.
        /// </summary>
        private ManagementBaseObject pendingEvent;

        public EventListener(ManagementScope scope, EventQuery query, EventHandler handler, int dueTime = -1, int eventDelay = 0)
        {
            this.handler = handler;
            this.dueTime = dueTime;
            this.eventDelay = eventDelay;
            this.watcher = new ManagementEventWatcher(scope, query);
            this.watcher.EventArrived += OnEventArrived;
        }

        public void Start()
        {
            watcher.Start();
            if (dueTime >= 0)
            {
                lock (timerLock)
                {
                    // Timeout.Infinite as the period makes this a one-shot timer, so the handler
                    // gets null once, on a pool thread, dueTime ms after Start.
                    firstTimer = new Timer(o => Call(null), null, dueTime, Timeout.Infinite);
                }
            }
        }

        public void Stop()
        {
            watcher.Stop();
            lock (timerLock)
            {
                // Stop disposes and nulls both timers, so a later Start creates a fresh first
                // timer.
                if (firstTimer != null) { firstTimer.Dispose(); firstTimer = null; }
                if (delayTimer != null) { delayTimer.Dispose(); delayTimer = null; }
            }
        }

        private void OnEventArrived(object sender, EventArrivedEventArgs e)
        {
            // Without a delay the lock and timers are bypassed and each event reaches the handler
            // on the watcher's thread.
            if (eventDelay <= 0)
            {
                Call(e.NewEvent);
                return;
            }
            lock (timerLock)
            {
                // Example with eventDelay 500: events at 0, 100 and 300 ms start one timer at 0,
                // and when it fires near 500 ms the handler gets the 300 ms event.
                bool armed = pendingEvent != null;
                pendingEvent = e.NewEvent;
                if (!armed)
                {
                    if (delayTimer != null) { delayTimer.Dispose(); }
                    delayTimer = new Timer(OnDelayElapsed, null, eventDelay, Timeout.Infinite);
                }
            }
        }

        private void OnDelayElapsed(object state)
        {
            ManagementBaseObject ev;
            lock (timerLock)
            {
                // Taken and cleared under the lock, so an event arriving while the handler runs
                // opens a new window instead of being lost.
                ev = pendingEvent;
                pendingEvent = null;
            }
            // The handler runs outside the lock, so a slow handler does not hold up
            // OnEventArrived.
            Call(ev);
        }

        private void Call(ManagementBaseObject ev)
        {
            try
            {
                handler(ev);
            }
            catch (Exception ex)
            {
                // Exceptions from the handler are logged and kept from escaping onto the watcher
                // or timer thread.
                Log.Except("EventListener handler exception: {0}", ex);
            }
        }
    }

    /// <summary>
    /// An event subscription that is built first and started by Subscribe.
    /// </summary>
    public class CimIndication
    {
        private readonly ManagementScope scope;
        private readonly string wql;
        private readonly EventArrivedEventHandler handler;
        private ManagementEventWatcher watcher;

        public CimIndication(string ns, string wql, EventArrivedEventHandler handler)
            : this(Cim.GetScope(ns), wql, handler)
        {
        }

        public CimIndication(ManagementScope scope, string wql, EventArrivedEventHandler handler)
        {
            this.scope = scope;
            this.wql = wql;
            this.handler = handler;
        }

        public void Subscribe()
        {
            // A second Subscribe while subscribed returns at once, so the handler is not attached
            // twice.
            if (watcher != null)
            {
                return;
            }
            watcher = new ManagementEventWatcher(scope, new WqlEventQuery(wql));
            watcher.EventArrived += handler;
            watcher.Start();
        }

        public void Unsubscribe()
        {
            if (watcher != null)
            {
                // Stop, detach and drop the watcher so a later Subscribe builds and starts a new
                // one.
                watcher.Stop();
                watcher.EventArrived -= handler;
                watcher = null;
            }
        }
    }
}
