/*
 * Turns a fixed list of WMI indication queries into running EventListeners, each sending its
 * events to the subclass's RaiseEvent. Start and Stop share the _listeners list, and Start always
 * clears it first.
 */
using System.Collections.Generic;
using System.Management;
using VelteDor;

namespace VelteTec
{
    /// <summary>
    /// Base of the *InfoListener classes: one EventListener per indication query, all calling
    /// RaiseEvent. A null query list listens to nothing.
    /// </summary>
    public abstract class BaseInfoListener
    {
        private IndicationQuery[] _queries;
        private List<EventListener> _listeners = new List<EventListener>();

        protected BaseInfoListener(IndicationQuery[] queries)
        {
            _queries = queries;
        }

        protected abstract void RaiseEvent(ManagementBaseObject eventArg);

        public void Start()
        {
            // Restarting without this would leave the earlier listeners running and still
            // delivering events.
            Stop();
            if (_queries == null)
            {
                return;
            }
            foreach (IndicationQuery q in _queries)
            {
                // Each query's namespace is resolved through Cim.GetScope, and its DueTime and
                // EventDelay go to its own listener unchanged.
                EventListener listener = new EventListener(Cim.GetScope(q.Namespace), new WqlEventQuery(q.Query),
                                                           RaiseEvent, q.DueTime, q.EventDelay);
                listener.Start();
                _listeners.Add(listener);
            }
        }

        public void Stop()
        {
            foreach (EventListener listener in _listeners)
            {
                listener.Stop();
            }
            // Clearing means a second Stop does nothing and the next Start begins with an empty
            // list.
            _listeners.Clear();
        }
    }
}
