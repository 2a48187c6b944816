// Stands in for WMI's System.Management: event subscriptions. A started watcher polls the store's
// events folder every 200 ms and hands on, in order, each event raised (by any process) after its
// Start whose namespace, class and WHERE clause match. A RegistryKeyChangeEvent query also watches
// the named registry key itself and fires when its values change.
using System;
using System.Linq;
using System.Threading;

namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class EventArrivedEventArgs : EventArgs
    {
        private readonly ManagementBaseObject newEvent;

        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            this.newEvent = newEvent;
        }

        public ManagementBaseObject NewEvent
        {
            get { return newEvent; }
        }
    }

    public class ManagementEventWatcher : IDisposable
    {
        private Thread thread;
        private volatile bool running;

        public ManagementEventWatcher(ManagementScope scope, EventQuery query)
        {
            Scope = scope ?? new ManagementScope();
            Query = query;
        }

        public ManagementScope Scope { get; set; }

        public EventQuery Query { get; set; }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            Wql q = Wql.Parse(Query.QueryString);
            long last = Store.Locked(() => Store.LastSequence());
            string registryKey = q.ClassName.Equals("RegistryKeyChangeEvent", StringComparison.OrdinalIgnoreCase) ? q.EqualsLiteral("KeyPath") : null;
            string registryState = RegistryState(registryKey);
            running = true;
            thread = new Thread(() =>
            {
                while (running)
                {
                    Thread.Sleep(200);
                    // As with WMI's own delivery thread, a failing read or handler does not end the
                    // subscription (nor the process).
                    try
                    {
                        foreach (var kv in Store.EventsAfter(last))
                        {
                            last = kv.Key;
                            ManagementBaseObject ev = kv.Value;
                            if (running && Store.SameNamespace(ev.Namespace, Scope.Path.Path) && Store.IsA(ev.ClassName, q.ClassName) && q.Matches(ev))
                            {
                                Fire(ev);
                            }
                        }
                        string state = RegistryState(registryKey);
                        if (running && state != registryState)
                        {
                            registryState = state;
                            ManagementBaseObject ev = new ManagementBaseObject(Scope.Path.Path, "RegistryKeyChangeEvent");
                            ev.Add("Hive", "string", q.EqualsLiteral("Hive"));
                            ev.Add("KeyPath", "string", registryKey);
                            Fire(ev);
                        }
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("ManagementEventWatcher: " + e.Message);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void Fire(ManagementBaseObject ev)
        {
            EventArrivedEventHandler handler = EventArrived;
            if (handler != null)
            {
                handler(this, new EventArrivedEventArgs(ev));
            }
        }

        /// <summary>The values under HKLM\keyPath as one string, or null when not watching a key.</summary>
        private static string RegistryState(string keyPath)
        {
            if (keyPath == null)
            {
                return null;
            }
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key == null ? string.Empty
                    : string.Join("\n", key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + Convert.ToString(key.GetValue(n))).ToArray());
            }
        }

        public void Stop()
        {
            running = false;
            Thread t = thread;
            thread = null;
            if (t != null && t != Thread.CurrentThread)
            {
                t.Join(1000);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
