/*
 * Listens for WMI alert indications from the update service and turns them into console messages
 * and signals for the rest of the client. The constructor registers a single EventListener whose
 * handler is RaiseEvent, and Start and Stop switch that listener on and off. Each indication makes
 * RaiseEvent re-read every current alert through GetAlerts rather than using the event payload.
 * Terminal alerts print a message, set Program.exitEvent and stop listening. An installing alert
 * sets Program.serviceIsBackEvent, which wakes Program's reconnect wait.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using VelteDor;
using WDSoftwareServicesLib;

using WDUpdateServiceResource;

namespace WDUpdateServiceClient
{
    public class AlertListener
    {
        /// <summary>
        /// Both events are copied from Program's static fields in the constructor, so Program must
        /// create them before any AlertListener is built; otherwise they stay null and the null
        /// checks below skip the signals.
        /// </summary>
        volatile AutoResetEvent exitEvent;
        volatile AutoResetEvent serviceIsBackEvent = null;
        IndicationQuery indicationQuery = null;
        protected List<EventListener> EventListenerList;

        public AlertListener()
        {
            // The copies share the same AutoResetEvent objects as Program, so Set here wakes waits
            // made through Program's fields.
            exitEvent = Program.exitEvent;
            serviceIsBackEvent = Program.serviceIsBackEvent;
            try
            {
                // create a WMI indicationQuery
                indicationQuery = new IndicationQuery("\\root\\WD_Technologies",
                                                        "NORVENOR_AlertIndication",
                                                        0,
                                                        0);
                // create a list of event listeners
                EventListenerList = new List<EventListener>();
                // add the indication event to the list
                ManagementScope scope = Cim.GetScope(indicationQuery.Namespace);
                // The WQL text, due time and delay all come from the IndicationQuery built above,
                // so changing the indication class or timing only needs that constructor call
                // changed.
                WqlEventQuery query = new WqlEventQuery(indicationQuery.Query);
                // RaiseEvent is passed as the callback, so every indication the query matches runs
                // it on whatever thread EventListener delivers on.
                EventListener indicationListener =
                    new EventListener(scope, query, RaiseEvent, indicationQuery.DueTime, indicationQuery.EventDelay);
                EventListenerList.Add(indicationListener);
            }
            catch (Exception e)
            {
                // A failure here is only logged; the listener then holds whatever the list
                // contained when the exception was thrown.
                Log.Except(e.Message);
            }
        }

        /// <summary>
        /// A WMI indication event delegate, handler.  Called when an indication event is received.
        /// </summary>
        /// <param name="eventArg"></param>
        protected void RaiseEvent(ManagementBaseObject eventArg)
        {
            Log.Debug("AlertListener.RaiseEvent: enter");
            try
            {
                // The eventArg payload is not read; the full set of alerts is reloaded instead, so
                // a single indication can act on several alerts.
                List<AlertCimElement> alerts = GetAlerts();

                if (alerts != null)
                {
                    foreach (AlertCimElement alert in alerts)
                    {
                        Log.Debug("AlertListener.RaiseEvent: alert={0} time={1}", alert.AlertID, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

                        // if a per-file progress message hasn't been received in a while
                        if (DateTime.Now - Program.lastProgressMessageTime > TimeSpan.FromSeconds(3))
                        {
                            // Program.lastProgressMessageTime starts at DateTime.MaxValue, so
                            // DateTime.Now minus it is negative and these terminal alerts are
                            // ignored until a progress callback has arrived. After that they are
                            // handled only once progress has been quiet for over three seconds:
                            // progress at 10:00:00 and an alert at 10:00:02 is skipped, at
                            // 10:00:04 it stops the client.
                            if (alert.AlertID == "WDUpdateComplete")
                            {
                                StopNotify(Strings.UpdateComplete);
                            }
                            else if (alert.AlertID == "WDUpdateFailed")
                            {
                                StopNotify(Strings.UpdateFailed);
                            }
                            else if (alert.AlertID == "WDUpdateWaitingForReboot")
                            {
                                StopNotify(Strings.RebootRequiredToCompleteUpdate);
                            }
                            else if (alert.AlertID == "WDUpdateNeedsAssistance")
                            {
                                StopNotify(Strings.Done);
                            }
                        }

                        // These two alerts are checked whatever the three-second rule decided,
                        // since they only report status and do not end the run.
                        if (alert.AlertID == "WDUpdateWaitingForRestart")
                        {
                            Console.WriteLine(Strings.UpdatingSelfReconnecting);
                        }
                        else if (alert.AlertID == "WDUpdateInstalling")
                        {
                            Console.WriteLine(Strings.Installing);
                            if (serviceIsBackEvent != null)
                            {
                                // This wakes Program.WaitForUpdateServiceToStart with index 0,
                                // which makes the reconnect loop call Monitor again.
                                serviceIsBackEvent.Set();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
        }

        public void StopNotify(string msg)
        {
            Console.WriteLine(msg);
            if (exitEvent != null)
            {
                // Setting exitEvent before stopping the listeners lets the waiting main flow
                // continue even if Stop fails and only logs.
                exitEvent.Set();
            }
            Stop();
        }

        public void Start()
        {
            try
            {
                // The try wraps the whole loop, so an exception from one listener is logged and
                // the listeners after it are not started.
                foreach (EventListener eventListener in EventListenerList)
                {
                    eventListener.Start();
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
        }

        public void Stop()
        {
            try
            {
                foreach (EventListener eventListener in EventListenerList)
                {
                    eventListener.Stop();
                }
            }
            catch (Exception e)
            {
                Log.Except(e.Message);
            }
        }

        // get all the alerts, and we don't assume there is just one, although there usually is
        public List<AlertCimElement> GetAlerts()
        {
            List<AlertCimElement> alertList = null;

            try
            {
                // The list is created before any WMI access, so on any failure below the caller
                // still gets a list, possibly empty or partly filled, and RaiseEvent's loop simply
                // runs fewer times.
                alertList = new List<AlertCimElement>();
                if (alertList == null)
                {
                    alertList = new List<AlertCimElement>();
                }
                else
                {
                    alertList.Clear();
                }

                NORVENOR_Alert norvenorAlerts = NORVENOR_Alert.GetInstance();
                // Load refreshes the alert instances before enumeration; each enumerated pair's
                // Value is then cast to AlertCimElement.
                norvenorAlerts.Load();

                // get each one (probably only one of them)
                foreach (var item in norvenorAlerts)
                {
                    alertList.Add((AlertCimElement)item.Value);
                }
            }
            catch (ManagementException me)
            {
                // ManagementException is itself a SystemException, so it must be caught first to
                // get its own log text.
                Log.Except("AlertInfo.StartListening: Management exception {0}", me.ToString());
            }
            catch (SystemException se)
            {
                Log.Except("AlertInfo.StartListening: System exception {0}", se.ToString());
            }
            catch (Exception e)
            {
                Log.Except("AlertInfo.StartListening: General exception {0}", e.ToString());
            }

            return alertList;
        }
    }
}
