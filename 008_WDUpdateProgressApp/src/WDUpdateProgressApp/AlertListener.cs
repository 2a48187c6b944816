/*
 * Watches update alerts published through CIM/WMI and turns them into progress, close or reboot
 * states on Form1. Start subscribes RaiseEvent to NORVENOR_AlertIndication events in
 * root\WD_Technologies and also starts a timer that runs CheckForTerminate. Both callbacks ignore
 * what triggered them and re-read the full alert store through GetAlerts. RaiseEvent handles
 * in-progress alerts; CheckForTerminate handles the end states. An end state signals the exitEvent
 * shared with UpdateThread, switches the form, and calls Stop, which tears down the timer and the
 * listeners that Start created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelteDor;
using WDUpdateServiceResource;
using System.Threading;
using System.Management;
using WDSoftwareServicesLib;


namespace WDUpdateProgressApp
{
    public class AlertListener
    {
        /// <summary>
        /// Set by UpdateCloseForm and UpdateRebootForm once an end-state alert is seen.
        /// </summary>
        private volatile AutoResetEvent exitEvent = null;
        /// <summary>
        /// Set by RaiseEvent when an installing alert shows that the service is running again.
        /// </summary>
        private volatile AutoResetEvent serviceIsBackEvent = null;
        /// <summary>
        /// These fields are read from the timer callback, which runs on a thread-pool thread.
        /// </summary>
        private volatile Form1 form = null;

        private IndicationQuery indicationQuery = null;       // WQL

        /// <summary>
        /// Built by Start with a single listener and walked by Stop, so it stays null until Start
        /// has run.
        /// </summary>
        protected List<EventListener> EventListenerList = null;
        private Timer terminateTimer = null;

        //*********************************************************************
        /// <summary>
        /// AlertListener constructor.
        /// </summary>
        /// <param name="_form">Form1.</param>
        //*********************************************************************
        public AlertListener( Form1 _form )
        {
            // Only the references are copied, at construction time. If UpdateThread has not yet
            // created an event, that field stays null and the null checks below skip every Set.
            exitEvent = UpdateThread.exitEvent;
            serviceIsBackEvent = UpdateThread.serviceIsBackEvent;
            form = _form;
        }

        //*********************************************************************
        /// <summary>
        /// AlertListener delegate to check for a terminate alert.
        /// </summary>
        /// <param name="state">Timer state, not used.</param>
        //*********************************************************************
        protected void CheckForTerminate( object state )
        {
            // Timer callback. It reloads every alert and reacts only to the four end-state IDs;
            // any other ID is ignored here. Errors are logged so that they do not escape the timer
            // thread.
            Log.Debug( "AlertListener.CheckForTerminate: enter");

            try
            {
                List<AlertCimElement> alertList = GetAlerts();
                if( null != alertList )
                {
                    foreach( AlertCimElement alert in alertList )
                    {
                        Log.Debug("AlertListener.CheckForTerminate: alert={0} time={1}", alert.AlertID, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

                        // The loop does not stop after a match, so each end-state alert in the
                        // list runs its handler. WDUpdateNeedsAssistance closes the form with the
                        // generic Done text.
                        if( alert.AlertID == "WDUpdateComplete" )             // WDUpdateComplete
                            UpdateCloseForm(Strings.UpdateComplete);
                        else if( alert.AlertID == "WDUpdateFailed" )          // WDUpdateFailed
                            UpdateCloseForm(Strings.UpdateFailed);
                        else if( alert.AlertID == "WDUpdateWaitingForReboot" )          // WDUpdateWaitingForReboot
                            UpdateRebootForm(Strings.RebootRequiredToCompleteUpdate);
                        else if( alert.AlertID == "WDUpdateNeedsAssistance" ) // WDUpdateNeedsAssistance
                            UpdateCloseForm(Strings.Done);
                    }
                }
            }
            catch( Exception ex )
            {
                Log.Except( ex.Message );
            }
        }

        //*********************************************************************
        /// <summary>
        /// AlertListener RaiseEvent delegate to handle CIM raising a registered event.
        /// </summary>
        /// <param name="eventArg">ManagementBaseObject (i.e. wmi event arguments).</param>
        //*********************************************************************
        protected void RaiseEvent( ManagementBaseObject eventArg )
        {
            // eventArg is not read. Any indication just triggers a reload of the whole alert list,
            // and this method reacts only to the restart and installing IDs.
            Log.Debug("AlertListener.RaiseEvent: enter");

            try
            {
                List<AlertCimElement> alertList = GetAlerts();
                if( null != alertList )
                {
                    foreach( AlertCimElement alert in alertList )
                    {
                        Log.Debug("AlertListener.RaiseEvent: alert={0} time={1}", alert.AlertID, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));

                        if( alert.AlertID == "WDUpdateWaitingForRestart" )            // WDUpdateWaitingForRestart
                        {
                            form.WriteBody(Strings.UpdatingSelfReconnecting);
                        }
                        else if( alert.AlertID == "WDUpdateInstalling" )              // WDUpdateInstalling
                        {
                            form.WriteBody(Strings.Installing);
                            // An installing alert wakes whoever waits on serviceIsBackEvent.
                            if( null != serviceIsBackEvent ) serviceIsBackEvent.Set();
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                Log.Except( ex.Message );
            }
        }

        //*********************************************************************
        /// <summary>
        /// UpdateRebootForm updates the Form with a message and shows the reboot buttons.
        /// </summary>
        /// <param name="msg">Message.</param>
        //*********************************************************************
        public void UpdateRebootForm( string msg )
        {
            // The message is written before exitEvent is set, and the buttons are shown before
            // Stop. Stop disposes the timer, so no further polls follow.
            form.WriteBody(msg);
            if( null != exitEvent ) exitEvent.Set();
            form.ShowRebootButtons();
            Stop();
        }

        //*********************************************************************
        /// <summary>
        /// UpdateCloseForm updates the Form with a message and prepares it to close.
        /// </summary>
        /// <param name="msg">Message.</param>
        //*********************************************************************
        public void UpdateCloseForm( string msg )
        {
            // Same sequence as UpdateRebootForm, except that the form is prepared to close instead
            // of offering a reboot.
            form.WriteBody(msg);
            if( null != exitEvent ) exitEvent.Set();
            form.PrepareToClose();
            Stop();
        }

        //*********************************************************************
        /// <summary>
        /// Start listening for alerts.
        /// </summary>
        //*********************************************************************
        public void Start()
        {
            try
            {
                // Due time and event delay are both 0 and are handed straight to the EventListener
                // below.
                indicationQuery = new IndicationQuery( "\\root\\WD_Technologies", "NORVENOR_AlertIndication", 0, 0 );
                EventListenerList = new List<EventListener>();

                ManagementScope scope = Cim.GetScope( indicationQuery.Namespace );
                WqlEventQuery newEventQuery = new WqlEventQuery( indicationQuery.Query );
                // RaiseEvent is the callback that the listener invokes for each matching
                // indication.
                EventListener eventListener = new EventListener( scope, newEventQuery, RaiseEvent, indicationQuery.DueTime, indicationQuery.EventDelay );
                EventListenerList.Add( eventListener );

                foreach( EventListener listener in EventListenerList )
                    listener.Start();

                // The first CheckForTerminate runs after 120000 ms (2 minutes), then every 30000
                // ms (30 s). End states are therefore found by polling even if no indication
                // arrives.
                terminateTimer = new Timer(CheckForTerminate, null, 120000, 30000);
            }
            catch( Exception ex )
            {
                Log.Except( ex.Message );
            }
        }

        //*********************************************************************
        /// <summary>
        /// Stop listening for alerts.
        /// </summary>
        //*********************************************************************
        public void Stop()
        {
            try
            {
                // Disposing the timer prevents further callbacks, although a callback that is
                // already running can still finish.
                if( null != terminateTimer ) terminateTimer.Dispose();
                foreach( EventListener listener in EventListenerList )
                    listener.Stop();
            }
            catch( Exception ex )
            {
                Log.Except( ex.Message );
            }
        }

        // ******************************************************************
        /// <summary>
        /// Get the list of alerts.
        /// </summary>
        // ******************************************************************
        public List<AlertCimElement> GetAlerts()
        {
            // The list is created before anything that can fail. If loading or casting throws, the
            // exception is logged and the alerts added so far are returned.
            List<AlertCimElement> alertList = null;

            try
            {
                alertList = new List<AlertCimElement>();

                // Load refreshes the instance before it is enumerated. Each value is cast to
                // AlertCimElement, and a value of another type raises InvalidCastException, which
                // is caught by the SystemException branch.
                NORVENOR_Alert instance = NORVENOR_Alert.GetInstance();
                instance.Load();
                foreach (KeyValuePair<object, CimElement> elPair in instance)
                    alertList.Add((AlertCimElement)elPair.Value);
            }
            catch( ManagementException ex )
            {
                Log.Except("AlertInfo.StartListening: Management exception {0}", ex.ToString());
            }
            catch( SystemException ex )
            {
                Log.Except("AlertInfo.StartListening: System exception {0}", ex.ToString());
            }
            catch( Exception ex )
            {
                Log.Except("AlertInfo.StartListening: General exception {0}", ex.ToString());
            }

            return alertList;
        }
    }
}
