/*
 * Drives a hardware beeper through a handle opened from WDHWLib. A System.Timers.Timer calls
 * doBeep every period, and each call plays one tone of the configured duration. StartCritical and
 * StartWarning load period, duration and frequencies from the ProductConfig registry, with the
 * public fields as fallbacks; critical mode alternates between two tones as a siren. Cleanup
 * closes the handle and disposes the timer, and _timerLock is shared by the handle, the timer and
 * each beep so they never overlap.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using WDHWLibDn;
using WDSoftwareServicesLib;

namespace PelvaRen
{
    public class ContinuousBeeper
    {
        private UInt32 _period;
        private UInt32 _duration;
        private UInt32 _freq;
        private UInt32 _freqSiren;
        private bool _siren;
        private bool _lastOctaveHigh;
        private System.Timers.Timer _timer;
        private IntPtr _handle;
        private Object _timerLock = new object();
        private Object _beepLock = new object();
        /// <summary>
        /// Public defaults; they are read only when a mode starts, so changing them affects the
        /// next StartCritical or StartWarning.
        /// </summary>
        public UInt32 globalFrequency = 300;   // 300 is the minimum frequency allowed for drivers - FW does not care
        public UInt32 warningFrequency = 300;   // 300 is the minimum frequency allowed for drivers - FW does not care
        public UInt32 warningDuration = 500;
        public UInt32 warningPeriod = 5000;
        public UInt32 criticalFrequency = 300;   // 300 is the minimum frequency allowed for drivers - FW does not care
        /// <summary>
        /// The second siren tone for critical mode, used when CriticalAlarmFrequency2 is absent
        /// from the registry.
        /// </summary>
        public UInt32 criticalFrequency2 = 285;
        public UInt32 criticalDuration = 500;
        public UInt32 criticalPeriod = 1000;

        public ContinuousBeeper()
        {
            UInt32 defaultPeriod = 1000;
            // Field initializers run before the constructor body, so this gives a period of 1000,
            // a duration of 500, a frequency of 300 and a siren frequency of 150.
            Init(defaultPeriod, defaultPeriod / 2, globalFrequency, false);
        }

        public ContinuousBeeper(UInt32 period)
        {
           
            Init(period, period/2, globalFrequency, false);
        }

        public ContinuousBeeper(UInt32 period, UInt32 duration, UInt32 freq)
        {
            Init(period, duration, freq, false);
        }
        
        public enum BeeperType {
		    none,
		    unspecified,
		    critical,
		    warning
	    };
	    /// <summary>
	    /// The state is none after Init or Cleanup, unspecified after a bare Start, and critical or
	    /// warning only once StartCritical or StartWarning has finished.
	    /// </summary>
	    private BeeperType _beeperType;

        private void Init(UInt32 period, UInt32 duration, UInt32 freq, bool siren)
        {
            lock (_timerLock)
            {
                _timer = null;
            }

            _period = period;
            // The duration is clamped to the period so one tone cannot outlast the interval
            // between ticks; for example, period 400 with duration 600 becomes 400.
            _duration = (duration > period) ? period : duration;
            _handle = IntPtr.Zero;
            _freq = freq;
            _freqSiren = (_freq/2);
            _siren = siren;
            _lastOctaveHigh = false;
            _beeperType = BeeperType.none;
        }

        public void Start()
        {
            lock (_timerLock)
            {
                // Start does nothing while a timer exists; switching modes therefore needs Cleanup
                // first, as StartCritical and StartWarning do.
                if (_timer == null)
                {
                    try
                    {
                        if (_handle != IntPtr.Zero)
                        {
                            WDHWLib.HWCloseHandle(_handle);
                            _handle = IntPtr.Zero;
                        }
                        _handle = 
                            WDHWLib.HWOpenHandle();
                       _timer = new System.Timers.Timer(_period);
                       _timer.Elapsed += new ElapsedEventHandler(_timer_Elapsed);
                       _timer.Enabled = true;
                       _beeperType = BeeperType.unspecified;
                       // The first tone plays at once, and the timer then repeats it every _period
                       // milliseconds.
                       doBeep();
                       _timer.Start();
                    }
                    catch (SystemException e)
                    {
                       WDSoftwareServicesLib.Log.Except(e.Message);
                    }
                }
            }
        }

        public void Stop()
        {
            Cleanup();
        }

        public void StopBeeping()
        {
            Log.Info("Beeper.StopBeeping");
            // Only critical or warning beeping is stopped; a beeper started by a bare Start stays
            // unspecified and keeps sounding.
            switch (GetBeeperType())
            {
                case BeeperType.critical:
                case BeeperType.warning:
                    Stop();
                    break;
                default:
                    break;
            }
        }

        public void StartCritical()
        {
            // If Beeper isRunning, then nothing needs to be done again
            if (isRunning() && (_beeperType == BeeperType.critical))
                return;

            Cleanup();

            _period = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "CriticalAlarmPeriod",
                criticalPeriod);
            _duration = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "CriticalAlarmDuration",
                criticalDuration);
            _freq = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "CriticalAlarmFrequency",
                criticalFrequency);
            _freqSiren = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "CriticalAlarmFrequency2",
                criticalFrequency2);
            _siren = true;

           
            Log.Info("Beeper.StartCritical");
            Start();
            // The type is set after Start, which overwrites it with unspecified.
            _beeperType = BeeperType.critical;
        }

        public void StartWarning()
        {
            // If Beeper isRunning, then nothing needs to be done again
            if (isRunning() && (_beeperType == BeeperType.warning))
                return;

            Cleanup();
            
            _period = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "WarningAlarmPeriod",
                warningPeriod);
            _duration = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "WarningAlarmDuration",
                warningDuration);
            _freq = (UInt32)WDSoftwareServicesLib.Registry.GetLongValue("ProductConfig",
                "WarningAlarmFrequency",
                warningFrequency);
            _siren = false;

           
            Log.Info("Beeper.StartWarning");
            Start();
            _beeperType = BeeperType.warning;
        }

        public BeeperType GetBeeperType()
        {
            return _beeperType;   
        }

        public bool isRunning()
        {
            bool isRunning = false;

            lock (_timerLock)
            {
                isRunning = (_timer != null);
            }
            return isRunning;
        }

        public void SetSiren(bool siren)
        {
            _siren = siren;
        }

        private void Cleanup()
        {
            // The state is reset before the lock, so GetBeeperType reports none even while the
            // handle is still being closed.
            _beeperType = BeeperType.none;
            lock (_timerLock)
            {
                if (_handle != IntPtr.Zero)
                {
                    try
                    {
                        WDHWLib.HWCloseHandle(_handle);
                        _handle = IntPtr.Zero;
                    }
                    catch (SystemException e)
                    {
                        WDSoftwareServicesLib.Log.Except(e.Message);
                    }
                }

                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            doBeep();
        }

        private void doBeep()
        {
            try
            {
                // In siren mode, successive beeps alternate: the first uses _freq, the next
                // _freqSiren, and so on. Example with critical defaults: 300, 285, 300, and so on,
                // once per second, 500 ms each.
                UInt32 freq = _freq;
           
                // wail or siren effect
                if (_siren)
                {
                    if (_lastOctaveHigh)
                    {
                        _lastOctaveHigh = false;
                        freq = _freqSiren;
                    }
                    else
                    {
                        _lastOctaveHigh = true;
                    }
                }

                // Elapsed runs on a thread-pool thread, so the handle is checked under the same
                // lock that Cleanup uses to close it.
                lock (_timerLock)
                {
                    if (_handle != IntPtr.Zero)
                    {
                        WDHWLib.HWBeep(_handle,
                            freq,
                            _duration);
                    }
                }
            }
            catch (SystemException e)
            {
                WDSoftwareServicesLib.Log.Except(e.Message);
            }
        }
    }
}
