/*
 * Keeps a process-wide record of the enclosure's LED states and pushes them to hardware through
 * WDHWLib. A lazily created singleton builds a list of one system LED and four drive LEDs, all
 * off, and writes it to the hardware as it is constructed. SetSystemLed and SetDriveLed store the
 * new state first and then write that one LED, while SetAllLeds replays every stored state. Each
 * hardware write opens a fresh handle under a shared lock, sets the blue and amber channels for
 * the requested state, then closes the handle.
 */
using WDHWLibDn;
using static WDHWLibDn.WDHWLib;
using WDSoftwareServicesLib;
using System.Collections.Generic;
using System;

namespace WDEnclosure
{
    /// <summary>
    /// Remembered state of one LED: the index passed to WDHWLib, whether it is the system or a
    /// drive LED, and its last requested state.
    /// </summary>
    public class LedTypeState{
    	public int id;
    	public LED_TYPE type;
    	public LedState state;

    	public LedTypeState(int i, LED_TYPE t, LedState s){
    		this.id = i;
    		this.type = t;
    		this.state = s;
    	}
    }

    public class LED
    {
        private static LED _instance = null;
        private static object instanceLockObj = new object();
        /// <summary>
        /// Serializes every hardware write in SetLed; it stays null until GetInstance assigns it,
        /// so SetLed can only run after that assignment.
        /// </summary>
        private static object accessLockObj = null;

        public const int MAX_SYSTEM_LED_COUNT = 1;
        public const int MAX_DRIVE_LED_COUNT = 4;
        /// <summary>
        /// Five list entries: index 0 is the system LED and indices 1 to 4 are drive LEDs.
        /// </summary>
        public const int MAX_LED_COUNT = MAX_SYSTEM_LED_COUNT + MAX_DRIVE_LED_COUNT;
        private static List<LedTypeState> ledTypeStates = null;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two racing threads from each building one. Any exception, including
        /// one from the constructor's hardware writes, is logged as a warning and the current
        /// _instance, possibly still null, is returned.
        /// </summary>
        public static LED GetInstance()
        {
            try
            {
                if (_instance == null)
                {
                    lock (instanceLockObj)
                    {
                        if (_instance == null)
                        {
                            // Assigned before the constructor runs because the constructor's
                            // SetAllLeds locks on it, and locking a null object throws.
                            accessLockObj = new object();
                            _instance = new LED();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.Message + "\n" + e.Source + "\n" + e.StackTrace + "\n" + e.TargetSite + " : " + e.ToString());
            }

            return _instance;
        }

        private LED()
        {
        	ledTypeStates = new List<LedTypeState>();
        	
        	// set the led type and state.
        	ledTypeStates.Add(new LedTypeState(0, LED_TYPE.LED_TYPE_SYSTEM, LedState.LED_STATE_OFF));
        	// List index i holds drive LED i-1, so i=1 gives drive 0 and i=4 gives drive 3; the
        	// system LED also uses index 0 but with LED_TYPE_SYSTEM.
        	for(int i=1; i<MAX_LED_COUNT; ++i)
        	{
        		ledTypeStates.Add(new LedTypeState(i-1, LED_TYPE.LED_TYPE_DRIVE, LedState.LED_STATE_OFF));
        	}
        	SetAllLeds();
        }

        public bool SetSystemLed(LedState state)
        {
        	// The state is stored even if the write then fails, so a later SetAllLeds issues it
        	// again.
        	ledTypeStates[0].state = state;
            return SetLed(0, LED_TYPE.LED_TYPE_SYSTEM, state);
        }


        public bool SetDriveLed(int led, LedState state)
        {
            bool res = false;
            // A negative index returns false and stores nothing; an index of 4 or more makes led+1
            // fall outside the five-entry list and throws ArgumentOutOfRangeException.
            if (led >= 0)
            {
            	ledTypeStates[led+1].state = state;
                res = SetLed(led, LED_TYPE.LED_TYPE_DRIVE, state);
            }
            return res;
        }
        
        /// <summary>
        /// Writes every stored state in list order; a failure does not stop the loop, and the
        /// result is true only if every write succeeded.
        /// </summary>
        public bool SetAllLeds()
        {
            bool res = true;

            for (int i=0; i<ledTypeStates.Count; ++i)
            {
                res &= (SetLed(ledTypeStates[i].id, ledTypeStates[i].type, ledTypeStates[i].state) ? true : false);
            }
            return res;
        }

        /// <summary>
        /// Translates a state into on/off and blink settings for the blue and amber channels of one
        /// LED. Returns false if the handle cannot be opened or any issued call reports an error;
        /// statuses of calls not issued stay HW_STATUS_ERROR_NONE and do not count against the
        /// result.
        /// </summary>
        private bool SetLed(int led, LED_TYPE type, LedState state)
        {
            bool res = false;
            lock (accessLockObj)
            {
                IntPtr handle = WDHWLib.HWOpenHandle();

                if (handle == IntPtr.Zero)
                {
                    Log.Debug("SetLed: Failed to open HW lib handle!");
                    // Returning inside the lock releases it, and no handle was opened, so nothing
                    // needs closing.
                    return res;
                }

                HWStatus st0 = HWStatus.HW_STATUS_ERROR_NONE;
                HWStatus st1 = HWStatus.HW_STATUS_ERROR_NONE;
                HWStatus st2 = HWStatus.HW_STATUS_ERROR_NONE;
                HWStatus st3 = HWStatus.HW_STATUS_ERROR_NONE;


                // A state matched by no case issues no calls and yields true once the handle
                // opens.
                switch (state)
                {
                    // Blue is the primary color and amber the secondary; the other color is
                    // switched off before the requested one is switched on.
                    case LedState.LED_STATE_PRIMARY:
                        if (type == LED_TYPE.LED_TYPE_SYSTEM)
                        {
                            //stop blink first
                            st2 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                            st3 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        }
                        st1 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        st0 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_BLUE, true);
                        break;

                    case LedState.LED_STATE_SECONDARY:
                        if (type == LED_TYPE.LED_TYPE_SYSTEM)
                        {
                            //stop blink first
                            st2 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                            st3 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        }
                        st0 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                        st1 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_AMBER, true);
                        break;

                    // Blink calls are made only for the system LED, so for a drive LED this case
                    // just turns both colors off.
                    case LedState.LED_STATE_PRIMARY_BLINK:
                        st0 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                        st1 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        if (type == LED_TYPE.LED_TYPE_SYSTEM)
                        {
                            // Amber blink is stopped before blue blink starts so the two colors
                            // never blink together.
                            st3 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                            st2 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_BLUE, true);
                        }
                        break;

                    case LedState.LED_STATE_SECONDARY_BLINK:
                        st0 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                        st1 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        if (type == LED_TYPE.LED_TYPE_SYSTEM)
                        {
                            //stop primary and start secondary
                            st2 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                            st3 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_AMBER, true);
                        }
                        break;

                    case LedState.LED_STATE_OFF:
                        st0 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                        st1 = WDHWLib.HWSetLed(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        if (type == LED_TYPE.LED_TYPE_SYSTEM)
                        {
                            st2 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_BLUE, false);
                            st3 = WDHWLib.HWSetLedBlink(handle, led, type, LED_COLOR.LED_COLOR_AMBER, false);
                        }
                        break;
                }

                res = (st0 == HWStatus.HW_STATUS_ERROR_NONE &&
                       st1 == HWStatus.HW_STATUS_ERROR_NONE &&
                       st2 == HWStatus.HW_STATUS_ERROR_NONE &&
                       st3 == HWStatus.HW_STATUS_ERROR_NONE);

                // Closed whether or not the set calls succeeded.
                WDHWLib.HWCloseHandle(handle);

            }
            return res;

        }


        /// <summary>
        /// Maps a HWStatus to a short message; any status not listed, including
        /// HW_STATUS_ERROR_NONE, gives "Unknown error".
        /// </summary>
        private string GetError(HWStatus status)
        {
            switch (status)
            {
                case HWStatus.HW_STATUS_ERROR_DRIVER: return "Driver error";
                case HWStatus.HW_STATUS_ERROR_FAILED_TO_OPEN_DRIVER: return "Failed to open driver";
                case HWStatus.HW_STATUS_ERROR_INVALID_HANDLE: return "Invalid HWLib API handle";
                case HWStatus.HW_STATUS_ERROR_INVALID_PARAMETER: return "Invalid parameter";
                case HWStatus.HW_STATUS_ERROR_TIMED_OUT: return "Timed out";
                default: return "Unknown error";
            }
        }

    }
}
