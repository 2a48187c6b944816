/*
 * Watches non-boot drive bays and asks matching storage adapters to rescan their bus when drive
 * presence in a bay changes. Initialize collects adapter device paths from the registry, opens a
 * hardware handle and builds a per-bay record from the drive map; any failure there leaves the
 * monitor without a thread. A background thread triggers one immediate scan, then blocks on the
 * hardware library for bay changes. Each presence change pushes a one-shot timer 10 seconds out,
 * so changes close together lead to one rescan. WinHelper supplies the kernel32 calls and
 * constants that DoScan uses to open each adapter and send the rescan request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

using WDSoftwareServicesLib;
using WDSystemConfig;
using WDHWLibDn;

namespace PelvaRen
{
    /// <summary>
    /// Win32 declarations for opening a device, sending it a control code and closing its handle,
    /// with constants mirroring the native values.
    /// </summary>
    internal class WinHelper
    {
        /// <summary>
        /// CreateFile reports failure as -1 rather than zero; DoScan compares against this value.
        /// </summary>
        public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        public static readonly uint IOCTL_SCSI_RESCAN_BUS = 0x0004101C;   // Scsi_Scan_Adapter

        /// <summary>
        /// Values for the flags-and-attributes argument of CreateFile; DoScan passes 0.
        /// </summary>
        [Flags]
        public enum FileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        // Definition of Win32 NativeFileAccess.
        [Flags]
        public enum FileAccess : uint
        {
            AccessSystemSecurity = 0x1000000,   // AccessSystemAcl access type
            MaximumAllowed = 0x2000000,     // MaximumAllowed access type

            Delete = 0x10000,
            ReadControl = 0x20000,
            WriteDAC = 0x40000,
            WriteOwner = 0x80000,
            Synchronize = 0x100000,

            StandardRightsRequired = 0xF0000,
            /// <summary>
            /// The read, write and execute standard rights all share the ReadControl bit 0x20000.
            /// </summary>
            StandardRightsRead = ReadControl,
            StandardRightsWrite = ReadControl,
            StandardRightsExecute = ReadControl,
            StandardRightsAll = 0x1F0000,
            SpecificRightsAll = 0xFFFF,

            FILE_READ_DATA = 0x0001,        // file & pipe
            FILE_LIST_DIRECTORY = 0x0001,       // directory
            FILE_WRITE_DATA = 0x0002,       // file & pipe
            FILE_ADD_FILE = 0x0002,         // directory
            FILE_APPEND_DATA = 0x0004,      // file
            FILE_ADD_SUBDIRECTORY = 0x0004,     // directory
            FILE_CREATE_PIPE_INSTANCE = 0x0004, // named pipe
            FILE_READ_EA = 0x0008,          // file & directory
            FILE_WRITE_EA = 0x0010,         // file & directory
            FILE_EXECUTE = 0x0020,          // file
            FILE_TRAVERSE = 0x0020,         // directory
            FILE_DELETE_CHILD = 0x0040,     // directory
            FILE_READ_ATTRIBUTES = 0x0080,      // all
            FILE_WRITE_ATTRIBUTES = 0x0100,     // all
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000,

            SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
            /// <summary>
            /// Combines to 0xF0000 | 0x100000 | 0x1FF = 0x1F01FF.
            /// </summary>
            FILE_ALL_ACCESS =
            StandardRightsRequired |
            Synchronize |
            0x1FF,

            /// <summary>
            /// Combines to 0x20000 | 0x1 | 0x80 | 0x8 | 0x100000 = 0x120089.
            /// </summary>
            FILE_GENERIC_READ =
            StandardRightsRead |
            FILE_READ_DATA |
            FILE_READ_ATTRIBUTES |
            FILE_READ_EA |
            Synchronize,

            /// <summary>
            /// Combines to 0x20000 | 0x2 | 0x100 | 0x10 | 0x4 | 0x100000 = 0x120116.
            /// </summary>
            FILE_GENERIC_WRITE =
            StandardRightsWrite |
            FILE_WRITE_DATA |
            FILE_WRITE_ATTRIBUTES |
            FILE_WRITE_EA |
            FILE_APPEND_DATA |
            Synchronize,

            /// <summary>
            /// Combines to 0x20000 | 0x80 | 0x20 | 0x100000 = 0x1200A0.
            /// </summary>
            FILE_GENERIC_EXECUTE =
            StandardRightsExecute |
              FILE_READ_ATTRIBUTES |
              FILE_EXECUTE |
              Synchronize
        }

        [Flags]
        public enum FileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        [Flags]
        public enum FileMode : uint
        {
            CREATE_ALWAYS = 2,
            CREATE_NEW = 1,
            OPEN_ALWAYS = 4,
            OPEN_EXISTING = 3,
            TRUNCATE_EXISTING = 5
        }

        [Flags]
        public enum CreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        /// <summary>
        /// SetLastError keeps the Win32 error available through Marshal.GetLastWin32Error; DoScan
        /// does not read it.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool DeviceIoControl(
            IntPtr hDevice,
             uint dwIoControlCode,
             IntPtr lpInBuffer,
             uint nInBufferSize,
             IntPtr lpOutBuffer,
             uint nOutBufferSize,
            out uint lpBytesReturned,
            IntPtr lpOverlapped);

        /// <summary>
        /// Each enum is marshalled as a 4-byte unsigned value to match the native DWORD parameters.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CreateFile
          (
            [MarshalAs(UnmanagedType.LPTStr)] string filename,
            [MarshalAs(UnmanagedType.U4)] FileAccess access,
            [MarshalAs(UnmanagedType.U4)] FileShare share,
            IntPtr securityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition,
            [MarshalAs(UnmanagedType.U4)] WinHelper.FileAttributes flagsAndAttributes,
            IntPtr templateFile
          );

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr CloseHandle(IntPtr h);
    }

    /// <summary>
    /// One record per non-boot bay, stored in DrivePresenceMonitor._ports under its bay number.
    /// </summary>
    public class PortData
    {
        public int number;
        public bool presence;
        public bool power;
    }

    public class DrivePresenceMonitor : BaseMonitor
    {
        /// <summary>
        /// Milliseconds between the last bay change seen and the adapter rescan.
        /// </summary>
        protected const int WAIT_PERIOD = 10000;

        protected object _eventTimerLock;
        protected Timer _eventTimer;

        /// <summary>
        /// Built by Initialize from the drive map; a bay number already present makes Add throw,
        /// which ends Initialize through its catch.
        /// </summary>
        protected Dictionary<int, PortData> _ports;
        protected Thread _portMonitorThread;
        /// <summary>
        /// Hardware library handle; IntPtr.Zero means not open, and both the monitor thread and
        /// UpdatePorts return at once in that case.
        /// </summary>
        protected IntPtr _hwlib;

        /// <summary>
        /// Device paths of the form \\.\SCSIn: filled by GetAdapters.
        /// </summary>
        protected List<string> _adaptersToScan;

        public DrivePresenceMonitor() : base("DrivePresenceMonitor")
        {
            _ports = new Dictionary<int, PortData>();
            _adaptersToScan = new List<string>();

            _eventTimerLock = new object();
            // One-shot timer calling DoScan; created idle and set to null by Stop.
            _eventTimer = new Timer(DoScan, null, Timeout.Infinite, Timeout.Infinite);
            _hwlib = IntPtr.Zero;
        }

        public override void Start(MonitorParameters param)
        {
            base.Start(param);

            // Runs synchronously on the caller's thread; exceptions inside it are logged rather
            // than thrown.
            Initialize();
        }

        protected virtual void Initialize()
        {
            try
            {
                GetAdapters(ref _adaptersToScan);
                // With no adapter there is nothing to rescan, so no handle is opened and no thread
                // starts.
                if (_adaptersToScan.Count == 0)
                {
                    Log.Warning("Failed to find any adapters to scan");
                    return;
                }

                Log.Info("Adapters to scan: \n{0}\n", String.Join("\n", _adaptersToScan));

                // Open connection
                _hwlib = WDHWLib.HWOpenHandle();
                if (_hwlib == IntPtr.Zero)
                {
                    Log.Warning("Failed to open HWLib handle");
                    return;
                }

                DriveMap drive_map = DriveMap.GetInstance();
                foreach (DriveMapEntry entry in drive_map.Entries)
                {
                    // Only non-boot bays get a record.
                    if (!entry.IsBoot)
                    {
                        PortData pdata = new PortData();
                        // int.Parse throws on a non-numeric bay value; the catch below logs it and
                        // the thread is not started.
                        pdata.number = int.Parse(entry.GetData(MapIndexType.BayNum));
                        _ports.Add(pdata.number, pdata);
                    }
                }

                if (_ports.Count == 0)
                {
                    Log.Warning("No drive ports found!");
                    return;
                }

                // Initial cache update
                UpdatePorts();

                // Start port monitoring thread
                _portMonitorThread = new Thread(PortMonitorThreadFunc);
                // Started without an argument, so PortMonitorThreadFunc receives null.
                _portMonitorThread.Start();

                return;
            }
            catch (Exception e)
            {
                Log.Warning("Failed to start port monitor thread: {0}", e);
            }
        }

        public override void Stop()
        {
            base.Stop();

            // The bay wait is cancelled before the handle is closed so the monitor thread returns
            // from HWWaitForDriveBayChange and Join can finish. Join waits outside the lock,
            // which the monitor thread takes when it reports a change.
            lock (_eventTimerLock)
            {
                if (_portMonitorThread != null)
                {
                    if( _hwlib != IntPtr.Zero )
                    {
                        WDHWLib.HWCancelWaitForDriveBayChange(_hwlib);
                        WDHWLib.HWCloseHandle(_hwlib);
                        // Zeroing marks the handle closed for the checks in UpdatePorts and the
                        // monitor thread.
                        _hwlib = IntPtr.Zero;
                    }
                }

                if (_eventTimer != null)
                {
                    _eventTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _eventTimer = null;
                }
            }

            if (_portMonitorThread != null)
            {
                // Waits with no timeout for the monitor thread to leave its loop.
                _portMonitorThread.Join();
            }
        }

        /// <summary>
        /// Timer callback: opens each adapter path with read and write sharing and sends the rescan
        /// control code with no buffers. Adapters that fail to open are skipped without logging,
        /// and the control call's result is not checked.
        /// </summary>
        protected void DoScan(object o)
        {
            foreach (string adapter in _adaptersToScan)
            {
                IntPtr hHandle = WinHelper.CreateFile(
                    adapter, 
                    WinHelper.FileAccess.GenericAll, 
                    WinHelper.FileShare.Read | WinHelper.FileShare.Write, 
                    IntPtr.Zero, 
                    WinHelper.FileMode.OPEN_EXISTING, 
                    0, 
                    IntPtr.Zero);
                if (hHandle != WinHelper.INVALID_HANDLE_VALUE)
                {
                    Log.Info("Scanning adapter {0}", adapter);
                    uint bytes_returned = 0;
                    WinHelper.DeviceIoControl(hHandle, WinHelper.IOCTL_SCSI_RESCAN_BUS, IntPtr.Zero, 0, IntPtr.Zero, 0, out bytes_returned, IntPtr.Zero);
                    
                    // Each handle is closed right after its single request.
                    WinHelper.CloseHandle(hHandle);
                }
            }
        }

        /// <summary>
        /// Checks enumeration values "0" to "15" under the storahci Enum key and adds a path for
        /// each whose text contains the given vendor/device id. The adapter number is the value
        /// index, so a match at "2" adds \\.\SCSI2:.
        /// </summary>
        protected void GetAdapters(ref List<string> adapters)
        {
            // Find the adapters to scan in the AHCI driver enumeration
            try
            {
                // A missing key gives null here; each GetValue then throws and is swallowed, and
                // k.Close throws into the outer catch, leaving the list unchanged.
                RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("System\\CurrentControlSet\\Services\\storahci\\Enum", false);
                for (int i = 0; i < 16; i++)
                {
                    string valueName = String.Format("{0}", i);

                    try
                    {
                        // A missing value returns the empty-string default and is skipped.
                        string enumData = (string)k.GetValue(valueName, string.Empty);
                        if (!String.IsNullOrEmpty(enumData))
                        {
                            // SATA controller sets
                            if (enumData.Contains("VEN_1B4B&DEV_9235"))
                            {
                                string adapter = String.Format("\\\\.\\SCSI{0}:", i);
                                adapters.Add(adapter);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                k.Close();
            }
            catch (Exception)
            {
            }
        }

        protected void UpdatePorts()
        {
            if (_hwlib == IntPtr.Zero)
            {
                return;
            }
        }

        /// <summary>
        /// Monitor thread body; returns at once if the handle is already zero.
        /// </summary>
        protected void PortMonitorThreadFunc(object o)
        {
            if (_hwlib == IntPtr.Zero)
            {
                return;
            }

            // Start disk scanning
            _eventTimer.Change(0, Timeout.Infinite);

            while (IsRunning())
            {
                WDHWLib.DRIVE_BAY_PRESENCE_DATA change = new WDHWLib.DRIVE_BAY_PRESENCE_DATA();
                change.presenceChanged = 0;
                // Blocks until the library reports a bay change or the wait ends; any status other
                // than eNoErr ends the thread.
                WDHWLib.HWStatus status = WDHWLib.HWWaitForDriveBayChange(_hwlib, ref change);
                if (status != WDHWLib.HWStatus.eNoErr)
                {
                    break;
                }

                // Reports with presenceChanged zero are ignored.
                if (change.presenceChanged != 0)
                {
                    // A drive was inserted or removed, rescan the adapters after a short delay
                    lock (_eventTimerLock)
                    {
                        if (_eventTimer != null)
                        {
                            // Rearming restarts the 10000 ms countdown: changes at 0 s and 6 s
                            // give a single DoScan at 16 s. The timer is null after Stop, so
                            // nothing is scheduled then.
                            _eventTimer.Change(WAIT_PERIOD, Timeout.Infinite);
                        }
                    }
                }
            }
        }
    }
}
