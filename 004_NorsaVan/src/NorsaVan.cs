/*
 * Drives a front-panel LCD as one shared service object. Start reads timing settings from the
 * registry. When setup is done, it shows an initializing page and then, on a timer thread, builds
 * the page dictionary, syncs it with the current alert list and starts button monitoring;
 * otherwise it hands the service to an OOBEMonitor. Alert changes enable or disable the matching
 * page and move the display to it, a repeating idle timer moves to the next enabled alert page,
 * and the scroll buttons step through enabled pages. pages and curPageIndex are shared by timer,
 * button and alert callbacks, which change them under pageLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using VelteTec;
using WDSoftwareServicesLib;
using VelteDor;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Management;
using System.Reflection;

namespace NorsaVan
{
    /// <summary>
    /// With a single instance context, WCF routes every call to one object, which is what lets
    /// NorsaVanHost pass the already built singleton to its ServiceHost.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class NorsaVan : INorsaVan
    {
        #region ALERT_INFO_LISTEN_AND_UPDATE
        /// <summary>
        /// Source of the current alert list; GetNewAlertInfo replaces it, and AlertInfoChanged
        /// reads it on every notification.
        /// </summary>
        public AlertInfo _alertInfo;
        /// <summary>
        /// Swaps in a fresh AlertInfo. The previous one stops listening first, the handler is
        /// attached before StartListening so no change is missed, and a direct call with null
        /// arguments then applies the alerts that already exist. Initialize calls it only after
        /// LoadDisplayPages, because that first sync looks alerts up in pages.
        /// </summary>
        public void GetNewAlertInfo()
        {
            if (null != _alertInfo)
            {
                _alertInfo.StopListening();
            }

            _alertInfo = new AlertInfo();
            _alertInfo.InfoChanged += new EventHandler<BaseInfoChangeEventArgs>(AlertInfoChanged);
            _alertInfo.StartListening();
            AlertInfoChanged(null, null);
        }
        /// <summary>
        /// Reconciles page state with the full alert list in two passes. First, every enabled,
        /// non-anchored page whose name matches no AlertId is cleared; then every alert whose page
        /// exists but is disabled is raised. Example: page A enabled, page B disabled, alert list
        /// {B}: pass one clears A, pass two raises B. Alerts that have no page are ignored here.
        /// </summary>
        private void AlertInfoChanged(Object sender, BaseInfoChangeEventArgs e)
        {
            List<Alert> alertList = _alertInfo.GetAlertList();

            // AlertCleared and AlertRaised take pageLock again from inside these blocks; that
            // works because Monitor locks are reentrant on the same thread.
            lock (pageLock)
            {
                if (pages == null) return;
                try
                {
                    if (null == _alertInfo) return;
                    foreach (var page in pages.Values)
                    {
                        // Pages with Anchored set are never cleared by this pass, whatever the
                        // alert list holds.
                        if (page.Enabled && !page.Anchored)
                        {
                            bool Clear = true;
                            foreach (Alert a in alertList)
                            {
                                if (a.AlertId == page.Name)
                                {
                                    Clear = false;
                                    break;
                                }
                            }

                            if (Clear)
                            {
                                AlertCleared(page.Name);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WDSoftwareServicesLib.Log.Except("Clearing - " + ex.Message);
                }
            }

            lock (pageLock)
            {
                try
                {
                    foreach (Alert a in alertList)
                    {
                        // Only disabled pages are raised, so a repeated notification for an alert
                        // already on show does not pull the display back to it.
                        if (pages.ContainsKey(a.AlertId) && !(pages[a.AlertId].Enabled))
                        {
                            AlertRaised(a.AlertId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WDSoftwareServicesLib.Log.Except("Raising - " + ex.Message);
                }
            }
        }
        #endregion ALERT_INFO_LISTEN_AND_UPDATE

        #region Singleton Service
        /// <summary>
        /// Must be called from a single threaded context only. 
        /// </summary>
        /// <returns> The one and only NorsaVan in this process.</returns>
        public static NorsaVan GetInstance()
        {
            if (_service == null)
            {
                _service = new NorsaVan();
            }
            return _service;
        }

        /// <summary>
        /// Created lazily by GetInstance and kept for the life of the process.
        /// </summary>
        protected static NorsaVan _service = null;

        #endregion Singleton Service

        /// <summary>
        /// In milliseconds: 10 × 60 × 1000 = 600000.
        /// </summary>
        protected const int TEN_MINUTES = 600000;
        /// <summary>
        /// Registry key under which the page idle rate and the LCD-off delay are read and, when a
        /// read fails, written back.
        /// </summary>
        public static string LCD_SERVICE_KEY = "LcdService";

        protected ButtonMonitor      buttonMonitor;
        protected OOBEMonitor        oobeMonitor;
        protected AutoResetEvent     initOOBEEvent = new AutoResetEvent(false);
        protected DisplayStringList  DisplayStrings;
        /// <summary>
        /// Keyed by page name, which for alert pages is the alert ID. Integer page indexes,
        /// curPageIndex included, are positions in this dictionary's enumeration, so they stay
        /// valid only while the dictionary is not rebuilt.
        /// </summary>
        protected Dictionary<String, DisplayPage> pages;
        protected DisplayController  controller;
        protected Timer              pageIdleTimer;
        protected Timer              initTimer;
        protected Timer              storConnTimer;
        protected Timer              storCapacityConnTimer;
        protected Timer              etherConnTimer;
        /// <summary>
        /// One-shot timer that dims the backlight after timeToLCDOff ms; each StartLcdToOffTimer
        /// call pushes its expiry back.
        /// </summary>
        protected Timer              lcdToOffTimer = null;
        /// <summary>
        /// Signalled by Timer.Dispose(WaitHandle) once running callbacks have finished, so Stop can
        /// wait for them before tearing down the controller.
        /// </summary>
        protected AutoResetEvent     lcdToOffTimerAllCallBacksCompleteEvent = new AutoResetEvent(false);
        /// <summary>
        /// Both intervals are in milliseconds; GetSettings overwrites these defaults from the
        /// registry when Start runs.
        /// </summary>
        protected int                timeToLCDOff = TEN_MINUTES;
        protected int                pageIdleInterval = 20000;

        protected bool stopped;
        protected bool shutdownFlag;
        /// <summary>
        /// Guards pages, curPageIndex and the pages' Enabled flags; the timer, button and alert
        /// callbacks all take it.
        /// </summary>
        protected Object pageLock;
        protected Object stopLock;
        /// <summary>
        /// Serializes creating and re-arming lcdToOffTimer, because ButtonPressed, Initialize and
        /// AlertCleared can all call StartLcdToOffTimer at the same time.
        /// </summary>
        private Object synchronizeLcdToOffUpdateLock;
        /// <summary>
        /// Position of the page now on the LCD within the pages enumeration; set to 0 by
        /// Initialize.
        /// </summary>
        protected int curPageIndex;
        
        public NorsaVan()
        {
            stopLock = new object();
            pageLock = new object();
            synchronizeLcdToOffUpdateLock = new object();
        }

        /// <summary>
        /// Entry point from NorsaVanHost.OnStart and StartConsole. Settings are read first because
        /// the timers created later take their periods from them.
        /// </summary>
        public void Start()
        {
            shutdownFlag = false;
            stopped = false;

            GetSettings();

            if (StorageInfoCache.GetInstance() != null)
            {
                StorageInfoCache.GetInstance().Start();
            }

            // The SetupDone registry flag picks the mode. When it is false, no pages, timers or
            // button monitor are created, and an OOBEMonitor that fails to initialize leaves the
            // service doing nothing.
            if (IsSetupDone())
            {
                WDSoftwareServicesLib.Log.Info("Setup is done, initialize for normal LCD mode.");
                PreInitialize();
            }
            else
            {
                WDSoftwareServicesLib.Log.Info("Setup is not done, monitor power button while OOBE.");

                oobeMonitor = new OOBEMonitor();
                if (oobeMonitor.Initialize() == false)
                {
                    WDSoftwareServicesLib.Log.Warning("OOBE monitor failed to initialize");
                    return;
                }
                // The monitor is handed the process-wide singleton by reference, which need not be
                // this object.
                NorsaVan service = NorsaVan.GetInstance();
                oobeMonitor.StartMonitoring(ref service);
            }
        }

        /// <summary>
        /// Tears down in an order that stops new callbacks before shared state goes away: the idle
        /// timer and monitors first, then the LCD-off timer (waiting for any running callback),
        /// then pages and controller under pageLock, and finally the storage cache. Fields are set
        /// to null, so a repeated Stop skips the timers, monitors, pages and controller it has
        /// already released.
        /// </summary>
        public void Stop()
        {
            if (pageIdleTimer != null)
            {
                pageIdleTimer.Dispose();
                pageIdleTimer = null;
            }

            if (buttonMonitor != null)
            {
                buttonMonitor.Dispose();
                buttonMonitor = null;
            }

            if (oobeMonitor != null)
            {
                oobeMonitor.Dispose();
                oobeMonitor = null;
            }

            if (lcdToOffTimer != null)
            {
                // Dispose signals the event only after any in-flight
                // TurnLCDOffAfterActivitySilence call ends; waiting here keeps such a call from
                // using the controller after it is disposed below.
                lcdToOffTimer.Dispose(lcdToOffTimerAllCallBacksCompleteEvent);
                lcdToOffTimerAllCallBacksCompleteEvent.WaitOne();
                lcdToOffTimer = null;
            }

            lock (pageLock)
            {
                if (pages != null)
                {
                    foreach (DisplayPage p in pages.Values)
                    {
                        p.Dispose();
                    }
                    pages = null;
                }
                if (controller != null)
                {
                    // TUrn on the LCD backlight before exiting.
                    TurnLcdBackLightOn();

                    controller.Clear();
                    // Only Shutdown sets this flag, so a system shutdown leaves the first shutdown
                    // text line on the cleared LCD, while a plain stop leaves the LCD blank.
                    if (shutdownFlag == true)
                    {
                        controller.SetText(0, DisplayStrings.Line("ShutdownRes", 0));
                    }
                    controller.Dispose();
                    controller = null;
                }
            }

            if (StorageInfoCache.GetInstance() != null)
            {
                StorageInfoCache.GetInstance().Stop();
            }
        }

        /// <summary>
        /// Called by the host on system shutdown or preshutdown. stopLock keeps two such calls from
        /// running Stop at the same time, and shutdownFlag makes Stop write the shutdown message.
        /// </summary>
        public void Shutdown()
        {
            lock (stopLock)
            {
                if (stopped == false)
                {
                    shutdownFlag = true;
                    Stop();
                }
            }
        }
        
        /// <summary>
        /// Lets code outside this class lock the same object that guards the pages.
        /// </summary>
        public Object PageLock()
        {
            return pageLock;
        }

        /// <summary>
        /// Puts an initializing page on the LCD straight away, then defers the setup in Initialize
        /// to a thread-pool timer callback, so Start returns without waiting for it.
        /// </summary>
        public void PreInitialize()
        {
            DisplayStrings = DisplayStringList.GetInstance();
            controller = DisplayController.GetInstance();

            controller.Clear();

            // This page is shown directly and never added to pages, so nothing later calls OnExit
            // on it.
            DisplayPage page = new DisplayPage("InitialPage", new string[] { DisplayStrings.Line("InitializeRes", 0) });
            page.Enabled = true;
            this.DisplayPage(page);
            
            // Created disarmed, then fired once right away, so the field is set before Initialize
            // disposes it.
            initTimer = new Timer(new TimerCallback(Initialize), null, Timeout.Infinite, Timeout.Infinite);
            initTimer.Change(0, Timeout.Infinite);
        }
                       
        /// <summary>
        /// Timer callback that runs once on a thread-pool thread. The backlight timer and backlight
        /// come first, then pages are built before alerts are synced (the sync looks pages up),
        /// then page 0 is shown, and last the buttons and idle rotation start. An exception is
        /// logged and ends setup at that step, leaving the later steps undone.
        /// </summary>
        public void Initialize(object o)
        {
            try
            {
                initTimer.Dispose();
                StartLcdToOffTimer();
                TurnLcdBackLightOn();

                LoadDisplayPages();
                DumpDisplayPages();
                GetNewAlertInfo();

                // Shows position 0 of the freshly built dictionary; DisplayPage(int) also starts
                // the idle timer.
                curPageIndex = 0;
                this.DisplayPage(0);


                // Monitor front panel buttons
                buttonMonitor = new ButtonMonitor();
                // A failed button monitor is logged but is not fatal: alerts and idle rotation
                // still drive the display.
                if (buttonMonitor.Initialize() == false)
                {
                    WDSoftwareServicesLib.Log.Warning("Button monitor failed to initialize");
                }
                else
                {
                    buttonMonitor.ButtonPressed += new ButtonMonitor.ButtonEventHandler(ButtonPressed);
                    buttonMonitor.StartMonitoring();
                }

                StartIdleTimer();
            }
            catch (System.Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
            }

        }

        /// <summary>
        /// Creates the repeating rotation timer or, if it already exists, restarts its countdown.
        /// DisplayPage(int) calls this on every page change, so with the 20000 ms default
        /// OnPageIdle first fires 20 s after the last change and then every 20 s.
        /// </summary>
        protected void StartIdleTimer()
        {
            if (pageIdleTimer != null)
            {
                pageIdleTimer.Change(pageIdleInterval, pageIdleInterval);
            }
            else
            {
                pageIdleTimer = new Timer(new TimerCallback(OnPageIdle),
                                         null, pageIdleInterval, pageIdleInterval);
            }
        }


        /// <summary>
        /// Arms the one-shot backlight timer, or moves an armed timer's expiry to timeToLCDOff ms
        /// from now. With the default, a button press at any moment delays dimming by a full 600000
        /// ms.
        /// </summary>
        protected void StartLcdToOffTimer()
        {
            lock (synchronizeLcdToOffUpdateLock)
            {
                if (lcdToOffTimer != null)
                {
                    lcdToOffTimer.Change(timeToLCDOff, Timeout.Infinite);   
                }
                else
                {
                    lcdToOffTimer = new Timer(new TimerCallback(TurnLCDOffAfterActivitySilence),
                                          null, timeToLCDOff, Timeout.Infinite);  
                }                
            }
        }
        
        /// <summary>
        /// The value 0x100 is ORed into the base class's private acceptedCommands field. It reads
        /// the field from the host type, so it is only meaningful when this object is a
        /// NorsaVanHost.
        /// </summary>
        public void RegisterPreshutdown()
        {
            Type type = typeof(NorsaVanHost);
            System.Reflection.FieldInfo field = type.GetField("acceptedCommands", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            int accepted = (int)field.GetValue(this);
            field.SetValue(this, accepted | 0x100);
        }

        /// <summary>
        /// Logs each page's name and enabled flag in one debug message; if building the text fails,
        /// the failure is logged and whatever was gathered is still written.
        /// </summary>
        protected void DumpDisplayPages()
        {
            string s = "";
            try
            {
                foreach (DisplayPage p in pages.Values)
                {
                    s += String.Format("Page: name={0} enabled={1}\n", p.Name, p.Enabled);
                }
            }
            catch (Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
            }
            WDSoftwareServicesLib.Log.Debug("pages: \n{0}", new object[] { s });
        }

        /// <summary>
        /// Adds one page per LCD display string, keyed by its ID, with both of its text lines. An
        /// ID already in pages makes Add throw; the catch sits outside the loop, so the strings
        /// after it are not loaded.
        /// </summary>
        protected void LoadAlertPages()
        {
            try
            {
                LcdDisplayStringList lcdStrings = LcdDisplayStringList.GetInstance();

                foreach (LcdDisplayString s in lcdStrings.LcdDisplayStrings)
                {
                    string[] lines = new string[] { s.LCDLine0, s.LCDLine1 };

                    // An unrecognized PageType falls back to a plain AlertPage.
                    switch (s.PageType)
                    {
                        case "AlertPage":
                            pages.Add(s.ID, new AlertPage(s.ID, lines));
                            break;
                        case "VolumeActionAlertPage":
                            pages.Add(s.ID, new VolumeActionAlertPage(s.ID, lines));
                            break;
                        default:
                            pages.Add(s.ID, new AlertPage(s.ID, lines));
                            break;
                    }
                    WDSoftwareServicesLib.Log.Debug("LoadDisplayPages: Added {0} PageType={1}. Count={2}", s.ID, s.PageType, pages.Count);
                }
            }
            catch (Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
            }
        }

        /// <summary>
        /// Keyed by the page's own Name; a failure is logged with a stack dump, and loading goes on
        /// with the other pages.
        /// </summary>
        protected void LoadDriveCountPage()
        {
            try
            {
                DisplayPage page = new DriveCountPage();
                pages.Add(page.Name, page);
                WDSoftwareServicesLib.Log.Debug("LoadDisplayPages: Added DriveCountPage. Count={0}", pages.Count);
            }
            catch (System.Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
                WDSoftwareServicesLib.Log.DumpStack();
            }   
        }

        protected void LoadServerIPPage()
        {
            try
            {
                DisplayPage page = new ServerIPPage();
                pages.Add(page.Name, page);
                WDSoftwareServicesLib.Log.Debug("LoadDisplayPages: Added ServerIPPage. Count={0}", pages.Count);
            }
            catch (System.Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
                WDSoftwareServicesLib.Log.DumpStack();
            }
        }
        
        /// <summary>
        /// Rebuilds pages from scratch under pageLock in a fixed order: server IP page, drive count
        /// page, then alert pages. Each loader catches its own errors, so one that fails does not
        /// stop the others.
        /// </summary>
        protected void LoadDisplayPages()
        {
            WDSoftwareServicesLib.Log.Debug("LoadDisplayPages: Loading...");
            try
            {
                lock(pageLock)
                {
                    pages = new Dictionary<String, DisplayPage>();
                    LoadServerIPPage();
                    LoadDriveCountPage();
                    LoadAlertPages();
                }
            }
            catch (System.Exception ex)
            {
                WDSoftwareServicesLib.Log.Except(ex.Message);
                WDSoftwareServicesLib.Log.DumpStack();
            }            
        }
        
        /// <summary>
        /// Idle-timer callback: moves to the next enabled alert page after curPageIndex, and leaves
        /// the display alone when there is none or when Stop has cleared pages.
        /// </summary>
        public void OnPageIdle(Object o)
        {
            int index;

            lock (pageLock)
            {
                try
                {
                    if (pages == null) return;
                    index = FindNextAlertPage();
                    if (index != -1)
                    {
                        this.DisplayPage(index);
                    }
                }
                catch (System.Exception ex)
                {
                    WDSoftwareServicesLib.Log.Error("Exception during page idle handling: " + ex.Message + "\n" + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Button callback. Any press, including an unknown button, restarts the backlight-off
        /// countdown and turns the backlight on; scroll up steps to the previous enabled page and
        /// scroll down to the next.
        /// </summary>
        public void ButtonPressed(Object sender, ButtonId btnId)
        {
            WDSoftwareServicesLib.Log.Debug("ButtonPressed()");
            StartLcdToOffTimer();
            TurnLcdBackLightOn();

            if (btnId == ButtonId.BUTTON_SCROLL_UP)
            {
                DisplayPrevPage();
            }
            else if (btnId == ButtonId.BUTTON_SCROLL_DOWN)
            {
                DisplayNextPage();
            }
        }

        /// <summary>
        /// Turns the backlight on, enables the alert's page and moves the display to it unless it
        /// is already current. An alert with no page is only logged.
        /// </summary>
        public void AlertRaised(String AlertId)
        {
            WDSoftwareServicesLib.Log.Debug("Alert {0} raised", AlertId);

            TurnLcdBackLightOn();

            lock(pageLock)
            {

                if (pages == null) return;
                if (!pages.ContainsKey(AlertId))
                {
	                WDSoftwareServicesLib.Log.Debug("No Display page associated with alert {0}", AlertId);
                    return;
                }
                            
                DisplayPage page = pages[AlertId];
                // A page that gathers several alerts is told which one is now active before it is
                // shown.
                if (page is MultipleAlertsPage)
                {
                    MultipleAlertsPage matsPage = (MultipleAlertsPage)page;
                    matsPage.SetAlert(AlertId);
                }

                if (!page.Enabled)
                {
                    page.Enabled = true;
                }
                // Skipping the current page avoids an OnExit/OnEnter cycle on the page already on
                // screen.
                if (FindPageForAlert(AlertId) != curPageIndex)
                {
                    this.DisplayPage(AlertId);
                }
            }
        }

        /// <summary>
        /// Disables the alert's page and, if it was on screen, moves away. Example: pages [IP,
        /// Count, A, B] with A and B enabled and A current: clearing A shows B. If no other enabled
        /// alert page exists, FindNextAlertPage returns -1 and DisplayNextPage picks the next
        /// enabled page instead.
        /// </summary>
        public void AlertCleared(String AlertId)
        {
            WDSoftwareServicesLib.Log.Debug("Alert {0} cleared", AlertId);

            lock (pageLock)
            {
                if (pages == null) return;
                if (!pages.ContainsKey(AlertId))
                {
                    WDSoftwareServicesLib.Log.Warning("No Display page associated with alert {0}", AlertId);
                    return;
                }

                DisplayPage page = pages[AlertId];
                if (page is MultipleAlertsPage)
                {
                    MultipleAlertsPage matsPage = (MultipleAlertsPage)page;
                    matsPage.ClearAlert(AlertId);
                    // A multi-alert page stays enabled and on screen while any of its alerts is
                    // still active.
                    if (matsPage.IsAnyAlertOn())
                    {
                        return;	// we still have alerts to show to the user
                    }
                }

                if (page.Enabled)
                {
                    page.Enabled = false;
                    // When this was the last enabled alert page, the backlight countdown restarts,
                    // so the LCD dims timeToLCDOff ms later unless a button is pressed.
                    if (IsAnyAlertPageEnabled() == false)
                    	StartLcdToOffTimer();
                }

                if (FindPageForAlert(AlertId) == curPageIndex)
                {
                    int index = FindNextAlertPage();
                    if (index != -1)
                    {
                        this.DisplayPage(index);
                    }
                    else
                    {
                        this.DisplayNextPage();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the key's position in the pages enumeration, or -1 when no key matches;
        /// DisplayPage(string) turns -1 into an invalid-index error.
        /// </summary>
        protected int FindPageForAlert(String strAlertId)
        {
            int index = -1;
            try
            {
                for (int i = 0; i < pages.Count; i++)
                {
                    if (pages.ElementAt(i).Key == strAlertId)
                    {
                        index = i;
                        break;
                    }
                }
            }
            catch (KeyNotFoundException)
            {
            }
            return index;
        }

        /// <summary>
        /// Searches forward from curPageIndex, wrapping around, for an enabled AlertPage, and never
        /// returns the current page itself. Example: 5 pages with curPageIndex 3: it checks 4, 0, 1
        /// and 2, and returns -1 if none match. With one page or none, the loop never runs and the
        /// result is -1.
        /// </summary>
        protected int FindNextAlertPage()
        {
            int next, start = curPageIndex;
            for (next = (start + 1 >= pages.Count) ? 0 : start + 1; next != start; next = (next < pages.Count - 1) ? next + 1 : 0)
            {
                DisplayPage page = pages.ElementAt(next).Value;
                if (page.Enabled && page is AlertPage)
                {
                    break;
                }
            }
            return (next == start) ? -1 : next;
        }

        /// <summary>
        /// True when any page, the current one included, is an enabled AlertPage. Callers hold
        /// pageLock.
        /// </summary>
        protected bool IsAnyAlertPageEnabled()
        {
            // Are other alerts present?
            bool morePresent = false;
            for (int i = 0; i < pages.Count; i++)
            {
                DisplayPage page = pages.ElementAt(i).Value;
                if (page.Enabled && page is AlertPage)
                {
                    morePresent = true;
                    break;
                }
            }

            WDSoftwareServicesLib.Log.Debug("More alerts present " + morePresent);
            return morePresent;
        }

        /// <summary>
        /// An out-of-range index, including -1 from a failed lookup, gives null instead of
        /// throwing.
        /// </summary>
        protected DisplayPage GetPage(int index)
        {
            if (index >= 0 && index < pages.Count)
            {
                return pages.ElementAt(index).Value;
            }
            else
            {
                return null;
            }
        }

        protected DisplayPage GetPage(String id)
        {
            if (pages.ContainsKey(id))
            {
                return pages[id];
            }
            else
            {
                return null;
            }
        }

        protected DisplayPage GetCurrentPage()
        {
            return GetPage(curPageIndex);
        }

        /// <summary>
        /// Steps forward, wrapping around, to the first enabled page after curPageIndex. Example: 4
        /// pages, current 2, only page 0 enabled: it checks 3, then 0, and shows 0. If no other
        /// page is enabled, it logs a warning and stays on the current page.
        /// </summary>
        protected void DisplayNextPage()
        {
            int next, start = 0;

            lock (pageLock)
            {
                start = curPageIndex;
                for (next = (start + 1 >= pages.Count) ? 0 : start + 1; next != start; next = (next < pages.Count - 1) ? next + 1 : 0)
                {
                    DisplayPage page = pages.ElementAt(next).Value;
                    if (page.Enabled)
                    {
                        break;
                    }
                }
                if (next == start)
                {
                    WDSoftwareServicesLib.Log.Warning("Unable to find a next page to display!!!");
                }
                else
                {
                    this.DisplayPage(next);
                }
            }
        }

        /// <summary>
        /// Mirror of DisplayNextPage that steps backwards. Example: 4 pages, current 0: it checks
        /// 3, 2 and 1, and stops back at 0 when none of them is enabled.
        /// </summary>
        protected void DisplayPrevPage()
        {
            int next, start = 0;
            lock (pageLock)
            {
                start = curPageIndex;
                for (next = (start <= 0) ? pages.Count - 1 : start - 1; next != start; next = (next > 0) ? next - 1 : pages.Count - 1)
                {
                    DisplayPage page = pages.ElementAt(next).Value;
                    if (page.Enabled)
                    {
                        break;
                    }
                }

                if (next == start)
                {
                    WDSoftwareServicesLib.Log.Warning("Unable to find a previous page to display!!!");
                }
                else
                {
                    this.DisplayPage(next);
                }
            }
        }

        /// <summary>
        /// The one place curPageIndex changes: it calls OnExit on the old page, restarts the idle
        /// countdown, enters the new page and then records its index. An invalid index is logged
        /// and leaves the current page unchanged. Showing the current index again runs OnExit and
        /// then OnEnter on the same page.
        /// </summary>
        protected void DisplayPage(int index)
        {
            DisplayPage page = GetPage(index);
            if (page == null)
            {
                WDSoftwareServicesLib.Log.Error("Invalid page index: {0}", index);
                return;
            }
            DisplayPage oldpage = GetPage(curPageIndex);
            if (oldpage != null)
            {
                oldpage.OnExit();
            }

            StartIdleTimer();
            this.DisplayPage(page);
            curPageIndex = index;
        }

        protected void DisplayPage(string name)
        {
            this.DisplayPage(FindPageForAlert(name));
        }

        /// <summary>
        /// A disabled page is still entered after the warning; the callers decide which pages
        /// qualify.
        /// </summary>
        protected void DisplayPage(DisplayPage page)
        {
            if (!page.Enabled)
            {
                WDSoftwareServicesLib.Log.Warning("Page {0} is disabled", page.Name);
            }
            page.OnEnter();
        }

        /// <summary>
        /// LCD-off timer callback. While an alert page is enabled, the backlight stays on and the
        /// one-shot timer is not re-armed; the next button press, or clearing the last alert, arms
        /// it again.
        /// </summary>
        public void TurnLCDOffAfterActivitySilence(Object o)
        {
            lock (pageLock)
            {
                WDSoftwareServicesLib.Log.Debug("TurnLCDOffAfterActivitySilence() timer expired");

                // More alerts present?
                if (IsAnyAlertPageEnabled()==false)
                {
                    TurnLcdBackLightOff();
                }
            }
        }
        
        #region LCD_Backlight

        /// <summary>
        /// Both need controller, which exists only after PreInitialize; 100 and 0 are the
        /// brightness values passed for on and off.
        /// </summary>
        private void TurnLcdBackLightOn()
        {
            controller.SetLcdBackLightBrightness(100);
        }

        private void TurnLcdBackLightOff()
        {
            controller.SetLcdBackLightBrightness(0);
        }

        #endregion

        #region State_Querries
        /// <summary>
        /// Reads a boolean from the Setup registry key; a missing value means false, which sends
        /// Start down the OOBE path.
        /// </summary>
        public bool IsSetupDone()
        {
            return WDSoftwareServicesLib.Registry.GetBool("Setup", "SetupDone", false);
        }

        /// <summary>
        /// Reads the MSOOBERan value from the same key; a missing value means false.
        /// </summary>
        public static bool HasMSOOBERan()
        {
            return WDSoftwareServicesLib.Registry.GetBool("Setup", "MSOOBERan", false);
        }

        /// <summary>
        /// Reads the idle rotation period in ms from the registry, defaulting to 20000. If the read
        /// or the int cast throws, 20000 is used and written back, so later reads find a value.
        /// </summary>
        public static int GetPageIdleRate()
        {
            int pageIdleRate = 20000;

            try
            {
                pageIdleRate = (int)WDSoftwareServicesLib.Registry.GetValue(LCD_SERVICE_KEY, "PageIdleRate", 20000);
            }
            catch
            {
                pageIdleRate = 20000;
                WDSoftwareServicesLib.Registry.SetValue(LCD_SERVICE_KEY, "PageIdleRate", pageIdleRate);
            }

            return pageIdleRate;
        }

        /// <summary>
        /// Same pattern for the backlight-off delay, defaulting to TEN_MINUTES (600000 ms).
        /// </summary>
        public static int GetTimeToLCDOff()
        {
            int ttlo = TEN_MINUTES;

            try
            {
                ttlo = (int)WDSoftwareServicesLib.Registry.GetValue(LCD_SERVICE_KEY, "TimeToLCDOff", TEN_MINUTES);
            }
            catch
            {
                ttlo = TEN_MINUTES;
                WDSoftwareServicesLib.Registry.SetValue(LCD_SERVICE_KEY, "TimeToLCDOff", ttlo);
            }

            return ttlo;
        }

        /// <summary>
        /// Refreshes both intervals; timers that are already running keep their old periods until
        /// they are re-armed.
        /// </summary>
        public void GetSettings()
        {
            pageIdleInterval = GetPageIdleRate();
            timeToLCDOff = GetTimeToLCDOff();
            WDSoftwareServicesLib.Log.Debug("GetSettings() timeToLCDOff = {0}ms", timeToLCDOff);
        }
        #endregion

        /// <summary>
        /// The console entry points run the same Start and Stop as the Windows service; args is
        /// ignored.
        /// </summary>
        public void StartConsole(string[] args)
        {
            Start();
        }

        public void StopConsole()
        {
            Stop();
        }
    }

}
