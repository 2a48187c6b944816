using System;
using System.Threading;
using WDHWLibDn;

namespace NorsaVan
{
    /// <summary>
    /// Button monitor class, sends event if button pressed
    /// </summary>
    public class ButtonMonitor : IDisposable
    {
        /// <summary>
        /// Type of delegate button will notify when an event occurs
        /// </summary>
        public delegate void ButtonEventHandler(object sender, ButtonId btId);
        // event
        private ButtonEventHandler _buttonPressedEvent;
        /// <summary>
        /// The add and remove accessors use a lock-free compare-and-swap loop so the monitor thread
        /// can read the delegate while it changes, without a lock.
        /// </summary>
        public event ButtonEventHandler ButtonPressed
        {
            add
            {
                ButtonEventHandler handler = _buttonPressedEvent;
                ButtonEventHandler newHandler;
                do
                {
                    newHandler = handler;
                    ButtonEventHandler newBtnHandler = (ButtonEventHandler)Delegate.Combine(newHandler, value);
                    // Retries if another thread changed the delegate between reading and swapping
                    // it.
                    handler = System.Threading.Interlocked.CompareExchange(ref _buttonPressedEvent, newBtnHandler, newHandler);
                } while (handler != newHandler);
            }

            remove
            {
                ButtonEventHandler handler = _buttonPressedEvent;
                ButtonEventHandler newHandler;
                do
                {
                    newHandler = handler;
                    ButtonEventHandler newBtnHandler = (ButtonEventHandler)Delegate.Remove(newHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _buttonPressedEvent, newBtnHandler, newHandler);
                } while (handler != newHandler);
            }
        }

        bool stopMonitoring;
        Thread monitorThread;
        IntPtr hw = IntPtr.Zero;
        // new button listener, get handle from button driver
        public ButtonMonitor()
        {
            hw = WDHWLib.HWOpenHandle();
            return;
        }

        /// <summary>
        /// Open handle, ready to use
        /// </summary>
        /// <returns>true if succeed</returns>
        public bool Initialize()
        {
            if (IntPtr.Zero == hw)
            {
                hw = WDHWLib.HWOpenHandle();
            }
            // Returns false while the driver handle cannot be opened; the constructor's attempt
            // can be retried here.
            return (IntPtr.Zero != hw) ? true : false;
        }

        /// <summary>
        /// Close handle and free resources.
        /// </summary>
        public void Dispose()
        {
            if (IntPtr.Zero != hw)
            {
                // The thread has to be stopped before the handle it waits on is closed.
                StopMonitoring();
                WDHWLib.HWCloseHandle(hw);
                hw = IntPtr.Zero;
            }
            return;
        }

        /// <summary>
        /// start monitoring button events.
        /// </summary>
        public void StartMonitoring()
        {
            if (monitorThread == null || !monitorThread.IsAlive)
            {
                monitorThread = new Thread(MonitorThreadFunc);
            }
            // if thread is alive, return directly
            if (monitorThread.IsAlive)
            {
                // A Thread object cannot be restarted, so a new one is created above once the
                // previous thread has ended.
                return;
            }
            stopMonitoring = false;
            monitorThread.Start();
        }

        /// <summary>
        /// Stop monitoring button events;
        /// indicate thread to stop.
        /// </summary>
        public void StopMonitoring()
        {
            if (monitorThread != null && monitorThread.IsAlive)
            {
                // Indicate thread to stop.
                stopMonitoring = true;

                // Cancel the current wait and wait for thread to exit.
                WDHWLib.HWCancelWaitForButtonChange(hw);
                // Join blocks until the blocked wait returns after the cancel.
                monitorThread.Join();
            }
        }

        private void MonitorThreadFunc()
        {
            // Very unlikely that there will be more than one event to process, but process queued events if any.
            while (!stopMonitoring)
            {
                WDHWLib.READ_BUTTON_DATA changeData = new WDHWLib.READ_BUTTON_DATA();
                // A failed or cancelled wait just loops, and the stop flag is checked again.
                if (WDHWLib.HWStatus.HW_STATUS_SUCCESS==WDHWLib.HWWaitForButtonChange(hw, ref changeData))
                {
                    FireEvent(ConvertButtonId(changeData.button));
                }
            }
            return;
        }

        protected void FireEvent(ButtonId btnId)
        {
            // The delegate is copied first, so a handler removed during the call cannot cause a
            // null call.
            ButtonEventHandler handler = _buttonPressedEvent;
            if (handler != null)
            {
                try
                {
                    // One throwing listener stops the listeners after it in the invocation list.
                    handler(this,btnId);
                }
                catch (Exception)
                {
                    // Listeners are responsible for handling their own exceptions. Swallow silently.
                }
            }
            return;
        }

        /// <summary>
        /// convert button id from WDHWLibDn enum to ButtonMonitor enum
        /// </summary>
        /// <param name="button">WDHWLibDn button id</param>
        /// <returns>ButtonMonitor button id</returns>
        public static ButtonId ConvertButtonId(WDHWLib.BUTTON_TYPE button)
        {
            if (WDHWLib.BUTTON_TYPE.BUTTON_SCROLL_DOWN == button)
            {
                return ButtonId.BUTTON_SCROLL_DOWN;
            }
            else if (WDHWLib.BUTTON_TYPE.BUTTON_SCROLL_UP == button)
            {
                return ButtonId.BUTTON_SCROLL_UP;
            }
            else
            {
                return ButtonId.BUTTON_UNKNOWN;
            }
        }

    }
}
