using System.Threading;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// Base class for LcdPages, provides event dispatch functions for displaying content.
    /// </summary>
    public class AutoRefreshPage : DisplayPage
    {
        /// <summary>
        /// Timer that refreshes page
        /// </summary>
        protected Timer refreshTimer;

        /// <summary>
        /// Rate at which the timer will fire (in milliseconds)
        /// </summary>
        protected int refreshRate;

        /// <summary>
        /// Auto refresh page for LCD to display
        /// </summary>
        /// <param name="name">Name of the page</param>
        /// <param name="lines">Contents of the page</param>
        /// <param name="rate">Rate in sec at which the page should refresh</param>
        public AutoRefreshPage(string name, string[] lines, int rate) : base(name, lines)
        {
            // The rate is given in seconds and the timer uses milliseconds, so 5 becomes 5000; 0
            // turns off auto refresh.
            refreshRate = rate * 1000;
            // Created stopped; it only runs between OnEnter and OnExit.
            refreshTimer = new Timer(OnRefresh, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Called when this page is displayed on LCD
        /// </summary>
        public override bool OnEnter()
        {
            bool bOn = base.OnEnter();
            if ((bOn) && (0!=refreshRate))
            {
                // The first tick fires at once and redraws, on top of the draw base.OnEnter
                // already did.
                refreshTimer.Change(0, refreshRate);
                Log.Debug("AutoRefreshPage({0}).OnEnter started timer with interval={1}", Name, refreshRate);
            }
            return bOn;
        }

        /// <summary>
        /// Called when this page is no longer displayed on LCD
        /// </summary>
        public override void OnExit()
        {
            refreshTimer.Change(Timeout.Infinite, Timeout.Infinite);
            base.OnExit();
        }

        /// <summary>
        /// Implement IDisposable interface
        /// </summary>
        public override void Dispose()
        {
            // Only the timer is released; this does not call OnExit.
            refreshTimer.Dispose();
        }

        /// <summary>
        /// Called on a timer if autorefresh is turned on
        /// </summary>
        /// <param name="o">Additional miscellaneous object passed by timer</param>
        public virtual void OnRefresh(object o)
        {
            // A tick that was queued before OnExit can still arrive, so Displayed is checked
            // again.
            if ((Enabled) && (Displayed))
            {
                DisplayDefault();
            }
            return;
        }
    }
}
